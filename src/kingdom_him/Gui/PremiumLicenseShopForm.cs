/*
 * Shows the premium license offer as three grades (bronze, silver and gold) in one dialog, kept as
 * a static instance. Activate creates the form through the manager on first use and refreshes
 * prices on every call. Close clears the static reference, so the next Activate asks the manager
 * again. Click handlers record ThreeOptions in the shared PurchaseFormType before starting a
 * purchase. At bind time, the price texts on the buttons get a per-grade context. OnContextParam
 * fills the full_price_* parameters so that the undiscounted price appears only while an item is
 * on sale.
 */
using UnityEngine;
using Logic;

namespace Gui
{
    public sealed class PremiumLicenseShopForm : PremiumLicenseShopFormBase
    {
        public const string TypeName = "premium_license_shop";

        /// <summary>
        /// Set by Activate and cleared by close; null while the dialog has not been opened through
        /// this class.
        /// </summary>
        public static PremiumLicenseShopForm Form { get; private set; }

        [BindWidget("buy_button_bronze")]
        private ButtonExWidget _buyBronzeButton = null;
        [BindWidget("buy_button_silver")]
        private ButtonExWidget _buySilverButton = null;
        [BindWidget("buy_button_gold")]
        private ButtonExWidget _buyGoldButton = null;

        [BindWidget("buy_button_bronze_sale")]
        private Widget _buyButtonBronzeSale = null;
        [BindWidget("buy_button_silver_sale")]
        private Widget _buyButtonSilverSale = null;
        [BindWidget("buy_button_gold_sale")]
        private Widget _buyButtonGoldSale = null;


        public static PremiumLicenseShopForm Activate()
        {
            // Only the first call activates the form. Later calls reuse the cached instance but
            // still run update, so prices and sale markers follow the current shop state.
            if (Form == null)
                Form = (PremiumLicenseShopForm)Manager.Singleton.ActivateForm(TypeName, true);
            Form.update();
            return Form;
        }

        public override string GetTypeName() { return TypeName; }

        public override void close()
        {
            base.close();
            // Cleared after base.close has deactivated the form, so a following Activate goes back
            // to the manager instead of updating a closed instance.
            Form = null;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // The click handlers below refer to this local session variable, so every purchase
            // they start goes through the session read here.
            var session = GameCore.getSession();
            if (session == null)
                return;

            if (_buyBronzeButton != null)
            {
                _buyBronzeButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        // PurchaseFormType is set before tryBuy so that the shared static field
                        // names this dialog as the one that started the purchase.
                        PurchaseFormType = PremiumLicenseFormType.ThreeOptions;
                        // Buying picks the item by its position in the list: 0, 1 and 2 for the
                        // bronze, silver and gold buttons. Update instead finds items by grade.
                        session.premiumLicenseShop.items[0].tryBuy();
                    }
                };
            }

            if (_buySilverButton != null)
            {
                _buySilverButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        PurchaseFormType = PremiumLicenseFormType.ThreeOptions;
                        session.premiumLicenseShop.items[1].tryBuy();
                    }
                };
            }

            if (_buyGoldButton != null)
            {
                _buyGoldButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        PurchaseFormType = PremiumLicenseFormType.ThreeOptions;
                        session.premiumLicenseShop.items[2].tryBuy();
                    }
                };
            }

            // The level stays 0 when the player data or its description is missing, and it is sent
            // as text with the dialog-entry statistics event.
            uint player_level = 0;
            if (session.playerData != null && session.playerData.description != null)
                player_level = session.playerData.description.level;
            SocialNetworkApi sapi = GameCore.getSocialNetworkApi();
            if (sapi != null)
                sapi.SendCustomEventStatisticsJS("Enter", "SubscriptionWithOptions", "Dialog", null, null, player_level.ToString());
        }

        public void update()
        {
            var session = GameCore.getSession();
            if (session == null)
                return;

            // The feature labels always show the gold grade's bonuses. If no gold item exists,
            // Find returns null and updateLicenseFeatures returns without changing anything.
            updateLicenseFeatures(session.premiumLicenseShop.items.Find(item => item.grade == PremiumLicenseShop.Item.Grade.Gold));

            if (_buyBronzeButton != null)
            {
                var item = session.premiumLicenseShop.items.Find(item1 => item1.grade == PremiumLicenseShop.Item.Grade.Bronze);
                if (item != null)
                {
                    // The button shows the actual price, with an icon chosen from the item's
                    // credits. A grade with no matching item leaves its button and sale marker as
                    // they were.
                    _buyBronzeButton.Format(ShopHelper.getPriceIconId(item.purchaseInfo.credits, true), item.purchaseInfo.actualPrice);
                    // The sale marker is shown only while the item has a discount and is hidden
                    // otherwise.
                    _buyButtonBronzeSale.Visible = ShopHelper.haveDiscount(item.purchaseInfo);
                }
            }

            if (_buySilverButton != null)
            {
                var item = session.premiumLicenseShop.items.Find(item1 => item1.grade == PremiumLicenseShop.Item.Grade.Silver);
                if (item != null)
                {
                    _buySilverButton.Format(ShopHelper.getPriceIconId(item.purchaseInfo.credits, true), item.purchaseInfo.actualPrice);
                    _buyButtonSilverSale.Visible = ShopHelper.haveDiscount(item.purchaseInfo);
                }
            }

            if (_buyGoldButton != null)
            {
                var item = session.premiumLicenseShop.items.Find(item1 => item1.grade == PremiumLicenseShop.Item.Grade.Gold);
                if (item != null)
                {
                    _buyGoldButton.Format(ShopHelper.getPriceIconId(item.purchaseInfo.credits, true), item.purchaseInfo.actualPrice);
                    _buyButtonGoldSale.Visible = ShopHelper.haveDiscount(item.purchaseInfo);
                }
            }

        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            // Runs for each bound child. Only rich-text widgets whose grandparent is a button get
            // a context. For example, a label nested two levels inside buy_button_silver gets the
            // silver item's purchase info.
            RichTextWidget lorcaWidget = theChild as RichTextWidget;
            if (lorcaWidget != null)
            {
                ButtonWidget lorcaParent = lorcaWidget.Parent.Parent as ButtonWidget;
                if (lorcaParent != null)
                {
                    // Any other button name leaves the grade at None, so the lookup below then
                    // searches for an item whose grade is None.
                    var grade = PremiumLicenseShop.Item.Grade.None;
                    switch (lorcaParent.Name)
                    {
                        case "buy_button_bronze":
                            grade = PremiumLicenseShop.Item.Grade.Bronze;
                            break;
                        case "buy_button_silver":
                            grade = PremiumLicenseShop.Item.Grade.Silver;
                            break;
                        case "buy_button_gold":
                            grade = PremiumLicenseShop.Item.Grade.Gold;
                            break;
                    }

                    var item = GameCore.getSession().premiumLicenseShop.items.Find(item1 =>
                    {
                        // Null entries in the shop list are logged and skipped instead of being
                        // dereferenced.
                        if (item1 == null)
                        {
                            Debug.LogError("GameCore.getSession().premiumLicenseShop.items item is NULL");
                            return false;
                        }
                        return item1.grade == grade;
                    });
                    if (item != null)
                    {
                        // attach context
                        Common.Context context = new Common.PremiumShopItemContext(item.purchaseInfo);
                        // The item's purchase info is added to the label's context with +=, so the
                        // label can resolve parameters from it.
                        lorcaWidget.Context += context;
                    }
                }
            }
        }

        public override void  OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
	        base.OnContextParam(theName, ref theValue, ref theResult);

            // Each full_price_* name marks the parameter as handled and defaults it to empty.
            // Other names keep the values the base call left, up to the lookup below.
            var grade = PremiumLicenseShop.Item.Grade.None;
            switch (theName)
            {
                case "full_price_bronze":
                    grade = PremiumLicenseShop.Item.Grade.Bronze;
                    theResult = true;
                    theValue = string.Empty;
                    break;
                case "full_price_gold":
                    grade = PremiumLicenseShop.Item.Grade.Gold;
                    theResult = true;
                    theValue = string.Empty;
                    break;
                case "full_price_silver":
                    grade = PremiumLicenseShop.Item.Grade.Silver;
                    theResult = true;
                    theValue = string.Empty;
                    break;
            }

            var item = GameCore.getSession().premiumLicenseShop.items.Find(item1 => item1.grade == grade);
            if (item != null)
            {
                // The full price replaces the empty default only for a discounted item. For
                // example, during a sale full_price_gold gives the gold item's price rather than
                // the actualPrice shown on the button; otherwise it stays empty.
                if (ShopHelper.haveDiscount(item.purchaseInfo))
                {
                    theValue = item.purchaseInfo.price.ToString();
                }
            }
        }

    }
}
