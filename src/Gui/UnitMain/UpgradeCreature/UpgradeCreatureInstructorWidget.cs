/*
 * Wraps a button whose inner widget shows one upgrade option. setData reads the ispremium user
 * attribute and passes it, with the unit, to the inner content widget when that widget is of the
 * content type. It then sets the button tooltip for the premium or normal option.
 */
using UnityEngine;
using Logic;
using DataStructs;
using SharedTypes;

namespace Gui
{
    public class UpgradeCreatureInstructorWidget : CustomWidget
    {
        public new const string TypeName = "UpgradeCreatureInstructorWidget";

        public UpgradeCreatureInstructorWidget() {
            // isPremium stays false until setData reads the attribute.
            isPremium = false;
            if ((base.GetType() == typeof(UpgradeCreatureInstructorWidget))) {
                this.Reset();
            }
        }

        public bool isPremium {
            get;
            private set;
        }

        public const string premiumAttrName = "ispremium";

        [BindWidget("button")]
        public ButtonComplexWidget button {
            get;
            private set;
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public void setData(ArmyUnit creatureDesc) {
            isPremium = GetUserAttributeHelper.getAsBoolean(this, premiumAttrName);
            // If the button's inner widget is some other type, the content is left unfilled, but
            // the tooltip is still set.
            UpgradeCreatureInstructorContentWidget content = button.internalWidget as UpgradeCreatureInstructorContentWidget;
            if (content != null) {
                content.setData(isPremium, creatureDesc);
            }

            if (isPremium) {
                button.ToolTip.TextId = "UCInstr_BeginLearnToolPremium";
            }
            else {
                button.ToolTip.TextId = "UCInstr_BeginLearnToolNormal";
            }
        }
    }
}
