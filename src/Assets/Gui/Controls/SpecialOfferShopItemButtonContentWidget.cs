/*
 * Shows one shop item inside a special-offer button: the item image, the price with its currency
 * icon, and a tooltip whose parameters come from the item description, its ability and the shop
 * entry. initShopItem looks up the item description and, for scrolls, the ability the scroll
 * casts. Drawing waits until the widget has been added to a parent and has a shop item. Mouse
 * events from the hint area are forwarded to the owning button, so hovering over or clicking the
 * hint area acts on the button.
 */
namespace Gui
{
    using System;
    using System.Xml.Linq;
    using UnityEngine;
    using Common;
    using SharedTypes;

    public class SpecialOfferShopItemButtonContentWidget : CustomWidget
    {
        public const string TypeName = "SpecialOfferShopItemButtonContentWidget";
        public const string _resItemsFolder = ("textures/");
        private const string _template_ItemTooltip = "PS_ItemTooltip";
        private const string _template_ScrollTooltip = "SH_ScrollTooltip";
        [BindWidget("itemImage")]
        protected ImageWidget _itemImageWidget;
        [BindWidget("itemHint")]
        protected HintAreaWidget _itemHintWidget;// панель, хранящая тулбокс
        [BindWidget("itemCost")]
        protected RichTextWidget _itemCostWidget;
        [BindWidget("currencyImage")]
        protected ImageWidget _currencyImageWidget;
        /// <summary>
        /// Button that receives the forwarded hint-area mouse events; set by initShopItem.
        /// </summary>
        protected ButtonComplexWidget _owner = null;
        public ItemForCredits2 shopItem = null;
        public Loot.ItemDesc itemDesc = null;
        private RPG.AbilityBase _ability;
        /// <summary>
        /// Set in OnAddedToParent; _updateWidget does nothing before that.
        /// </summary>
        private bool bAdded;
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SpecialOfferShopItemButtonContentWidget));


        public SpecialOfferShopItemButtonContentWidget()
        {
            if (this.GetType() == typeof(SpecialOfferShopItemButtonContentWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The handler subscribed here forwards each event to _owner.
            _itemHintWidget.Listener += OnHintAreaEvent;
            bAdded = true;
            _updateWidget();
        }

        private void _updateWidget()
        {
            // Both conditions must hold, so whichever of OnAddedToParent and initShopItem runs
            // second does the drawing.
            if (!bAdded || shopItem == null)
            {
                return;
            }
            var useAvatarSizeImage = false;
            // The shop entry's icon is used first; the item description's icon is used when it is
            // empty.
            var icon = shopItem.icon;
            if (string.IsNullOrEmpty(icon))
            {
                icon = itemDesc.icon;
            }
            //картинки юнитов, отличаются размером, держим две версии
            if (icon.StartsWith("units"))
            {
                // A units path is redirected to the avatars folder, e.g. units/x becomes
                // units_avatars/x. A path already under units_avatars is kept, because it also
                // starts with units.
                if (!icon.StartsWith("units_avatars"))
                    icon = icon.Replace("units", "units_avatars");
                useAvatarSizeImage = true;
            }
            ShopItemPremiumWidget.setItemImage(_itemImageWidget, _itemImageWidget, icon, useAvatarSizeImage);
            var tip = _template_ItemTooltip;
            // Scroll items get the scroll tooltip template; every other item type uses the item
            // template.
            if (itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
                tip = _template_ScrollTooltip;
            _itemHintWidget.ToolTip.TextId = tip;
            _itemHintWidget.ToolTip.Context = this._OnContextParam;

            _currencyImageWidget.ImageId = Logic.ShopHelper.getPriceIconId(shopItem.credits);
            _itemCostWidget.Format(shopItem.actualPrice);
            // The price text is shrunk to its measured width, then the icon and text pair is
            // centered in this widget, e.g. Width 120, icon 20, text 40 gives offsetX 30: icon at
            // 30, text at 50.
            _itemCostWidget.Width = _itemCostWidget.GetActualSize().Width;
            var width = _currencyImageWidget.Width + _itemCostWidget.Width;
            var offsetX = (this.Width - width) / 2;
            _currencyImageWidget.X = offsetX;
            _itemCostWidget.X = _currencyImageWidget.X + _currencyImageWidget.Width;
        }


        /// <summary>
        /// Tooltip parameter callback; passes the item description, the ability (set only for
        /// scrolls) and the shop entry to ItemTooltipHelper.
        /// </summary>
        private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            ItemTooltipHelper.OnContextParam(itemDesc, _ability, shopItem, null, theName, ref theValue, ref theResult);//здесь null это запонка 
        }

        //инициализация виджетов, оприделение типа итема
        internal void initShopItem(ButtonComplexWidget owner, SharedTypes.ItemForCredits2 shopItem)
        {
            // A null owner or item leaves the state unchanged; a missing description is logged and
            // nothing is drawn.
            if (owner == null || shopItem == null)
            {
                return;
            }
            this._owner = owner;
            this.shopItem = shopItem;
            itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(shopItem.itemId);
            if (itemDesc == null)
            {
                _log.Error("Description for item not found, itemId = {0}", shopItem.itemId);
                return;
            }
            // For scrolls, the template ability is taken first. If the player-specific instance is
            // found it replaces the template; otherwise the template is kept and an error is
            // logged. If even the template is missing, initialization stops before drawing.
            if (itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
            {
                _ability = RPG.AbilityBase.getAbilityById(itemDesc.abilityToCast);
                if (_ability == null)
                {
                    _log.Error("Can't get ability template by id={0}.", itemDesc.abilityToCast);
                    return;
                }
                var ability = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(itemDesc.abilityToCast);
                if (ability != null)
                {
                    _ability = ability;
                }
                else
                {
                    _log.Error("Can't get instance spell by ability id={0}.", itemDesc.abilityToCast);
                }

            }
            _updateWidget();

        }

        public void OnHintAreaEvent(HintAreaWidget theHintArea, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            // Parameters depend on the event: key code and position for down, up and click, plus
            // the click count for click. Other events are ignored.
            switch (theEvent)
            {
                case HintAreaEvent.MouseEnter:
                    this._owner.MouseEnter();
                    break;
                case HintAreaEvent.MouseLeave:
                    this._owner.MouseLeave();
                    break;
                case HintAreaEvent.MouseDown:
                    this._owner.MouseButtonDown((KeyCode)theParam1, (Geom2d.Vector)theParam2);
                    break;
                case HintAreaEvent.MouseUp:
                    this._owner.MouseButtonUp((KeyCode)theParam1, (Geom2d.Vector)theParam2);
                    break;
                case HintAreaEvent.MouseClick:
                    this._owner.MouseButtonClick((KeyCode)theParam1, (Geom2d.Vector)theParam2, (int)theParam3);
                    break;
            }
        }
        
    }
}
