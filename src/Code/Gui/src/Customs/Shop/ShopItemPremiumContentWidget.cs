/*
 * Draws one premium shop entry: description, shadow, accent image and text, item icon and a
 * centred price. setItem stores the shop entry and item description and invalidates the data, and
 * OnUpdateData then rebuilds every child from those two values. The accent, label and price text
 * widgets resolve their placeholders through resolveContextKey together with a shop-item context.
 * OnTick invalidates the accent text on every tick, so text that depends on the current time, such
 * as a sale end date, is resolved again. ShopItemPremiumWidget sets the item, uses Selected, and
 * borrows resolveContextKey for its tooltip.
 */
using System;
using System.Collections.Generic;
using Common;
using Gui;

using SharedTypes;
using Loot;
using UnityEngine;

using Common.Logger;

// Внутреннный Widget, отображает основную информацию о ресурсе
namespace Gui
{
    public class ShopItemPremiumContentWidget : CustomWidget
	{
		public const string TypeName = "ShopItemPremiumContentWidget";

        /// <summary>
        /// Indexed by the ItemLabel value cast to int; an active discount always picks index 2.
        /// </summary>
        private static string[] _accentImg = 
        {
            "new",
            "hot", 
            "sale2" ,
            "best",
            "event"
        };

        private const string _resShopInterfaceFolder = "textures/interface/shop/";

		/// <summary>
		/// Shadow texture for each background type; a defined type missing from this table would
		/// make the dictionary lookup in OnUpdateData throw.
		/// </summary>
		private static Dictionary<ItemForCredits.ItemBackgroundType, string> _shadowImages = new Dictionary<ItemForCredits.ItemBackgroundType, string>()
		{
			{ItemForCredits.ItemBackgroundType.Empty,     _resShopInterfaceFolder + "btn_empty_shadow"},
			{ItemForCredits.ItemBackgroundType.Blessings, _resShopInterfaceFolder + "btn_blessings_shadow"},
			{ItemForCredits.ItemBackgroundType.Chaos,     _resShopInterfaceFolder + "btn_chaos_shadow"},
			{ItemForCredits.ItemBackgroundType.Contracts, _resShopInterfaceFolder + "btn_contracts_shadow"},
			{ItemForCredits.ItemBackgroundType.Kingdom,   _resShopInterfaceFolder + "btn_kingdom_shadow"},
			{ItemForCredits.ItemBackgroundType.Trade,     _resShopInterfaceFolder + "btn_trade_shadow"}
		};

		public ShopItemPremiumContentWidget()
		{
			if ((object)base.GetType() == (object)typeof(ShopItemPremiumContentWidget))
			{
				this.Reset();
			}
		}

        [BindWidget("shadow")]
        private ImageWidget _shadow;
        
        [BindWidget("icon")]
        private ImageWidget _iconWidget;

        [BindWidget("selection")]
        private AnimationWidget _selection;

        [BindWidget("iconPanel")]
        private Widget _iconPanel;

        [BindWidget("desc")]
        private RichTextWidget _descWidget;

        [BindWidget("textAccent")]
        private RichTextWidget _textAccentWidget;

        [BindWidget("accentImage")]
        private ImageWidget _accentImage;

        [BindWidget("accentLabel")]
        private RichTextWidget _accentLabel;

        [BindWidget("lock")]
        private ImageWidget _lockWidget;

        [BindWidget("empty")]
        private ImageWidget _emptyImageWidget;


        [BindWidget("price_panel")]
        private Widget _pricePanelWidget;

        [BindWidget("money_icon")]
        private ImageWidget _moneyIconWidget;

        [BindWidget("price_txt")]
        private RichTextWidget _priceTxtWidget;
        #region Properties

        public ItemDesc itemDesc { get; private set; }

        #endregion

        #region Public properties

        public ItemForCredits2 premiumShopItem { get; protected set; }

        /// <summary>
        /// Selection is simply whether the selection animation is visible.
        /// </summary>
        public bool Selected
        {
            get { return _selection.Visible; }
            set { _selection.Visible = value; }
        }

        #endregion

        public override string GetTypeName()
		{
			return TypeName;
		}

        public override void OnUpdateData()
        {
            base.OnUpdateData();

			// The description gets only the item context, while the three text widgets below get
			// resolveContextKey combined with the shop-item context.
			Common.Context ctxItem = new Common.ItemContext(itemDesc);
			Common.Context ctxSubst = new Common.PremiumShopItemContext(premiumShopItem);

			if (_descWidget != null)
			{
				_descWidget.Context = ctxItem;
			}

            if (_textAccentWidget != null)
            {
                _textAccentWidget.Context = resolveContextKey + ctxSubst;
            }

            if (_accentLabel != null)
            {
                _accentLabel.Context = resolveContextKey + ctxSubst;
            }

            if (_priceTxtWidget != null)
            {
                _priceTxtWidget.Context = resolveContextKey + ctxSubst;
            }

            // If either value is missing, only the empty placeholder stays visible and the method
            // returns before the shadow, accent, icon and price layout are touched; the widgets on
            // these lines are used without the null checks above.
            bool isSet = premiumShopItem != null && itemDesc != null;

            _descWidget.Visible  = isSet;
            _moneyIconWidget.Visible = isSet;
            _priceTxtWidget.Visible  = isSet;
			_emptyImageWidget.Visible = !isSet;

			if (!isSet)
			{
				return;
			}
			
			// back is checked with Enum.IsDefined before the cast, so an unknown value leaves the
			// previous shadow image in place.
			if (Enum.IsDefined(typeof(ItemForCredits.ItemBackgroundType),premiumShopItem.back))
		    {
				ItemForCredits.ItemBackgroundType backgroudType = (ItemForCredits.ItemBackgroundType)premiumShopItem.back;
				_shadow.ImageId = _shadowImages[backgroudType];
			}

            _lockWidget.Visible = false;

			// The description stays hidden unless its comment is a known text id.
			_descWidget.Visible = Common.TextManager.Singleton.IsText(itemDesc.comment);
			_descWidget.Format(itemDesc.comment);
            
			_moneyIconWidget.ImageId = Logic.ShopHelper.getPriceIconId(premiumShopItem.credits);
            _priceTxtWidget.InvalidateText();


			// A discount forces label 2 whatever tag2 holds; otherwise tag2 is used directly as
			// the label.
			ItemLabel currentTag = (ItemLabel)(Logic.ShopHelper.haveDiscount(premiumShopItem) ? 2 : premiumShopItem.tag2);

			_accentImage.Visible = currentTag != ItemLabel.ITEM_LABEL_NONE;
			if (_accentImage.Visible)
			{
				_accentImage.ImageId = _resShopInterfaceFolder + _accentImg[(int)currentTag];
				// The accent image is resized to the frame of the image just assigned.
				_accentImage.Height = (int)_accentImage.Image.FrameHeight;
				_accentImage.Width = (int)_accentImage.Image.FrameWidth;
			}

            _accentLabel.Visible = currentTag == ItemLabel.ITEM_LABEL_SALE;
            if (_accentLabel.Visible)
            {
                _accentLabel.InvalidateText();
            }
            
            // A discount always shows "PS_Sale"; otherwise tag1 is the text id, and an empty tag1
            // hides the accent text.
            string accentTextId = Logic.ShopHelper.haveDiscount(premiumShopItem) ? "PS_Sale" : premiumShopItem.tag1;
            _textAccentWidget.Visible = !string.IsNullOrEmpty(accentTextId);

            if (_textAccentWidget.Visible)
            {
                _textAccentWidget.TextId = accentTextId;
            }


            // The shop entry's icon wins over the item's own. Icons under "units" are centred and
            // moved to "units_avatars", e.g. "units/archer.png" becomes
            // "units_avatars/archer.png"; Replace changes every "units" in the path, not only the
            // prefix.
            string itemIcon = String.IsNullOrEmpty(premiumShopItem.icon) ? itemDesc.icon : premiumShopItem.icon;

            bool isAlignToCenter = false;
            if (itemIcon.StartsWith("units"))
            {
                if (!itemIcon.StartsWith("units_avatars"))
                {
                    itemIcon = itemIcon.Replace("units", "units_avatars");
                }

                isAlignToCenter = true;
            }

            ShopItemPremiumWidget.setItemImage(_iconWidget, _iconPanel, itemIcon, isAlignToCenter);

            _updatePriceRect();
        }

        public override void OnTick()
        {
            base.OnTick();
            if (_textAccentWidget != null && _textAccentWidget.Visible)
            {
                _textAccentWidget.InvalidateText();
            }
        }

        public void setItem(ItemForCredits2 desc, ItemDesc item)
        {
            premiumShopItem = desc;
            itemDesc = item;

            InvalidateData();
        }

        /// <summary>
        /// Centres the money icon and price text as one group in the price panel, keeping their
        /// original gap. Example: icon x=10, width 20, text x=34 gives a gap of 4; text width 40
        /// gives a group 64 wide; in a 100-wide panel the icon moves to 18 and the text to 42,
        /// centred vertically against the icon.
        /// </summary>
        private void _updatePriceRect()
        {
            if (_pricePanelWidget == null || _moneyIconWidget == null || _priceTxtWidget == null)
            {
                return;
            }

            Geom2d.Vector moneyPos = _moneyIconWidget.Position;
            Geom2d.Size moneySize = _moneyIconWidget.Size;

            Geom2d.Vector txtPos = _priceTxtWidget.Position;
            Geom2d.Size txtSize = _priceTxtWidget.GetActualSize(999);

            int offset_x = txtPos.X - (moneyPos.X + moneySize.Width);

            int total_width = moneySize.Width + offset_x + txtSize.Width;
            int start_x = (_pricePanelWidget.Width - total_width) / 2;

            moneyPos = new Geom2d.Vector(start_x, moneyPos.Y);
            txtPos = new Geom2d.Vector(start_x + moneySize.Width + offset_x, moneyPos.Y + (moneySize.Height -  txtSize.Height)/2);

            _moneyIconWidget.Position = moneyPos;
            _priceTxtWidget.Position = txtPos;
            _priceTxtWidget.Size = txtSize;
        }

        /// <summary>
        /// Placeholder resolver shared with the parent tooltip; keys not handled here go to
        /// ItemTooltipHelper.
        /// </summary>
        public void resolveContextKey(string key, ref string value, ref bool result)
        {
            // Если уже значение было найдено ранее - прекращаем свою работу 
            if (result)
            {
                return;
            }

            switch (key)
            {
            case "sale_text":
                if (Logic.ShopHelper.haveDiscount(premiumShopItem))
                {
                    // A remainingCount of uint.MaxValue means the sale has no count limit, and
                    // only then is the end date used, if it is still in the future. If neither
                    // applies, value is left as it was but result is still set to true.
                    if (premiumShopItem.discount.remainingCount != uint.MaxValue)
                    {
                        value = Common.TextManager.Singleton["PS_Sale.EndCount"];
                    }
                    else if (premiumShopItem.discount.endTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime())
                    {
                        value = Common.TextManager.Singleton["PS_Sale.EndDate"];
                    }
                }
                else
                {
                    value = Common.TextManager.Singleton["PS_Sale.Simple"];
                }
                result = true;
                break;
            // The price template depends only on whether a discount is active.
            case "price_text":
                if (Logic.ShopHelper.haveDiscount(premiumShopItem))
                {
                    value = Common.TextManager.Singleton["NSH_Price.Discount"];
                }
                else
                {
                    value = Common.TextManager.Singleton["NSH_Price.Normal"];
                }
                result = true;
                break;
            default:
                {
                    global::Common.ItemTooltipHelper.OnContextParam(itemDesc, null, premiumShopItem, null, key, ref value, ref result);
                }
                break;
            }
        }
    }

}
