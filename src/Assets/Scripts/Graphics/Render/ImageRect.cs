using UnityEngine;

namespace Graphics
{
    /// <summary>
    /// One textured (or, without a texture, filled) rectangle of a draw sequence: the screen rectangle Rect, the
    /// texture rectangle TexRect in texture pixels (top-left origin), the normalized texture coordinates of the
    /// corners pt00 and pt11 (set by NormalizeTexCoords, Unity's bottom-up v), and a tint color.
    /// </summary>
    public struct ImageRect
    {
        public static readonly ImageRect Empty = new ImageRect();

        public Texture Texture;
        public Texture TextureAChannel;
        public Geom2d.Rect Rect;
        public Geom2d.Rect TexRect;
        public ImageRectType Type;
        public Color color;
        /// <summary>A text laid out in Rect instead of an image (FormattedText.PushToSequence).</summary>
        public string Text;
        /// <summary>Normalized texture coordinates of the corner pt00 of Rect.</summary>
        public Vector2 uv00;
        /// <summary>Normalized texture coordinates of the corner pt11 of Rect.</summary>
        public Vector2 uv11;

        public ImageRect(Texture theTexture, Texture theTextureAChannel)
        {
            Texture = theTexture;
            TextureAChannel = theTextureAChannel;
            Rect = Geom2d.Rect.Empty;
            TexRect = Geom2d.Rect.Empty;
            Type = ImageRectType.Image;
            color = Color.white;
            uv00 = Vector2.zero;
            uv11 = Vector2.zero;
            Text = null;
        }

        public ImageRect(Texture theTexture) : this(theTexture, null)
        {
        }

        /// <summary>A rectangle filled with a color (no texture).</summary>
        public static ImageRect Fill(Geom2d.Rect theRect, Color theColor)
        {
            ImageRect aFill = new ImageRect(null, null);
            aFill.Rect = theRect;
            aFill.color = theColor;
            return aFill;
        }

        public Geom2d.Vector Position
        {
            get { return Rect.Position; }
            set { Rect.Position = value; }
        }

        public Geom2d.Size Size
        {
            get { return Rect.Size; }
            set { Rect.Size = value; }
        }

        public int Width
        {
            get { return Rect.Width; }
            set { Rect.Width = value; }
        }

        public int Height
        {
            get { return Rect.Height; }
            set { Rect.Height = value; }
        }

        public bool IsEmpty { get { return Rect.IsEmpty; } }
        public bool IsFill { get { return null == Texture && null == Text; } }

        /// <summary>Computes the normalized texture coordinates of the corners from TexRect and the texture size.</summary>
        public void NormalizeTexCoords()
        {
            if (null == Texture || Texture.width <= 0 || Texture.height <= 0)
            {
                uv00 = Vector2.zero;
                uv11 = Vector2.zero;
                return;
            }
            float aWidth = Texture.width;
            float aHeight = Texture.height;
            uv00 = new Vector2(TexRect.pt00.x / aWidth, 1f - TexRect.pt00.y / aHeight);
            uv11 = new Vector2(TexRect.pt11.x / aWidth, 1f - TexRect.pt11.y / aHeight);
        }

        public void Offset(Geom2d.Vector theDelta)
        {
            Rect.Offset(theDelta);
        }

        /// <summary>
        /// This rectangle cut to theClip: the screen rectangle is intersected, and the texture rectangle and the
        /// texture coordinates are cut in proportion, so that the part that stays shows the same texels.
        /// </summary>
        public ImageRect Intersect(Geom2d.Rect theClip)
        {
            ImageRect aResult = this;
            Geom2d.Rect aRect = Rect.Intersect(theClip);
            aResult.Rect = aRect;
            if (aRect == Rect)
                return aResult;
            if (aRect.IsEmpty || Rect.IsEmpty)
            {
                aResult.Rect = new Geom2d.Rect(aRect.pt00, aRect.pt00);
                aResult.TexRect = new Geom2d.Rect(TexRect.pt00, TexRect.pt00);
                aResult.uv11 = uv00;
                return aResult;
            }
            float aX0 = (float)(aRect.pt00.x - Rect.pt00.x) / Rect.Width;
            float aY0 = (float)(aRect.pt00.y - Rect.pt00.y) / Rect.Height;
            float aX1 = (float)(aRect.pt11.x - Rect.pt00.x) / Rect.Width;
            float aY1 = (float)(aRect.pt11.y - Rect.pt00.y) / Rect.Height;

            aResult.TexRect = new Geom2d.Rect(
                new Geom2d.Vector(Lerp(TexRect.pt00.x, TexRect.pt11.x, aX0), Lerp(TexRect.pt00.y, TexRect.pt11.y, aY0)),
                new Geom2d.Vector(Lerp(TexRect.pt00.x, TexRect.pt11.x, aX1), Lerp(TexRect.pt00.y, TexRect.pt11.y, aY1)));
            aResult.uv00 = new Vector2(uv00.x + (uv11.x - uv00.x) * aX0, uv00.y + (uv11.y - uv00.y) * aY0);
            aResult.uv11 = new Vector2(uv00.x + (uv11.x - uv00.x) * aX1, uv00.y + (uv11.y - uv00.y) * aY1);
            return aResult;
        }

        private static int Lerp(int theFrom, int theTo, float theT)
        {
            return theFrom + (int)System.Math.Round((theTo - theFrom) * theT);
        }

        /// <summary>The screen rectangle.</summary>
        public static explicit operator Geom2d.Rect(ImageRect theRect)
        {
            return theRect.Rect;
        }

        public static bool operator ==(ImageRect a, ImageRect b)
        {
            return a.Texture == b.Texture && a.TextureAChannel == b.TextureAChannel && a.Rect == b.Rect
                && a.TexRect == b.TexRect && a.Type == b.Type && a.color == b.color && a.uv00 == b.uv00 && a.uv11 == b.uv11
                && a.Text == b.Text;
        }

        public static bool operator !=(ImageRect a, ImageRect b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is ImageRect && this == (ImageRect)obj;
        }

        public override int GetHashCode()
        {
            return Rect.GetHashCode() * 397 ^ TexRect.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}] from [{2}]", null == Texture ? "fill " + color : Texture.name, Rect, TexRect);
        }
    }
}
