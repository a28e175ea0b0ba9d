/*
 * Shows a two-phase countdown while a battle loads: a 30-second connection wait, then a 120-second
 * loading wait with a cancel button. OnUpdate subtracts each frame's time and drives the progress
 * bar and the seconds label. When the second phase runs out, or cancel is clicked, the form closes
 * and sends a waiting-abort request through the arena. setArena must therefore be called before
 * either of those can happen.
 */
namespace Gui
{
	public class WaitingLoadBattleForm : Form
    {
        public const float timeWaitConnection = 30.0f;
        public const float timeWaitLoading = 120.0f;
        public const string TypeName = "WaitingLoadBattleForm";

        [BindWidget("wait_time_bar")]
        private ProgressWidget _waitTimeProgress;
        [BindWidget("cancelButton")]
        private ButtonWidget _btnCancel;
        [BindWidget("text_wait_connection")]
        private RichTextWidget _txtWaitConnect;
        [BindWidget("text_wait_loading")]
        private RichTextWidget _txtWaitLoad;
        [BindWidget("time_wait")]
        private RichTextWidget _remainTimeWaitText;
        /// <summary>
        /// False during the connection phase and set true when the loading phase starts; from then
        /// on, running out of time aborts instead of switching phase.
        /// </summary>
        private bool _btnCancelIsShow = false;
        private Arena _arena;

        public WaitingLoadBattleForm()
        {
            if (this.GetType() == typeof(WaitingLoadBattleForm))
            {
                this.Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        private float _waitProgressTime = float.Epsilon;
        private float _currCommonTime = float.Epsilon;


        public override void OnActivate()
        {
            base.OnActivate();

            _waitTimeProgress.SetValue(1.0f);
            _currCommonTime = timeWaitConnection;
            _waitProgressTime = _currCommonTime;
            _remainTimeWaitText.Format(" ");
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_waitTimeProgress != null) 
            {
                _waitProgressTime -= theDelta;
                // Progress is the remaining share of the current phase: 15 seconds left of 30
                // gives 0.5. The label shows whole seconds by truncation, so 14.7 shows as 14.
                _waitTimeProgress.Value = _waitProgressTime / _currCommonTime;

                if(_remainTimeWaitText != null)
                {
                    _remainTimeWaitText.Format((int)_waitProgressTime);
                }
                
                // When the first phase ends, the loading phase starts with a full bar, the cancel
                // button and the loading text. When the second phase ends, the form closes and
                // sends the abort request.
                if (_waitProgressTime <= float.Epsilon)
                {
                    if (_btnCancelIsShow)
                    {
                        Close();
                        _arena.networkHelper.sendWaitingAbortRequest();
                    }
                    else
                    {
                        _currCommonTime = timeWaitLoading;
                        _waitProgressTime = _currCommonTime;
                        _waitTimeProgress.Value = 1.0f;
                        _btnCancelIsShow = true;
                        if(_remainTimeWaitText != null)
                        {
                            _remainTimeWaitText.Format((int)_waitProgressTime);
                        }
                        if(_btnCancel != null)
                        {
                            _btnCancel.Visible = true;
                        }
                        if (_txtWaitConnect != null)
                        {
                            _txtWaitConnect.Visible = false;
                        }
                        if (_txtWaitLoad != null)
                        {
                            _txtWaitLoad.Visible = true;
                        }
                    }
                }
            }
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    switch (theButton.Name)
                    {
                        // Matched by the widget's name rather than by comparing against the bound
                        // _btnCancel field.
                        case "cancelButton":
                            Close();
                            _arena.networkHelper.sendWaitingAbortRequest();
                            break;
                    }
                    break;
            }
        }

        public static WaitingLoadBattleForm Show()
        {
            var ret = Manager.Singleton.ActivateForm(TypeName) as WaitingLoadBattleForm;
            
            return ret;
        }

        /// <summary>
        /// Deactivates by type name, so no instance is needed.
        /// </summary>
        public static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
        }

        internal void setArena(Arena arena)
        {
            _arena = arena;
        }
    }
}
