using System.Collections.Generic;
using Common;
using Geom2d;
using Graphics;
using Color = UnityEngine.Color;
using Font = Graphics.Font;

namespace Gui
{
	/// <summary>
	/// A widget that shows a text: a text id (TextId), a text id or format with arguments (Format), or a text
	/// (Text). The text is expanded by TextManager.ParseAndFormat, its context parameters resolved by the
	/// widget's Context and then by its form (Form.OnContextParam), laid out by FormattedText inside the widget's
	/// rect less TextIndent, and drawn after the widget's images: each text run as a geometry of its own
	/// (BatchedRender.SetText), inline images in the widget's image sequence.
	/// Base of ButtonWidget, ListItemWidget, SlotWidget, AbilityWidget.
	/// </summary>
	public class RichTextWidget : AnchorWidget
	{
		public new const string TypeName = "richtext";

		protected FormattedText mText = new FormattedText();
		protected string mFontId = string.Empty;
		protected string mTextId = string.Empty;
		protected string mRawText = string.Empty;
		protected object[] mArgs;
		protected ContextKeyResolver mContext;
		protected RectIndent mTextIndent = RectIndent.Empty;
		protected Color mTextOverlayColor = Color.white;
		protected bool mTextInvalid = true;

		/// The text runs placed in world space by the last state update, and the geometries that draw them.
		private List<FormattedText.Run> mRuns = new List<FormattedText.Run>();
		private List<int> mTextGeometryIds = new List<int>();
		private bool mTextGeometryDirty = true;

		public RichTextWidget()
			: base()
		{
			if (GetType() == typeof(RichTextWidget))
			{
				Reset();
			}
		}

		//=======================================================================
		/// The text id (or format) shown; setting it drops the arguments of Format.
		[BindAttribute("text")]
		public string TextId
		{
			get { return mTextId; }
			set
			{
				mTextId = value ?? string.Empty;
				mRawText = string.Empty;
				mArgs = null;
				InvalidateText();
			}
		}

		/// Same as "text": the layouts name the text id either way.
		[BindAttribute("text_id")]
		private string TextIdAttribute
		{
			get { return TextId; }
			set { TextId = value; }
		}

		/// The text as set; when the widget shows a text id (TextId, Format), that text expanded (with its
		/// display markup). Setting it shows that text (its references and context parameters are still expanded).
		public string Text
		{
			get
			{
				if (mTextId.Length == 0 && mArgs == null)
				{
					return mRawText;
				}
				_UpdateText();
				return mText.ToString();
			}
			set
			{
				mTextId = string.Empty;
				mRawText = value ?? string.Empty;
				mArgs = null;
				InvalidateText();
			}
		}

		/// Gives the arguments of the widget's text ("{0}", "{1}"... of its TextId: TextId = "LF_Message_UserInfo",
		/// then Format(userName)). A widget without a text id shows the first argument as its text id (or format),
		/// with the arguments numbered over the whole list: Format("MT_Error") shows the text MT_Error,
		/// Format("UCInstrContent_CostCrystal", price) the text with "{1}" = price, Format(count) the count; a text
		/// that uses "{0}" (never its own id) takes the arguments after the id from "{0}" ("PMS_TimeMin", minutes).
		public void Format(params object[] theList)
		{
			mArgs = theList ?? new object[0];
			mRawText = string.Empty;
			InvalidateText();
		}

		/// Resolves the context parameters ("%name%") of the text before the form does.
		public ContextKeyResolver Context
		{
			get { return mContext; }
			set
			{
				mContext = value;
				InvalidateText();
			}
		}

		[BindAttribute("font")]
		public string FontId
		{
			get { return mFontId; }
			set
			{
				mFontId = value ?? string.Empty;
				mText.DefaultFont = ResourceManager.Singleton.GetFont(mFontId);
				InvalidateText();
			}
		}

		public Font Font
		{
			get { return mText.DefaultFont; }
			set
			{
				mText.DefaultFont = value;
				InvalidateText();
			}
		}

		[BindAttribute("color")]
		public Color TextColor
		{
			get { return mText.DefaultColor; }
			set
			{
				if (mText.DefaultColor != value)
				{
					mText.DefaultColor = value;
					InvalidateText();
				}
			}
		}

		/// Multiplies the text's colours (a fading text sets its alpha).
		public Color TextOverlayColor
		{
			get { return mTextOverlayColor; }
			set
			{
				if (mTextOverlayColor != value)
				{
					mTextOverlayColor = value;
					mTextGeometryDirty = true;
				}
			}
		}

		[BindAttribute("horz_align")]
		public HorzAlign TextHorzAlign
		{
			get { return mText.HAlign; }
			set
			{
				if (mText.HAlign != value)
				{
					mText.HAlign = value;
					Invalidate();
				}
			}
		}

		[BindAttribute("vert_align")]
		public VertAlign TextVertAlign
		{
			get { return mText.VAlign; }
			set
			{
				if (mText.VAlign != value)
				{
					mText.VAlign = value;
					Invalidate();
				}
			}
		}

		/// Room kept between the widget's rect and its text.
		[BindAttribute("indent")]
		public RectIndent TextIndent
		{
			get { return mTextIndent; }
			set
			{
				if (mTextIndent != value)
				{
					mTextIndent = value;
					Invalidate();
				}
			}
		}

		[BindAttribute("line_spacing")]
		public int LineSpacing
		{
			get { return mText.DefaultLineSpacing; }
			set
			{
				if (mText.DefaultLineSpacing != value)
				{
					mText.DefaultLineSpacing = value;
					Invalidate();
				}
			}
		}

		/// Whether the text wraps at the widget's width (less the indent).
		[BindAttribute("word_wrap")]
		public bool WordWrap
		{
			get { return mText.WordWrap; }
			set
			{
				if (mText.WordWrap != value)
				{
					mText.WordWrap = value;
					Invalidate();
				}
			}
		}

		//=======================================================================
		/// Expands the text again (its id, arguments, context) at the next state update.
		public void InvalidateText()
		{
			mTextInvalid = true;
			Invalidate();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			RichTextWidget widget = theWidget as RichTextWidget;
			if (widget != null)
			{
				mText.Clone(widget.mText);
				mFontId = widget.mFontId;
				mTextId = widget.mTextId;
				mRawText = widget.mRawText;
				mArgs = widget.mArgs;
				mContext = widget.mContext;
				mTextIndent = widget.mTextIndent;
				mTextOverlayColor = widget.mTextOverlayColor;
				InvalidateText();
			}
			return this;
		}

		public override Widget Clone()
		{
			return new RichTextWidget().Copy(this);
		}

		public override void Reset()
		{
			base.Reset();
			mFontId = string.Empty;
			mTextId = string.Empty;
			mRawText = string.Empty;
			mArgs = null;
			mContext = null;
			mText.Clear();
			mText.DefaultFont = ResourceManager.Singleton.GetFont(mFontId);
			mText.DefaultColor = Color.white;
			mText.HAlign = HorzAlign.left;
			mText.VAlign = VertAlign.top;
			mText.DefaultLineSpacing = 0;
			mText.WordWrap = true;
			mTextIndent = RectIndent.Empty;
			mTextOverlayColor = Color.white;
			InvalidateText();
		}

		/// The size of the text wrapped at the widget's width, with the indent.
		public override Size GetActualSize()
		{
			return GetActualSize(Width);
		}

		/// The size of the text wrapped at the given width of the widget, with the indent.
		public Size GetActualSize(int theWidth)
		{
			_UpdateText();
			int saved = mText.Width;
			mText.Width = System.Math.Max(0, theWidth - mTextIndent.left - mTextIndent.right);
			Size size = mText.GetTextSize();
			mText.Width = saved;
			return new Size(size.width + mTextIndent.left + mTextIndent.right,
			                size.height + mTextIndent.top + mTextIndent.bottom);
		}

		/// The size of the text alone, wrapped at the widget's width less the indent.
		public Size GetTextSize()
		{
			_UpdateText();
			mText.Width = System.Math.Max(0, Width - mTextIndent.left - mTextIndent.right);
			return mText.GetTextSize();
		}

		//=======================================================================
		public override void OnUpdateState()
		{
			base.OnUpdateState();
			_UpdateText();
		}

		public override void OnUpdateSequence()
		{
			base.OnUpdateSequence();
			// laid out here, after the state updates of the subclasses (a pressed button moves its TextIndent)
			Rect area = WorldRect - mTextIndent;
			mText.Width = System.Math.Max(0, area.Width);
			mRuns = mText.Arrange(area);
			mTextGeometryDirty = true;
			if (FormattedText.DrawTextArea)
			{
				Size size = mText.GetTextSize();
				Sequencer.PushFill(mSequence, _TextBounds(area, size), new Color(1f, 0f, 1f, 0.25f));
			}
			foreach (FormattedText.Run run in mRuns)
			{
				if (run.IsImage && run.Image.IsValid)
				{
					Sequencer.PushImage(mSequence, run.Rect, run.Image, run.Image.GetFrameRect(0));
				}
			}
		}

		public override void OnGrayingChanged(bool bNewGraying)
		{
			base.OnGrayingChanged(bNewGraying);
			mTextGeometryDirty = true;
		}

		/// Places the text geometries after the widget's own (images) geometry.
		public override int OnDraw(int nPreviousGeometry)
		{
			int previous = base.OnDraw(nPreviousGeometry);
			if (!mInRenderQueue || !mWorldVisible || mWorldClippingRect.IsEmpty)
			{
				_FreeTextGeometry();
				return previous;
			}
			if (mTextGeometryDirty)
			{
				_UpdateTextGeometry();
			}
			for (int i = 0; i < mTextGeometryIds.Count; ++i)
			{
				BatchedRender.Instance.PlaceAfter(mTextGeometryIds[i], previous);
				previous = mTextGeometryIds[i];
			}
			return previous;
		}

		public override void FreeGeometry()
		{
			_FreeTextGeometry();
			base.FreeGeometry();
		}

		//=======================================================================
		/// Expands the text if it was invalidated.
		private void _UpdateText()
		{
			if (!mTextInvalid)
			{
				return;
			}
			mTextInvalid = false;
			string text;
			if (mTextId.Length > 0)
			{
				text = TextManager.Singleton.ParseAndFormat(mTextId, _ResolveContext, mArgs ?? new object[0]);
			}
			else if (mArgs != null)
			{
				string format = mArgs.Length > 0 && mArgs[0] != null
					? System.Convert.ToString(mArgs[0], System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
				object[] args = mArgs;
				if (mArgs.Length > 1 && TextManager.Singleton.GetText(format).Contains("{0}"))
				{
					args = new object[mArgs.Length - 1];
					System.Array.Copy(mArgs, 1, args, 0, args.Length);
				}
				text = TextManager.Singleton.ParseAndFormat(format, _ResolveContext, args);
			}
			else
			{
				text = mRawText.Length > 0 ? TextManager.Singleton.ParseAndFormat(mRawText, _ResolveContext) : string.Empty;
			}
			mText.SetText(text);
			mTextGeometryDirty = true;
		}

		/// The widget's own context first, then its form's.
		private void _ResolveContext(string theName, ref string theValue, ref bool theResult)
		{
			if (mContext != null)
			{
				mContext(theName, ref theValue, ref theResult);
			}
			if (!theResult && form != null)
			{
				form.OnContextParam(theName, ref theValue, ref theResult);
			}
		}

		/// One geometry a text run, the text clipped out where the run is outside the clipping rect.
		private void _UpdateTextGeometry()
		{
			mTextGeometryDirty = false;
			int count = 0;
			foreach (FormattedText.Run run in mRuns)
			{
				if (!run.IsImage)
				{
					++count;
				}
			}
			while (mTextGeometryIds.Count < count)
			{
				mTextGeometryIds.Add(BatchedRender.Instance.RequestGeometryId(
					GetTypeName() + ":" + Name + "-text" + mTextGeometryIds.Count + "-" + GetHashCode()));
			}
			while (mTextGeometryIds.Count > count)
			{
				BatchedRender.Instance.FreeGeometryId(mTextGeometryIds[mTextGeometryIds.Count - 1]);
				mTextGeometryIds.RemoveAt(mTextGeometryIds.Count - 1);
			}

			Rect clip = _ClippingRect();
			int index = 0;
			foreach (FormattedText.Run run in mRuns)
			{
				if (run.IsImage)
				{
					continue;
				}
				int id = mTextGeometryIds[index++];
				if (clip.Intersect(run.Rect).IsEmpty)
				{
					BatchedRender.Instance.SetEmpty(id);
				}
				else
				{
					BatchedRender.Instance.SetText(id, run.Text, run.Rect, mText.DefaultFont, _RunColor(run.Color));
				}
			}
		}

		private void _FreeTextGeometry()
		{
			for (int i = 0; i < mTextGeometryIds.Count; ++i)
			{
				BatchedRender.Instance.FreeGeometryId(mTextGeometryIds[i]);
			}
			mTextGeometryIds.Clear();
			mTextGeometryDirty = true;
		}

		/// The rect that clips the widget's drawing: its own when it clips, else its nearest clipping parent's.
		private Rect _ClippingRect()
		{
			Widget clipping = this;
			while (clipping != null && !clipping.Clip)
			{
				clipping = clipping.Parent;
			}
			return clipping != null ? clipping.WorldClippingRect : WorldRect;
		}

		private Color _RunColor(Color theColor)
		{
			Color color = theColor * mTextOverlayColor;
			if (Grayed)
			{
				color = new Color(color.r * 0.5f, color.g * 0.5f, color.b * 0.5f, color.a);
			}
			return color;
		}

		private Rect _TextBounds(Rect theArea, Size theSize)
		{
			int x = theArea.X;
			int y = theArea.Y;
			switch (mText.HAlign)
			{
				case HorzAlign.center: x += (theArea.Width - theSize.width) / 2; break;
				case HorzAlign.right: x += theArea.Width - theSize.width; break;
			}
			switch (mText.VAlign)
			{
				case VertAlign.center: y += (theArea.Height - theSize.height) / 2; break;
				case VertAlign.bottom: y += theArea.Height - theSize.height; break;
			}
			return new Rect(x, y, theSize.width, theSize.height);
		}
	}
}
