using UnityEngine;

namespace Graphics
{
    /// <summary>
    /// An image: a rectangle of a texture (the whole texture, or an element of an atlas), cut into
    /// Rows x Cols equal frames. Rect is in texture pixels, measured from the top-left corner.
    /// </summary>
    public class Image
    {
        protected Texture mTexture = null;
        protected Texture mTextureAChannel = null;
        protected Geom2d.Rect mRect = Geom2d.Rect.Empty;
        protected uint mRows = 1;
        protected uint mCols = 1;

        public Image()
        {
            if (GetType() == typeof(Image)) Reset();
        }

        /// <summary>The whole texture as one frame.</summary>
        public Image(Texture theTexture)
        {
            Reset();
            mTexture = theTexture;
            if (null != theTexture)
                mRect = new Geom2d.Rect(0, 0, theTexture.width, theTexture.height);
        }

        public Image(Image theImage)
        {
            Copy(theImage);
        }

        public Texture Texture { get { return mTexture; } set { mTexture = value; } }
        /// <summary>The separate alpha channel texture of an atlas saved without alpha (null when none).</summary>
        public Texture TextureAChannel { get { return mTextureAChannel; } set { mTextureAChannel = value; } }
        public Geom2d.Rect Rect { get { return mRect; } set { mRect = value; } }
        public uint Rows { get { return mRows; } set { mRows = value == 0 ? 1 : value; } }
        public uint Cols { get { return mCols; } set { mCols = value == 0 ? 1 : value; } }

        public bool IsValid { get { return null != mTexture; } }
        public int Width { get { return mRect.Width; } }
        public int Height { get { return mRect.Height; } }
        public Geom2d.Size Size { get { return mRect.Size; } }
        public uint FrameWidth { get { return (uint)mRect.Width / mCols; } }
        public uint FrameHeight { get { return (uint)mRect.Height / mRows; } }
        public uint FrameCount { get { return mRows * mCols; } }

        public void Reset()
        {
            mTexture = null;
            mTextureAChannel = null;
            mRect = Geom2d.Rect.Empty;
            mRows = 1;
            mCols = 1;
        }

        /// <summary>Copies theImage into this one; a null image resets this one (it becomes invalid).</summary>
        public Image Copy(Image theImage)
        {
            if (null == theImage)
            {
                Reset();
                return this;
            }
            mTexture = theImage.mTexture;
            mTextureAChannel = theImage.mTextureAChannel;
            mRect = theImage.mRect;
            mRows = theImage.mRows;
            mCols = theImage.mCols;
            return this;
        }

        public Image Clone()
        {
            return new Image(this);
        }

        public bool HasFrame(uint theFrame)
        {
            return IsValid && theFrame < FrameCount && FrameWidth > 0 && FrameHeight > 0;
        }

        public bool HasFrame(int theFrame)
        {
            return theFrame >= 0 && HasFrame((uint)theFrame);
        }

        /// <summary>The rectangle (texture pixels) of frame theFrame, counted by rows; Empty when there is no such frame.</summary>
        public Geom2d.Rect GetFrameRect(uint theFrame)
        {
            if (!HasFrame(theFrame))
                return Geom2d.Rect.Empty;
            int aWidth = (int)FrameWidth;
            int aHeight = (int)FrameHeight;
            int aRow = (int)(theFrame / mCols);
            int aCol = (int)(theFrame % mCols);
            return new Geom2d.Rect(mRect.X + aCol * aWidth, mRect.Y + aRow * aHeight, aWidth, aHeight);
        }

        public Geom2d.Rect GetFrameRect(int theFrame)
        {
            return theFrame < 0 ? Geom2d.Rect.Empty : GetFrameRect((uint)theFrame);
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}] {2}x{3}", null == mTexture ? "(none)" : mTexture.name, mRect, mCols, mRows);
        }
    }
}
