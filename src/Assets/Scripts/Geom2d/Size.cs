/*
 * Integer width and height pair with value equality, text parsing and a conversion from Vector.
 * Unlike Rect.IsEmpty, its IsEmpty is true only when both sides are zero.
 */
using System;
using System.Globalization;

namespace Geom2d
{
    /// <summary>Integer width and height in GUI pixels.</summary>
    public struct Size
    {
        public static readonly Size Empty = new Size(0, 0);

        public int width;
        public int height;

        public Size(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public bool IsEmpty
        {
            // A size of 0 by 10 is not empty here, though a Rect of that size is.
            get { return width == 0 && height == 0; }
        }

        public static Size Parse(string s)
        {
            // Accepts commas, spaces or tabs between the two numbers, such as "640 480" or
            // "640,480"; any other count throws FormatException.
            string[] parts = (s ?? string.Empty).Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new FormatException("Size expects \"w,h\": '" + s + "'");
            }
            return new Size(int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        public static explicit operator Size(Vector v)
        {
            // Explicit because a point is reinterpreted as a size: x becomes the width and y the
            // height.
            return new Size(v.x, v.y);
        }

        public static bool operator ==(Size a, Size b)
        {
            return a.width == b.width && a.height == b.height;
        }

        public static bool operator !=(Size a, Size b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Size && this == (Size)obj;
        }

        public override int GetHashCode()
        {
            return width * 397 ^ height;
        }

        public override string ToString()
        {
            return width + "," + height;
        }
    }
}
