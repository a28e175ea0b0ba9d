using System;

namespace Common
{
    /// <summary>
    /// Marks a field or property that takes the value of an XML attribute: [BindAttribute("rect")].
    /// The string value is parsed into the member's type by AttributeBindings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class BindAttributeAttribute : Attribute
    {
        private readonly string _name;

        public BindAttributeAttribute(string name)
        {
            _name = name;
        }

        /// Name of the XML attribute.
        public string Name
        {
            get { return _name; }
        }
    }
}
