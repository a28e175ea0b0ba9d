/*
 * Sizes and positions a widget inside its parent from anchor settings. The bound fields hold a
 * per-axis anchor mode, an optional stretch to the parent's height, width or both, an inner margin
 * and an extra offset. On each state update, UpdateAnchorState runs Resize and then Place. Both
 * write into mRect, and both do nothing while Parent is null. The property setters invalidate only
 * when the value really changes. Resize(WidgetAutoSize) and Place(horz, vert) store their
 * arguments without invalidating and apply them at once.
 */
namespace Gui
{
    public class AnchorWidget : Widget
    {
        public const string TypeName = "anchor";

        /// <summary>
        /// Stretch mode read by Resize; None leaves the width and height untouched.
        /// </summary>
        [BindAttribute("auto_size")]
        protected WidgetAutoSize _autoSize;
        [BindAttribute("horz_anchor")]
        protected WidgetHorzAnchor _horzAnchor = WidgetHorzAnchor.None;
        [BindAttribute("vert_anchor")]
        protected WidgetVertAnchor _vertAnchor = WidgetVertAnchor.None;
        /// <summary>
        /// Added to the computed X and Y in every anchor mode, including Right and Bottom, so it is
        /// not mirrored for those edges.
        /// </summary>
        [BindAttribute("anchor_offset")]
        protected Geom2d.Vector _anchorOffset = Geom2d.Vector.Empty;
        /// <summary>
        /// Inner margin from the parent's edges; it shrinks auto-sized extents and pads anchored
        /// positions.
        /// </summary>
        [BindAttribute("anchor_margin")]
        protected Geom2d.RectIndent _anchorMargin = Geom2d.RectIndent.Empty;

        public AnchorWidget()
            : base()
        {
            // Reset is virtual, so only the most-derived class calls it from its constructor. That
            // way it runs once, after every constructor of the actual type has initialized its
            // fields.
            if (GetType() == typeof(AnchorWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public WidgetHorzAnchor HorzAnchor
        {
            get
            {
                return _horzAnchor;
            }
            set
            {
                if (_horzAnchor != value)
                {
                    _horzAnchor = value;
                    Invalidate();
                }
            }
        }
        public WidgetVertAnchor VertAnchor
        {
            get
            {
                return _vertAnchor;
            }
            set
            {
                if (_vertAnchor != value)
                {
                    _vertAnchor = value;
                    Invalidate();
                }
            }
        }
        public Geom2d.Vector AnchorOffset
        {
            get
            {
                return _anchorOffset;
            }
            set
            {
                if (_anchorOffset != value)
                {
                    _anchorOffset = value;
                    Invalidate();
                }
            }
        }
        public Geom2d.RectIndent AnchorMargin
        {
            get
            {
                return _anchorMargin;
            }
            set
            {
                if (_anchorMargin != value)
                {
                    _anchorMargin = value;
                    Invalidate();
                }
            }
        }

        public WidgetAutoSize AutoSize
        {
            get
            {
                return _autoSize;
            }
            set
            {
                if (_autoSize != value)
                {
                    _autoSize = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Base state is copied first. Anchor fields are copied only when the source is also an
        /// AnchorWidget, and they go straight to the fields, so no Invalidate is issued here.
        /// </summary>
        override public Widget Copy(Widget source)
        {
            base.Copy(source);
            AnchorWidget widget = source as AnchorWidget;
            if (widget != null)
            {
                _horzAnchor = widget.HorzAnchor;
                _vertAnchor = widget.VertAnchor;
                _anchorOffset = widget.AnchorOffset;
                _anchorMargin = widget.AnchorMargin;
                _autoSize = widget.AutoSize;
            }
            return this;
        }

        override public Widget Clone()
        {
            return new AnchorWidget().Copy(this);
        }
        override public void Reset()
        {
            _horzAnchor = WidgetHorzAnchor.None;
            _vertAnchor = WidgetVertAnchor.None;
            _anchorOffset = Geom2d.Vector.Empty;
            _anchorMargin = Geom2d.RectIndent.Empty;
            _autoSize = WidgetAutoSize.None;
            base.Reset();
        }

        override public void OnUpdateState()
        {
            // Anchor layout runs before the base update, so the base sees the already resized and
            // placed rect.
            UpdateAnchorState();
            base.OnUpdateState();
        }

        /// <summary>
        /// Size must be set before placing, because Center, Right and Bottom placement use mRect's
        /// current width and height.
        /// </summary>
        virtual public void UpdateAnchorState()
        {
            Resize();
            Place();
        }

        /// <summary>
        /// Stores the mode without Invalidate and applies it immediately, unlike the AutoSize
        /// property.
        /// </summary>
        public void Resize(WidgetAutoSize autoSize)
        {
            _autoSize = autoSize;
            Resize();
        }

        public void Resize()
        {
            if (Parent == null)
            {
                return;
            }
            // Example: parent 200x100, margins left 10, right 30, top 10, bottom 5. Width gives a
            // width of 160, Height gives a height of 85, and Fill sets both.
            switch (_autoSize)
            {
                case WidgetAutoSize.Height:
                    mRect.Height = Parent.Height - _anchorMargin.Top - _anchorMargin.Bottom;
                    break;
                case WidgetAutoSize.Width:
                    mRect.Width = Parent.Width - _anchorMargin.Left - _anchorMargin.Right;
                    break;
                case WidgetAutoSize.Fill:
                    mRect.Height = Parent.Height - _anchorMargin.Top - _anchorMargin.Bottom;
                    mRect.Width = Parent.Width - _anchorMargin.Left - _anchorMargin.Right;
                    break;
            }
        }
        public void Place(WidgetHorzAnchor horzAnchor, WidgetVertAnchor vertAnchor)
        {
            _horzAnchor = horzAnchor;
            _vertAnchor = vertAnchor;
            Place();
        }
        public void Place()
        {
            if (Parent == null)
            {
                return;
            }

            // An anchor of None matches no case and leaves that coordinate as it was.
            switch (_vertAnchor)
            {
                case WidgetVertAnchor.Top:
                    mRect.Y = 0;
                    mRect.Y += _anchorMargin.Top;
                    mRect.Y += _anchorOffset.y;
                    break;
                // Centers within the parent space left after both margins, then shifts by the top
                // margin and offset. Example: parent height 100, height 20, top margin 10, bottom
                // margin 30, offset y 5 gives (100-20-10-30)/2 + 10 + 5 = 35.
                case WidgetVertAnchor.Center:
                    mRect.Y = (Parent.Height - mRect.Height - _anchorMargin.Top - _anchorMargin.Bottom) / 2 + _anchorMargin.Top + _anchorOffset.y;
                    break;
                // Example: parent height 100, height 20, bottom margin 5, offset y 3 gives 100 -
                // 20 - 5 + 3 = 78.
                case WidgetVertAnchor.Bottom:
                    mRect.Y = Parent.Height - mRect.Height;
                    mRect.Y -= _anchorMargin.Bottom;
                    mRect.Y += _anchorOffset.y;
                    break;
            }

            // Horizontal placement follows the same three rules, using the left and right margins
            // and offset x.
            switch (_horzAnchor)
            {
                case WidgetHorzAnchor.Left:
                    mRect.X = 0;
                    mRect.X += _anchorMargin.Left;
                    mRect.X += _anchorOffset.x;
                    break;
                case WidgetHorzAnchor.Center:
                    mRect.X = (Parent.Width - mRect.Width - _anchorMargin.Left - _anchorMargin.Right) / 2 + _anchorMargin.Left + _anchorOffset.x;
                    break;
                case WidgetHorzAnchor.Right:
                    mRect.X = Parent.Width - mRect.Width;
                    mRect.X -= _anchorMargin.Right;
                    mRect.X += _anchorOffset.x;
                    break;
            }
        }
    }
}
