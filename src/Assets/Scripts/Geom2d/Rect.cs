/*
 * Half-open integer rectangle stored as two corners, pt00 inclusive and pt11 exclusive, so Width
 * and Height are differences and a point on the right or bottom edge lies outside. Setting X, Y or
 * Position moves both corners together, while the Width, Height and Size setters move only pt11.
 * Intersect, Union, the indent operator and Parse build on Vector, Size and RectIndent, and an
 * explicit cast turns the result into a UnityEngine.Rect.
 */
using System;
using System.Globalization;

namespace Geom2d
{
    /// <summary>Integer rectangle from corner pt00 (inclusive) to corner pt11 (exclusive).</summary>
    public struct Rect
    {
        /// <summary>
        /// Zero-size rectangle at the origin; IsEmpty is true for it, as for any rectangle with
        /// non-positive width or height.
        /// </summary>
        public static readonly Rect Empty = new Rect(0, 0, 0, 0);

        public Vector pt00;
        public Vector pt11;

        public Rect(int x, int y, int width, int height)
        {
            pt00 = new Vector(x, y);
            pt11 = new Vector(x + width, y + height);
        }

        public Rect(Vector pt00, Vector pt11)
        {
            this.pt00 = pt00;
            this.pt11 = pt11;
        }

        public Rect(Rect other)
        {
            pt00 = other.pt00;
            pt11 = other.pt11;
        }

        public int X
        {
            get { return pt00.x; }
            // Shifts pt11 by the same amount so the width is kept: with X 10 and width 5, setting
            // X to 20 gives pt11.x 25.
            set { pt11.x += value - pt00.x; pt00.x = value; }
        }

        public int Y
        {
            get { return pt00.y; }
            set { pt11.y += value - pt00.y; pt00.y = value; }
        }

        public int Width
        {
            get { return pt11.x - pt00.x; }
            // Only pt11 moves; a negative width is stored as given and makes the rectangle empty.
            set { pt11.x = pt00.x + value; }
        }

        public int Height
        {
            get { return pt11.y - pt00.y; }
            set { pt11.y = pt00.y + value; }
        }

        public Vector Position
        {
            get { return pt00; }
            set { pt11 += value - pt00; pt00 = value; }
        }

        public Size Size
        {
            get { return new Size(Width, Height); }
            set { pt11 = new Vector(pt00.x + value.width, pt00.y + value.height); }
        }

        public Vector Pt00
        {
            get { return pt00; }
        }

        public Vector Pt01
        {
            get { return new Vector(pt00.x, pt11.y); }
        }

        public Vector Pt10
        {
            get { return new Vector(pt11.x, pt00.y); }
        }

        public Vector Pt11
        {
            get { return pt11; }
        }

        public Vector Center
        {
            // Integer division truncates toward zero: corners 0 and 5 give 2, and -5 and 0 give
            // -2.
            get { return new Vector((pt00.x + pt11.x) / 2, (pt00.y + pt11.y) / 2); }
        }

        public bool IsEmpty
        {
            // The <= makes zero-width, zero-height and inverted rectangles all count as empty.
            get { return pt11.x <= pt00.x || pt11.y <= pt00.y; }
        }

        public void Set(int x, int y, int width, int height)
        {
            pt00 = new Vector(x, y);
            pt11 = new Vector(x + width, y + height);
        }

        public void Offset(Vector delta)
        {
            pt00 += delta;
            pt11 += delta;
        }

        public bool Contains(Rect other)
        {
            // Compares corners only, so an empty rectangle whose corners lie inside counts as
            // contained.
            return other.pt00.x >= pt00.x && other.pt00.y >= pt00.y && other.pt11.x <= pt11.x && other.pt11.y <= pt11.y;
        }

        public bool Contains10(Vector p)
        {
            // Right and bottom edges are exclusive: a rectangle at x 0 with width 10 contains x 9
            // but not x 10.
            return p.x >= pt00.x && p.y >= pt00.y && p.x < pt11.x && p.y < pt11.y;
        }

        public Rect Intersect(Rect other)
        {
            Vector a = new Vector(Math.Max(pt00.x, other.pt00.x), Math.Max(pt00.y, other.pt00.y));
            Vector b = new Vector(Math.Min(pt11.x, other.pt11.x), Math.Min(pt11.y, other.pt11.y));
            // When the rectangles do not overlap, pt11 is clamped up to pt00, which gives an empty
            // rectangle with zero width or height instead of a negative one.
            return new Rect(a, new Vector(Math.Max(a.x, b.x), Math.Max(a.y, b.y)));
        }

        public void Union(Rect other)
        {
            // Empty rectangles are ignored, and an empty receiver takes the other's corners, so a
            // union that starts from Empty is not stretched to the origin.
            if (other.IsEmpty)
            {
                return;
            }
            if (IsEmpty)
            {
                this = other;
                return;
            }
            pt00 = new Vector(Math.Min(pt00.x, other.pt00.x), Math.Min(pt00.y, other.pt00.y));
            pt11 = new Vector(Math.Max(pt11.x, other.pt11.x), Math.Max(pt11.y, other.pt11.y));
        }

        public static Rect Parse(string s)
        {
            // Commas, spaces and tabs all separate and repeated separators merge, so "1, 2, 3, 4"
            // parses. Any count other than four throws FormatException, and int.Parse throws on a
            // bad number.
            string[] parts = (s ?? string.Empty).Split(new[] { ',', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 4)
            {
                throw new FormatException("Rect expects \"x,y,w,h\": '" + s + "'");
            }
            int[] v = Array.ConvertAll(parts, p => int.Parse(p, CultureInfo.InvariantCulture));
            return new Rect(v[0], v[1], v[2], v[3]);
        }

        public static Rect operator -(Rect r, RectIndent indent)
        {
            // Moves pt00 in by left and top and pt11 in by right and bottom; insets larger than
            // the size give an empty rectangle.
            return new Rect(new Vector(r.pt00.x + indent.left, r.pt00.y + indent.top), new Vector(r.pt11.x - indent.right, r.pt11.y - indent.bottom));
        }

        public static explicit operator UnityEngine.Rect(Rect r)
        {
            return new UnityEngine.Rect(r.X, r.Y, r.Width, r.Height);
        }

        public static bool operator ==(Rect a, Rect b)
        {
            return a.pt00 == b.pt00 && a.pt11 == b.pt11;
        }

        public static bool operator !=(Rect a, Rect b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Rect && this == (Rect)obj;
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR means swapping the two corners usually changes the
            // hash.
            return pt00.GetHashCode() * 397 ^ pt11.GetHashCode();
        }

        public override string ToString()
        {
            // Written in the x,y,w,h order that Parse reads.
            return X + "," + Y + "," + Width + "," + Height;
        }
    }
}
