using Geom2d;
using Graphics;

namespace Gui
{
    /// <summary>A tool form that shows a tooltip text, placed beside the widget (or point) it belongs to.</summary>
    public class ToolTipForm : Form
    {
        public new const string TypeName = "ToolTipForm";

        [BindWidget("text")]
        protected RichTextWidget mText = null;

        private Rect mAnchor;

        /// <summary>How the form lines up with its anchor: left edges, centres or right edges.</summary>
        public HorzAlign HorzAlign = HorzAlign.left;

        public ToolTipForm()
        {
            if (GetType() == typeof(ToolTipForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Clone()
        {
            return new ToolTipForm().Copy(this);
        }

        /// <summary>Shows the tooltip's text (when there is a text widget) beside theAnchor.</summary>
        public virtual void Show(ToolTipData theData, Rect theAnchor)
        {
            mAnchor = theAnchor;
            if (mText != null && theData != null)
            {
                mText.Context = theData.Context;
                mText.Text = theData.GetText();
                if (mText.Parent == this)
                {
                    Size size = mText.GetActualSize();
                    mText.Size = size;
                    Size = new Size(size.width + 2 * mText.X, size.height + 2 * mText.Y);
                }
            }
            Invalidate();
        }

        /// <summary>Below the anchor when it fits on the screen, else above it; kept inside the screen.</summary>
        public override void UpdateAnchorState()
        {
            Size screen = Manager.Singleton.ScaledSize;
            int x = mAnchor.X;
            if (HorzAlign == HorzAlign.center)
            {
                x = mAnchor.X + (mAnchor.Width - Width) / 2;
            }
            else if (HorzAlign == HorzAlign.right)
            {
                x = mAnchor.X + mAnchor.Width - Width;
            }
            int y = mAnchor.Y + mAnchor.Height;
            if (y + Height > screen.height)
            {
                y = mAnchor.Y - Height;
            }
            mRect.X = System.Math.Max(0, System.Math.Min(x, screen.width - Width));
            mRect.Y = System.Math.Max(0, System.Math.Min(y, screen.height - Height));
        }
    }
}
