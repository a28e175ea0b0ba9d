/*
 * Shows one friendship mail message in one of four modes fixed at construction: an incoming
 * request with accept and reject buttons, or a notice that friendship was accepted, removed or
 * rejected. The owner calls the update method that matches the mode. Each one stores the info,
 * sets the sender's object id, reconfigures the base-class controls for that mode and then calls
 * _updatePlayerInfo. Button clicks reach onButtonEvent, which hands the stored request to the
 * session's friendship manager. updateMessage fills the message text with the sender's player
 * name.
 */
using System.Collections.Generic;

namespace Gui
{
    public sealed class FriendshipMessageWidget : MailMessageWidget
    {
        /// <summary>
        /// Fixed per widget by the constructor; each update method checks it and refuses data meant
        /// for another mode.
        /// </summary>
        public enum Mode
        {
            Unknown = 0,
            Request,
            Accept,
            Remove,
            Rejected
        };

        public const string _avatarPath = @"textures/units_avatars/";

        /// <summary>
        /// Only the info field that matches _mode is ever assigned, because the other update
        /// methods return early; the rest stay null.
        /// </summary>
        private SharedTypes.FriendshipRequestInfo _requestInfo = null;
        private SharedTypes.HeroFriendshipAccepted _acceptInfo = null;
        private SharedTypes.HeroFriendshipRemoved _removeInfo = null;
        private SharedTypes.HeroFriendshipRejected _rejectedInfo = null;

        private Mode _mode = Mode.Unknown;

        public FriendshipMessageWidget(Mode mode)
        {
            _mode = mode;
            // Reset runs here only when the runtime type is exactly this class.
            if (GetType() == typeof(FriendshipMessageWidget)) Reset();
        }

        /// <summary>
        /// Set from the request state in updateRequest: true for New and Accepting, false
        /// otherwise, so the accept and reject buttons stay shown while an accept is in flight.
        /// </summary>
        public bool isCanAcceptRequest { get; private set; }
        public bool isAcceptRequestButtonVisible { get { return isCanAcceptRequest; } }
        /// <summary>
        /// True only in the Accepting state; with the flag above it keeps the buttons visible but
        /// disabled, and clicks are ignored.
        /// </summary>
        public bool isAcceptButtonLocked { get; private set; }
        public bool isRequestAccepted { get; private set; }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Accept, reject and send all use one handler, which tells them apart by comparing the
            // sender widget.
            if (_acceptButton != null) _acceptButton.Listener += onButtonEvent;
            if (_rejectButton != null) _rejectButton.Listener += onButtonEvent;
            if (_sendButton != null) _sendButton.Listener += onButtonEvent;
        }

        public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            var session = GameCore.getSession();
            // Without a session there is no friendship manager to call, so the click is dropped.
            if (session == null) return;
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // A click takes effect only while the request is New: in Accepting the lock
                    // flag blocks a second submission, and in Accepted the buttons are hidden.
                    if (theWidget == _acceptButton && isAcceptRequestButtonVisible && !isAcceptButtonLocked)
                    {
                        session.playerData.friendshipManager.acceptIncomingFriendshipRequest(_requestInfo);
                        // After the request goes to the manager, it is also removed from the
                        // manager's request list, using the same stored info.
                        session.playerData.friendshipManager.removeRequest(_requestInfo);
                    }
                    if (theWidget == _rejectButton && isAcceptRequestButtonVisible && !isAcceptButtonLocked)
                    {
                        session.playerData.friendshipManager.rejectIncomingFriendshipRequest(_requestInfo);
                        session.playerData.friendshipManager.removeRequest(_requestInfo);
                    }

                    break;
            }
        }

        internal void updateRequest(Logic.IncomingFriendshipRequestInfo request)
        {
            if (_mode != Mode.Request)
            {
                _log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Request);
                return;
            }

            // _clearPlayerData runs only when the new request comes from a different player;
            // refreshing the same sender keeps its loaded player data.
            if (_requestInfo != null)
            {
                if (_requestInfo.fromPlayer != request.info.fromPlayer) _clearPlayerData();
            }
            _requestInfo = request.info;
            _senderHeroId = new Protocol.ObjectId(_requestInfo.fromPlayer);

            // Example: state Accepting gives can-accept true, locked true and accepted false, so
            // both buttons show but are disabled.
            isCanAcceptRequest = (Logic.FriendshipManager.RequestState.New == request.requestState || Logic.FriendshipManager.RequestState.Accepting == request.requestState);
            isAcceptButtonLocked = (Logic.FriendshipManager.RequestState.Accepting == request.requestState);
            isRequestAccepted = (Logic.FriendshipManager.RequestState.Accepted == request.requestState);
            // The layout is built from the three flags just computed, so they must be assigned
            // first.
            _updateRequestWidgetMode();
            _updatePlayerInfo();
        }

        internal void updateAccept(Logic.AcceptedFriendshipRequest ahdr)
        {
            if (_mode != Mode.Accept)
            {
                _log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Accept);
                return;
            }
            if (_acceptInfo != null)
            {
                if (_acceptInfo.acceptedClient != ahdr.info.acceptedClient) _clearPlayerData();
            }
            _acceptInfo = ahdr.info;
            // The accepted client id is cast to uint to build the object id, as in the remove and
            // rejected paths.
            _senderHeroId = new Protocol.ObjectId((uint)_acceptInfo.acceptedClient);
            _updateAcceptWidgetMode();
            _updatePlayerInfo();
        }

        internal void updateRemove(Logic.RemoveFriendshipRequest rfr)
        {
            if (_mode != Mode.Remove)
            {
                _log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Remove);
                return;
            }
            if (_removeInfo != null)
            {
                if (_removeInfo.removedClient != rfr.info.removedClient) _clearPlayerData();
            }
            _removeInfo = rfr.info;
            _senderHeroId = new Protocol.ObjectId((uint)_removeInfo.removedClient);
            _updateRemoveWidgetMode();
            _updatePlayerInfo();
        }

        internal void updateRejected(Logic.RejectedFriendshipRequest rfr)
        {
            if (_mode != Mode.Rejected)
            {
                _log.Error("Incorrect widget mode {0}, required {1}", _mode, Mode.Rejected);
                return;
            }
            if (_rejectedInfo != null)
            {
                if (_rejectedInfo.rejectedClient != rfr.info.rejectedClient) _clearPlayerData();
            }
            _rejectedInfo = rfr.info;
            _senderHeroId = new Protocol.ObjectId((uint)_rejectedInfo.rejectedClient);
            _updateRejectedWidgetMode();
            _updatePlayerInfo();
        }

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FriendshipMessageWidget));

        void _updateRequestWidgetMode()
        {
            var friendsManager = _session.playerData.friendshipManager;
            
            // The message text is narrowed to 250 and invalidated so it is laid out again at the
            // new width.
            _messageText.Width = 250;
            _messageText.Invalidate();

            _acceptButton.Visible = isAcceptRequestButtonVisible;
            // Enabled also requires that the friendship manager is not waiting for a server reply,
            // so a pending operation disables both buttons.
            _acceptButton.Enabled = !isAcceptButtonLocked && !isRequestAccepted && !friendsManager.waitForServerOperation;
            _rejectButton.Visible = isAcceptRequestButtonVisible;
            _rejectButton.Enabled = !isAcceptButtonLocked && !isRequestAccepted && !friendsManager.waitForServerOperation;
            _acceptButton.TextId = "RMF_AcceptBtn";
            _rejectButton.TextId = "RMF_RejectBtn";

            _messageText.TextId = "RMF_FriendshipRequestMessageText";
            // The accepted checkbox appears once the request state is Accepted, when the buttons
            // are hidden.
            _messageAcceptedCheckbox.Visible = isRequestAccepted;

            // Request messages carry no item, so the item image, tooltip and generic icon are
            // turned off and the avatar is shown instead.
            _itemTooltip.Enabled = false;
            _itemImage.Visible = false;
            _messageIcon.Visible = false;
            _avatarImage.Visible = true;
        }

        void _updateAcceptWidgetMode()
        {
            _sendButton.Visible = false;
            _messageText.TextId = "RMF_FriendshipAcceptedMessageText";
            _itemTooltip.Enabled = false;
            _itemImage.Visible = false;
            _messageIcon.Visible = false;
            _avatarImage.Visible = true;
        }

        void _updateRemoveWidgetMode()
        {
            _acceptButton.Visible = false;
            _sendButton.Visible = false;
            _messageText.TextId = "RMF_FriendshipRemovedMessageText";
            _itemTooltip.Enabled = false;
            _itemImage.Visible = false;
            _messageIcon.Visible = false;
            _avatarImage.Visible = true;
        }

        void _updateRejectedWidgetMode()
        {
            _acceptButton.Visible = false;
            _sendButton.Visible = false;
            _messageText.TextId = "RMF_FriendshipRejectedMessageText";
            _itemTooltip.Enabled = false;
            _itemImage.Visible = false;
            _messageIcon.Visible = false;
        }

        /// <summary>
        /// The text id set by the mode method is formatted with the player name as its only
        /// argument.
        /// </summary>
        protected override void updateMessage()
        {
            _messageText.Format(_playerName);
        }
    }
}
