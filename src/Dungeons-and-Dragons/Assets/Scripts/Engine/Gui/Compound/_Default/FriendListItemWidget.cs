/*
 * Shows one friend row in a list view: a selector image whose frame follows the item state, a name
 * text, and a bullet icon that appears enabled, disabled or as a remove icon. Child widgets are
 * bound by name and set up in OnAddedToParent, and only then is the name formatted. Blinking hands
 * the selector frame to a toggle strategy. The strategy switches a private visual state on and off
 * and forces state updates until it stops.
 */
using UnityEngine;
using System;

namespace Gui
{
    public sealed class FriendListItemWidget : ListViewItemWidget, IBlinker
    {
        public const string TypeName = "FriendListItemWidget";

        private bool _bControlsInited = false;
        private bool _isBulletVisible = false;
        private bool _isBulletEnabled = false;
        private bool _fixedVisualState = false;

        /// <summary>
        /// Bullet visibility is only stored here. The icons pick it up when the widget is added to
        /// a parent.
        /// </summary>
        public FriendListItemWidget(string friendName, string socNetworkId, bool withBullet)
            : this()
        {
            this.FriendName = friendName;
            this.SocNetworkId = socNetworkId;
            this._isBulletVisible = withBullet;
        }

        public FriendListItemWidget()
        {
            Reset();
        }
        
        public string FriendName { get; private set; }
        public string SocNetworkId { get; private set; }

        public bool isBulletVisible
        {
            get
            {
                return _isBulletVisible;
            }
            set
            {
                _isBulletVisible = value;
                
                // Before binding, only the flag is stored and OnAddedToParent applies it. While
                // the bullet is shown, the disabled icon takes the place of the remove icon.
                if (_iconWidget != null)
                {
                    _iconDisabledWidget.Visible = _isBulletVisible;
                    _iconRemoveWidget.Visible = !_isBulletVisible;
                }
                Invalidate();
            }
        }

        public bool isBulletEnabled
        {
            get
            {
                return _isBulletEnabled;
            }
            set
            {
                _isBulletEnabled = value;
                
                if (_iconWidget != null)
                {
                    // Visible and enabled shows the icon. Visible and not enabled shows the
                    // disabled icon. A hidden bullet shows neither of these two.
                    _iconWidget.Visible = _isBulletVisible && _isBulletEnabled;
                    _iconDisabledWidget.Visible = _isBulletVisible && !_isBulletEnabled;
                }
                Invalidate();
            }
        }

        private ListViewItemState _visualState = ListViewItemState.Normal;
        private ListViewItemState visualState
        {
            get
            {
                // A disabled item always reports Disable, so a blink can never paint an active or
                // normal frame over it.
                return (mState == ListViewItemState.Disable) ? mState : _visualState;
            }
            set
            {
                _visualState = value;
            }
        }
        
        bool _blinking = false;
        public bool blinking
        {
            get
            {
                return _blinking;
            }
            set
            {
                _blinking = value;
                // True starts blinking and false stops it, through BlinkerExtensions. OnUpdate
                // advances blinking only if blinkStrategy has also been set.
                if (_blinking)
                    BlinkerExtensions.startBlink(this);
                else
                    BlinkerExtensions.stopBlink(this);
            }
        }

        public BlinkStrategy blinkStrategy { get; set; }

        [BindWidget("selector")]
        private readonly ImageWidget _selectorWidget;

        [BindWidget("icon")]
        private readonly ImageWidget _iconWidget;

        [BindWidget("icon_disabled")]
        private readonly ImageWidget _iconDisabledWidget;

        [BindWidget("icon_remove")]
        private readonly ImageWidget _iconRemoveWidget;

        [BindWidget("text")]
        private readonly RichTextWidget _textWidget;

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The enabled icon starts hidden whatever isBulletEnabled holds, and it appears only
            // after isBulletEnabled is set again.
            _iconWidget.Visible = false;
            _iconDisabledWidget.Visible = this.isBulletVisible;
            _iconRemoveWidget.Visible = !this.isBulletVisible;

            // _updateWidget does nothing until this flag is set, because the text widget is not
            // bound before this point.
            _bControlsInited = true;

            _updateWidget();
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            if (blinking && blinkStrategy != null)
                blinkStrategy.update(theDelta);
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // While a blink runs, the selector follows the strategy's visual state instead of the
            // real item state. The enum value is cast directly to the image frame index.
            _selectorWidget.ImageFrame = (uint)((_fixedVisualState)?visualState:mState);
        }

        void _updateWidget()
        {
            if (!_bControlsInited)
                return;
            if (String.IsNullOrEmpty(FriendName)) 
                return;
            _textWidget.Format(FriendName);
        }

        public BlinkStrategy makeDefaultBlinkStrategy()
        {
            // The strategy flips visualState between Active and Normal and forces a state refresh
            // each time, so OnUpdateState repaints the selector. onStarting and onStopped switch
            // the selector between that state and mState.
            return new GenericToggleBlinkStrategy()
            {
                onStarting = () =>
                {
                    _fixedVisualState = true;
                },
                highlightAction = () =>
                {
                    this.visualState = ListViewItemState.Active;
                    UpdateState(Widget.UpdateOptions.Force);
                },
                nohighlightAction = () =>
                {
                    this.visualState = ListViewItemState.Normal;
                    UpdateState(Widget.UpdateOptions.Force);
                },
                onStopped = () =>
                {
                    _fixedVisualState = false;
                }
            };
        }
    }
}
