namespace Graphics
{
    /// <summary>The measure of one character of a Font, in pixels.</summary>
    public class Glyph
    {
        protected readonly char mChar;
        protected readonly int mWidth;
        protected readonly int mHeight;

        public Glyph(char theChar, int theWidth, int theHeight)
        {
            mChar = theChar;
            mWidth = theWidth;
            mHeight = theHeight;
        }

        public char Char { get { return mChar; } }
        /// <summary>The advance: how far the pen moves after the character.</summary>
        public int Width { get { return mWidth; } }
        public int Height { get { return mHeight; } }
    }
}
