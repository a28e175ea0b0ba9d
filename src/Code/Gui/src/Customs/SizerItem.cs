/*
 * Layout cell that wraps one widget, or no widget, in which case it acts as a spacer. In flexible
 * mode (the default) the cell takes its child's size, and SetWidth or SetHeight pass the new size
 * on to the child. Otherwise the child keeps its own size and is placed inside the cell by the
 * horizontal and vertical alignment. The setters return this so calls can be chained, and the
 * recursive helpers go down through nested SizerItems.
 */
using Gui;
using Geom2d;

using UnityEngine;

namespace Gui
{
    public class SizerItem : Widget
    {
        public SizerItem(Widget widget)
        {
            if ((object)GetType() == (object)typeof(SizerItem))
            {
                Reset();
            }

            // A null widget makes this a spacer; the cell itself never takes focus or mouse input.
            _internalWidget = widget;
            WantFocus = false;
            MouseVisible = false;

            if (_internalWidget != null)
            {
                // _isFlex is already true here from its initializer, so updateSize copies the
                // child's size into the cell.
                AddChild(widget);
                updateSize();
            }
        }

        /// <summary>
        /// Recurses to the innermost wrapped widget and sets MouseVisible only there; the SizerItem
        /// levels in between keep their own setting.
        /// </summary>
        public virtual void setMouseVisibleRecursive(bool flag)
        {
            if (_internalWidget != null)
            {
                SizerItem item = _internalWidget as SizerItem;
                if (item != null)
                {
                    item.setMouseVisibleRecursive(flag);
                }
                else
                {
                    _internalWidget.MouseVisible = flag;
                }
            }
        }

        /// <summary>
        /// Unlike the mouse flag, Clip is set on every SizerItem level.
        /// </summary>
        public virtual void setClipRecursive(bool flag)
        {
            Clip = flag;
            SizerItem item = _internalWidget as SizerItem;
            if (item != null)
            {
                item.setClipRecursive(flag);
            }
        }


        // -------------------------
        // Public methods
        public bool isSpacer()
        {
            return _internalWidget == null;
        }

        public void updateSize()
        {
            if (_internalWidget == null)
            {
                return;
            }

            if (_isFlex)
            {
                Size = _internalWidget.Size;
            }
        }

        /// <summary>
        /// Returns the child's size only in flexible mode; otherwise, or for a spacer, it returns
        /// the cell's size.
        /// </summary>
        public Size getInternalSize()
        {
            if (_internalWidget == null || !_isFlex)
            {
                return Size;
            }
            return _internalWidget.Size;
        }

        // -------------------------
        // Private methods
        private void _alignInternal()
        {
            if (_isFlex || _internalWidget == null)
            {
                return;
            }
            Geom2d.Vector pos = new Geom2d.Vector();

            switch (_horzAlign)
            {
                case Graphics.HorzAlign.left:
                    break;
                case Graphics.HorzAlign.center:
                    pos.X = (Width - _internalWidget.Width) / 2;
                    break;
                case Graphics.HorzAlign.right:
                    pos.X = Width - _internalWidget.Width;
                    break;
            }

            switch (_vertAlign)
            {
                case Graphics.VertAlign.top:
                    break;
                case Graphics.VertAlign.center:
                    pos.Y = (Height - _internalWidget.Height) / 2;
                    break;
                case Graphics.VertAlign.bottom:
                    pos.Y = Height - _internalWidget.Height;
                    break;
            }
            _internalWidget.Position = pos;
        }

        public SizerItem SetHorzAlign(Graphics.HorzAlign align)
        {
            _horzAlign = align;
            _alignInternal();
            return this;
        }

        public SizerItem SetVertAlign(Graphics.VertAlign align)
        {
            _vertAlign = align;
            _alignInternal();
            return this;
        }

        /// <summary>
        /// In flexible mode the child takes the new width; in either mode alignment is then
        /// recomputed, and it does nothing when the cell is flexible.
        /// </summary>
        public SizerItem SetWidth(int width)
        {
            Width = width;

            if (_internalWidget == null)
            {
                return this;
            }

            if (_isFlex)
            {
                _internalWidget.Width = Width;
            }

            _alignInternal();

            return this;
        }

        public SizerItem SetHeight(int height)
        {
            Height = height;

            if (_internalWidget == null)
            {
                return this;
            }

            if (_isFlex)
            {
                _internalWidget.Height = Height;
            }

            _alignInternal();

            return this;
        }

        /// <summary>
        /// Changes the mode only; the size and position are not updated until the next SetWidth,
        /// SetHeight or alignment call.
        /// </summary>
        public SizerItem SetFlexible(bool bFlex)
        {
            _isFlex = bFlex;
            return this;
        }
        // -------------------------
        // Private fields

        private Widget _internalWidget;
        private Graphics.HorzAlign      _horzAlign;
        private Graphics.VertAlign      _vertAlign;

        private bool _isFlex   = true;
    }
}
