/*
 * Shows one chat line from a ChatItem, along with action buttons for ban, private message, duel,
 * clan invite and add friend. When the mouse enters its hint area it notifies a parent
 * ChatPanelWidget, which can call showButtons and hideButtons. showButtons decides which buttons
 * appear from the player's identity, friend status and clan role. OnButtonEvent dispatches clicks
 * to game services by widget identity. OnUpdateState re-measures the text when the width changes
 * and asks the parent panel to reposition its children. OnUpdateData enables clan invites from the
 * clan's permissions.
 */
using System;
using UnityEngine;
using Gui;

namespace Gui
{
    public class ChatMessageWidget : CustomWidget
    {
        public const string TypeName = "chat_message";

        /// <summary>
        /// Shown on the ban button while the player is not banned; the ungag icon is used once a
        /// ban is set.
        /// </summary>
        private const string _gagIconName = "textures/interface/chat/down_button";
        private const string _ungagIconName = "textures/interface/chat/up_button";

        public ChatMessageWidget()
        {
            if (GetType() == typeof(ChatMessageWidget))
            {
                Reset();
            }
        }

        /// <summary>
        /// _messageText is used right after Reset, so this constructor depends on it being non-null
        /// by then.
        /// </summary>
        public ChatMessageWidget(ChatItem chatItem)
        {
            if (GetType() == typeof(ChatMessageWidget))
            {
                Reset();
            }
            _chatItem = chatItem;
            _messageText.Text = _chatItem.Text.ToString();
        }

        public ChatItem ChatItem
        {
            get
            {
                return _chatItem;
            }
        }

        public RichTextWidget MessageTextWidget
        {
            get
            {
                return _messageText;
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        [BindWidget("messageText")]
        protected RichTextWidget _messageText = null;
        [BindWidget("setBanChatButton")]
        protected ButtonWidget _setBanChatButton = null;
        [BindWidget("privateMessageButton")]
        protected ButtonWidget _privateMessageButton = null;
        [BindWidget("duelButton")]
        protected ButtonWidget _duelButton = null;
        [BindWidget("clanInvateButton")]
        protected ButtonWidget _clanInvateButton = null;
        [BindWidget("addFriend")]
        protected ButtonWidget _addFriendButton = null;
        [BindWidget("mouseHunter")]
        protected HintAreaWidget _mouseHunter = null;
        protected ChatItem _chatItem = null;
        protected bool _banChatState = true;

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _setBanChatButton.Listener += new ButtonListener(OnButtonEvent);
            _privateMessageButton.Listener += new ButtonListener(OnButtonEvent);
            _duelButton.Listener += new ButtonListener(OnButtonEvent);
            _clanInvateButton.Listener += new ButtonListener(OnButtonEvent);
            _mouseHunter.Listener += new HintAreaListener(HintAreaListener);
            _addFriendButton.Listener += new ButtonListener(OnButtonEvent);
            // Copies the parent's width, so Parent must already be set; OnUpdateState then
            // measures the text for that width.
            Width = Parent.Width;
        }

        public void HintAreaListener(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            if (theWidget == _mouseHunter)
            {
                switch (theEvent)
                {
                    case HintAreaEvent.MouseEnter:
                        {
							// Only a ChatPanelWidget parent is notified; under any other parent,
							// mouse enter does nothing. Other hint events are ignored.
							ChatPanelWidget chatPanel = Parent as ChatPanelWidget;
							if (chatPanel != null) {
								chatPanel.onBeginShowChildButtons(this);
							}
                        }
                        break;
                }
            }
        }

        public void hideButtons()
        {
            _setBanChatButton.Visible = false;
            _privateMessageButton.Visible = false;
            _duelButton.Visible = false;
            _clanInvateButton.Visible = false;
            _addFriendButton.Visible = false;
        }

        public void showButtons()
        {
            // For PlayerId -1 or the player's own clientId, button visibility is left exactly as
            // it was.
            if (_chatItem.PlayerId != -1 && _chatItem.PlayerId != GameCore.getSession().playerData.description.clientId)
            {
                //нельзя ников, мутить самого себя
                Logic.LogicSession session = GameCore.getSession();

                // The ban button is shown only when the isPrentice flag is set.
                bool needShow = session.playerData.description.isPrentice;

                if (needShow)
                {
                    //если бан установлен-показываем кнопку анбан
                    if (BanChatForm.isBanned(_chatItem.PlayerId))
                    {
                        _setBanChatButton.ImageId = _ungagIconName;
                    }
                    else
                    {
                        _setBanChatButton.ImageId = _gagIconName;
                    }

                    _setBanChatButton.ImageCols = 4;
                }
                _setBanChatButton.Visible = needShow;

                _privateMessageButton.Visible = true;
                _duelButton.Visible = true;
                _clanInvateButton.Visible = false;
                // Shown only for non-friends while a server location exists; otherwise the current
                // visibility is left unchanged.
                if (!GameCore.getFriendsBarCache().IsFriend(_chatItem.PlayerId) && session.serverLocation != null) _addFriendButton.Visible = true;

                //проверяем, можем приглашать в клан
                SharedTypes.ClanDescription clanDescription = session.playerData.clanDescription;

                // Invites show for the clan leader, or for a member whose own entry is OFFICER.
                // The loop stops at the player's own entry.
                if (clanDescription != null && session.serverLocation != null)
                {
                    if (clanDescription.leaderHeroId == session.playerData.description.heroId)
                    {
                        _clanInvateButton.Visible = true;
                    }
                    else
                    {
                        if (clanDescription.members != null)
                        {
                            foreach (SharedTypes.ClanDescription.ClanMember member in clanDescription.members)
                            {
                                if (member.heroId == session.playerData.description.heroId)
                                {
                                    if (member.memberType == SharedTypes.ClanDescription.ClanMember.MemberType.OFFICER)
                                    {
                                        _clanInvateButton.Visible = true;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void OnButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        // The checks are independent ifs, but each compares against a different
                        // button, so at most one branch acts per click.
                        if (_setBanChatButton == theWidget)
                        {
                            if (_chatItem.PlayerId != -1)
                            {
                                hideButtons();
                                BanChatForm.Show(_chatItem.Nick, _chatItem.PlayerId);
                            }
                        }

                        if (_privateMessageButton == theWidget)
                        {
                            if (_chatItem.PlayerId != -1)
                            {
                                GameCore.getNetworkClient().startChatWithFriend(_chatItem.PlayerId);
                            }
                        }

                        if (_duelButton == theWidget)
                        {
                            // HeroId UInt32.MaxValue means no hero, so the duel and clan invite
                            // actions are skipped.
                            if (_chatItem.HeroId != UInt32.MaxValue)
                            {
                                GameCore.getSession().tryStartBattleWithHero(new Protocol.ObjectId(_chatItem.HeroId));
                            }
                        }

                        if (_clanInvateButton == theWidget)
                        {
                            if (_chatItem.HeroId != UInt32.MaxValue)
                            {
                                Clans.ClanInviteManager.instance().sendInvite(_chatItem.HeroId, _chatItem.Nick);
                            }
                        }

                        if (_addFriendButton == theWidget && _chatItem.HeroId != UInt32.MaxValue)
                        {
                            // Hidden before sending, so the same row cannot send a second request
                            // from this button.
                            _addFriendButton.Visible = false;
                            GameCore.getSession().serverLocation.sendFriendRequest((uint)_chatItem.HeroId, null);
                        }
                    }
                    break;
            }
        }

        public override void OnUpdateState()
        {
            base.OnUpdateState();
            // iLastWidth starts at 0, so the first update with a nonzero width measures the text.
            // The row height then follows the text height.
            if (iLastWidth != Width)
            {
                _messageText.Size = _messageText.GetActualSize(Width);
                Size = new Geom2d.Size(Width, _messageText.Size.Height);
                iLastWidth = Width;
            }

            // An invalid row makes the parent panel re-lay out its children, since this row's
            // height may have changed.
            if (mInvalid)
            {
                ChatPanelWidget panel = Parent as ChatPanelWidget;
                if (panel != null)
                {
                    panel.updateChildPositions();
                }
            }
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            Logic.LogicSession session = GameCore.getSession();
            SharedTypes.ClanDescription clanDescription = session.playerData.clanDescription;
            if (clanDescription == null)
            {
                _clanInvateButton.Enabled = false;
            }
            else
            {
                // Enabled only with invite permission and when the chat item has an empty Chevron.
                _clanInvateButton.Enabled = clanDescription.checkPermission(SharedTypes.ClanDescription.ClanAction.InviteInClan, session.playerData.description.heroId) && String.IsNullOrEmpty(_chatItem.Chevron);
            }
        }

        /// <summary>
        /// The width used at the last text measurement.
        /// </summary>
        private int iLastWidth = 0;
    }
}
