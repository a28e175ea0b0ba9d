/*
 * Shows a wait screen for a PvP battle request, which the player can cancel with Escape or the
 * cancel button. Cancelling sends the cancel request through the session, subscribes to its
 * startBattleFailed event and disables the form. The form unsubscribes and closes when that event
 * fires.
 */
using Logic;
using Common;
using ZENRAVIAClient.UnityClient;
using Common.Logger;

namespace Gui
{
    public sealed class WaitingPvPBattleForm : Form
    {
        public const string TypeName = "WaitingPvPBattleForm";

        public WaitingPvPBattleForm()
        {
            if (this.GetType() == typeof(WaitingPvPBattleForm))
                Reset();
        }

        public override void KeyDown(UnityEngine.KeyCode key)
        {
            switch (key)
            {
                case UnityEngine.KeyCode.Escape:
                    this._cancelBattle();
                    break;
                default:
                    base.KeyDown(key);
                    break;
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    switch (theButton.Name)
                    {
                        case "cancelButton":
                            this._cancelBattle();
                            break;
                    }
                    break;
            }
        }

        private void _cancelBattle()
        {
            var s = GameCore.getSession();
            if (s != null)
            {
                
                s.clientCancelsPvPBattleRequest();
                s.startBattleFailed += onStartBattleFailed;
            }
            // The form stays disabled, so further clicks and keys are blocked until the failure
            // event closes it.
            Enabled = false;
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static WaitingPvPBattleForm Show()
        {
            var ret = Manager.Singleton.ActivateForm(TypeName) as WaitingPvPBattleForm;
            return ret;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
        }

        /// <summary>
        /// Removes itself from startBattleFailed before closing, so later failures do not reach
        /// this closed form.
        /// </summary>
        public void onStartBattleFailed(BattleStartErrorCodes errorCode)
        {
            var s = GameCore.getSession();
            if (s != null)
            {
                s.startBattleFailed -= onStartBattleFailed;
            }
            Close();
        }
    }
}
