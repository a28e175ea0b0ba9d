using System.Collections.Generic;
using System.Text;
using Geom2d;
using Graphics;
using Color = UnityEngine.Color;
using Font = Graphics.Font;

namespace Gui
{
	/// <summary>
	/// A text with its display markup, laid out in lines with a font: measured (GetTextSize), aligned in a
	/// rectangle (Arrange) and broken into runs that a widget draws (text runs through BatchedRender.SetText,
	/// inline images through its image sequence, PushToSequence).
	///
	/// Markup (unless IgnoreFormat): "&lt;br&gt;" and "\n" break the line; "&lt;color=AARRGGBB|RRGGBB|name&gt;" ...
	/// "&lt;/color&gt;" colour a part; "&lt;image=textures/...&gt;" puts an image in the line. Any other "&lt;...&gt;" is text.
	/// </summary>
	public class FormattedText
	{
		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(FormattedText));

		/// Debugging aid (GuiSystem.DrawTextArea): also fill the area of each laid-out text.
		public static bool DrawTextArea = false;

		/// The colour in which the text area is filled when DrawTextArea is set.
		private static readonly Color TextAreaColor = new Color(1f, 0f, 1f, 0.25f);

		/// A piece of a line: a text in one colour, or an image. Rect is relative to the text's top left
		/// until Arrange places it.
		public struct Run
		{
			public string Text;
			public Color Color;
			public Image Image;
			public Rect Rect;

			public bool IsImage
			{
				get { return Image != null; }
			}
		}

		private struct Item
		{
			public string Text;
			public Color Color;
			public Image Image;
			public bool LineBreak;
		}

		private class Line
		{
			public List<Run> Runs = new List<Run>();
			public int Width;
			public int Height;
		}

		protected string mText = string.Empty;
		protected Font mDefaultFont;
		protected Color mDefaultColor = Color.white;
		protected HorzAlign mHAlign = HorzAlign.left;
		protected VertAlign mVAlign = VertAlign.top;
		protected int mDefaultLineSpacing;
		protected bool mWordWrap = true;
		protected int mWidth;
		protected bool mIgnoreFormat;

		private List<Item> mItems = new List<Item>();
		private List<Line> mLines = new List<Line>();
		private Size mTextSize = Size.Empty;
		private bool mParsed;
		private bool mLaidOut;

		public FormattedText()
		{
		}

		//=======================================================================
		/// The font of the text (of each glyph measured).
		public Font DefaultFont
		{
			get { return mDefaultFont; }
			set { mDefaultFont = value; mLaidOut = false; }
		}

		/// The colour of the text outside "&lt;color&gt;" parts.
		public Color DefaultColor
		{
			get { return mDefaultColor; }
			set { mDefaultColor = value; mParsed = false; mLaidOut = false; }
		}

		public HorzAlign HAlign
		{
			get { return mHAlign; }
			set { mHAlign = value; }
		}

		public VertAlign VAlign
		{
			get { return mVAlign; }
			set { mVAlign = value; }
		}

		/// Pixels added between lines.
		public int DefaultLineSpacing
		{
			get { return mDefaultLineSpacing; }
			set { mDefaultLineSpacing = value; mLaidOut = false; }
		}

		/// Whether lines longer than Width break at spaces.
		public bool WordWrap
		{
			get { return mWordWrap; }
			set { mWordWrap = value; mLaidOut = false; }
		}

		/// The width at which lines wrap; 0: no limit.
		public int Width
		{
			get { return mWidth; }
			set { if (mWidth != value) { mWidth = value; mLaidOut = false; } }
		}

		/// Take the markup as plain text (an edit box shows what is typed).
		public bool IgnoreFormat
		{
			get { return mIgnoreFormat; }
			set { mIgnoreFormat = value; mParsed = false; mLaidOut = false; }
		}

		/// The length of the text as set (with its markup).
		public int Length
		{
			get { return mText.Length; }
		}

		//=======================================================================
		/// Sets the text; false when it is the same text.
		public bool SetText(string theText)
		{
			theText = theText ?? string.Empty;
			if (theText == mText)
			{
				return false;
			}
			mText = theText;
			mParsed = false;
			mLaidOut = false;
			return true;
		}

		public void Clear()
		{
			SetText(string.Empty);
		}

		/// Takes the text and the settings of another formatted text.
		public void Clone(FormattedText theSource)
		{
			mText = theSource.mText;
			mDefaultFont = theSource.mDefaultFont;
			mDefaultColor = theSource.mDefaultColor;
			mHAlign = theSource.mHAlign;
			mVAlign = theSource.mVAlign;
			mDefaultLineSpacing = theSource.mDefaultLineSpacing;
			mWordWrap = theSource.mWordWrap;
			mWidth = theSource.mWidth;
			mIgnoreFormat = theSource.mIgnoreFormat;
			mParsed = false;
			mLaidOut = false;
		}

		/// The text as set, with its markup.
		public override string ToString()
		{
			return mText;
		}

		/// The size of the laid-out text (widest line, lines with their spacing).
		public Size GetTextSize()
		{
			_Layout();
			return mTextSize;
		}

		/// The runs of the text placed in the area by HAlign and VAlign (rects in the area's space).
		public List<Run> Arrange(Rect theArea)
		{
			_Layout();
			List<Run> result = new List<Run>();
			int y = theArea.Y;
			switch (mVAlign)
			{
				case VertAlign.center: y += (theArea.Height - mTextSize.height) / 2; break;
				case VertAlign.bottom: y += theArea.Height - mTextSize.height; break;
			}
			foreach (Line line in mLines)
			{
				int x = theArea.X;
				switch (mHAlign)
				{
					case HorzAlign.center: x += (theArea.Width - line.Width) / 2; break;
					case HorzAlign.right: x += theArea.Width - line.Width; break;
				}
				foreach (Run run in line.Runs)
				{
					Run placed = run;
					placed.Rect.Offset(new Vector(x, y));
					result.Add(placed);
				}
				y += line.Height + mDefaultLineSpacing;
			}
			return result;
		}

		/// Pushes what the text draws into the sequence: its runs of text and its inline images placed in the
		/// rectangle (the text's own rectangle, as GetTextSize gives), and its area when DrawTextArea is set.
		public void PushToSequence(List<ImageRect> theSequence, Rect theRect)
		{
			if (DrawTextArea)
			{
				Sequencer.PushFill(theSequence, theRect, TextAreaColor);
			}
			foreach (Run run in Arrange(theRect))
			{
				if (run.IsImage && run.Image.IsValid)
				{
					Sequencer.PushImage(theSequence, run.Rect, run.Image, run.Image.GetFrameRect(0));
				}
				else if (!run.IsImage && !string.IsNullOrEmpty(run.Text))
				{
					theSequence.Add(new ImageRect { Rect = run.Rect, Text = run.Text, color = run.Color });
				}
			}
		}

		//=======================================================================
		private int _GlyphWidth(char c)
		{
			return mDefaultFont == null ? 0 : mDefaultFont.GetGlyph(c).Width;
		}

		private int _TextWidth(string theText)
		{
			int width = 0;
			for (int i = 0; i < theText.Length; ++i)
			{
				width += _GlyphWidth(theText[i]);
			}
			return width;
		}

		private int _FontHeight()
		{
			return mDefaultFont == null ? 0 : mDefaultFont.LineHeight;
		}

		//-----------------------------------------------------------------------
		private void _Parse()
		{
			if (mParsed)
			{
				return;
			}
			mParsed = true;
			mItems.Clear();
			if (mIgnoreFormat)
			{
				_AddText(mText, mDefaultColor);
				return;
			}

			Stack<Color> colors = new Stack<Color>();
			Color color = mDefaultColor;
			StringBuilder text = new StringBuilder();
			int pos = 0;
			while (pos < mText.Length)
			{
				char c = mText[pos];
				if (c == '\r')
				{
					++pos;
					continue;
				}
				if (c == '\n')
				{
					_Flush(text, color);
					mItems.Add(new Item { LineBreak = true });
					++pos;
					continue;
				}
				int close = c == '<' ? mText.IndexOf('>', pos + 1) : -1;
				if (close < 0)
				{
					text.Append(c);
					++pos;
					continue;
				}
				string tag = mText.Substring(pos + 1, close - pos - 1).Trim();
				string lower = tag.ToLowerInvariant();
				if (lower == "br" || lower == "br/" || lower == "br /")
				{
					_Flush(text, color);
					mItems.Add(new Item { LineBreak = true });
				}
				else if (lower.StartsWith("color="))
				{
					Color tagColor;
					if (!_ParseColor(tag.Substring(6), out tagColor))
					{
						text.Append(mText, pos, close - pos + 1);
						pos = close + 1;
						continue;
					}
					_Flush(text, color);
					colors.Push(color);
					color = tagColor;
				}
				else if (lower == "/color")
				{
					_Flush(text, color);
					color = colors.Count > 0 ? colors.Pop() : mDefaultColor;
				}
				else if (lower.StartsWith("image="))
				{
					_Flush(text, color);
					string imageId = tag.Substring(6).Trim().Trim('"');
					Image image = ResourceManager.Singleton.GetImage(imageId);
					if (image != null && image.IsValid)
					{
						mItems.Add(new Item { Image = image });
					}
					else
					{
						_Log.Warn("Image '{0}' of a text is not found", imageId);
					}
				}
				else
				{
					// not markup: shown as written
					text.Append(mText, pos, close - pos + 1);
				}
				pos = close + 1;
			}
			_Flush(text, color);
		}

		private void _Flush(StringBuilder theText, Color theColor)
		{
			if (theText.Length > 0)
			{
				_AddText(theText.ToString(), theColor);
				theText.Length = 0;
			}
		}

		private void _AddText(string theText, Color theColor)
		{
			string[] lines = theText.Replace("\r", string.Empty).Split('\n');
			for (int i = 0; i < lines.Length; ++i)
			{
				if (i > 0)
				{
					mItems.Add(new Item { LineBreak = true });
				}
				if (lines[i].Length > 0)
				{
					mItems.Add(new Item { Text = lines[i], Color = theColor });
				}
			}
		}

		private static bool _ParseColor(string theValue, out Color theColor)
		{
			try
			{
				theColor = Common.Convert.ToColor(theValue.Trim().Trim('"'));
				return true;
			}
			catch (System.FormatException)
			{
				theColor = Color.white;
				return false;
			}
		}

		//-----------------------------------------------------------------------
		private void _Layout()
		{
			_Parse();
			if (mLaidOut)
			{
				return;
			}
			mLaidOut = true;
			mLines.Clear();

			int limit = mWordWrap && mWidth > 0 ? mWidth : int.MaxValue;
			Line line = _NewLine();
			foreach (Item item in mItems)
			{
				if (item.LineBreak)
				{
					line = _NewLine();
					continue;
				}
				if (item.Image != null)
				{
					Size size = item.Image.GetFrameRect(0).Size;
					if (line.Width > 0 && line.Width + size.width > limit)
					{
						line = _NewLine();
					}
					_AddRun(line, new Run { Image = item.Image, Color = item.Color }, size.width, size.height);
					continue;
				}

				// words stay whole; a line breaks before a word that would pass the limit
				string rest = item.Text;
				while (rest.Length > 0)
				{
					int fit = _FitLength(rest, limit - line.Width, line.Width == 0);
					if (fit == 0)
					{
						line = _NewLine();
						rest = rest.TrimStart(' ');
						continue;
					}
					string part = rest.Substring(0, fit);
					rest = rest.Substring(fit);
					if (rest.Length > 0)
					{
						part = part.TrimEnd(' ');
					}
					_AddRun(line, new Run { Text = part, Color = item.Color }, _TextWidth(part), _FontHeight());
					if (rest.Length > 0)
					{
						line = _NewLine();
						rest = rest.TrimStart(' ');
					}
				}
			}

			int width = 0;
			int height = 0;
			for (int i = 0; i < mLines.Count; ++i)
			{
				if (mLines[i].Height == 0)
				{
					mLines[i].Height = _FontHeight();
				}
				width = System.Math.Max(width, mLines[i].Width);
				height += mLines[i].Height + (i > 0 ? mDefaultLineSpacing : 0);
			}
			mTextSize = mText.Length == 0 ? Size.Empty : new Size(width, height);
		}

		private Line _NewLine()
		{
			Line line = new Line();
			mLines.Add(line);
			return line;
		}

		private static void _AddRun(Line theLine, Run theRun, int theWidth, int theHeight)
		{
			theRun.Rect = new Rect(theLine.Width, 0, theWidth, theHeight);
			theLine.Runs.Add(theRun);
			theLine.Width += theWidth;
			theLine.Height = System.Math.Max(theLine.Height, theHeight);
		}

		/// How many characters of the text go into the room left in the line: up to the last space that fits;
		/// on an empty line a word longer than the line goes whole (it overflows rather than breaks).
		private int _FitLength(string theText, int theRoom, bool theLineEmpty)
		{
			int width = 0;
			int lastSpace = -1;
			for (int i = 0; i < theText.Length; ++i)
			{
				width += _GlyphWidth(theText[i]);
				if (width > theRoom)
				{
					if (theText[i] == ' ')
					{
						return i;
					}
					if (lastSpace > 0)
					{
						return lastSpace + 1;
					}
					if (!theLineEmpty)
					{
						return 0;
					}
					int wordEnd = theText.IndexOf(' ', i);
					return wordEnd < 0 ? theText.Length : wordEnd;
				}
				if (theText[i] == ' ')
				{
					lastSpace = i;
				}
			}
			return theText.Length;
		}
	}
}
