/*
 * Shows one premium license offer, passed in by the caller, with its bonus list and price, and
 * records SpecialOption as the purchase source when it is bought. Activate reuses the cached
 * instance if there is one, replaces its item and refreshes it; close clears the cache.
 */
using UnityEngine;
using Logic;

namespace Gui
{
    public sealed class PremiumLicenseShopSpecialForm : PremiumLicenseShopFormBase
    {
        public const string TypeName = "premium_license_shop_special";

        public static PremiumLicenseShopSpecialForm Form { get; private set; }

        [BindWidget("buy_button")]
        private ButtonExWidget _buyButton = null;

        [BindWidget("price_label")]
        private RichTextWidget _priceLabel = null;

        /// <summary>
        /// Must be set before update runs or the buy button is clicked, because both dereference
        /// it.
        /// </summary>
        public PremiumLicenseShop.Item shopItem { get; set; }


        public static PremiumLicenseShopSpecialForm Activate(PremiumLicenseShop.Item shopItem)
        {
            if (Form == null)
                Form = (PremiumLicenseShopSpecialForm)Manager.Singleton.ActivateForm(TypeName, true);
            // Assigned before update, which reads it. Calling Activate again while the form is
            // open swaps in the new item.
            Form.shopItem = shopItem;
            Form.update();
            return Form;
        }

        public override string GetTypeName() { return TypeName; }

        public override void close()
        {
            base.close();
            Form = null;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            var session = GameCore.getSession();
            if (session == null)
                return;

            if (_buyButton != null)
            {
                _buyButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        PremiumLicenseShopFormBase.PurchaseFormType = PremiumLicenseFormType.SpecialOption;
                        // shopItem is read at click time, so the item from the most recent
                        // Activate is the one bought.
                        shopItem.tryBuy();
                    }
                };
            }

            uint player_level = 0;
            if (session.playerData != null && session.playerData.description != null)
                player_level = session.playerData.description.level;
            SocialNetworkApi sapi = GameCore.getSocialNetworkApi();
            if (sapi != null)
                sapi.SendCustomEventStatisticsJS("Enter", "SubscriptionWithoutOptions", "Dialog", null, null, player_level.ToString());
        }

        public void update()
        {
            var session = GameCore.getSession();
            if (session == null)
                return;

            updateLicenseFeatures(shopItem);

            if (_priceLabel != null)
            {
                int playerMoney = shopItem.purchaseInfo.actualPrice;
                // The text id comes from the grade name in lower case; for example, Grade.Gold
                // gives pls_price_gold. playerMoney holds the item's actual price.
                _priceLabel.TextId = "pls_price_" + shopItem.grade.ToString().ToLower();
                _priceLabel.Format(ShopHelper.getPriceIconId(shopItem.purchaseInfo.credits, false), playerMoney);
            }
        }
    }
}
