/*
 * A check box that owns a RichTextWidget child as its label and passes its text settings (font,
 * text, alignment, colour, indent, spacing, wrap) straight through to it. Reset makes a new label
 * named "label" with MouseVisible off, and Copy points mLabel at the copied child of that name
 * once base.Copy has rebuilt the children. OnUpdateState lays the label beside the box image, and
 * GetActualSize adds the box to the label's measured size; both take the box width from the
 * image's first frame.
 */
using Common;
using Geom2d;
using Graphics;
using Color = UnityEngine.Color;

namespace Gui
{
	/// <summary>
	/// A check box with a label: the box image is placed by horz_align/vert_align, the text fills the rest of
	/// the rect (less text_indent). A click on the label toggles the box too.
	/// </summary>
	public class CheckboxExWidget : CheckboxWidget
	{
		public new const string TypeName = "checkboxex";

		protected RichTextWidget mLabel = new RichTextWidget();

		public CheckboxExWidget() : base()
		{
			if (GetType() == typeof(CheckboxExWidget))
			{
				Reset();
			}
			// For an exact CheckboxExWidget, Reset has already added its own label. Otherwise the
			// label from the field initializer is attached here, and the parent check stops it
			// from being added twice.
			if (mLabel.Parent == null)
			{
				AddChild(mLabel);
			}
		}

		[BindAttribute("font")]
		public string FontId
		{
			get { return mLabel.FontId; }
			set { mLabel.FontId = value; }
		}

		/// The text id shown as the label.
		[BindAttribute("text")]
		public string TextId
		{
			get { return mLabel.TextId; }
			set { mLabel.TextId = value; }
		}

		/// The label text.
		public string Text
		{
			get { return mLabel.Text; }
			set { mLabel.Text = value; }
		}

		public void Format(string theFormat, params object[] theArgs)
		{
			mLabel.Format(theFormat, theArgs);
		}

		[BindAttribute("text_horz_align")]
		public HorzAlign TextHorzAlign
		{
			get { return mLabel.TextHorzAlign; }
			set { mLabel.TextHorzAlign = value; }
		}

		[BindAttribute("text_vert_align")]
		public VertAlign TextVertAlign
		{
			get { return mLabel.TextVertAlign; }
			set { mLabel.TextVertAlign = value; }
		}

		[BindAttribute("text_color")]
		public Color TextColor
		{
			get { return mLabel.TextColor; }
			set { mLabel.TextColor = value; }
		}

		[BindAttribute("text_indent")]
		public RectIndent TextIndent
		{
			get { return mLabel.TextIndent; }
			set { mLabel.TextIndent = value; }
		}

		[BindAttribute("line_spacing")]
		public int LineSpacing
		{
			get { return mLabel.LineSpacing; }
			set { mLabel.LineSpacing = value; }
		}

		[BindAttribute("wordwrap")]
		public bool WordWrap
		{
			get { return mLabel.WordWrap; }
			set { mLabel.WordWrap = value; }
		}

		public RichTextWidget Label
		{
			get { return mLabel; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			CheckboxExWidget aWidget = theWidget as CheckboxExWidget;
			base.Copy(theWidget);
			// base.Copy rebuilt the children from the source: take the copy of its label as ours
			if (aWidget != null)
			{
				RelinkLabel();
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mLabel = new RichTextWidget();
			mLabel.Name = "label";
			mLabel.MouseVisible = false;
			mLabel.TextHorzAlign = HorzAlign.left;
			mLabel.TextVertAlign = VertAlign.center;
			AddChild(mLabel);
		}

		public override Widget Clone()
		{
			return new CheckboxExWidget().Copy(this);
		}

		public override Size GetActualSize()
		{
			// The label is measured at the width left beside the box, clamped at 0. Example: Width
			// 120 and a 20x20 box frame measure the label at width 100; a label of 80x14 then
			// gives 100x20.
			Size aSize = mLabel.GetActualSize(System.Math.Max(0, Width - BoxWidth()));
			if (mImage.IsValid)
			{
				Rect aBox = mImage.GetFrameRect(0);
				aSize.width += aBox.Width;
				aSize.height = System.Math.Max(aSize.height, aBox.Height);
			}
			return aSize;
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();

			// the label takes the rect beside the box
			int aBox = BoxWidth();
			// With left alignment the label starts right after the box. With center it covers the
			// whole rect, box included. Any other alignment keeps it at x 0 and leaves the box's
			// width free on the right. Example: Width 100, box 16: left gives (16, 0, 84, Height);
			// right gives (0, 0, 84, Height).
			Rect aRect = new Rect(0, 0, System.Math.Max(0, Width - aBox), Height);
			if (mHorzAlign == HorzAlign.left)
			{
				aRect.X = aBox;
			}
			else if (mHorzAlign == HorzAlign.center)
			{
				aRect = LocalRect;
			}
			mLabel.Rect = aRect;
		}

		private int BoxWidth()
		{
			// Without a valid image the box counts as 0 wide, so the label gets the full width.
			return mImage.IsValid ? mImage.GetFrameRect(0).Width : 0;
		}

		private void RelinkLabel()
		{
			// Takes the first child that is a RichTextWidget named "label"; if none matches,
			// mLabel is left as it was.
			for (System.Collections.Generic.LinkedListNode<Widget> it = FirstChild; it != null; it = it.Next)
			{
				RichTextWidget aLabel = it.Value as RichTextWidget;
				if (aLabel != null && aLabel.Name == "label")
				{
					mLabel = aLabel;
					return;
				}
			}
		}
	}
}
