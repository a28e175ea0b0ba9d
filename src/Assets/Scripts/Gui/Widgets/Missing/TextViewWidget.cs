using Common;
using Geom2d;
using Graphics;

namespace Gui
{
	/// <summary>
	/// A scrolling text view: its text (wrapped at its width) is shown by a RichTextWidget child as tall as
	/// the text, scrolled by the mouse wheel ("wheel_scroll_speed" per notch) or by the scroll bars of the
	/// form named by "vert_scroll_bar" and "horz_scroll_bar".
	/// </summary>
	public class TextViewWidget : AnchorWidget
	{
		public new const string TypeName = "textview";

		[BindAttribute("vert_scroll_bar")]
		protected string mVertScrollBarName = string.Empty;
		[BindAttribute("horz_scroll_bar")]
		protected string mHorzScrollBarName = string.Empty;
		/// Pixels scrolled per unit of the mouse wheel (a notch is 0.1).
		[BindAttribute("wheel_scroll_speed")]
		protected int mWheelScrollSpeed = 200;

		protected RichTextWidget mTextWidget = new RichTextWidget();
		protected ScrollBarWidget mVertScrollBar;
		protected ScrollBarWidget mHorzScrollBar;
		protected Vector mScroll = Vector.Empty;

		public TextViewWidget() : base()
		{
			if (GetType() == typeof(TextViewWidget))
			{
				Reset();
			}
			if (mTextWidget.Parent == null)
			{
				AddChild(mTextWidget);
			}
		}

		[BindAttribute("text")]
		public string TextId
		{
			get { return mTextWidget.TextId; }
			set { mTextWidget.TextId = value; Invalidate(); }
		}

		public string Text
		{
			get { return mTextWidget.Text; }
			set { mTextWidget.Text = value; Invalidate(); }
		}

		public void Format(string theFormat, params object[] theArgs)
		{
			mTextWidget.Format(theFormat, theArgs);
			Invalidate();
		}

		[BindAttribute("font")]
		public string FontId
		{
			get { return mTextWidget.FontId; }
			set { mTextWidget.FontId = value; }
		}

		[BindAttribute("text_indent")]
		public RectIndent TextIndent
		{
			get { return mTextWidget.TextIndent; }
			set { mTextWidget.TextIndent = value; }
		}

		/// The scroll offsets (x, y) into the text.
		public Vector ScrollPos
		{
			get { return mScroll; }
			set { SetScroll(value.x, value.y); }
		}

		public RichTextWidget TextWidget
		{
			get { return mTextWidget; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			TextViewWidget aWidget = theWidget as TextViewWidget;
			if (aWidget != null)
			{
				mVertScrollBarName = aWidget.mVertScrollBarName;
				mHorzScrollBarName = aWidget.mHorzScrollBarName;
				mWheelScrollSpeed = aWidget.mWheelScrollSpeed;
				// base.Copy rebuilt the children from the source: its text widget copy is ours
				RichTextWidget aText = FindWidget<RichTextWidget>(w => w.Parent == this);
				if (aText != null)
				{
					mTextWidget = aText;
				}
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mVertScrollBarName = string.Empty;
			mHorzScrollBarName = string.Empty;
			mWheelScrollSpeed = 200;
			mScroll = Vector.Empty;
			mTextWidget = new RichTextWidget();
			mTextWidget.Name = "text";
			mTextWidget.MouseVisible = false;
			mTextWidget.WordWrap = true;
			AddChild(mTextWidget);
		}

		public override Widget Clone()
		{
			return new TextViewWidget().Copy(this);
		}

		public override void OnAddedToForm()
		{
			base.OnAddedToForm();
			LinkScrollBars();
		}

		/// Finds the scroll bars named by the attributes in the form (they may come later in its layout).
		protected void LinkScrollBars()
		{
			if (form == null)
			{
				return;
			}
			if (mVertScrollBar == null && !string.IsNullOrEmpty(mVertScrollBarName))
			{
				mVertScrollBar = form.FindWidget(mVertScrollBarName) as ScrollBarWidget;
				if (mVertScrollBar != null)
				{
					mVertScrollBar.Listener += OnScrollBarEvent;
				}
			}
			if (mHorzScrollBar == null && !string.IsNullOrEmpty(mHorzScrollBarName))
			{
				mHorzScrollBar = form.FindWidget(mHorzScrollBarName) as ScrollBarWidget;
				if (mHorzScrollBar != null)
				{
					mHorzScrollBar.Listener += OnScrollBarEvent;
				}
			}
		}

		public override void OnRemovedFromForm()
		{
			base.OnRemovedFromForm();
			if (mVertScrollBar != null)
			{
				mVertScrollBar.Listener -= OnScrollBarEvent;
				mVertScrollBar = null;
			}
			if (mHorzScrollBar != null)
			{
				mHorzScrollBar.Listener -= OnScrollBarEvent;
				mHorzScrollBar = null;
			}
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			LinkScrollBars();
			// the text widget is as tall as the wrapped text (and as wide as the view, or the text when it
			// does not wrap)
			Size aSize = mTextWidget.GetActualSize(Width);
			int aWidth = mTextWidget.WordWrap ? Width : System.Math.Max(Width, aSize.width);
			mTextWidget.Size = new Size(aWidth, System.Math.Max(Height, aSize.height));
			if (mVertScrollBar != null)
			{
				mVertScrollBar.SetRange(0, MaxScroll().y);
			}
			if (mHorzScrollBar != null)
			{
				mHorzScrollBar.SetRange(0, MaxScroll().x);
			}
			SetScroll(mScroll.x, mScroll.y);
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			SetScroll(mScroll.x, mScroll.y - (int)(theValue * mWheelScrollSpeed));
		}

		protected Vector MaxScroll()
		{
			return new Vector(System.Math.Max(0, mTextWidget.Width - Width), System.Math.Max(0, mTextWidget.Height - Height));
		}

		protected void SetScroll(int theX, int theY)
		{
			Vector aMax = MaxScroll();
			mScroll = new Vector(System.Math.Max(0, System.Math.Min(theX, aMax.x)), System.Math.Max(0, System.Math.Min(theY, aMax.y)));
			Origin = new Vector(-mScroll.x, -mScroll.y);
			if (mVertScrollBar != null && mVertScrollBar.ScrollPos != mScroll.y)
			{
				mVertScrollBar.ScrollPos = mScroll.y;
			}
			if (mHorzScrollBar != null && mHorzScrollBar.ScrollPos != mScroll.x)
			{
				mHorzScrollBar.ScrollPos = mScroll.x;
			}
		}

		protected void OnScrollBarEvent(ScrollBarWidget theWidget, ScrollBarEvent theEvent, object theParam)
		{
			if (theEvent != ScrollBarEvent.Change)
			{
				return;
			}
			if (theWidget == mVertScrollBar && theWidget.ScrollPos != mScroll.y)
			{
				SetScroll(mScroll.x, theWidget.ScrollPos);
			}
			else if (theWidget == mHorzScrollBar && theWidget.ScrollPos != mScroll.x)
			{
				SetScroll(theWidget.ScrollPos, mScroll.y);
			}
		}
	}
}
