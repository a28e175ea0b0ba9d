/*
 * Converts geometry and colour values to and from their XML attribute strings. Rect and Size go to
 * their Geom2d Parse methods. Vector, RectIndent and Vector2 split on Separators and then run a
 * count check and invariant-culture parsing through ToInts and ToFloats. ToColor tries a colour
 * name, then a component list, then hex digits. ToString(Color) writes 8-digit hex with alpha
 * first and ToString(Vector2) a comma list, both forms that ToColor and ToVector2 read back.
 */
using System;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// String forms of the geometry and colour values written in XML attributes, both ways:
    /// Rect "x,y,w,h", Size "w,h", Vector "x,y", RectIndent "left,top,right,bottom" (or one value for all sides),
    /// Color "AARRGGBB" / "RRGGBB" hex (as in ToColor("AA333333")), "r,g,b[,a]" or a Unity colour name.
    /// A malformed string throws FormatException, as Geom2d.Rect.Parse does.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Empty entries are dropped when splitting, so "1, 2" and "1;2" both give two parts.
        /// </summary>
        private static readonly char[] Separators = { ',', ' ', '\t', ';' };

        //-----------------------------------------------------------------------
        public static Geom2d.Rect ToRect(string theValue)
        {
            return Geom2d.Rect.Parse(theValue);
        }

        //-----------------------------------------------------------------------
        public static Geom2d.Size ToSize(string theValue)
        {
            return Geom2d.Size.Parse(theValue);
        }

        //-----------------------------------------------------------------------
        public static Geom2d.Vector ToVector(string theValue)
        {
            // Exactly two integers: "3,4" gives (3,4); "3" or "3.5,4" throws FormatException.
            int[] v = ToInts(theValue, "Vector expects \"x,y\"", 2);
            return new Geom2d.Vector(v[0], v[1]);
        }

        //-----------------------------------------------------------------------
        public static Geom2d.RectIndent ToRectIndent(string theValue)
        {
            // Either one value or four: "5" gives 5 on every side, while two or three values
            // throw.
            int[] v = ToInts(theValue, "RectIndent expects \"left,top,right,bottom\"", 1, 4);
            if (v.Length == 1)
            {
                return new Geom2d.RectIndent(v[0], v[0], v[0], v[0]);
            }
            return new Geom2d.RectIndent(v[0], v[1], v[2], v[3]);
        }

        //-----------------------------------------------------------------------
        public static UnityEngine.Vector2 ToVector2(string theValue)
        {
            float[] v = ToFloats(theValue, "Vector2 expects \"x,y\"", 2);
            return new UnityEngine.Vector2(v[0], v[1]);
        }

        //-----------------------------------------------------------------------
        public static UnityEngine.Color ToColor(string theValue)
        {
            // Null is read as empty, which matches no form and ends in the FormatException below.
            string s = (theValue ?? string.Empty).Trim();
            // Names are tested first, ignoring case, and both "gray" and "grey" are accepted.
            switch (s.ToLowerInvariant())
            {
                case "white": return UnityEngine.Color.white;
                case "black": return UnityEngine.Color.black;
                case "red": return UnityEngine.Color.red;
                case "green": return UnityEngine.Color.green;
                case "blue": return UnityEngine.Color.blue;
                case "yellow": return UnityEngine.Color.yellow;
                case "gray": return UnityEngine.Color.gray;
                case "grey": return UnityEngine.Color.grey;
                case "clear": return UnityEngine.Color.clear;
            }
            // Hex digits never include a separator, so any separator marks the component-list
            // form.
            if (s.IndexOfAny(Separators) >= 0)
            {
                // "r,g,b[,a]": 0..1 when written with a decimal point, otherwise bytes 0..255
                float[] c = ToFloats(s, "Color expects \"r,g,b[,a]\"", 3, 4);
                // A decimal point anywhere switches all components to 0..1. "255,128,0" is divided
                // by 255, while "1,0.5,0" is used as it is.
                float scale = s.IndexOf('.') >= 0 ? 1f : 255f;
                // Without alpha, a = scale, so a / scale is 1 and the colour is opaque.
                float a = c.Length == 4 ? c[3] : scale;
                return new UnityEngine.Color(c[0] / scale, c[1] / scale, c[2] / scale, a / scale);
            }
            if (s.StartsWith("#"))
            {
                s = s.Substring(1);
            }
            else if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                s = s.Substring(2);
            }
            uint argb;
            // After the prefix is removed, only 6 or 8 hex digits are accepted. The message quotes
            // the original string, prefix included.
            if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                throw new FormatException("Color expects \"AARRGGBB\" or \"RRGGBB\": '" + theValue + "'");
            }
            if (s.Length == 6)
            {
                // Six digits get alpha FF, so "FF8000" becomes 0xFFFF8000, an opaque orange.
                argb |= 0xFF000000;
            }
            // Each shift is cut to its low byte by the cast, and Color32 converts to Color by
            // dividing by 255, so alpha 0x80 gives about 0.502.
            return new UnityEngine.Color32((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24));
        }

        //-----------------------------------------------------------------------
        public static string ToString(Geom2d.Rect theValue)
        {
            return theValue.ToString();
        }

        //-----------------------------------------------------------------------
        public static string ToString(Geom2d.Size theValue)
        {
            return theValue.ToString();
        }

        //-----------------------------------------------------------------------
        public static string ToString(Geom2d.Vector theValue)
        {
            return theValue.ToString();
        }

        //-----------------------------------------------------------------------
        public static string ToString(Geom2d.RectIndent theValue)
        {
            return theValue.ToString();
        }

        //-----------------------------------------------------------------------
        public static string ToString(UnityEngine.Vector2 theValue)
        {
            // Comma-joined with no space in invariant culture; ToVector2 reads this back because
            // ',' is a separator.
            return theValue.x.ToString(CultureInfo.InvariantCulture) + "," + theValue.y.ToString(CultureInfo.InvariantCulture);
        }

        //-----------------------------------------------------------------------
        /// "AARRGGBB", the form ToColor reads.
        public static string ToString(UnityEngine.Color theValue)
        {
            // Alpha comes first, matching the 8-digit layout of ToColor; opaque red gives
            // "FFFF0000".
            return ToHexByte(theValue.a) + ToHexByte(theValue.r) + ToHexByte(theValue.g) + ToHexByte(theValue.b);
        }

        //-----------------------------------------------------------------------
        private static string ToHexByte(float theComponent)
        {
            // Clamping turns values above 1 into FF and negative values into 00. Math.Round rounds
            // halves to even, so 0.5 * 255 = 127.5 gives 128, written "80" in two upper-case hex
            // digits.
            return ((int)Math.Round(Math.Max(0f, Math.Min(1f, theComponent)) * 255f)).ToString("X2");
        }

        //-----------------------------------------------------------------------
        private static string[] Split(string theValue)
        {
            // Null or blank input gives zero parts, which then fails the count check.
            return (theValue ?? string.Empty).Split(Separators, StringSplitOptions.RemoveEmptyEntries);
        }

        //-----------------------------------------------------------------------
        private static int[] ToInts(string theValue, string theExpected, params int[] theCounts)
        {
            string[] parts = Split(theValue);
            // The count check runs before any parsing, so a wrong count is reported with the
            // expected form and the raw string.
            if (Array.IndexOf(theCounts, parts.Length) < 0)
            {
                throw new FormatException(theExpected + ": '" + theValue + "'");
            }
            // A non-integer part throws FormatException, and a value past int range throws
            // OverflowException.
            return Array.ConvertAll(parts, p => int.Parse(p, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        //-----------------------------------------------------------------------
        private static float[] ToFloats(string theValue, string theExpected, params int[] theCounts)
        {
            string[] parts = Split(theValue);
            if (Array.IndexOf(theCounts, parts.Length) < 0)
            {
                throw new FormatException(theExpected + ": '" + theValue + "'");
            }
            // NumberStyles.Float allows a sign, a decimal point and an exponent such as "1e-3",
            // but no thousands separators.
            return Array.ConvertAll(parts, p => float.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture));
        }
    }
}
