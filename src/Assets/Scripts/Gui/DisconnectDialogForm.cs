using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Tells the player that the connection to the game server is lost. When the game can't go on the button
    /// restarts the client (back to the login screen, GameCore.RestartApplication); otherwise it only closes the box.
    /// </summary>
    public sealed class DisconnectDialogForm : Form
    {
        public const string TypeName = "DisconnectDialogForm";

        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(DisconnectDialogForm));

        [BindWidget("title")]
        private RichTextWidget _title = null;

        [BindWidget("text")]
        private RichTextWidget _text = null;

        [BindWidget("okButton")]
        private ButtonWidget _okButton = null;

        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeButton = null;

        private bool _canContinue;

        public DisconnectDialogForm()
        {
            if (GetType() == typeof(DisconnectDialogForm))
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
            return new DisconnectDialogForm().Copy(this);
        }

        /// <summary>Whether closing the box lets the game go on (else it restarts the client).</summary>
        public bool canContinue
        {
            get { return _canContinue; }
        }

        /// <summary>Shows the box with theMessage (a text id and its parameters, as RichTextWidget.Format takes).</summary>
        public static DisconnectDialogForm show(bool theCanContinue, params object[] theMessage)
        {
            DisconnectDialogForm form = Manager.Singleton.FindForm(TypeName) as DisconnectDialogForm;
            bool isShown = form != null;
            if (form == null)
            {
                form = Manager.Singleton.ActivateForm(TypeName, true) as DisconnectDialogForm;
            }
            if (form == null)
            {
                _Log.Error("DisconnectDialogForm: create failure");
                return null;
            }
            form._init(theCanContinue, isShown, theMessage);
            return form;
        }

        public static void close()
        {
            if (Manager.Singleton.FindForm(TypeName) != null)
            {
                Manager.Singleton.DeactivateForm(TypeName);
            }
        }

        private void _init(bool theCanContinue, bool theWasShown, object[] theMessage)
        {
            // once the shown box says the game can't go on, a later "can continue" message must not take that back
            _canContinue = theCanContinue && (!theWasShown || _canContinue);
            if (_title != null)
            {
                _title.TextId = "MT_Title_Disconnected";
            }
            if (_text != null && theMessage != null && theMessage.Length > 0)
            {
                _text.Format(theMessage);
            }
            if (_closeButton != null)
            {
                _closeButton.Visible = _canContinue;
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            if (theEvent == ButtonEvent.Click && (theButton == _okButton || theButton == _closeButton))
            {
                _onClose();
            }
        }

        public override void KeyDown(KeyCode key)
        {
            if (key == KeyCode.Escape || key == KeyCode.Return || key == KeyCode.KeypadEnter)
            {
                _onClose();
            }
        }

        private void _onClose()
        {
            bool restart = !_canContinue;
            Manager.Singleton.DeactivateForm(this);
            if (restart && GameCore.instance != null)
            {
                GameCore.instance.RestartApplication(true);
            }
        }
    }
}
