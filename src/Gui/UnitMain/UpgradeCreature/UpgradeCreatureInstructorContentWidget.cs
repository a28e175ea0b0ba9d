/*
 * Fills in the cost, chance and action text for one upgrade option. The premium option reads a
 * crystal price for the next level from the player's lots and always shows a 100% chance. When the
 * price is discounted it shows both prices and a sale image. The normal option asks the upgrade
 * manager how many resources are needed and held, and what chance they give. It colours the texts
 * with markup thresholds. With no next upgrade, cost and chance are hidden and a not-available
 * text is shown. setData must supply the unit before OnUpdateState renders anything.
 */
using UnityEngine;
using Logic;
using DataStructs;
using DataStructs.UpgradeUnit;
using SharedTypes;

namespace Gui
{
    public class UpgradeCreatureInstructorContentWidget : CustomWidget
    {
        [BindWidget("cost")]
        protected RichTextWidget _costTxtWidget;
        [BindWidget("chance")]
        protected RichTextWidget _chanceTxtWidget;
        [BindWidget("action")]
        protected RichTextWidget _actionTxtWidget;
        [BindWidget("saleImage")]
        protected ImageWidget _saleImage;
        
        private ArmyUnit _creatureDesc;
        private bool _isPremium;

        public new const string TypeName = "UpgradeCreatureInstructorContentWidget";

        public UpgradeCreatureInstructorContentWidget() {
            if ((base.GetType() == typeof(UpgradeCreatureInstructorContentWidget))) {
                this.Reset();
            }
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public void setData(bool isPremium, ArmyUnit creatureDesc) {
            _isPremium = isPremium;
            _creatureDesc = creatureDesc;
        }
        
        /// <summary>
        /// Chance colour thresholds: 80 and above is green, 50 to 79 is yellow, and anything lower
        /// is red.
        /// </summary>
        private const int minChaceValueGreen = 80;
        private const int minChaceValueYellow = 50;

        public override void OnUpdateState() {
            base.OnUpdateState();
            // Nothing is rendered until a unit is set and the three text widgets are bound.
            if ((_creatureDesc == null) || (_costTxtWidget == null) || (_chanceTxtWidget == null) || (_actionTxtWidget == null))
                return;

            // The sale image is hidden on every update and shown again only for a discounted
            // premium price.
            _saleImage.Visible = false;
            if (UpgradeUnitManager.isFoundNextUpgrade((int)_creatureDesc.upgradeLevel, _creatureDesc.uid)) {
                _costTxtWidget.Visible = true;
                _chanceTxtWidget.Visible = true;
                _actionTxtWidget.TextId = "UCInstrContent_BeginLearn";

                if (_isPremium) {
                    // The premium lot depends on the unit's tier and is filtered by the player's
                    // level and last pay time.
                    uint itemId = BaseCoefficients.getUpgradeCreatureItemIdByTier(_creatureDesc.tier);
                    LogicSession session = GameCore.getSession();
                    ItemForCredits2 itemForCredits = session.playerData.itemsForCredits.getLotDataByItemId(itemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);

                    int priceNotDiscountCrystal = 0;
                    int priceCrystal = 0;
                    if (itemForCredits != null) {
                        // The price row is for the level after the current one. If either the lot
                        // or the row is missing, both prices stay 0 and the plain cost branch
                        // shows 0.
                        FeatureTablePriceItem fpi = itemForCredits.getFeaturePriceItem((int)_creatureDesc.upgradeLevel + 1);
                        if (fpi != null) {
                            priceNotDiscountCrystal = fpi.actualPrice;
                            priceCrystal = fpi.price;
                        }
                    }
                    int chance = 100;
                    // Equal prices mean no discount. Otherwise actualPrice is shown as the
                    // undiscounted figure next to the charged price.
                    if (priceCrystal == priceNotDiscountCrystal) {
                        _costTxtWidget.Format("UCInstrContent_CostCrystal", priceNotDiscountCrystal);
                    } else {
                        _saleImage.Visible = true;
                        _costTxtWidget.Format("UCInstrContent_CostCrystalDiscount", priceNotDiscountCrystal, priceCrystal);
                    }
                    _chanceTxtWidget.Format(_getChanceColor(chance), chance);

                    return;
                }
                else {
                    // ресурсы
                    ulong outNeedPart;
                    ulong outHavePart;
                    int outChance;
                    ulong outHave;
                    ulong outNeed;

                    HeroDescription heroDesc = GameCore.getSession().playerData.description;
                    // All five out values are filled by the manager: the resource parts needed and
                    // held, the resulting chance, and the totals held and needed.
                    UpgradeUnitManager.verifyEnoughUpgRes(_creatureDesc.uid, (int)_creatureDesc.upgradeLevel, _creatureDesc.tier, heroDesc, out outNeedPart, out outHavePart, out outChance, out outHave, out outNeed);
                    string currHave = _getBooksCountColor(outNeedPart, outHavePart);
                    _costTxtWidget.Format("UCInstrContent_CostBooks",currHave , outNeedPart, outHavePart, outNeed);
                    _chanceTxtWidget.Format(_getChanceColor(outChance), outChance);
                    return;
                }
            }
            else {
                _costTxtWidget.Visible = false;
                _chanceTxtWidget.Visible = false;
                _actionTxtWidget.TextId = "UCInstrContent_LearnNotAvailable";
            }
        }

        /// <summary>
        /// Returns green markup when currCount is at least needCount and red otherwise; for
        /// example, 3 and 5 give red.
        /// </summary>
        string _getBooksCountColor(ulong currCount, ulong needCount) {
            string colorId = "[UU_Color_Red]";
            if (currCount >= needCount) {
                colorId = "[UU_Color_Green]";
            }

            return colorId;
        }

        /// <summary>
        /// Picks the colour for a chance value; for example, 65 gives yellow and 80 gives green.
        /// </summary>
        string _getChanceColor(int chaceValue) {
            string colorId = "[UU_Color_Red]";
            if (chaceValue >= minChaceValueGreen) {
                colorId = "[UU_Color_Green]";
            }
            else if (chaceValue >= minChaceValueYellow) {
                colorId = "[UU_Color_Yellow]";
            }

            return colorId;
        }
    }
}
