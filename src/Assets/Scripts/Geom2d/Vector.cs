/*
 * Integer 2D point or offset with value equality and the arithmetic that Rect and Size use.
 * Operations that involve floats or division return to whole pixels by rounding or truncating.
 */
using System;

namespace Geom2d
{
    /// <summary>Integer 2D point or offset in GUI pixels.</summary>
    public struct Vector
    {
        public static readonly Vector Empty = new Vector(0, 0);

        public int x;
        public int y;

        public Vector(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector(Size size)
        {
            x = size.width;
            y = size.height;
        }

        public int X
        {
            get { return x; }
            set { x = value; }
        }

        public int Y
        {
            get { return y; }
            set { y = value; }
        }

        public void Set(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public void Offset(Vector delta)
        {
            x += delta.x;
            y += delta.y;
        }

        public int Magnitude()
        {
            // Squares in double so large components cannot overflow int, then truncates: (3,4)
            // gives 5 and (1,1) gives 1.
            return (int)Math.Sqrt((double)x * x + (double)y * y);
        }

        public static int Scalar(Vector a, Vector b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static Vector Lerp(Vector from, Vector to, float t)
        {
            // Math.Round rounds halves to even, so going from 0 to 5 with t 0.5 gives 2, not 3. A
            // t outside 0..1 extrapolates.
            return new Vector(from.x + (int)Math.Round((to.x - from.x) * t), from.y + (int)Math.Round((to.y - from.y) * t));
        }

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.x + b.x, a.y + b.y);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.x - b.x, a.y - b.y);
        }

        public static Vector operator -(Vector v)
        {
            return new Vector(-v.x, -v.y);
        }

        public static Vector operator *(Vector v, int k)
        {
            return new Vector(v.x * k, v.y * k);
        }

        public static Vector operator *(Vector v, float k)
        {
            // Rounds halves to even like Lerp, so (3,5) times 0.5 gives (2,2).
            return new Vector((int)Math.Round(v.x * k), (int)Math.Round(v.y * k));
        }

        public static Vector operator /(Vector v, int k)
        {
            // Truncates toward zero, so (7,-7) / 2 gives (3,-3); a k of 0 throws
            // DivideByZeroException.
            return new Vector(v.x / k, v.y / k);
        }

        public static explicit operator UnityEngine.Vector2(Vector v)
        {
            return new UnityEngine.Vector2(v.x, v.y);
        }

        public static bool operator ==(Vector a, Vector b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector a, Vector b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector && this == (Vector)obj;
        }

        public override int GetHashCode()
        {
            return x * 397 ^ y;
        }

        public override string ToString()
        {
            return x + "," + y;
        }
    }
}
