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
            _members = Common.BoundMembers.Get(sTypeBindings, theType, NamesOf);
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
                Type memberType = Common.BoundMembers.TypeOf(member);
                if (theWidget != null && !memberType.IsInstanceOfType(theWidget))
                {
                    _Log.Error("{0}: widget '{1}' is a {2}, it can't be bound to {3} {4}", _type.Name, theName, theWidget.GetType().Name, memberType.Name, member.Name);
                    continue;
                }
                if (!Common.BoundMembers.SetValue(member, theOwner, theWidget))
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
                    Common.BoundMembers.SetValue(member, theOwner, null);
                }
            }
        }

        //-----------------------------------------------------------------------
        private static IEnumerable<string> NamesOf(MemberInfo theMember)
        {
            var attribute = (BindWidgetAttribute)Attribute.GetCustomAttribute(theMember, typeof(BindWidgetAttribute), false);
            if (attribute == null)
            {
                yield break;
            }
            yield return attribute.Name;
            foreach (string name in attribute.AlternativeNames)
            {
                yield return name;
            }
        }
    }
}
