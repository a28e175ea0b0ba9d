using System;
using System.Collections.Generic;
using System.Reflection;

namespace Common
{
    /// <summary>
    /// The reflection that AttributeBindings and WidgetBindings share: the fields and properties of a type (its own and
    /// inherited ones, public or not) gathered under the names their bind attribute gives, once per type, and the
    /// typed access to such a member.
    /// </summary>
    internal static class BoundMembers
    {
        /// <summary>The members of theType by bound name (the most derived first), from theCache or collected into it.</summary>
        public static Dictionary<string, List<MemberInfo>> Get(Dictionary<Type, Dictionary<string, List<MemberInfo>>> theCache,
            Type theType, Func<MemberInfo, IEnumerable<string>> theNamesOf)
        {
            lock (theCache)
            {
                Dictionary<string, List<MemberInfo>> members;
                if (!theCache.TryGetValue(theType, out members))
                {
                    members = Collect(theType, theNamesOf);
                    theCache.Add(theType, members);
                }
                return members;
            }
        }

        private static Dictionary<string, List<MemberInfo>> Collect(Type theType, Func<MemberInfo, IEnumerable<string>> theNamesOf)
        {
            var members = new Dictionary<string, List<MemberInfo>>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = theType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    Add(members, theNamesOf(field), field);
                }
                foreach (PropertyInfo property in type.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length == 0)
                    {
                        Add(members, theNamesOf(property), property);
                    }
                }
            }
            return members;
        }

        private static void Add(Dictionary<string, List<MemberInfo>> theMembers, IEnumerable<string> theNames, MemberInfo theMember)
        {
            foreach (string name in theNames)
            {
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                List<MemberInfo> list;
                if (!theMembers.TryGetValue(name, out list))
                {
                    list = new List<MemberInfo>(1);
                    theMembers.Add(name, list);
                }
                // An overridden property marked again in the subclass is set once, through the most derived declaration.
                if (!list.Exists(m => m == theMember || (theMember is PropertyInfo && m is PropertyInfo && m.Name == theMember.Name)))
                {
                    list.Add(theMember);
                }
            }
        }

        public static Type TypeOf(MemberInfo theMember)
        {
            FieldInfo field = theMember as FieldInfo;
            return field != null ? field.FieldType : ((PropertyInfo)theMember).PropertyType;
        }

        /// <summary>Sets the member of theOwner; false for a property without a setter.</summary>
        public static bool SetValue(MemberInfo theMember, object theOwner, object theValue)
        {
            FieldInfo field = theMember as FieldInfo;
            if (field != null)
            {
                field.SetValue(theOwner, theValue);
                return true;
            }
            MethodInfo setter = ((PropertyInfo)theMember).GetSetMethod(true);
            if (setter == null)
            {
                return false;
            }
            setter.Invoke(theOwner, new object[] { theValue });
            return true;
        }
    }
}
