/*
 * Shows whether the hero holds a premium licence, how much of it remains, and a button that opens
 * the licence shop. OnUpdateData fetches the licence, gives it to the tooltips and timer label as
 * context, and runs OnTick at once. OnTick works out Premium or Normal by comparing the expiry
 * with the current Unix time, redraws the state-dependent parts only when the state changes, and
 * refreshes the timer text, glow and progress on every call. A session heroDescUpdated event
 * invalidates the data, which sends it back through OnUpdateData.
 */
using UnityEngine;
using Logic;

using Impact = SharedTypes.GlobalImpacts;

namespace Gui
{
    public sealed class PremiumLicenseBarWidget : CustomWidget
    {
        public enum State { Invalid = -1, Premium, Normal }
        public const string TypeName = "premium_license_bar";

        [BindWidget("back_image")]          private ImageWidget _backImage;
        [BindWidget("progress_widget")]     private ProgressWidget _progressWidget;
        [BindWidget("progress_tooltip")]    private HintAreaWidget _progressTooltip;
        [BindWidget("caption_label")]       private RichTextWidget _captionLabel;
        [BindWidget("gizmo_image")]         private ImageWidget _gizmoImage;
        [BindWidget("gizmo_tooltip")]       private HintAreaWidget _gizmoTooltip;
        [BindWidget("gizmo_glow")]          private MaterialDrawerWidget _gizmoGlowEffect;
        [BindWidget("shop_button")]         private ButtonWidget _shopButton;
        [BindWidget("timer_widget")]        private ImageWidget _timerWidget;
        [BindWidget("timer_label")]         private RichTextWidget _timerLabel;
        [BindWidget("timer_glow")]          private MaterialDrawerWidget _timerGlowEffect;

        private Impact.GlobalImpactDescription _premiumLicense  = null;
        /// <summary>
        /// Starts as Invalid so the first OnTick always counts as a state change and sets every
        /// frame and visibility.
        /// </summary>
        private State                           _state          = State.Invalid;

        public PremiumLicenseBarWidget()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            if (_shopButton != null) _shopButton.Listener += _onBuyButtonEvent;
            
            if (GameCore.getSession() != null)  
                GameCore.getSession().heroDescUpdated += _onHeroDescriptionUpdated;
        }
        public override void OnRemovedFromParent()
        {
            // Removes the session handler added on attach, so a detached bar no longer invalidates
            // its data.
            base.OnRemovedFromParent();

            if (GameCore.getSession() != null)  
                GameCore.getSession().heroDescUpdated -= _onHeroDescriptionUpdated;
        }

        public override void OnTick()
        {
            State oldState = _state;
            // Premium only while a licence exists and its expiry is still ahead of the current
            // Unix time.
            _state = _premiumLicense != null && _premiumLicense.expDateTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime() ? State.Premium : State.Normal;

            bool stateChanged = oldState != _state;
            if (stateChanged)
            {
                // Premium is 0 and Normal is 1, so these values pick the image frames directly.
                if (_backImage          != null)    _backImage.ImageFrame = (uint)_state;
                if (_gizmoImage         != null)    _gizmoImage.ImageFrame = (uint)_state;

                if (_gizmoTooltip       != null)    _gizmoTooltip.ToolTip.TextId = (_state == State.Premium) ? "pls_gizmo_tooltip" : "pls_gizmo_tooltip_no_aura";
                if (_captionLabel       != null)    _captionLabel.Text = Common.TextManager.Singleton.GetText(_state == State.Premium ? "pls_royal_aura" : "pls_no_aura");
                if (_progressWidget     != null)    _progressWidget.Visible = _state == State.Premium;
                if (_timerWidget        != null)    _timerWidget.Visible = _state == State.Premium;
            }

            // With start 1000, expiry 5000 and a current time of 4000, the total is 4000 and 1000
            // remains. The progress below then reads 0.25. Both values are 0 outside Premium.
            int totalLifeTime   = _state == State.Premium ? _premiumLicense.expDateTime - _premiumLicense.startTime : 0;
            int licenceLifeTime = _state == State.Premium ? _premiumLicense.expDateTime - ZENRAVIA.Server.Times.TimeManager.getUnixTime() : 0;

            if (_state == State.Premium 
                && _timerWidget != null && _timerWidget.Visible 
                && _timerLabel != null)
            {
                // Chooses the short timer text when less than 86400 remains and the long one
                // otherwise. InvalidateText makes the label format again against the licence
                // context.
                _timerLabel.TextId = (licenceLifeTime < 86400) ? "pls_timer_short" : "pls_timer_long";
                _timerLabel.InvalidateText();
            }
            
            LogicSession ls = GameCore.getSession();
            // Glows once the remaining time falls below the session's
            // premiumLicenseOfferFirstRemindTime. The IsPlaying checks keep a running animation
            // from restarting on every tick and stop it only if it is playing.
            if (_state == State.Premium && ls != null && licenceLifeTime < ls.baseCoefficients.premiumLicenseOfferFirstRemindTime)
            {
                if (_gizmoGlowEffect != null && !_gizmoGlowEffect.IsPlaying)    _gizmoGlowEffect.StartAnimation(-1);
                if (_timerGlowEffect != null && !_timerGlowEffect.IsPlaying)    _timerGlowEffect.StartAnimation(-1);
            }
            else
            {
                if (_gizmoGlowEffect != null && _gizmoGlowEffect.IsPlaying)     _gizmoGlowEffect.StopAnimation(true);
                if (_timerGlowEffect != null && _timerGlowEffect.IsPlaying)     _timerGlowEffect.StopAnimation(true);
            }

            // Progress is the fraction of the licence still remaining. A zero total gives 0
            // instead of dividing by zero.
            if (_progressWidget != null && _progressWidget.Visible)
            {
                if (_state == State.Premium)
                    _progressWidget.Value = totalLifeTime > 0 ? (float)licenceLifeTime / (float)totalLifeTime : 0f;
                else
                    if (_progressWidget.Value != 1f) _progressWidget.Value = 1f;
            }

            if (_progressTooltip    != null)    _progressTooltip.ToolTip.TextId = (_state == State.Premium) ? "pls_bar_progress_tooltip" : "pls_bar_progress_tooltip_no_aura";
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            // Passes the licence to each context; the context can be built even when no licence
            // was found.
            _premiumLicense = PremiumLicenseHelper.FindPremium();

            if (_progressTooltip != null)   _progressTooltip.ToolTip.Context = new Common.LicenseContext(_premiumLicense);
            if (_gizmoTooltip != null)      _gizmoTooltip.ToolTip.Context = new Common.LicenseContext(_premiumLicense);
            if (_timerLabel != null)        _timerLabel.Context = new Common.LicenseContext(_premiumLicense);

            // Runs the state logic at once so the bar matches the new data without waiting for the
            // next tick.
            OnTick();
        }

        
        public void _onHeroDescriptionUpdated()
        {
            InvalidateData();
        }
        public void _onBuyButtonEvent(ButtonWidget button, ButtonEvent buttonEvent, object eventParam)
        {
            // Only Click opens the shop; other button events are ignored.
            if (buttonEvent == Gui.ButtonEvent.Click)
                PremiumLicenseShopForm.Activate();
        }
    }

}
