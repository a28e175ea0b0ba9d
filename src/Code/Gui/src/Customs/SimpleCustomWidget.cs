/*
 * Plain CustomWidget built from an alias, adding only its own type name and a Reset call for the
 * exact type.
 */
using Gui;

using UnityEngine;

namespace Gui
{
    public class SimpleCustomWidget : CustomWidget
    {
        public const string TypeName = "simpleCustomWidget";

        public SimpleCustomWidget(string theAlias) : base(theAlias)
        {
            if ((object)this.GetType() == (object)typeof(SimpleCustomWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
    }
}
