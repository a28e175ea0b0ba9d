/*
 * Fills the content of a unit button with a title and a centered price next to a currency icon,
 * for buy, unlock or resurrect. initShopItem stores the item, the optional resurrect item, the
 * count, the lock state and the action type, then lays out the widgets. setEnable changes Enabled
 * and lays out again once data exists. Both return before layout when there is no shop item or the
 * count is zero.
 */
using System;
using UnityEngine;
using Logic;
using SharedTypes;
using Geom2d;


namespace Gui
{
    public class ArmyUnitInfoBuyButtonContentWidget : CustomWidget
    {
		//***************************************
		//    : Public interface.
		//***************************************
		public const String TypeName = "ArmyUnitInfoBuyButtonContentWidget";

		
		public ItemForCredits2					shopItem = null;
		public ItemForCredits2					resurrectItem = null;
		public uint								count = 0;
		
		[BindWidget("titleDesc")]
		protected RichTextWidget				_titleDescWidget = null;
		[BindWidget("itemCost_actual")]
		protected RichTextWidget				_itemCostWidget_actual = null;
		[BindWidget("currencyImage_actual")]
		protected ImageWidget					_currencyImageWidget_actual = null;

		private bool _isLocked = false;
		private StoreUnitWidget.ActionType _currentActionType = StoreUnitWidget.ActionType.Buy;

        //***************************************
        //    : Constructors.
        //***************************************

        public ArmyUnitInfoBuyButtonContentWidget()
        {
            if (GetType() == typeof(ArmyUnitInfoBuyButtonContentWidget))
            {
                Reset();
            }
        }
		
		public override string GetTypeName()
		{
            return TypeName;
		}
		
		/// <param name="shopItem">!=null.</param>
		/// <param name="count">!=0.</param>
		internal void initShopItem(SharedTypes.ItemForCredits2 shopItem, SharedTypes.ItemForCredits2 resurrectItem, uint count, bool isLocked, StoreUnitWidget.ActionType actionType)
		{
			// On a rejected call all previously stored values are kept.
			if (shopItem == null || count == 0)
			{
				return ;
			}
			
			this.resurrectItem = resurrectItem;
			
			_isLocked = isLocked;
			_currentActionType = actionType;
			
			this.shopItem = shopItem;
			
			this.count = count;
			
			_updateWidgets();
		}
		
		private void _updateWidgets()
		{
			// Locked takes priority over the action type when choosing the title key.
			_titleDescWidget.TextId = _isLocked ? "AM_ButtonUnitUnlock" : _currentActionType == StoreUnitWidget.ActionType.Resurrect ? "AM_ButtonResurrectBuy" : "AM_ButtonUnitBuy";
			_itemCostWidget_actual.Width = this.Width;
			// The product is computed in ulong; for example, a count of 3 at a price of 50 shows
			// 150.
			ulong actualPrice = count * (ulong)shopItem.actualPrice;
			// Resurrect shows the resurrect item's price without multiplying by count. Without
			// that item the price shows 0 and the button is disabled.
			if(_currentActionType == StoreUnitWidget.ActionType.Resurrect)
			{
				if(resurrectItem != null)
				{
					actualPrice = (ulong)resurrectItem.actualPrice;
				}
				else
				{
					actualPrice = 0;
					Enabled = false;
				}
			}
			// Enabled, possibly just cleared above, picks the color key that goes into the text's
			// format arguments.
			_titleDescWidget.Format(new object[]{Enabled ? "AM_ButtonBuyEnableColor" : "AM_ButtonBuyDisableColor", count});
			_itemCostWidget_actual.Format(new object[]{Enabled ? "AM_ButtonBuyEnableColor" : "AM_ButtonBuyDisableColor", actualPrice});
			
			String imageidActual = ShopHelper.getPriceIconId(shopItem.credits);
			_currencyImageWidget_actual.ImageId = imageidActual;
			
			// After formatting, the text is shrunk to its measured width so centering uses the
			// real size.
			_itemCostWidget_actual.Width = _itemCostWidget_actual.GetActualSize().Width;
			
			int newSizesSumm = _currencyImageWidget_actual.Width + _itemCostWidget_actual.Width;
			// For example, a width of 200 with a 30-wide icon and 50-wide text gives startX 60, so
			// the icon sits at 60 and the text at 90.
			int startX = (Width - newSizesSumm)/2;
			
			_currencyImageWidget_actual.X = startX;
			_itemCostWidget_actual.X = _currencyImageWidget_actual.X + _currencyImageWidget_actual.Width;
		}
		
		/// May be useful when cost process.
		internal void setEnable(bool enable)
		{
			Enabled = enable;
			// Enabled is set even before init, but layout only runs once valid data is stored.
			if (shopItem == null || count == 0)
			{
				return ;
			}
			
			_updateWidgets();
		}
    }
}
