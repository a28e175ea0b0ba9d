/*
 * Fills the inside of a minishop item button with the icon, name, effect text and owned count. It
 * also shows either a use caption or a price with a currency icon, plus a lock marker. The owning
 * MinishopForRealItemWidget calls updateShopSlot with a descriptor and the owned and locked flags.
 * That call sets visibilities and then refreshes the texts, clearing them when the descriptor is
 * null. Most text writes skip unbound widgets, and _updatePriceRect centers the price icon and
 * text as one group.
 */
using UnityEngine;
using Graphics;

using Gui;


namespace Gui {
        /// <summary>
        /// Its state is set only through updateShopSlot.
        /// </summary>
        public sealed class MinishopForRealItemContentWidget : CustomWidget {
		
		public const string TypeName = "minishopForRealItemContent";
		
		/*
		 * Widgets
		 */
		[BindWidget("imgItemIcon")]	 private ImageWidget _imgItemIcon;
		[BindWidget("txtItemName")]	 private RichTextWidget _txtItemName;
		[BindWidget("txtItemEffectDesc")]private RichTextWidget _txtItemEffectDesc;
		[BindWidget("txtItemsCount")]	private RichTextWidget _txtItemsCount;

		[BindWidget("txtUseItem")] 		private RichTextWidget _txtUseItem;
		[BindWidget("imgBuyItem")] 		private ImageWidget _imgBuyItem;
		[BindWidget("txtBuyItem")] 		private RichTextWidget _txtBuyItem;
		
		[BindWidget("lock")] 			private ButtonWidget _lockBtn;
		
		private MinishopForRealItemWidget.IShopItemDesc _shopItemDesc;

		public MinishopForRealItemContentWidget() {
			if(this.GetType() == typeof(MinishopForRealItemContentWidget))
				Reset();
		}
		
		public override void OnAddedToParent() {
			base.OnAddedToParent();
			}
		
		public override void OnRelease()
		{
			base.OnRelease();
		}
		
		private void _updateItemDescTexts()
		{
			if(_shopItemDesc!= null)
			{
				if(null!=_txtItemsCount)
				{
					_txtItemsCount.Text = _shopItemDesc.itemCountText;
				}
				if(null!=_txtItemName)
				{
					_txtItemName.Text = getItemName();
				}
				if(null!=_txtItemEffectDesc)
				{
					_txtItemEffectDesc.Text = _shopItemDesc.itemEffectDescText;
				}
				
				_setVisible(_imgItemIcon, true);
				_updatePriceRect();
				// The icon is applied through ShopItemPremiumWidget's helper after the price
				// layout.
				ShopItemPremiumWidget.setItemImage(_imgItemIcon,_imgItemIcon, getItemIcon(), false);
			}else
			{
				if(null!=_txtItemName)
				{
					_txtItemName.Text = string.Empty;
				}
				if(null!=_txtItemEffectDesc)
				{
					_txtItemEffectDesc.Text = string.Empty;
				}
				if(null!=_txtItemsCount)
				{
					_txtItemsCount.Text = string.Empty;
				}
				_setVisible(_imgItemIcon, false);
			}
		}
		
		private void _updatePriceRect()
		{
			// Without credits info the price icon and text keep their previous contents.
			if (_shopItemDesc.creditsInfo == null) return;
			
			_imgBuyItem.ImageId = Logic.ShopHelper.getPriceIconId(_shopItemDesc.creditsInfo.credits);
			_txtBuyItem.Format(_shopItemDesc.creditsInfo.actualPrice);
			
			// Keeps the existing gap between icon and text and centers the pair. For example, icon
			// X 10 and width 20 with text X 34 give a gap of 4. With text width 50 the group is 74
			// wide, so in a 120-wide widget it starts at 23: icon at 23, text at 47, vertically
			// centered on the icon.
			Geom2d.Vector containerPos = _imgBuyItem.Position;
			Geom2d.Size containerSize = _imgBuyItem.Size;
			
			Geom2d.Vector textPos	= _txtBuyItem.Position;
			Geom2d.Size textSize 	= _txtBuyItem.GetActualSize(999);
			
			int tempDist 		= textPos.X - (containerPos.X + containerSize.Width);
			int tempAllWidth  	= containerSize.Width + tempDist + textSize.Width;
			int tempStartX 		= (Width - tempAllWidth) / 2;
			
			containerPos = new Geom2d.Vector(tempStartX, containerPos.Y);
			textPos = new Geom2d.Vector(containerPos.X + containerSize.Width + tempDist, containerPos.Y + (containerSize.Height - textSize.Height)/2);
			
			_imgBuyItem.Position = containerPos;
			_txtBuyItem.Position = textPos;
			_txtBuyItem.Size	 = textSize;
		}
		
		public string getItemName()
		{
			// The name id is resolved first, then wrapped by the MS_ItemNameText template.
			string itemNameText = Common.TextManager.Singleton.GetText(_shopItemDesc.itemNameText);
			return Common.TextManager.Singleton.ParseAndFormat("MS_ItemNameText",itemNameText);
		}
		
		public string getItemIcon()
		{
			return _shopItemDesc.itemDescIcon;
		}
		
		public string getItemDescription()
		{
			// Reads itemDesc.textDescription, so the descriptor's itemDesc must be set.
			string itemNameText = Common.TextManager.Singleton.GetText(_shopItemDesc.itemDesc.textDescription);
			return Common.TextManager.Singleton.ParseAndFormat("MS_TooltipText",itemNameText);
		}
		
		public void updateShopSlot(MinishopForRealItemWidget.IShopItemDesc shopItemDesc,bool isHaveItem, bool mItemLocked)
		{
			_shopItemDesc = shopItemDesc;
			// The lock shows only for a locked item that is not owned. Price widgets show when the
			// item is not owned; the count and use caption show when it is.
			_setVisible(_lockBtn,!isHaveItem && mItemLocked);
			_setVisible(_txtItemsCount, isHaveItem);
			
			_setVisible(_imgBuyItem, !isHaveItem);
			_setVisible(_txtBuyItem, !isHaveItem);
			_setVisible(_txtUseItem, isHaveItem );
			_updateItemDescTexts();
		}
		
            public override string GetTypeName() {
			return TypeName;
		}
		
		private static void _setRichText(RichTextWidget widget, string text)
		{
			if(widget != null)
				widget.Text = text;
		}
		
		private static void _setVisible(Widget widget, bool value)
		{
			if(widget != null)
				widget.Visible = value;
		}

		private static void _setMouseVisible(Widget widget, bool value)
		{
			if(widget != null)
				widget.MouseVisible = value;
		}
		
		private static void _setEnabled(Widget widget, bool value)
		{
			if(widget != null)
				widget.Enabled = value;
		}
		
		private void _OnContextParam(string theName,ref string theValue,ref bool theResult)
		{
			// Forwards tooltip parameter lookups to ItemTooltipHelper with the item and credit
			// info, and does nothing without a descriptor.
			if(_shopItemDesc!=null)
			Common.ItemTooltipHelper.OnContextParam(_shopItemDesc.itemDesc,null,_shopItemDesc.creditsInfo,null,theName,ref theValue,ref theResult);
		}
        }
        
}
