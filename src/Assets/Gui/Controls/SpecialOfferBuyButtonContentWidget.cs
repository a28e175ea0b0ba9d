/*
 * Fills a special-offer buy button with the quantity, the total price and the currency icon for
 * count units of a shop item. When the item carries a non-zero discount, the original total is
 * shown struck through next to the actual total, and both are centered together in the cost panel.
 * Otherwise only the actual total is shown, centered on its own.
 */
namespace Gui
{
    using System.Xml.Linq;
    using UnityEngine;
    using Common;
    using SharedTypes;

    public class SpecialOfferBuyButtonContentWidget : CustomWidget
    {
        public const string TypeName = "SpecialOfferBuyButtonContentWidget";
        [BindWidget("costPanel")]
        protected Widget _costPanel;
        [BindWidget("titleDesc")]
        protected RichTextWidget _titleDescWidget;
        [BindWidget("footerDesc")]
        protected RichTextWidget _footerDescWidget;
        [BindWidget("itemCost_orig")]
        protected RichTextWidget _itemCostWidget_orig;
        [BindWidget("itemCost_actual")]
        protected RichTextWidget _itemCostWidget_actual;
        [BindWidget("currencyImage_orig")]
        protected ImageWidget _currencyImageWidget_orig;
        [BindWidget("currencyImage_actual")]
        protected ImageWidget _currencyImageWidget_actual;
        [BindWidget("strike")]
        protected ImageWidget _strike;
        /// <summary>
        /// Hold the last input accepted by initShopItem.
        /// </summary>
        public ItemForCredits2 shopItem = null;
        public uint count = 0;

        public SpecialOfferBuyButtonContentWidget()
        {
            if (this.GetType() == typeof(SpecialOfferBuyButtonContentWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        internal void initShopItem(SharedTypes.ItemForCredits2 shopItem, uint count)
        {
            // A null item or a zero count leaves the widgets and fields unchanged.
            if (shopItem == null || count == 0)
            {
                return;
            }
            this.shopItem = shopItem;
            this.count = count;
            _titleDescWidget.Format(count);
            // Totals are count times the unit price, e.g. count 3 at price 50 and actual price 40
            // shows 150 and 120.
            _itemCostWidget_orig.Format(count * shopItem.price);
            _itemCostWidget_actual.Format(count * shopItem.actualPrice);
            var icon = Logic.ShopHelper.getPriceIconId(shopItem.credits);
            _currencyImageWidget_orig.ImageId = icon;
            _currencyImageWidget_actual.ImageId = icon;

            // The footer's visibility doubles as the discount flag used for the layout below.
            _footerDescWidget.Visible = (shopItem.discount != null) && (shopItem.discount.percent != 0);
            if (_footerDescWidget.Visible)
                _footerDescWidget.Format(shopItem.discount.percent);

            // The cost texts are shrunk to their measured widths so the centering math uses real
            // widths.
            _itemCostWidget_orig.Width = _itemCostWidget_orig.GetActualSize().Width;
            _itemCostWidget_actual.Width = _itemCostWidget_actual.GetActualSize().Width;
            var bDiscount = _footerDescWidget.Visible;
            if (bDiscount)
            {
                // Layout is [icon+original] gap 10 [icon+actual], with the strike extending 3 past
                // the original pair on each side. E.g. panel 200, icons 20, original text 30,
                // actual text 25: widthOriginal 50, total 105, offsetX 47; original icon at 47 and
                // text at 67, strike at 44 with width 56, actual icon at 107 and text at 127.
                const int cDeltaX = 10;
                const int cDeltaStrike = 3;
                var widthOriginal = _currencyImageWidget_orig.Width + _itemCostWidget_orig.Width;
                var widthTotal = widthOriginal + cDeltaX + _currencyImageWidget_actual.Width + _itemCostWidget_actual.Width;
                var offsetX = (_costPanel.Width - widthTotal) / 2;
                _currencyImageWidget_orig.X = offsetX;
                _itemCostWidget_orig.X = _currencyImageWidget_orig.X + _currencyImageWidget_orig.Width;
                _strike.X = offsetX - cDeltaStrike;
                _strike.Width = widthOriginal + 2 * cDeltaStrike;
                _currencyImageWidget_actual.X = offsetX + widthOriginal + cDeltaX;
                _itemCostWidget_actual.X = _currencyImageWidget_actual.X + _currencyImageWidget_actual.Width;
            }
            else
            {
                _currencyImageWidget_orig.Visible = false;
                _itemCostWidget_orig.Visible = false;
                _strike.Visible = false;
                // Only the actual pair is centered: offsetX = (panel width - icon width - text
                // width) / 2.
                var width = _currencyImageWidget_actual.Width + _itemCostWidget_actual.Width;
                var offsetX = (_costPanel.Width - width) / 2;
                _currencyImageWidget_actual.X = offsetX;
                _itemCostWidget_actual.X = _currencyImageWidget_actual.X + _currencyImageWidget_actual.Width;
            }
        }
    }
}
