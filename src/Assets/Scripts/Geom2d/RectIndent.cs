/*
 * Four integer insets, one per side, that Rect's subtraction operator applies to shrink a
 * rectangle. Fields and properties read and write the same values, equality compares all four
 * sides, and ToString gives them in left,top,right,bottom order.
 */
namespace Geom2d
{
    /// <summary>Integer insets of the four sides of a rectangle.</summary>
    public struct RectIndent
    {
        public static readonly RectIndent Empty = new RectIndent(0, 0, 0, 0);

        public int left;
        public int top;
        public int right;
        public int bottom;

        public RectIndent(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        public bool IsEmpty
        {
            // Only all-zero insets count as empty; negative insets are not empty, and subtracting
            // them from a Rect grows it.
            get { return left == 0 && top == 0 && right == 0 && bottom == 0; }
        }

        public void Set(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public static bool operator ==(RectIndent a, RectIndent b)
        {
            return a.left == b.left && a.top == b.top && a.right == b.right && a.bottom == b.bottom;
        }

        public static bool operator !=(RectIndent a, RectIndent b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is RectIndent && this == (RectIndent)obj;
        }

        public override int GetHashCode()
        {
            // Folds in each side by multiplying by 397 and then XOR-ing, so the same values on
            // different sides usually hash differently.
            return ((left * 397 ^ top) * 397 ^ right) * 397 ^ bottom;
        }

        public override string ToString()
        {
            return left + "," + top + "," + right + "," + bottom;
        }
    }
}
