using System.Collections.Generic;

namespace Graphics
{
    /// <summary>
    /// A font as the text layout measures it. Nothing is rasterized (the engine stand-in draws text by
    /// GUI.Label), so the metrics are simple and deterministic: the size in pixels is the number at the end
    /// of the font id ("fonts/arial_16" is 16 pixels, DefaultSize when there is none); a narrow character
    /// (Latin, Cyrillic, digits, punctuation, space) advances by half the size rounded up, a wide one
    /// (CJK, kana, hangul, full-width forms) by the whole size, a tab by four spaces, a control character by 0.
    /// </summary>
    public class Font
    {
        public const int DefaultSize = 14;
        public const int TabSpaces = 4;

        protected readonly string mId;
        protected readonly int mSize;
        protected readonly Dictionary<char, Glyph> mGlyphs = new Dictionary<char, Glyph>();

        public Font(string theId) : this(theId, SizeFromId(theId))
        {
        }

        public Font(string theId, int theSize)
        {
            mId = theId ?? string.Empty;
            mSize = theSize > 0 ? theSize : DefaultSize;
        }

        public string Id { get { return mId; } }
        /// <summary>The em size in pixels (the height of a glyph).</summary>
        public int Size { get { return mSize; } }
        public int Height { get { return mSize; } }
        /// <summary>The distance between the baselines of two lines: the size and a quarter of it.</summary>
        public int LineHeight { get { return mSize + (mSize + 3) / 4; } }
        /// <summary>The distance from the top of a line to the baseline.</summary>
        public int Ascent { get { return mSize - mSize / 5; } }

        public Glyph GetGlyph(char theChar)
        {
            Glyph aGlyph;
            if (!mGlyphs.TryGetValue(theChar, out aGlyph))
            {
                aGlyph = new Glyph(theChar, CharWidth(theChar), mSize);
                mGlyphs.Add(theChar, aGlyph);
            }
            return aGlyph;
        }

        /// <summary>The width in pixels of a one-line text.</summary>
        public int GetTextWidth(string theText)
        {
            if (string.IsNullOrEmpty(theText)) return 0;
            int aWidth = 0;
            for (int i = 0; i < theText.Length; ++i)
                aWidth += GetGlyph(theText[i]).Width;
            return aWidth;
        }

        /// <summary>The size in pixels of a text, a line per '\n'.</summary>
        public Geom2d.Size GetTextSize(string theText)
        {
            if (string.IsNullOrEmpty(theText)) return Geom2d.Size.Empty;
            string[] aLines = theText.Replace("\r", string.Empty).Split('\n');
            int aWidth = 0;
            foreach (string aLine in aLines)
                aWidth = System.Math.Max(aWidth, GetTextWidth(aLine));
            return new Geom2d.Size(aWidth, aLines.Length * LineHeight);
        }

        protected int CharWidth(char theChar)
        {
            if (theChar == '\t') return TabSpaces * CharWidth(' ');
            if (char.IsControl(theChar) || theChar == '\u200B' || theChar == '\uFEFF') return 0;
            if (IsWide(theChar)) return mSize;
            return (mSize + 1) / 2;
        }

        protected static bool IsWide(char theChar)
        {
            return (theChar >= '\u1100' && theChar <= '\u115F')     // hangul jamo
                || (theChar >= '\u2E80' && theChar <= '\uA4CF')     // CJK, kana, bopomofo, yi
                || (theChar >= '\uAC00' && theChar <= '\uD7A3')     // hangul syllables
                || (theChar >= '\uF900' && theChar <= '\uFAFF')     // CJK compatibility
                || (theChar >= '\uFE30' && theChar <= '\uFE4F')     // CJK compatibility forms
                || (theChar >= '\uFF00' && theChar <= '\uFF60')     // full-width forms
                || (theChar >= '\uFFE0' && theChar <= '\uFFE6');
        }

        /// <summary>The number that ends the id ("fonts/arial_16" gives 16), else DefaultSize.</summary>
        public static int SizeFromId(string theId)
        {
            if (string.IsNullOrEmpty(theId)) return DefaultSize;
            int aEnd = theId.Length;
            int aStart = aEnd;
            while (aStart > 0 && char.IsDigit(theId[aStart - 1])) --aStart;
            int aSize;
            if (aStart == aEnd || aEnd - aStart > 3 || !int.TryParse(theId.Substring(aStart), out aSize) || aSize <= 0)
                return DefaultSize;
            return aSize;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}px)", mId, mSize);
        }
    }
}
