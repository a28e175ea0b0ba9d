using Battle;
using RPG;

namespace Gui
{
    // One ability button of the arena panel: its widget, the ability of the selected stack shown on it and that
    // ability's state (AbilityProcessor.CurrData).
    public class AbilitySlotData
    {
        public AbilityWidget                Widget  { get; private set; }
        public AbilityBase                  Ability { get; set; }
        public AbilityProcessor.CurrData    Data    { get; set; }
        public AbilityBtnState              State   { get; private set; }

        public AbilitySlotData(AbilityWidget widget)
        {
            Widget = widget;
            State = AbilityBtnState.Disable;
        }

        // Shows the state: a disabled ability is frozen (with its cooldown as the frozen part), the active one is
        // pressed.
        public void SetState(AbilityBtnState state)
        {
            State = state;
            if (Widget == null)
            {
                return;
            }
            Widget.Visible = Ability != null;
            Widget.Pressed = state == AbilityBtnState.Active;
            Widget.Frozen = state == AbilityBtnState.Disable;

            int cdRemain = (Data != null && Data.cooldownData != null) ? Data.cooldownData.remainStep : 0;
            Widget.WeakFrozen = cdRemain > 0;
            if (Ability != null && Ability.cooldown > 0)
            {
                Widget.FrozenValue = (float)cdRemain / Ability.cooldown;
            }
            else
            {
                Widget.FrozenValue = 0.0f;
            }
        }

        // Back to the state the processor gave the ability (the button is no longer the chosen one).
        public void ResetState()
        {
            SetState((Data != null && Data.state != AbilityBtnState.Active) ? Data.state :
                (Ability != null ? AbilityBtnState.Enable : AbilityBtnState.Disable));
        }

        // The slot shows nothing (no stack selected or fewer abilities than slots).
        public void Reset()
        {
            Ability = null;
            Data = null;
            State = AbilityBtnState.Disable;
            if (Widget != null)
            {
                Widget.Pressed = false;
                Widget.Frozen = false;
                Widget.WeakFrozen = false;
                Widget.Visible = false;
            }
        }
    }
}
