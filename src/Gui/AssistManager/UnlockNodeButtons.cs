/*
 * Displays the buy-or-invite buttons for unlocking a locked node. If the node's info yields an
 * unlock shop item, the buy panel is shown with its price, otherwise only the invite panel. create
 * attaches the widget to its parent and then runs _init. _updateWidgets does nothing until
 * OnAddedToParent has set _bInited, and both methods end by refreshing the widgets. A buy request
 * sets _bWaitForBuy, which disables every button. While that flag is set, updateGUIState closes
 * the form once the node is no longer locked by friends.
 */
using Common;
using UnityEngine;
using Logic;
using SharedTypes;
using DataStructs;

namespace Gui {
    public class UnlockNodeButtons : InfoMessageCustomButtons {
        
        public new const string TypeName = "UnlockNodeButtons";
        
        /// <summary>
        /// Activity info handed in by create; it is used both to look up the unlock shop item and
        /// to request the purchase.
        /// </summary>
        private Logic.ActivityInfo _info;
        
        /// <summary>
        /// Holds uint.MaxValue until _init stores the real node id.
        /// </summary>
        private uint _globalNodeId = uint.MaxValue;
        
        [BindWidget("invite_buy")]
        protected Widget _invite_buy_panel;
        
        [BindWidget("invite")]
        protected Widget _invite_panel;
        
        [BindWidget("buyBtn")]
        protected ButtonExWidget _buyBtn;
        
        [BindWidget("inviteBtn")]
        protected ButtonExWidget _inviteBtn;
        
        [BindWidget("inviteBtn2")]
        protected ButtonExWidget _inviteBtn2;

        private LogicSession _session = GameCore.getSession();
        private ItemForCredits2 _buyUnlockItem;
        private bool _bInited;
        /// <summary>
        /// True while an unlock purchase is pending; it keeps all three buttons disabled and turns
        /// on the lock check in updateGUIState.
        /// </summary>
        private bool _bWaitForBuy;
        
        public UnlockNodeButtons() {
            // Reset runs here only when the runtime type is exactly this class, so subclasses do
            // not get it from this constructor.
            if ((base.GetType() == typeof(UnlockNodeButtons))) {
                this.Reset();
            }
        }

        public override string GetTypeName() {
            return TypeName;
        }

        /// <summary>
        /// Returns null without creating anything when no parent is given. The widget is added to
        /// the parent before _init, so node data is filled in after attachment.
        /// </summary>
        public static InfoMessageCustomButtons create(Widget parentWidget, uint globalNodeId, ActivityInfo activityInfo) {
            if (parentWidget == null) {
                return null;
            }
            UnlockNodeButtons obj = new UnlockNodeButtons();
            parentWidget.AddChild(obj);
            obj._init(globalNodeId, activityInfo);
            return obj;
        }

        void _init(uint globalNodeId, ActivityInfo activityInfo) {
            _globalNodeId = globalNodeId;
            _info = activityInfo;
            // A null result means the node cannot be bought, and the invite-only panel is shown
            // instead.
            _buyUnlockItem = UnlockNodeHelper.getUnlockNodeShopItem(_info);
            _updateWidgets();
        }

        void _updateWidgets() {
            // Bound widgets are only touched after OnAddedToParent has set _bInited.
            if (!_bInited)
                return;

            // Exactly one of the two panels is visible, because the invite panel always takes the
            // opposite visibility.
            _invite_buy_panel.Visible = _buyUnlockItem != null;
            _invite_panel.Visible = !_invite_buy_panel.Visible;
            if (_buyUnlockItem != null) {
                _buyBtn.Format(_buyUnlockItem.actualPrice);
                _buyBtn.IconId = ShopHelper.getPriceIconId(_buyUnlockItem.credits);
            }

            // One flag drives all three buttons: they are disabled while the session waits for a
            // battle start, while it waits for a trade result, or while this widget waits for its
            // own purchase.
            bool bEnabled = !_session.waitingForStartBattle && !_session.waitingForTradeOperationResult && !_bWaitForBuy;
            _buyBtn.Enabled = bEnabled;
            _inviteBtn.Enabled = bEnabled;
            _inviteBtn2.Enabled = bEnabled;
        }

        public override void OnAddedToParent() {
            base.OnAddedToParent();
            _bInited = true;
            // Listeners are attached here, once the bound buttons exist. Both invite buttons share
            // the same handler.
            _buyBtn.Listener += this.OnButtonListener;
            _inviteBtn.Listener += this.OnButtonListener;
            _inviteBtn2.Listener += this.OnButtonListener;
            _updateWidgets();
        }

        public void OnButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam) {
            // Only click events act; every other button event is ignored.
            if (theEvent != ButtonEvent.Click) 
                return;

            if ((theWidget == _inviteBtn) || (theWidget == _inviteBtn2)) {
                _inviteFriends();
            }
            else if (theWidget == _buyBtn) {
                _buyUnlock();
            }
        }

        void _inviteFriends() {
            GameCore.getSession().inviteFriends();
            _closeForm();
        }

        void _buyUnlock() {
            // The return value sets the wait flag right away. The startBuy callback passed in can
            // overwrite it later with its own result.
            _bWaitForBuy = UnlockNodeHelper.tryBuyUnlockNode(_globalNodeId, _info, startBuy);
            _updateWidgets();
        }

        /// <summary>
        /// Callback for the purchase helper; it stores whether the purchase started and refreshes
        /// the buttons.
        /// </summary>
        public void startBuy(bool startBuyRes) {
            _bWaitForBuy = startBuyRes;
            _updateWidgets();
        }
        
        public override void updateGUIState() {
            _updateWidgets();
            // если ждем, пока купит, то надо проверять находится ли игрок в нужном поселении
            if (_bWaitForBuy) {
                // A null flag set, or one without LOCK_BY_FRIENDS, means the node is no longer
                // friend-locked, so the pending purchase form closes.
                CFlags flags = _session.location.getNodeDisabledState(_globalNodeId);
                if ((flags == null) || !flags.Is(NodeActivityFlags.LOCK_BY_FRIENDS))
                    _closeForm();
            }
        }
    }
}
