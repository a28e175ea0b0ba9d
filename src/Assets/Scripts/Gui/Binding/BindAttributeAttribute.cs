using System;

namespace Gui
{
    /// <summary>
    /// The same attribute as Common.BindAttributeAttribute under the Gui namespace ([BindAttribute("x")] in Gui
    /// widgets, [Gui.BindAttribute("x")]); AttributeBindings finds both.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class BindAttributeAttribute : Common.BindAttributeAttribute
    {
        public BindAttributeAttribute(string name)
            : base(name)
        {
        }
    }
}
