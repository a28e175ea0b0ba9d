/*
 * A button that doubles as a tooltip owner, exposing its own tooltip and reporting the pointer as
 * over it whenever the button is visible.
 */
using UnityEngine;

namespace Gui.Tablets
{
    public class AttackButtonWidget : ButtonWidget, IToolTipOwner
    {
        public const string TypeName = "attack_button";

        public AttackButtonWidget()
        {
            if (GetType() == typeof(AttackButtonWidget))
                Reset();
        }

        ToolTipData IToolTipOwner.ToolTip
        {
            get { return ToolTip; }
        }

        bool IToolTipOwner.IsMouseOver
        {
            get { return Visible; }
        }
    }
}
