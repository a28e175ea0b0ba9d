/*
 * Fills a crystal-pack shop button from a CrystalForReal offer. updateData looks the offer's item
 * up in the session's item defaults and acts only if it is found. It then stores the offer, shows
 * the price icon and crystal amount, the store price text and a bonus line, and finally resets and
 * redraws the text formatter. The store price text comes from CrystalMinishopForm.FormattedPrices
 * through the CrystalPacks item-to-product map, so both tables must be filled before updateData
 * runs for the price to appear. SetPrice lets a caller overwrite the price label afterwards.
 */
using System;
using UnityEngine;
using Common.Logger;
using Logic;

using Common;
using Loot;

namespace Gui
{
    public class RedBrilliantFormBtn : CustomWidget
    {
        public const string TypeName = "RedBrilliantFormBtn";

        [BindWidget("priceImage")]
        protected ImageWidget _priceImage;
        [BindWidget("priceNum")]
        protected RichTextWidget _priceNum;
        [BindWidget("productPrice")]
        protected RichTextWidget _productPrice;
        [BindWidget("productBonus")]
        protected RichTextWidget _productBonus;
        [BindWidget("textFormater")]
        protected TextFormaterWidget _textFormater;
        
        public SharedTypes.CrystalForReal currentCrystalForReal { get; protected set; }

        private static Common.Logger.Logger _Log = Logger.get(typeof(RunebookWidget));

        /// <summary>
        /// Reset runs only when the runtime type is exactly this class; for derived types this
        /// constructor skips it.
        /// </summary>
        public RedBrilliantFormBtn()
        {
            if (GetType() == typeof(RedBrilliantFormBtn))
                Reset();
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
            return;
        }

        public void SetPrice(string newValue)
        {
            _productPrice.Format(newValue);
        }
        
        public void updateData(SharedTypes.CrystalForReal crystalForReal)
        {
            Loot.ItemDesc crystalDesc;
            // An item id with no entry in the defaults leaves the labels and currentCrystalForReal
            // unchanged, and nothing below runs.
            if (GameCore.getSession().itemsCollection.dictItemDefaults.TryGetValue(crystalForReal.itemId, out crystalDesc))
            {
                currentCrystalForReal = crystalForReal;

                _priceImage.ImageId = ShopHelper.getPriceIconId(true);
                _priceNum.Format(crystalDesc.value);

                SocialNetworkApi sna = GameCore.getSocialNetworkApi();

                ItemsStoreApi itemStoreApi = GameCore.getItemsStoreApi();

                int centPrice_for_Android = 0;
                int centPrice_for_IOS = 0;
                string formattedPrice = string.Empty;
                centPrice_for_Android = (int) crystalForReal.centPrice;
                centPrice_for_IOS = (int) crystalForReal.centPrice;

                // Both lookups must succeed: the item id must map to a store product id, and that
                // product must already have a formatted price. Otherwise an error is logged and
                // the price label is formatted with formattedPrice still at its initial value.
                if (CrystalPacks.ItemId2ProductId.ContainsKey(crystalForReal.itemId) &&
                    CrystalMinishopForm.FormattedPrices.ContainsKey(CrystalPacks.ItemId2ProductId[crystalForReal.itemId]))
                {
                    formattedPrice = CrystalMinishopForm.FormattedPrices[CrystalPacks.ItemId2ProductId[crystalForReal.itemId]];
                }
                else
                {
                    Debug.LogError(String.Format("Product with id = {0} not found",crystalForReal.itemId));
                }
                
                _productPrice.Format(formattedPrice);

                // Both bonus placeholders get half of the crystal item's value; for a value of
                // 100, each receives 50.
                _productBonus.Format(crystalDesc.value/2, crystalDesc.value/2);

                _textFormater.revertDefaults();
                _textFormater.Invalidate();
            }
        }
    }
}
