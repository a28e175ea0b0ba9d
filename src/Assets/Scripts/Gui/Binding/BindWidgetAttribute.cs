using System;

namespace Gui
{
    /// <summary>
    /// Marks a field or property that receives the child widget of that name when the owner's layout is bound:
    /// [BindWidget("ok_button")]. The further names are alternative names of the same widget
    /// (decompiled files write them as new string[0]). See WidgetBindings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class BindWidgetAttribute : Attribute
    {
        private readonly string _name;
        private readonly string[] _alternativeNames;

        public BindWidgetAttribute(string name, params string[] alternativeNames)
        {
            _name = name;
            _alternativeNames = alternativeNames ?? new string[0];
        }

        /// Name of the widget in the layout.
        public string Name
        {
            get { return _name; }
        }

        /// Other names under which the same widget may appear in a layout.
        public string[] AlternativeNames
        {
            get { return _alternativeNames; }
        }
    }
}
