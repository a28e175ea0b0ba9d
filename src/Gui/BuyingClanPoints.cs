/*
 * Variant of the crystal purchase dialog that shows the clan points gained instead of the unit
 * count, multiplying the chosen count by the item's value.
 */
#region

using Logic;
using Loot;
using SharedTypes;
using System;


#endregion

namespace Gui
{
    public class BuyingClanPoints : BuyingByCrystalForm
    {
        public const string TypeName = "BuyingClanPoints";

        public BuyingClanPoints()
        {
        }

        /// <summary>
        /// Overrides the stored layout name, so close always deactivates this form's own type.
        /// </summary>
        public override string GetTypeName()
        {
            return TypeName;
        }

        public static BuyingClanPoints show(ItemForCredits2 itemForCredits2, Action<BuyingByCrystalForm> action)
        {
            var buyingCP = Manager.Singleton.ActivateForm(TypeName, true) as BuyingClanPoints;
            if (buyingCP != null)
            {
                buyingCP._itemForCredits2 = itemForCredits2;
                buyingCP._init(1);
                buyingCP._actionResult = action;
                if (buyingCP._itemDesc != null)
                {
                    buyingCP._buyingCount.Format(buyingCP.iCurrentValue * buyingCP._itemDesc.value);
                }
            }

            return buyingCP;
        }

        #region

        /// <summary>
        /// Keeps the points display after each drum change; for example, 3 units of an item with
        /// value 50 show 150.
        /// </summary>
        protected override void _updateValue(int iValue)
        {
            base._updateValue(iValue);
            if (_itemDesc != null)
            {
                _buyingCount.Format(iCurrentValue * _itemDesc.value);
            }
        }

        #endregion
    }
}
