using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Logger;

namespace Gui
{
    /// <summary>
    /// The [BindWidget("name", alternativeNames...)] fields and properties of a widget type (its own and inherited
    /// ones, public or not). CustomWidget.BindWidgets walks the loaded layout and, for each child whose name is
    /// wanted (Contains), calls Bind, which stores the child in every member bound to that name when the child's
    /// type fits the member's type (otherwise it logs an error and leaves the member alone). Reset clears them.
    /// The reflection of each type is done once and kept in a static cache.
    /// </summary>
    public class WidgetBindings
    {
        private static readonly Logger _Log = Logger.get(typeof(WidgetBindings));

        /// Per type: widget name -> bound members, the most derived first.
        private static readonly Dictionary<Type, Dictionary<string, List<MemberInfo>>> sTypeBindings =
            new Dictionary<Type, Dictionary<string, List<MemberInfo>>>();

        private readonly Type _type;
        private readonly Dictionary<string, List<MemberInfo>> _members;

        //-----------------------------------------------------------------------
        public WidgetBindings(Type theType)
        {
            _type = theType;
            _members = GetTypeBindings(theType);
        }

        //-----------------------------------------------------------------------
        /// Does the type have a member bound to a widget of this name?
        public bool Contains(string theName)
        {
            return !string.IsNullOrEmpty(theName) && _members.ContainsKey(theName);
        }

        //-----------------------------------------------------------------------
        /// Stores theWidget in the members of theOwner bound to theName.
        public void Bind(string theName, Widget theOwner, Widget theWidget)
        {
            List<MemberInfo> members;
            if (string.IsNullOrEmpty(theName) || !_members.TryGetValue(theName, out members))
            {
                _Log.Error("{0}: no member is bound to the widget '{1}'", _type.Name, theName);
                return;
            }
            foreach (MemberInfo member in members)
            {
                Type memberType = GetMemberType(member);
                if (theWidget != null && !memberType.IsInstanceOfType(theWidget))
                {
                    _Log.Error("{0}: widget '{1}' is a {2}, it can't be bound to {3} {4}", _type.Name, theName, theWidget.GetType().Name, memberType.Name, member.Name);
                    continue;
                }
                if (!SetMemberValue(member, theOwner, theWidget))
                {
                    _Log.Error("{0}: widget '{1}' is bound to the property {2}, which has no setter", _type.Name, theName, member.Name);
                }
            }
        }

        //-----------------------------------------------------------------------
        /// Clears every bound member of theOwner.
        public void Reset(Widget theOwner)
        {
            foreach (List<MemberInfo> members in _members.Values)
            {
                foreach (MemberInfo member in members)
                {
                    SetMemberValue(member, theOwner, null);
                }
            }
        }

        //-----------------------------------------------------------------------
        private static Dictionary<string, List<MemberInfo>> GetTypeBindings(Type theType)
        {
            lock (sTypeBindings)
            {
                Dictionary<string, List<MemberInfo>> members;
                if (!sTypeBindings.TryGetValue(theType, out members))
                {
                    members = CollectMembers(theType);
                    sTypeBindings.Add(theType, members);
                }
                return members;
            }
        }

        //-----------------------------------------------------------------------
        private static Dictionary<string, List<MemberInfo>> CollectMembers(Type theType)
        {
            var members = new Dictionary<string, List<MemberInfo>>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = theType; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    AddMember(members, field);
                }
                foreach (PropertyInfo property in type.GetProperties(flags))
                {
                    if (property.GetIndexParameters().Length == 0)
                    {
                        AddMember(members, property);
                    }
                }
            }
            return members;
        }

        //-----------------------------------------------------------------------
        private static void AddMember(Dictionary<string, List<MemberInfo>> theMembers, MemberInfo theMember)
        {
            var attribute = (BindWidgetAttribute)Attribute.GetCustomAttribute(theMember, typeof(BindWidgetAttribute), false);
            if (attribute == null)
            {
                return;
            }
            AddMember(theMembers, attribute.Name, theMember);
            foreach (string name in attribute.AlternativeNames)
            {
                AddMember(theMembers, name, theMember);
            }
        }

        //-----------------------------------------------------------------------
        private static void AddMember(Dictionary<string, List<MemberInfo>> theMembers, string theName, MemberInfo theMember)
        {
            if (string.IsNullOrEmpty(theName))
            {
                return;
            }
            List<MemberInfo> list;
            if (!theMembers.TryGetValue(theName, out list))
            {
                list = new List<MemberInfo>(1);
                theMembers.Add(theName, list);
            }
            // An overridden property marked again in the subclass is set once, through the most derived declaration.
            if (list.Exists(m => m == theMember || (theMember is PropertyInfo && m is PropertyInfo && m.Name == theMember.Name)))
            {
                return;
            }
            list.Add(theMember);
        }

        //-----------------------------------------------------------------------
        private static Type GetMemberType(MemberInfo theMember)
        {
            FieldInfo field = theMember as FieldInfo;
            return field != null ? field.FieldType : ((PropertyInfo)theMember).PropertyType;
        }

        //-----------------------------------------------------------------------
        private static bool SetMemberValue(MemberInfo theMember, Widget theOwner, Widget theValue)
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
