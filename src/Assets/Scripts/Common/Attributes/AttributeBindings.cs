/*
 * Links XML attribute names to the [BindAttribute] fields and properties of one type, parses
 * attribute strings into those members' types, and formats member values back into strings. The
 * constructor takes the type's name-to-members table from BoundMembers. That table is built once
 * through NamesOf and kept in the static cache, so every instance for the same type shares it.
 * Bind sends each member bound to a name through TryParse and then BoundMembers.SetValue, logging
 * and returning false on any failure. Get formats the first readable member with Format. TryParse
 * picks a path by member type, and Format writes the forms those paths read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// The [BindAttribute("xml_name")] fields and properties of a type (its own and inherited ones, public or not),
    /// set from the string values of XML attributes and read back as strings.
    /// Value forms: bool "true"/"false"/"1"/"0"; numbers in invariant culture; enums by member name, case-insensitive,
    /// "_" and "-" ignored ("in_out_sine" = InOutSine), or by number, flags joined with "|" or ",";
    /// Geom2d.Rect/Size/Vector/RectIndent, UnityEngine.Vector2 and UnityEngine.Color as Common.Convert reads them.
    /// The reflection of each type is done once and kept in a static cache.
    /// </summary>
    public class AttributeBindings
    {
        /// <summary>
        /// Used only by Bind, to report an unknown name, a value that does not parse or a property
        /// that cannot be set.
        /// </summary>
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(AttributeBindings));

        /// Per type: attribute name -> bound members, the most derived first.
        private static readonly Dictionary<Type, Dictionary<string, List<MemberInfo>>> sTypeBindings =
            new Dictionary<Type, Dictionary<string, List<MemberInfo>>>();

        /// <summary>
        /// Kept only so that log messages can name the owning type.
        /// </summary>
        private readonly Type _type;
        private readonly Dictionary<string, List<MemberInfo>> _members;

        //-----------------------------------------------------------------------
        public AttributeBindings(Type theType)
        {
            _type = theType;
            // The table comes from the shared static cache, so reflection runs once per type
            // however many instances are made.
            _members = BoundMembers.Get(sTypeBindings, theType, NamesOf);
        }

        //-----------------------------------------------------------------------
        /// Does the type have a member bound to this attribute name?
        public bool Contains(string theName)
        {
            // A null name gives false here instead of reaching the dictionary, where a null key
            // would throw.
            return theName != null && _members.ContainsKey(theName);
        }

        //-----------------------------------------------------------------------
        /// Parses theValue into each member bound to theName and sets it on theOwner.
        /// False (with an error logged) when the name is unknown or the value does not fit a member.
        public bool Bind(string theName, object theOwner, string theValue)
        {
            List<MemberInfo> members;
            // Same null check as in Contains; IAttributes calls Contains before Bind.
            if (theName == null || !_members.TryGetValue(theName, out members))
            {
                _Log.Error("{0}: no member is bound to the attribute '{1}'", _type.Name, theName);
                return false;
            }

            bool result = true;
            // Every member bound to the name is set, for example the same attribute name marked in
            // a base class and a subclass. One failing member does not stop the rest, but the
            // whole call returns false.
            foreach (MemberInfo member in members)
            {
                Type memberType = BoundMembers.TypeOf(member);
                object value;
                string error;
                // Parsing runs per member because members sharing one name may have different
                // types.
                if (!TryParse(memberType, theValue, out value, out error))
                {
                    _Log.Error("{0}: can't set attribute {1}=\"{2}\" to {3} {4}: {5}", _type.Name, theName, theValue, memberType.Name, member.Name, error);
                    result = false;
                    continue;
                }
                // SetValue returns false only for a property with no setter, public or private.
                if (!BoundMembers.SetValue(member, theOwner, value))
                {
                    _Log.Error("{0}: attribute '{1}' is bound to the property {2}, which has no setter", _type.Name, theName, member.Name);
                    result = false;
                }
            }
            return result;
        }

        //-----------------------------------------------------------------------
        /// Writes the string form of the member bound to theName into theValue.
        public bool Get(string theName, object theOwner, ref string theValue)
        {
            List<MemberInfo> members;
            if (theName == null || !_members.TryGetValue(theName, out members))
            {
                return false;
            }
            // Members are ordered most derived first, so the first readable one wins. A property
            // without a getter is skipped in favour of the next member.
            foreach (MemberInfo member in members)
            {
                FieldInfo field = member as FieldInfo;
                if (field != null)
                {
                    theValue = Format(field.GetValue(theOwner));
                    return true;
                }
                PropertyInfo property = (PropertyInfo)member;
                if (property.GetGetMethod(true) != null)
                {
                    theValue = Format(property.GetValue(theOwner, null));
                    return true;
                }
            }
            return false;
        }

        //-----------------------------------------------------------------------
        private static IEnumerable<string> NamesOf(MemberInfo theMember)
        {
            // The inherit argument is false, but Collect walks each base type itself with
            // DeclaredOnly, so attributes on base-class members are still found.
            var attribute = (BindAttributeAttribute)Attribute.GetCustomAttribute(theMember, typeof(BindAttributeAttribute), false);
            // An empty sequence leaves the member unbound; BoundMembers.Add also skips null or
            // empty names.
            return attribute == null ? new string[0] : new[] { attribute.Name };
        }

        //-----------------------------------------------------------------------
        /// Parses theValue into an object of theType.
        private static bool TryParse(Type theType, string theValue, out object theResult, out string theError)
        {
            theResult = null;
            theError = null;
            // Non-string parsers get an empty string for a null value. A string member gets
            // theValue itself, so null stays null.
            string value = theValue ?? string.Empty;
            try
            {
                if (theType == typeof(string))
                {
                    theResult = theValue;
                }
                else if (theType == typeof(bool))
                {
                    bool b;
                    if (!TryParseBool(value, out b))
                    {
                        theError = "a bool is \"true\", \"false\", \"1\" or \"0\"";
                        return false;
                    }
                    theResult = b;
                }
                else if (theType.IsEnum)
                {
                    // Enums are not primitive, so they need this branch of their own, which
                    // handles names and flag lists.
                    return TryParseEnum(theType, value, out theResult, out theError);
                }
                else if (theType.IsPrimitive || theType == typeof(decimal))
                {
                    // Invariant culture makes "1.5" read the same in any locale. An empty string
                    // throws FormatException, and "300" for a byte throws OverflowException; both
                    // are caught below.
                    theResult = System.Convert.ChangeType(value.Trim(), theType, CultureInfo.InvariantCulture);
                }
                else if (theType == typeof(Geom2d.Rect))
                {
                    // This Convert is Common.Convert, found before System.Convert inside namespace
                    // Common, which is why the primitive branch names System.Convert in full.
                    theResult = Convert.ToRect(value);
                }
                else if (theType == typeof(Geom2d.Size))
                {
                    theResult = Convert.ToSize(value);
                }
                else if (theType == typeof(Geom2d.Vector))
                {
                    theResult = Convert.ToVector(value);
                }
                else if (theType == typeof(Geom2d.RectIndent))
                {
                    theResult = Convert.ToRectIndent(value);
                }
                else if (theType == typeof(UnityEngine.Vector2))
                {
                    theResult = Convert.ToVector2(value);
                }
                else if (theType == typeof(UnityEngine.Color))
                {
                    theResult = Convert.ToColor(value);
                }
                else
                {
                    // Any other type, such as a class, struct or nullable, cannot be bound from a
                    // string.
                    theError = "values of type " + theType.FullName + " can't be read from a string";
                    return false;
                }
                return true;
            }
            catch (FormatException e)
            {
                // Only format and range errors become a false result; any other exception reaches
                // the caller of Bind.
                theError = e.Message;
            }
            catch (OverflowException e)
            {
                theError = e.Message;
            }
            return false;
        }

        //-----------------------------------------------------------------------
        private static bool TryParseBool(string theValue, out bool theResult)
        {
            string value = theValue.Trim();
            // bool.TryParse ignores case, so "True" and "TRUE" are accepted too.
            if (bool.TryParse(value, out theResult))
            {
                return true;
            }
            long number;
            if (long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                // Any integer is accepted, not only 1 and 0: "2" and "-1" both give true.
                theResult = number != 0;
                return true;
            }
            return false;
        }

        //-----------------------------------------------------------------------
        private static bool TryParseEnum(Type theType, string theValue, out object theResult, out string theError)
        {
            theResult = null;
            theError = null;
            string[] names = Enum.GetNames(theType);
            long bits = 0;
            // Empty entries are dropped, so "A||B" is read as two parts, while "" or "|" gives the
            // error below.
            string[] parts = theValue.Split(new[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                theError = "no " + theType.Name + " value given";
                return false;
            }
            foreach (string rawPart in parts)
            {
                string part = rawPart.Trim();
                long number;
                // A numeric part is ORed in as it is, so "8" gives the value 8 whether or not a
                // member has it.
                if (long.TryParse(part, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    bits |= number;
                    continue;
                }
                // An exact name ignoring case is tried first. If none matches, "in_out_sine"
                // normalizes to "inoutsine" and matches InOutSine.
                string name = Array.Find(names, n => string.Equals(n, part, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    string key = NormalizeEnumName(part);
                    name = Array.Find(names, n => NormalizeEnumName(n) == key);
                }
                if (name == null)
                {
                    theError = "'" + part + "' is not one of " + string.Join(", ", names);
                    return false;
                }
                // Each named member's value is ORed into bits: "Left|Top" with Left=1 and Top=4
                // gives 5.
                bits |= System.Convert.ToInt64(Enum.Parse(theType, name), CultureInfo.InvariantCulture);
            }
            // For a non-flags enum, several parts can still combine into a value that has no
            // member name.
            theResult = Enum.ToObject(theType, bits);
            return true;
        }

        //-----------------------------------------------------------------------
        private static string NormalizeEnumName(string theName)
        {
            // Case is folded as well, so the normalized comparison also ignores case.
            return theName.Replace("_", string.Empty).Replace("-", string.Empty).ToLowerInvariant();
        }

        //-----------------------------------------------------------------------
        /// The string form of a bound value, the one TryParse reads back.
        private static string Format(object theValue)
        {
            if (theValue == null)
            {
                // An unset member, a null string for instance, is written as an empty string.
                return string.Empty;
            }
            if (theValue is bool)
            {
                // Lower case is chosen here because bool.ToString gives "True"; TryParseBool reads
                // either.
                return (bool)theValue ? "true" : "false";
            }
            if (theValue is UnityEngine.Color)
            {
                // Written as "AARRGGBB" hex, the form Convert.ToColor reads.
                return Convert.ToString((UnityEngine.Color)theValue);
            }
            if (theValue is UnityEngine.Vector2)
            {
                return Convert.ToString((UnityEngine.Vector2)theValue);
            }
            IFormattable formattable = theValue as IFormattable;
            // Enums skip the invariant path and use ToString, which gives flags as "Left, Top";
            // TryParseEnum splits that on ',' and trims, so it reads back.
            if (formattable != null && !(theValue is Enum))
            {
                // Numbers are written in invariant culture, for example 1.5 as "1.5" and never
                // "1,5", matching TryParse.
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return theValue.ToString();
        }
    }
}
