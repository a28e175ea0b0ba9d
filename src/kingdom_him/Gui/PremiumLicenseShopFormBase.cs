/*
 * Holds what the premium license dialogs share: the close button, closing on any key, the block of
 * bonus labels with their tooltips, and a static record of which dialog variant started the last
 * purchase. Subclasses call updateLicenseFeatures with the item whose bonuses should be shown.
 * They override close to drop their own cached instance after the base deactivates the form.
 */
using UnityEngine;

namespace Gui
{
    public abstract class PremiumLicenseShopFormBase : Form
    {
        /// <summary>
        /// Tells the three-grade dialog apart from the single-item dialog inside PurchaseFormType;
        /// None until a buy button has been clicked.
        /// </summary>
        public enum PremiumLicenseFormType
        {
            None,
            ThreeOptions,
            SpecialOption
        }

        /// <summary>
        /// Static, so one value is shared by every form in this family. Each buy handler overwrites
        /// it just before calling tryBuy.
        /// </summary>
        public static PremiumLicenseFormType PurchaseFormType = PremiumLicenseFormType.None;

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeButton = null;

        [BindWidget("gold_bonus_label")]
        protected RichTextWidget _goldBonusText = null;
        [BindWidget("gold_bonus_tooltip")]
        protected HintAreaWidget _goldBonusTooltip = null;

        [BindWidget("wp_bonus_label")]
        protected RichTextWidget _wpBonusText = null;
        [BindWidget("wp_bonus_tooltip")]
        protected HintAreaWidget _wpBonusTooltip = null;

        [BindWidget("leadership_bonus_label")]
        protected RichTextWidget _leadershipBonusText = null;
        [BindWidget("leadership_bonus_tooltip")]
        protected HintAreaWidget _leadershipBonusTooltip = null;

        [BindWidget("resources_bonus_label")]
        protected RichTextWidget _resourcesBonusText = null;
        [BindWidget("resources_bonus_tooltip")]
        protected HintAreaWidget _resourcesBonusTooltip = null;

        [BindWidget("exp_bonus_label")]
        protected RichTextWidget _expBonusText = null;
        [BindWidget("exp_bonus_tooltip")]
        protected HintAreaWidget _expBonusTooltip = null;

        [BindWidget("patrol_bonus_label")]
        protected RichTextWidget _patrolBonusText = null;
        [BindWidget("patrol_bonus_tooltip")]
        protected HintAreaWidget _patrolBonusTooltip = null;

        [BindWidget("moral_bonus_label")]
        protected RichTextWidget _moralBonusText = null;
        [BindWidget("moral_bonus_tooltip")]
        protected HintAreaWidget _moralBonusTooltip = null;


        public override void OnActivate()
        {
            base.OnActivate();

            if (_closeButton != null)
            {
                // A click on the close button goes through the virtual close, so subclass
                // overrides also clear their static Form reference.
                _closeButton.Listener += delegate(ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                        close();
                };
            }
        }

        /// <summary>
        /// Every key press closes the dialog, whatever the key.
        /// </summary>
        public override void KeyDown(KeyCode key)
        {
            close();
        }

        /// <summary>
        /// The first four bonuses scale the license modifiers for the item's value to whole
        /// percents, truncating the fraction: a modifier of 0.25 gives 25, and 0.259 also gives 25.
        /// The exp, patrol and morale values are fixed numbers that do not depend on the item. Any
        /// label or tooltip widget missing from the layout is skipped.
        /// </summary>
        public virtual void updateLicenseFeatures(PremiumLicenseShop.Item shopItem)
        {
            if (shopItem == null)
                return;

            // gold bonus
            int goldBonusPercent = (int)(shopItem.license.getMoneyBattleBonusRelModifer(shopItem.item.value) * 100.0);
            if (_goldBonusText != null)
                _goldBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_gold_bonus", goldBonusPercent);
            if (_goldBonusTooltip != null)
                _goldBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_gold_bonus_tooltip", goldBonusPercent);

            // wp bonus
            int wpBonusPercent = (int)(shopItem.license.getWarPointsBattleBonusRelModifer(shopItem.item.value) * 100.0);
            if (_wpBonusText != null)
                _wpBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_wp_bonus", wpBonusPercent);
            if (_wpBonusTooltip != null)
                _wpBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_wp_bonus_tooltip", wpBonusPercent);

            // leadership bonus
            int leadershipBonusPercent = (int)(shopItem.license.getLeadershipRelModifer(shopItem.item.value) * 100.0);
            if (_leadershipBonusText != null)
                _leadershipBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_leadership_bonus", leadershipBonusPercent);
            if (_leadershipBonusTooltip != null)
                _leadershipBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_leadership_bonus_tooltip", leadershipBonusPercent);

            // resources bonus
            int resourcesBonusPercent = (int)(shopItem.license.getRareCreaturesLootCnahceRelModifier(shopItem.item.value) * 100.0);
            if (_resourcesBonusText != null)
                _resourcesBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_resources_bonus", resourcesBonusPercent);
            if (_resourcesBonusTooltip != null)
                _resourcesBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_resources_bonus_tooltip", resourcesBonusPercent);

            // exp bonus
            int expBonusPercent = 100;
            if (_expBonusText != null)
                _expBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_exp_bonus", expBonusPercent);
            if (_expBonusTooltip != null)
                _expBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_exp_bonus_tooltip", expBonusPercent);

            // patrol bonus
            int patrolBonusPercent = 20;
            // The patrol label and its tooltip show different numbers: 20 on the label and 100 in
            // the tooltip.
            int patrolTooltipPercent = 100;
            if (_patrolBonusText != null)
                _patrolBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_patrol_bonus", patrolBonusPercent);
            if (_patrolBonusTooltip != null)
                _patrolBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_patrol_bonus_tooltip", patrolTooltipPercent);

            // moral bonus
            int moralBonusPoints = 1;
            if (_moralBonusText != null)
                _moralBonusText.Text = Common.TextManager.Singleton.ParseAndFormat("pls_moral_bonus", moralBonusPoints);
            if (_moralBonusTooltip != null)
                _moralBonusTooltip.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("pls_moral_bonus_tooltip", moralBonusPoints);
        }

        /// <summary>
        /// Deactivates the form through the manager. Subclass overrides call this first and then
        /// clear their own static instance.
        /// </summary>
        public virtual void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }
    }
}
