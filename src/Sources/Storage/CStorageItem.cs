/*
 * Stores a name, a type tag and a boxed value, and converts the value when it is read. asInt64 and
 * asDouble do the core conversions, and the other as... methods and asT build on them. Strings are
 * parsed with the invariant culture, accepting a 0x hex prefix and a comma as the decimal mark.
 * SetValue retags and replaces the value in place, and Parent is kept in step by CStorageFolder's
 * add and remove methods.
 */
using System;
using System.Globalization;

namespace Storage
{
    /// <summary>
    /// Один элемент хранилища: именованное типизированное значение (строка, целое, вещественное...).
    /// Папки (CStorageFolder) и двоичные данные (CStorageBinary) - его наследники.
    /// </summary>
    public class CStorageItem
    {
        private object _value;

        public CStorageItem(string name, eStags tag, object value)
        {
            // A null name becomes empty, so name comparisons and serialization never see null.
            Name = name ?? string.Empty;
            Tag = tag;
            _value = value;
        }

        protected CStorageItem(string name, eStags tag)
            : this(name, tag, null)
        {
        }

        public string Name { get; set; }

        public eStags Tag { get; protected set; }

        public CStorageFolder Parent { get; internal set; }

        public object Value
        {
            get { return _value; }
        }

        public bool IsFolder
        {
            get { return Tag == eStags.eSTAG_FOLDER; }
        }

        public void SetValue(eStags tag, object value)
        {
            Tag = tag;
            _value = value;
        }

        public virtual string asString()
        {
            if (_value == null)
            {
                return string.Empty;
            }
            // Numbers are formatted with the invariant culture, so 1.5f gives "1.5" whatever the
            // system locale.
            IFormattable f = _value as IFormattable;
            return f != null ? f.ToString(null, CultureInfo.InvariantCulture) : _value.ToString();
        }

        public int asInt()
        {
            // The 64-bit result is cast down, so an out-of-range value keeps only its low 32 bits
            // unless overflow checking is on.
            return (int)asInt64();
        }

        public uint asUInt()
        {
            return (uint)asUInt64();
        }

        /// <summary>Целое значение; вещественные отбрасывают дробную часть, строки разбираются.</summary>
        public long asInt64()
        {
            // A ulong is handled first, because Convert.ToInt64 throws for values above
            // long.MaxValue. Here the bits are reinterpreted instead, so ulong.MaxValue gives -1.
            if (_value is ulong)
            {
                return unchecked((long)(ulong)_value);
            }
            if (_value is string || _value is float || _value is double)
            {
                // Strings and floating values go through asDouble, and the cast cuts off the
                // fraction toward zero: "3.9" gives 3, "-3.9" gives -3 and "0x10" gives 16.
                return (long)asDouble();
            }
            return _value == null ? 0L : Convert.ToInt64(_value, CultureInfo.InvariantCulture);
        }

        public ulong asUInt64()
        {
            if (_value is ulong)
            {
                // A ulong is returned unchanged, so values above long.MaxValue survive. Everything
                // else goes through asInt64 and is reinterpreted, so -1 gives ulong.MaxValue.
                return (ulong)_value;
            }
            return unchecked((ulong)asInt64());
        }

        public float asFloat()
        {
            return (float)asDouble();
        }

        public double asDouble()
        {
            if (_value is string)
            {
                return _parseDouble((string)_value);
            }
            return _value == null ? 0d : Convert.ToDouble(_value, CultureInfo.InvariantCulture);
        }

        public bool asBool()
        {
            string s = _value as string;
            if (s != null)
            {
                // Only "true", "false" (in any case, after trimming) and the empty string are read
                // as words. Other strings are parsed as numbers: "1" gives true, "0.0" gives
                // false, and "yes" throws FormatException.
                s = s.Trim();
                if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase) || s.Length == 0)
                {
                    return false;
                }
            }
            return asDouble() != 0d;
        }

        /// <summary>Значение, приведённое к типу T (число, строка, bool или перечисление).</summary>
        public T asT<T>()
        {
            Type type = typeof(T);
            object res;
            if (type == typeof(string))
            {
                res = asString();
            }
            else if (type == typeof(bool))
            {
                res = asBool();
            }
            else if (type.IsEnum)
            {
                // A string is parsed as an enum member ignoring case. Any other value goes through
                // asInt64 and Enum.ToObject, which accepts numbers that match no member.
                res = (_value is string) ? Enum.Parse(type, (string)_value, true) : Enum.ToObject(type, asInt64());
            }
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                // Floating types convert from the double, so a decimal gets only a double's
                // precision.
                res = Convert.ChangeType(asDouble(), type, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(ulong))
            {
                res = asUInt64();
            }
            else
            {
                // Remaining types convert from long. Convert.ChangeType throws OverflowException
                // when the value doesn't fit, for example 300 into byte.
                res = Convert.ChangeType(asInt64(), type, CultureInfo.InvariantCulture);
            }
            return (T)res;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}={2}", Tag, Name, asString());
        }

        private static double _parseDouble(string s)
        {
            // Surrounding whitespace is ignored, and an empty string reads as 0.
            s = s.Trim();
            if (s.Length == 0)
            {
                return 0d;
            }
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // The digits after 0x are parsed as an unsigned 64-bit number and converted to
                // double, so "0xFF" gives 255, but values above 2^53 lose precision.
                return (double)ulong.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            // Commas become points, so "1,5" reads as 1.5, while "1,000.5" becomes "1.000.5" and
            // fails to parse.
            return double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
