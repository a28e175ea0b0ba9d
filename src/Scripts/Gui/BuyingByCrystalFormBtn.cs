/*
 * Custom widget that binds an end-price image and end-price rich text from its layout by name, and
 * exposes a button listener method that reacts only to click events.
 */
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Gui
{
    public class BuyingByCrystalFormBtn : CustomWidget
    {
        public const string TypeName = "BuyingByCrystalFormBtn";
        private static Common.Logger.Logger _Log = Common.Logger.Logger.@get(typeof(RunebookWidget));
       
        
        /// <summary>
        /// Fields start null; each BindWidget attribute names the child whose reference the field
        /// is meant to hold.
        /// </summary>
        [BindWidget("endPriceImage")]
        protected ImageWidget _endPriceImage = null;

        [BindWidget("endPrice")]
        protected RichTextWidget _endPrice = null;
        
        public BuyingByCrystalFormBtn()
        {
            // Reset runs only when this exact type is constructed.
            if (GetType() == typeof(BuyingByCrystalFormBtn))
            {
                Reset();
            }
        }
        public override string GetTypeName()
        {
            return TypeName;
        }

        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
               
            }
        }
    }

}
