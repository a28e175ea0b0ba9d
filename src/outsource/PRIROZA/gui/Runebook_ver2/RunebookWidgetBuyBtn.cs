/*
 * Buy button widget that binds a price image and a price text by name and reports its own type
 * name; it has no further behavior.
 */
using Gui;
using Logic;
using UnityEngine;
using Loot;
using SharedTypes;
using AI;
using Common;
using Common.Logger;

namespace Gui
{
    public class RunebookWidgetBuyBtn : Gui.CustomWidget
    {
        public new const string TypeName = "RunebookWidgetBuyBtn";

        [BindWidget("endPriceImage")]
        protected ImageWidget _endPriceImage;

        [BindWidget("endPrice")]
        protected RichTextWidget _endPrice;

        static private Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(RunebookWidget));

        public RunebookWidgetBuyBtn()
        {
            // Reset runs only when the object is exactly this type.
            if (GetType() == typeof(RunebookWidgetBuyBtn))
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
