/*
 * Shows one incoming gift as a mail message: the sender, the gifted item with its icon and
 * tooltip, an accept button while the gift is untaken, and a send-gift button afterwards. update
 * stores the gift info and derives the button flags from the gift state. _updateWidgetMode applies
 * these flags to the base-class controls and the item visuals. onButtonEvent forwards clicks to
 * the session's gifts manager, and the message text is formatted with the sender name and the item
 * name tag.
 */
using System;

namespace Gui
{
    public sealed class GiftMessageWidget : MailMessageWidget
    {
        private SharedTypes.PlayerGiftInfo _playerGiftInfo = null;
        private string _itemName = string.Empty;

        public GiftMessageWidget()
        {
            // Reset runs only when the runtime type is exactly this class; isCanSendGift is then
            // set to true, and nothing in this class changes it afterwards.
            if (GetType() == typeof(GiftMessageWidget)) Reset();

            isCanSendGift = true;
        }

        public uint giftItemId { get; private set; }
        /// <summary>
        /// An item id of 0xFFFFFFFF counts as no item: hasGiftItem is false, and no icon or tooltip
        /// is set up.
        /// </summary>
        public bool hasGiftItem { get { return 0xffFFffFF != giftItemId; } }

        public bool isCanAcceptGift { get; private set; }
        public bool isAcceptButtonLocked { get; private set; }
        public bool isCanSendGift { get; private set; }
        public bool isGiftTaken { get; private set; }

        public bool isAcceptGiftButtonVisible { get { return isCanAcceptGift; } }
        /// <summary>
        /// Send is offered only once the accept button is hidden, that is, when the gift state is
        /// neither New nor Accepting.
        /// </summary>
        public bool isSendGiftButtonVisible { get { return !isAcceptGiftButtonVisible && isCanSendGift; } }

        public void update(Logic.GiftsManager.IncomingGiftInfo igi)
        {
            if (_playerGiftInfo != null)
            {
                if (_playerGiftInfo.fromPlayer != igi.info.fromPlayer) _clearPlayerData();
            }
            _playerGiftInfo = igi.info;
            _senderHeroId = new Protocol.ObjectId(_playerGiftInfo.fromPlayer);
            giftItemId = igi.info.itemId;

            // Example: state Accepted gives can-accept false and taken true, so accept is hidden
            // and the send button may appear.
            isCanAcceptGift = (Logic.GiftsManager.GiftState.New == igi.giftState || Logic.GiftsManager.GiftState.Accepting == igi.giftState);
            isAcceptButtonLocked = (Logic.GiftsManager.GiftState.Accepting == igi.giftState);
            isGiftTaken = (Logic.GiftsManager.GiftState.Accepted == igi.giftState);
            _updateWidgetMode();
            _updatePlayerInfo();
        }

        void _updateWidgetMode()
        {
            var giftsManager = _session.playerData.giftsManager;
            
            _acceptButton.Visible = isAcceptGiftButtonVisible;
            _acceptButton.Enabled = !isAcceptButtonLocked && !isGiftTaken && !giftsManager.waitForServerOperation;
            _acceptButton.TextId = "RMF_AcceptBtn";

            setPlayerGiftImage(_extraMessageImage, (int)_playerGiftInfo.fromPlayer);

            // The send button also needs the gifts manager to allow a gift to this sender, and it
            // is enabled only after the gift has been taken.
            _sendButton.Visible = isSendGiftButtonVisible && giftsManager.canSendGift((int)_playerGiftInfo.fromPlayer);
            _sendButton.Enabled = isGiftTaken && !giftsManager.waitForServerOperation;
            _sendButton.TextId = "RMF_SendGiftBtn";
            _messageText.TextId = "RMF_GiftMessageText";

            string itemIcon = string.Empty;
            // itemIcon stays empty unless an item description with an icon is found, and in that
            // case the item image is cleared.
            if (hasGiftItem && _session != null)
            {
                Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults(this.giftItemId);
                if (itemDesc != null)
                {
                    if (itemDesc != null && !string.IsNullOrEmpty(itemDesc.icon))
                    {
                        // The icon path loses its extension and gains a textures prefix, and unit
                        // icons are redirected to the avatar folder: units/knight.png becomes
                        // textures/units/knight, then textures/units_avatars/knight.
                        itemIcon = "textures/" + itemDesc.icon.Substring(0, itemDesc.icon.IndexOf(@"."));
                        if (itemIcon.StartsWith(@"textures/units") && !itemIcon.StartsWith(@"textures/units_avatars"))
                        {
                            itemIcon = itemIcon.Replace(@"textures/units", @"textures/units_avatars");
                        }
                    }
                    _itemName = itemDesc.getNameTag();
                    _itemTooltip.ToolTip.TextId = "RMF_GiftItem_TooltipText";
                    // The tooltip resolves its text parameters through ItemTooltipHelper using the
                    // captured item description.
                    _itemTooltip.ToolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
                    {
                        Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
                    };
                    _messageAcceptedCheckbox.Visible = isGiftTaken;
                }
            }
            _itemImage.ImageId = itemIcon;
        }

        public static void setPlayerGiftImage(ImageWidget playerImageWidget, int playerId)
        {
            // The gift marker is visible only when the gifts manager reports a gift for this
            // player; the image id is set either way.
            playerImageWidget.Visible = GameCore.getSession().playerData.giftsManager.hasGiftForPlayer(playerId);
            playerImageWidget.ImageId = "textures/interface/friends/gift";
        }

        protected override void updateMessage()
        {
            _messageText.Format(_playerName, _itemName);
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            if (_acceptButton != null) _acceptButton.Listener += onButtonEvent;
            if (_sendButton != null) _sendButton.Listener += onButtonEvent;
        }

        public void onButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            var session = GameCore.getSession();

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    // Accept is ignored while an accept is already in flight, which is the locked
                    // state.
                    if (theWidget == _acceptButton && isAcceptGiftButtonVisible && !isAcceptButtonLocked && session != null)
                    {
                        session.playerData.giftsManager.tryAcceptGift(_playerGiftInfo);
                    }
                    else if (theWidget == _sendButton && isSendGiftButtonVisible 
                        && session.playerData.giftsManager.canSendGift((int)_playerGiftInfo.fromPlayer)
                    )
                    {
                        // canSendGift is checked again at click time, since the manager's state
                        // may have changed after the button was shown.
                        session.playerData.giftsManager.trySendGift(_playerGiftInfo);
                    }

                    break;
            }
        }
    }
}
