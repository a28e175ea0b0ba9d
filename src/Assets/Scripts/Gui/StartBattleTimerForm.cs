using System;

namespace Gui
{
    /// <summary>
    /// The countdown shown when a rated PvP battle has been found (LocationClient.onStartBattle with
    /// showCountdownTimer): it counts the seconds down to the battle, then closes itself and calls the
    /// callback given to show (if any).
    /// </summary>
    public sealed class StartBattleTimerForm : Form
    {
        public const string TypeName = "StartBattleTimerForm";

        /// <summary>Seconds of the countdown (the same "3, 2, 1" as the arena's own countdown).</summary>
        public const int TimerSeconds = 3;

        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(StartBattleTimerForm));

        [BindWidget("title")]
        private RichTextWidget _title = null;

        [BindWidget("timer")]
        private RichTextWidget _timer = null;

        private float _timeLeft;
        private int _shownSeconds = -1;
        private Action _onFinished;

        public StartBattleTimerForm()
        {
            if (GetType() == typeof(StartBattleTimerForm))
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
            return new StartBattleTimerForm().Copy(this);
        }

        /// <summary>Starts the countdown; onFinished (may be null) is called when it reaches zero.</summary>
        public static StartBattleTimerForm show(Action onFinished)
        {
            StartBattleTimerForm form = Manager.Singleton.ActivateForm(TypeName, true) as StartBattleTimerForm;
            if (form == null)
            {
                _Log.Error("StartBattleTimerForm: create failure");
                return null;
            }
            form._start(onFinished);
            return form;
        }

        public static void close()
        {
            if (Manager.Singleton.FindForm(TypeName) != null)
            {
                Manager.Singleton.DeactivateForm(TypeName);
            }
        }

        /// <summary>Whole seconds left before the battle.</summary>
        public int secondsLeft
        {
            get { return (int)Math.Ceiling(Math.Max(0f, _timeLeft)); }
        }

        private void _start(Action onFinished)
        {
            _onFinished = onFinished;
            _timeLeft = TimerSeconds;
            _shownSeconds = -1;
            if (_title != null)
            {
                _title.TextId = "SBTF_Title";
            }
            _updateTimer();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (_timeLeft <= 0f)
            {
                return;
            }
            _timeLeft -= theDelta;
            _updateTimer();
            if (_timeLeft <= 0f)
            {
                Action onFinished = _onFinished;
                _onFinished = null;
                Manager.Singleton.DeactivateForm(this);
                if (onFinished != null)
                {
                    onFinished();
                }
            }
        }

        public override void KeyDown(UnityEngine.KeyCode key)
        {
            // the battle is starting: the countdown can't be cancelled
        }

        private void _updateTimer()
        {
            int seconds = secondsLeft;
            if (seconds != _shownSeconds && _timer != null)
            {
                _shownSeconds = seconds;
                _timer.Format(seconds);
            }
        }
    }
}
