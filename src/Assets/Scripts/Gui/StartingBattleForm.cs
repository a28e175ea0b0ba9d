using Logic;
using ZENRAVIAClient.UnityClient;

namespace Gui
{
    /// <summary>
    /// The "battle is starting" screen shown while the client waits for the server to start a PvE or asynchronous
    /// PvP battle (LogicSession.setWaitingForStartBattleShowForm). It closes when the session stops waiting: the
    /// battle scene loads, or the start failed (startBattleFailed).
    /// </summary>
    public sealed class StartingBattleForm : Form
    {
        public const string TypeName = "StartingBattleForm";

        [BindWidget("text")]
        private RichTextWidget _text = null;

        [BindWidget("waitAnim")]
        private AnimationWidget _waitAnim = null;

        public StartingBattleForm()
        {
            if (GetType() == typeof(StartingBattleForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Clone()
        {
            return new StartingBattleForm().Copy(this);
        }

        public static StartingBattleForm Show()
        {
            StartingBattleForm form = Manager.Singleton.FindForm(TypeName) as StartingBattleForm;
            if (form == null)
            {
                form = Manager.Singleton.ActivateForm(TypeName, true) as StartingBattleForm;
            }
            return form;
        }

        public static void Close()
        {
            if (Manager.Singleton.FindForm(TypeName) != null)
            {
                Manager.Singleton.DeactivateForm(TypeName);
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                session.startBattleFailed += _onStartBattleFailed;
                if (_text != null)
                {
                    _text.TextId = session.waitBattleState == LogicSession.WaitBattleState.WAIT_APVP
                        ? "SBF_StartingAsyncPvpBattle" : "SBF_StartingBattle";
                }
            }
            if (_waitAnim != null)
            {
                _waitAnim.Start();
            }
        }

        public override void OnDeactivate()
        {
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                session.startBattleFailed -= _onStartBattleFailed;
            }
            if (_waitAnim != null)
            {
                _waitAnim.Stop();
            }
            base.OnDeactivate();
        }

        public override void KeyDown(UnityEngine.KeyCode key)
        {
            // nothing to do until the server answers: the keys must not reach the forms below
        }

        private void _onStartBattleFailed(BattleStartErrorCodes errorCode)
        {
            Close();
        }
    }
}
