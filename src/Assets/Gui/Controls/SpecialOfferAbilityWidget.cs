/*
 * Shows one ability of a unit in a special offer: its icon, its name text and a tooltip hint. init
 * resolves the ability for the given unit and template id. Drawing waits until the widget has been
 * added to a parent, so whichever of init and OnAddedToParent runs second does the drawing.
 */
namespace Gui
{
    using UnityEngine;
    using Common;
    using DataStructs;

    public class SpecialOfferAbilityWidget : CustomWidget
    {
        public const string TypeName = "SpecialOfferAbilityWidget";
        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SpecialOfferAbilityWidget));
        [BindWidget("abilityImage")]
        protected ImageWidget _abilityImageWidget;
        [BindWidget("abilityHint")]
        protected HintAreaWidget _abilityHintWidget;// панель, хранящая тулбокс
        [BindWidget("abilityDesc")]
        protected RichTextWidget _abilityDescWidget;
        
        private RPG.AbilityBase _ability;
        /// <summary>
        /// Set in OnAddedToParent; until then _updateWidget returns at once.
        /// </summary>
        private bool bAdded;


        public SpecialOfferAbilityWidget()
        {
            if (this.GetType() == typeof(SpecialOfferAbilityWidget))
                Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        internal void init(ArmyUnit creatureDescription, uint abilityId)
        {
            _ability = RPG.UpgradeAbilityManager.getInstanceAbilityFromTemplate(abilityId, creatureDescription);
            // A missing ability is logged and still drawn, with the invalid icon and an empty
            // description.
            if (_ability == null)
            {
                _log.Error("Ability not found, id = {0}", abilityId);
            }
            _updateWidget();
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            bAdded = true;
            _updateWidget();
        }

        private void _updateWidget()
        {
            if (!bAdded)
                return;

            var icon = "textures/abilities/invalidicon";
            if (_ability == null)
            {
                _abilityImageWidget.ImageId = icon;
                _abilityDescWidget.Format("");
                return;
            }

            if (!string.IsNullOrEmpty(_ability.iconPath))
                icon = _ability.iconPath;
            // Active abilities pick their tooltip template by whether the shot count is unlimited;
            // passive abilities always use the passive template.
            if (_ability.isActive)
            {
                _abilityHintWidget.ToolTip.TextId = _ability.isUnlimitedShotCount ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate;
            }
            else
            {
                _abilityHintWidget.ToolTip.TextId = UnitFullInfoForm.abilityPassiveTemplate;
            }

            // Tooltip parameters are taken from the ability through AbilityButtonContext, wrapped
            // by DigitsFormat.
            var ctx = new AbilityButtonContext { ability = _ability };
            var prec = new DigitsFormat(ctx.OnContextParam);

            _abilityHintWidget.ToolTip.Context = prec.OnContextParam;

            _abilityImageWidget.ImageId = icon;
            _abilityDescWidget.Format(_ability.getNameTag());

        }

      

    }
}
