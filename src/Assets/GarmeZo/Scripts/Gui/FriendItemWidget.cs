/*
 * Renders one slot of a friends bar in one of five display modes and routes clicks on its child
 * buttons to the chat, gift, battle, spell, clan invite, removal and invite flows. UpdateWidget
 * stores the friend item and mode, may first fetch a hero description from the friends bar cache
 * to derive premium and garrison flags, then calls _updateWidget, which sets the content and
 * visibility of the bound children for that mode. Hovering a Normal row shows a button panel, and
 * _updateButtons derives each button's enabled state and tooltip from the item and the session.
 * OnUpdateData recomputes remove and clan invite availability from the same item, using the
 * _removed flag that the removal dialog callback also sets.
 */
using System;
using System.Collections.Generic;
using Common;
using ZENRAVIA.Server.Times;
using RPG;
using SharedTypes;
using UnityEngine;
using Logger = Common.Logger.Logger;
using Object = System.Object;
using Shared.GlobalImpacts;

namespace Gui
{
    /// <summary>
    /// The row can blink as a whole through BlinkerExtensions, while the gift button is handed out
    /// separately through sendGiftBlinker.
    /// </summary>
    public class FriendItemWidget :CustomWidget, IBlinker
    {
        public const string      TypeName         = "friend_item";

        /// <summary>
        /// Picks the branch _updateWidget runs. Normal and SpellNormal read fields of _item and so
        /// need a non-null item; Empty, Invite and SpellEmpty use no item data.
        /// </summary>
        public enum              State
        {
            Empty,
            Normal,
            Invite,
            SpellEmpty,
            SpellNormal
        }

        private const int        FriendNameMaxLength = 10;

        private static readonly Logger _log = Logger.@get(typeof(FriendItemWidget));

        /// <summary>
        /// Each field receives the child widget with the given name. OnBindWidget subscribes
        /// OnButtonEvent on every bound child that is a ButtonWidget, which is how clicks on the
        /// fields below reach this class.
        /// </summary>
        [BindWidget("back_invite")]         protected ButtonComplexWidget _mBackInvite;
        [BindWidget("back")]                protected ImageWidget         _mBack;
        [BindWidget("back_hint")]           protected HintAreaWidget      _mBackHint;

        [BindWidget("text")]                protected RichTextWidget      _mText;

        [BindWidget("elo_rating_text")] protected RichTextWidget _eloRatingText;
        [BindWidget("elo_rating_tooltip")] protected HintAreaWidget _eloRatingTooltip;
        [BindWidget("elo_rating_back")] protected ImageWidget _eloRatingBack;

        [BindWidget("spell_text")]          protected RichTextWidget      _mSpellText;
        [BindWidget("status")]              protected ImageWidget         _mStatus;
        [BindWidget("level")]               protected RichTextWidget      _mLevel;

        [BindWidget("icon")]                protected ImageWidget         _mIcon;
        [BindWidget("spell_icon")]          protected ImageWidget         _mSpellIcon;

        [BindWidget("platform")]            protected ImageWidget         _mPlatform;
        [BindWidget("spell_platform")]      protected ImageWidget         _mSpellPlatform;

        [BindWidget("gift")]                protected ImageWidget         _mGift;
        [BindWidget("btn_panel")]           protected Widget              _mBtnPanel;
        [BindWidget("btn_left")]            protected ButtonWidget        _mBtnLeft;
        [BindWidget("btn_right")]           protected ButtonWidget        _mBtnRight;
        [BindWidget("btn_clan_invite")] protected ButtonWidget _mBtnClanInvite;
        [BindWidget("btn_center")]          protected ButtonWidget        _mBtnCenter;
        [BindWidget("btn_remove")]          protected ButtonWidget        _mBtnRemove;

        [BindWidget("spell_border")]        protected ImageWidget         _mSpellBorder;
        [BindWidget("spell_button")]        protected ButtonWidget        _mSpellButton;
        [BindWidget("spell_selected")]      protected AnimationWidget     _mSpellSelected;
        [BindWidget("spell_used")]          protected ImageWidget         _mSpellUsed;
        [BindWidget("spell_used_day")]      protected ImageWidget         _mSpellUsedDay;
        [BindWidget("spell_disable")]       protected ImageWidget         _mSpellDisable;
        [BindWidget("spell_hint")]          protected HintAreaWidget      _mSpellHint;

        [BindWidget("fb_icon")]             protected ImageWidget         _mFbIcon;
        [BindWidget("vk_icon")]             protected ImageWidget         _mVkIcon;
        [BindWidget("od_icon")]             protected ImageWidget         _mOdIcon;
        [BindWidget("kg_icon")]             protected ImageWidget         _mKgIcon;
        [BindWidget("mm_icon")]             protected ImageWidget         _mMmIcon;

        /// <summary>
        /// Cache for ParentForm; filled on first successful lookup.
        /// </summary>
        protected Form _parentForm;
        /// <summary>
        /// Walks up from this widget through Parent links and caches the first Form it meets. If
        /// none is found the result is null, nothing is cached, and the walk repeats on the next
        /// access.
        /// </summary>
        protected Form ParentForm
        {
            get 
            {
                if (_parentForm == null)
                {
                    for(Widget w = this; w != null; w = w.Parent)
                    {
                        if (w is Form)
                        {
                            _parentForm = w as Form;
                            break;
                        }
                    }
                }
                return _parentForm;
            }
        }

        private State            _state;
        /// <summary>
        /// Friend data shown by the row; null until UpdateWidget runs and possibly null afterwards,
        /// so the click handlers check it before use.
        /// </summary>
        public FriendsBarItem    _item               { get; private set; }
        public State             state 
        { 
            get { return _state; }
        }
        /// <summary>
        /// True only when an item is set and its status is User; MouseEnter shows no button panel
        /// for such items.
        /// </summary>
        public bool              isUser
        { 
            get { return _item != null && _item.mStatus == FriendsBarItem.ItemStatus.User; }
        }
        public bool              hasGift
        {
            get { return _item != null && _item.mHasGift; }
        }
        /// <summary>
        /// Exposes the gift button so other code can make it blink on its own.
        /// </summary>
        public IBlinker          sendGiftBlinker
        { 
            get { return _mBtnRight; }
        }

        /// <summary>
        /// Assigned only inside the hero description callback in UpdateWidget, and only when that
        /// callback gets licenses; otherwise the value from the previous item stays. Selects image
        /// frame 1 of the back plate and frame 2 of the status image.
        /// </summary>
        private bool             _isPremium          = false;

        /// <summary>
        /// Set in the same callback as _isPremium, true when the garrison army description exists
        /// and is not empty.
        /// </summary>
        private bool             _haveGarrison       = false;

        /// <summary>
        /// True from the moment the removal dialog closes until the user declines or the server
        /// reports a result other than 1. OnUpdateData keeps the remove button disabled while it is
        /// set, and UpdateWidget clears it.
        /// </summary>
        private bool             _removed            = false;
        
        private bool             _blinking           = false;
        /// <summary>
        /// Every assignment calls startBlink or stopBlink, even when the value does not change.
        /// </summary>
        public bool              blinking
        {
            get { return _blinking; }
            set
            {
                _blinking = value;
                if (_blinking)
                {
                    BlinkerExtensions.startBlink(this);
                }
                else
                {
                    BlinkerExtensions.stopBlink(this);
                }
            }
        }

        public BlinkStrategy     blinkStrategy { get; set; }

        /// <summary>
        /// Overwritten in the constructor; picks the x2 or no_x2 invite image and tooltip in the
        /// Invite state and the invite flow in OnButtonEvent.
        /// </summary>
        private bool             _isX2               = true;

        public FriendItemWidget()
        {
            // Reset runs only when the instance is exactly this type, not a subclass.
            if (GetType() == typeof(FriendItemWidget))
            {
                Reset();
            }
            // _isX2 is false when there is no social network API.
            var api = GameCore.getSocialNetworkApi();
            _isX2 = (api != null && api.IsSupportedExpX2());
        }

        public override string   GetTypeName()
        {
            return TypeName;
        }

        public override void     OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            // Hooks the listener on each bound child that is a button, so one handler serves all
            // of them and tells them apart by reference.
            var button = theChild as ButtonWidget;
            if (button != null)
            {
                button.Listener += OnButtonEvent;
            }
        }

        /// <summary>
        /// Runs for every event of every bound button. Tooltip handling applies to all buttons
        /// first, then panel hiding, then click dispatch, where the checks are separate ifs
        /// comparing theButton against each field.
        /// </summary>
        public void              OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
        {
            switch (theEvent)
            {
                case ButtonEvent.MouseEnter:
                    // Without a parent form there is no tooltip name or delay, so no tooltip is
                    // shown on enter.
                    if (ParentForm != null)
                        ToolTip.Show(theButton, ParentForm.ToolTipName, ParentForm.ToolTipDelay);
                    break;
                case ButtonEvent.MouseLeave:
                    ToolTip.Hide(theButton.ToolTip.Form);
                    break;
                default:
                    break;
            }

            // Moving the pointer from a button onto another part of this row keeps the panel open;
            // only leaving to a widget outside the row hides it.
            if (theEvent == ButtonEvent.MouseLeave 
                && !isChild(Manager.Singleton.OverWidget))
            {
                hideButtons();
            }

            if (theEvent == ButtonEvent.Click)
            {
                // An invite click counts only in the Invite state and while no battle start is
                // pending. The API capabilities are tried in order: user-defined invite opens one
                // form, else x2 support opens another form, else the API's own InviteFriends is
                // called.
                if (theButton == _mBackInvite 
                    && !GameCore.getSession().waitingForStartBattle
                    && _state == State.Invite)
                {
                    Goto.GotoManager.instance.onClickFriendBoardInvite();
                    var api = GameCore.getSocialNetworkApi();
                    if (api != null && api.IsSupportedInvite())
                    {
                        if (api.IsSupportedUserDefinedInvite())
                        {
                            Invite50FriendsForm.Show();
                        }
                        else if (api.IsSupportedExpX2())
                        {
                            InviteFriendForm.show();
                        }
                        else
                        {
                            api.InviteFriends(null, null, null);
                        }
                    }
                }

                // Chat needs an item; the request is keyed by the friend's client id.
                if (theButton == _mBtnLeft)
                {
                    _log.Info("Chat");
                    if(_item != null)
                        GameCore.getNetworkClient().startChatWithFriend(_item.mClientId);
                }

                // The gift path needs both an item and a server location. In-game friends get the
                // gift sent straight away; other friends first see the social network request
                // prompt, and the gift is sent only when the prompt reports success.
                if (theButton == _mBtnRight)
                {
                    Goto.GotoManager.instance.onClickSendGift();
                    _log.Info("Gift");
                    if (_item != null && GameCore.getSession().serverLocation != null)
                    {
                        // Disabled before anything is sent so a second click cannot start another
                        // request. On success mSendingGift keeps _updateButtons from enabling it
                        // again; only a failed prompt re-enables it here. When neither path
                        // applies, only a debug line is logged and the button stays disabled.
                        theButton.Enabled = false;

                        var api = GameCore.getSocialNetworkApi();
                        var friendsCache = GameCore.getFriendsBarCache();
                        // Friends known to the cache as in-game skip the prompt entirely.
                        if (friendsCache != null && friendsCache.IsInGameFriend(_item.mSocNetId))
                        {
                            _item.mSendingGift = true;
                            GameCore.getSession().serverLocation.sendGiftToPlayer(_item.mClientId);
                            _updateButtons();
                        }
                        else if (api != null)
                        {
                            var sn_id = _item.mSocNetId;
                            // Title and text come from text ids, and the text is formatted with
                            // the local player's name.
                            var title = TextManager.Singleton.GetText(Logic.ShowAwardTask._checkText("AD_Title_Gift_From_Friend"));
                            var text = TextManager.Singleton.ParseAndFormat(Logic.ShowAwardTask._checkText("AD_Text_Gift_From_Friend"), GameCore.getSession().playerData.description.name);
                            _log.Debug("sn_api.OpenAppRequestsPrompt(): sn_id = {0}, title = {1}, text = {2}", sn_id, title, text);
                            var trackingTag = Common.Statistics.Standalone.Kontagent.Singleton.getUniqueTrackingTag();
                            // The callback runs later and reads _item and _mBtnRight at that time,
                            // not when the prompt was opened.
                            api.OpenAppRequestsPrompt("Gift", null, sn_id, title, text, trackingTag, delegate(bool success, List<string> users)
                            {
                                _log.Debug("sn_api.OpenAppRequestsPrompt results: success = {0}, users.Count = {1}",success,users==null?0:users.Count);
                                if (success)
                                {
                                    _item.mSendingGift = true;
                                    GameCore.getSession().serverLocation.sendGiftToPlayer(_item.mClientId);
                                    _updateButtons();
                                }
                                else
                                {
                                    _mBtnRight.Enabled = true;
                                }
                            });
                        }
                        else
                            _log.Debug("GameCore.getSocialNetworkApi() return null");
                    }
                }

                // Starts a battle with the friend's hero, using the client id widened to ulong as
                // the object id.
                if (theButton == _mBtnCenter)
                {
                    _log.Info("Battle");
                    if (_item != null)
                    {
                        GameCore.getSession().tryStartBattleWithHero(new Protocol.ObjectId((ulong)_item.mClientId));
                    }
                }
                // The spell click goes to the arena's friend spell manager keyed by the item's
                // heroId, not its client id; without an arena or manager only a log line is
                // written.
                if (theButton == _mSpellButton)
                {
                    _log.Info("Ability");
                    if (_item != null && GameCore.getSession().arena != null && GameCore.getSession().arena.friendSpellManager != null)
                        GameCore.getSession().arena.friendSpellManager.OnMouseClick(_item.heroId);
                    else
                        _log.Info("Ability Failed");

                }

                // Sends a clan invite keyed by the client id and name. OnUpdateData disables this
                // button when there is no item.
                if ( theButton == _mBtnClanInvite )
                {
                    Clans.ClanInviteManager.instance().sendInvite( (ulong)(_item.mClientId), _item.mName );
                }

                // Disables the remove button and hides the panel while a Yes/No confirmation is
                // open; OnDialogFinish handles the answer.
                if (theButton == _mBtnRemove)
                {
                    _mBtnRemove.Enabled = false;

                    var dialog = InfoMessageForm.show();
                    dialog.setTitle("PMP_Tooltip_RemoveFriend");
                    dialog.setText("MT_FriendRemoveConfirm");
                    dialog.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, OnDialogFinish);
                    _mBtnPanel.Visible = false;
                }
            }
        }

        /// <summary>
        /// Sets _removed before branching, so OnUpdateData keeps the remove button disabled during
        /// the server request. Result 1 refreshes the friends panel; any other result clears
        /// _removed, and the button then follows OnUpdateData again. Declining re-enables the
        /// button here directly.
        /// </summary>
        private void OnDialogFinish(InfoMessageForm.InfoButton button)
        {
            _removed = true;

            if (button == InfoMessageForm.InfoButton.IB_YES)
            {
                GameCore.getSession().serverLocation.removeInGameFriend((ulong)_item.mClientId, delegate(uint result, int status)
                    {
                        if (result == 1u)
                        {
                            GameCore.getSession().location.form.friendsPanel.RequestData(true);
                        }
                        else
                        {
                            _removed = false;
                        }
                    });
            }
            else
            {
                _removed = false;
                _mBtnRemove.Enabled = true;
            }
        }

        /// <summary>
        /// Only Normal rows react. The grandparent is told when it is a FriendsWidget, and rows
        /// whose status is not User show the button panel and refresh its buttons.
        /// </summary>
        public override void     MouseEnter()
        {
            base.MouseEnter();
            if (_state != State.Normal)
                return;
            var friendsWidget = Parent.Parent as FriendsWidget;
            if (friendsWidget != null) friendsWidget.onItemMouseEnter(this);
            if (_item != null && _item.mStatus != FriendsBarItem.ItemStatus.User)
            {
                if (_mBtnPanel != null)
                {
                    _mBtnPanel.Visible = true;
                    Goto.GotoManager.instance.onMouseEnterFriendBoardFriend(this);
                }

                _updateButtons();

            }
        }

        /// <summary>
        /// Requires a non-null _item. Chat is enabled only when the friend is online; battle also
        /// needs the local scene not to be Battle and the friend not to be in battle. Gift checks
        /// run in priority order: already has or is being sent a gift, local battle scene, gift
        /// limit reached, else enabled.
        /// </summary>
        private void _updateButtons()
        {
            if (_item.mOnline)
            {
                _mBtnLeft.Enabled = true;
                _mBtnLeft.ToolTip.TextId = "FRChatToolTip";
                if (GameCore.getSession().sceneMode == Logic.SceneMode.Battle)
                {
                    _mBtnCenter.Enabled = false;
                    _mBtnCenter.ToolTip.TextId = "FRBattleInBattleToolTip";
                }
                else if (_item.mInBattle)
                {
                    _mBtnCenter.Enabled = false;
                    _mBtnCenter.ToolTip.TextId = "FRBattlePlayerInBattleToolTip";
                }
                else
                {
                    _mBtnCenter.Enabled = true;
                    _mBtnCenter.ToolTip.TextId = "FRBattleToolTip";
                }
            }
            else
            {
                _mBtnLeft.Enabled = false;
                _mBtnLeft.ToolTip.TextId = "FRChatOfflineToolTip";

                _mBtnCenter.Enabled = false;
                _mBtnCenter.ToolTip.TextId = "FRBattleOfflineToolTip";
            }

            if (_item.mHasGift || _item.mSendingGift)
            {
                _mBtnRight.Enabled = false;
                _mBtnRight.ToolTip.TextId = "FRGiftTodayToolTip";
            }
            else if (GameCore.getSession().sceneMode == Logic.SceneMode.Battle)
            {
                _mBtnRight.Enabled = false;
                _mBtnRight.ToolTip.TextId = "FRGiftInBattleToolTip";
            }
            else if (GameCore.getSession().playerData.giftsManager.hasMaxGifts())
            {
                _mBtnRight.Enabled = false;
                _mBtnRight.ToolTip.TextId = "FRGiftLimitToolTip";
            }
            else
            {
                // The enabled gift tooltip is formatted with the remaining count and the maximum;
                // for a maximum of 5 and 2 already used, the arguments are 3 and 5. The
                // subtraction of an int from a uint is done in long.
                uint max_giftsforme = GameCore.getSession().playerData.giftsManager.getMaxGifts();
                int curr_giftsforme = GameCore.getSession().playerData.giftsManager.getPlayersGifts();

                _mBtnRight.Enabled = true;
                _mBtnRight.ToolTip.TextId = "FRGiftToolTip";
                _mBtnRight.ToolTip.Format(max_giftsforme - curr_giftsforme, max_giftsforme);
            }

            InvalidateData();
        }

        /// <summary>
        /// Hides the panel unless the pointer moved onto a part of this row.
        /// </summary>
        public override void     MouseLeave()
        {
            base.MouseLeave();
            if (!isChild(Manager.Singleton.OverWidget))
            {
                onMouseLeave();
            }
            if (_state != State.Normal)
                return;
        }

        /// <summary>
        /// Walks from the given widget up through its parents and returns true if this widget is
        /// reached, including when the widget is this one; null returns false.
        /// </summary>
        private bool isChild(Widget theWidget)
        {
            bool result = false;
            for (Widget w = theWidget; w != null; w = w.Parent)
            {
                if (w == this)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Public entry that only hides the button panel.
        /// </summary>
        public void onMouseLeave()
        {
            hideButtons();
        }

        protected void hideButtons()
        {
            if (_mBtnPanel != null)
            {
                _mBtnPanel.Visible = false;
            }
        }

        /// <summary>
        /// Clears _removed and stores the item and mode before anything else, so the callback and
        /// _updateWidget see the new values. With a cache and an item, rendering waits for the hero
        /// description callback; otherwise it happens immediately.
        /// </summary>
        public void              UpdateWidget(FriendsBarItem item, State state)
        {
            _removed = false;
            _item = item;
            _state = state;
            var cache = GameCore.getFriendsBarCache();
            if (cache != null && _item != null)
            {

                
                // The client id is narrowed to uint here, while the click handlers widen it to
                // ulong.
                cache.getSimpleHeroDesc(new Protocol.ObjectId((uint)_item.mClientId), true,
                                         delegate(bool result, Protocol.SimpleHeroDescription simpleDesc)
                                             {
                                                 // A null description is logged but rendering still
                                                 // goes ahead with the existing premium and garrison
                                                 // flags.
                                                 if (simpleDesc == null)
                                                 {
                                                     _log.Error("simpleDesc is null");
                                                 }

                                                 if (result && simpleDesc != null && simpleDesc.licenses != null)
                                                 {
                                                     _haveGarrison = simpleDesc.garrisonArmyDescription != null &&
                                                                     !simpleDesc.garrisonArmyDescription.isArmyEmpty;
                                                     // Premium means a license of the premium account
                                                     // impact type whose expiry is later than the current
                                                     // Unix time; an expired license gives false.
                                                     var licence =
                                                         simpleDesc.licenses.Find(license => license.impactType ==
                                                                                             GlobalImpactsIds.
                                                                                                 GlobalLicensePremiumAccount);
                                                     _isPremium = licence != null && (licence.expDateTime > TimeManager.getUnixTime());
                                                 }
                                                 _updateWidget();

                                             });
            }
            else
            {
                _updateWidget();
            }
            
        }

        /// <summary>
        /// Hides all five network icons, then returns at once for an id that is null or shorter
        /// than two characters.
        /// </summary>
        private void _updateSNIcons(String snID)
        {
            _mFbIcon.Visible = false;
            _mVkIcon.Visible = false;
            _mOdIcon.Visible = false;
            _mKgIcon.Visible = false;
            _mMmIcon.Visible = false;

            if (snID == null || snID.Length < 2)
                return;
            // ReSharper disable once SuggestVarOrType_BuiltInTypes
            string type = snID.Substring(0, 2);
        }

        /// <summary>
        /// Most branches set the visibility of each bound child explicitly, so a row reused across
        /// modes does not keep parts of its previous layout; the spell selection animation is set
        /// only in the SpellNormal branch.
        /// </summary>
        void _updateWidget()
        {
            if (_state == State.Invite)
            {
                // The internal widget name is set before internalWidget is read and cast to the
                // content widget type.
                _mBackInvite.internalWidgetName = "friend_item_content";
                var content = _mBackInvite.internalWidget as FriendItemContentWidget;
                var img = content.FindWidget("img_invite") as ImageWidget;
                if (img != null)
                {
                    // The invite image and tooltip pick their x2 or no_x2 variant from _isX2.
                    img.ImageId = "textures/interface/friends/invite_" + (_isX2 ? "x2" : "no_x2");
                }
                _mBackInvite.ToolTip.TextId = _isX2 ? "FRInviteX2ToolTip" : "FRInviteToolTip";
                _mBackInvite.Visible = true;
                _mBack.Visible = false;
                _mBackHint.Visible = false;
                _mText.Visible = false;
                _eloRatingBack.Visible = false;
                _mSpellText.Visible = false;
                _mStatus.Visible = false;
                _mLevel.Visible = false;
                _mIcon.Visible = false;
                _mSpellIcon.Visible = false;
                _mPlatform.Visible = false;
                _mSpellPlatform.Visible = false;
                _mGift.Visible = false;
                _mSpellBorder.Visible = false;
                _mSpellButton.Visible = false;
                _mSpellUsed.Visible = false;
                _mSpellUsedDay.Visible = false;
                _mSpellDisable.Visible = false;
                _mSpellHint.Visible = false;
            }
            else if (_state == State.Normal)
            {
                _mBackInvite.Visible = false;
                // The back plate differs for User items; frame 1 marks premium, frame 0 otherwise.
                _mBack.ImageId = _item.mStatus == FriendsBarItem.ItemStatus.User ? "friendbar_item_player" : "friendbar_item_friend";
                _mBack.ImageFrame = _isPremium ? 1u : 0;
                _mBack.Visible = true;
                _mBackHint.Visible = false;

                _mText.TextHorzAlign = Graphics.HorzAlign.left;
                // With a clan chevron the title uses a second text id and prefixes the chevron in
                // square brackets; the name is shortened through Helper.getEllipsisWidgetText in
                // both cases.
                if (String.IsNullOrEmpty(_item.mClanChevron))
                {
                    _mText.Text = TextManager.Singleton.ParseAndFormat("FRTitleText",
                        Helper.getEllipsisWidgetText(_mText, _item.mName, false, 1, 20));
                }
                else
                {
                    _mText.Text = TextManager.Singleton.ParseAndFormat("FRTitleClanText",
                        "[" + _item.mClanChevron + "]",
                        Helper.getEllipsisWidgetText(_mText, _item.mName, false, 1, 20));
                }
                _mText.Visible = true;

                // Both the rating text and its tooltip resolve their keys through
                // _resolveContextKey; InvalidateText makes the text take up the new context.
                _eloRatingText.Context = _resolveContextKey;
                _eloRatingText.InvalidateText();
                _eloRatingTooltip.ToolTip.Context = _resolveContextKey;
                _eloRatingBack.Visible = true;

                _mSpellText.Visible = false;
                // Status frame 0 is offline, 1 online, and 2 online with premium.
                _mStatus.ImageFrame = _item.mOnline ? (_isPremium ? 2u : 1) : 0;
                _mStatus.Visible = true;
                _mLevel.Text = TextManager.Singleton.ParseAndFormat(_item.mOnline ? "FRStatusOn" : "FRStatusOff", 
                    _item.mLevel.ToString());
                _mLevel.Visible = true;
                // A null texture hides the avatar instead of showing an empty image.
                if (_item.mTexture == null)
                {
                    _mIcon.Visible = false;
                }
                else
                {
                    _mIcon.Image = _item.mTexture;
                    _mIcon.Visible = true;
                }

                _mSpellIcon.Visible = false;

                switch (_item.mLastDeviceType)
                {
                    case DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER:
                        _mPlatform.Visible = false;
                        break;
                    case DEVICE_TYPE.DEVICE_TYPE_ANDROID:
                        // On Android, a device subtype of 1 selects a different icon from the
                        // default Android one.
                        _mPlatform.ImageId = _item.mLastDeviceSubType == 1
                            ? "textures/interface/common/icons/kindle_ico"
                            : "textures/interface/common/icons/android_26x30";
                        _mPlatform.Visible = true;
                        break;
                    case DEVICE_TYPE.DEVICE_TYPE_IPAD:
                        _mPlatform.ImageId = "textures/interface/common/icons/apple_26x30";
                        _mPlatform.Visible = true;
                        break;
                    case DEVICE_TYPE.DEVICE_TYPE_MACOS_STANDALONE:
                        _mPlatform.ImageId = "textures/interface/common/icons/macosx_26x30";
                        _mPlatform.Visible = true;
                        break;
                    default:
                        _mPlatform.Visible = false;
                        break;
                }

                _mSpellPlatform.Visible = false;

                // The gift marker follows mHasGift directly.
                _mGift.Visible = _item.mHasGift;
                _mSpellBorder.Visible = false;
                _mSpellButton.Visible = false;
                _mSpellUsed.Visible = false;
                _mSpellUsedDay.Visible = false;
                _mSpellDisable.Visible = false;
                _mSpellHint.Visible = false;
            }
            else if (_state == State.SpellNormal)
            {
                _mBackInvite.Visible = false;
                _mBack.ImageId = "friendbar_item_friend";
                _mBack.ImageFrame = _isPremium ? 1u : 0;
                _mBack.Visible = true;
                _mBackHint.Visible = false;

                _mText.Visible = false;
                _eloRatingBack.Visible = false;

                // A null or empty name is passed on as an empty string before shortening.
                _mSpellText.Text = TextManager.Singleton.ParseAndFormat("FRSpellText",
                    Helper.getEllipsisWidgetText(_mSpellText, String.IsNullOrEmpty(_item.mName) ? String.Empty : _item.mName, false, 1, 20));
                _mSpellText.Visible = true;

                _mStatus.Visible = false;
                // The spell row reads mSpellOnline instead of mOnline; frames match the Normal
                // row.
                _mStatus.ImageFrame = _item.mSpellOnline ? (_isPremium ? 2u : 1) : 0;
                _mStatus.Visible = true;

                _mLevel.Text = TextManager.Singleton.ParseAndFormat("FRSpellLevel", _item.mLevel.ToString());
                _mLevel.Visible = true;
                _mIcon.Visible = false;
                // The avatar goes into the spell icon while the regular icon stays hidden.
                if (_item.mTexture == null)
                {
                    _mSpellIcon.Visible = false;
                }
                else
                {
                    _mSpellIcon.Image = _item.mTexture;
                    _mSpellIcon.Visible = true;
                }


                switch (_item.mLastDeviceType)
                {
                    case DEVICE_TYPE.DEVICE_TYPE_ANDROID:
                        _mSpellPlatform.ImageId = _item.mLastDeviceSubType == 1
                            ? "textures/interface/common/icons/kindle_ico"
                            : "textures/interface/common/icons/android_26x30";
                        _mSpellPlatform.Visible = true;
                        break;
                    case DEVICE_TYPE.DEVICE_TYPE_IPAD:
                        _mSpellPlatform.ImageId = "textures/interface/common/icons/apple_26x30";
                        _mSpellPlatform.Visible = true;
                        break;
                    case DEVICE_TYPE.DEVICE_TYPE_MACOS_STANDALONE:
                        _mSpellPlatform.ImageId = "textures/interface/common/icons/macosx_26x30";
                        _mSpellPlatform.Visible = true;
                        break;
                    case DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER:
                    default:
                        _mSpellPlatform.Visible = false;
                        break;
                }

                _mGift.Visible = false;
                _mSpellBorder.Visible = true;
                // Without an ability the spell button is hidden. With one, its icon comes from the
                // ability and its tooltip resolves parameters through a DigitsFormat wrapped
                // around an AbilityButtonContext.
                if (_item.mAbility != null)
                {
                    AbilityBase ability = _item.mAbility;

                    _mSpellButton.ImageId = ability.iconPath;
                    _mSpellButton.Visible = true;

                    AbilityButtonContext context = new AbilityButtonContext();
                    context.ability = ability;
                    DigitsFormat digitsFormat = new DigitsFormat(context.OnContextParam);
                    _mSpellButton.ToolTip.Context = digitsFormat.OnContextParam;
                    _mSpellButton.ToolTip.TextId = "AbilityFriendTemplate";
                }
                else
                {
                    _mSpellButton.Visible = false;
                }

                // Only the Active ability state runs and shows the selection animation; every
                // other state stops and hides it.
                if (_item.mState == FriendsBarItem.AbilityState.Active)
                {
                    _mSpellSelected.Start();
                    _mSpellSelected.Visible = true;
                }
                else
                {
                    _mSpellSelected.Stop();
                    _mSpellSelected.Visible = false;
                }
                
                // Used and UsedDay each have their own overlay; the disable overlay covers five
                // other states.
                _mSpellUsed.Visible = _item.mState == FriendsBarItem.AbilityState.Used;
                _mSpellUsedDay.Visible = _item.mState == FriendsBarItem.AbilityState.UsedDay;
                _mSpellDisable.Visible =
                    _item.mState == FriendsBarItem.AbilityState.Disabled ||
                    _item.mState == FriendsBarItem.AbilityState.UsedAllBattle ||
                    _item.mState == FriendsBarItem.AbilityState.Friend ||
                    _item.mState == FriendsBarItem.AbilityState.Cooldown ||
                    _item.mState == FriendsBarItem.AbilityState.EnemyTurn;

                // Active and Enabled show no hint. Every other state shows it with the tooltip
                // text chosen below; a state not listed keeps whatever text id the hint had
                // before.
                if (_item.mState == FriendsBarItem.AbilityState.Active ||
                    _item.mState == FriendsBarItem.AbilityState.Enabled)
                {
                    _mSpellHint.Visible = false;
                }
                else
                {
                    if (_item.mState == FriendsBarItem.AbilityState.Used)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellUsedToolTip";
                    }
                    else if (_item.mState == FriendsBarItem.AbilityState.Disabled)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellDisableToolTip";
                    }
                    else if (_item.mState == FriendsBarItem.AbilityState.UsedAllBattle)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellUsedAllBattleToolTip";
                    }
                    else if (_item.mState == FriendsBarItem.AbilityState.UsedDay)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellUsedDayToolTip";
                    }
                    else if (_item.mState == FriendsBarItem.AbilityState.Friend)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellFriendToolTip";
                    }
                    else if (_item.mState == FriendsBarItem.AbilityState.Cooldown)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellCooldownToolTip";
                    }
                    else if (_item.mState == FriendsBarItem.AbilityState.EnemyTurn)
                    {
                        _mSpellHint.ToolTip.TextId = "FRSpellEnemyTurnToolTip";
                    }

                    _mSpellHint.Visible = true;
                }
            }
            else if (_state == State.Empty)
            {
                _mBackInvite.Visible = false;
                // Empty shows only the invite plank back plate, with no hint.
                _mBack.ImageId = "textures/interface/friends/plank_invite_friend";
                _mBack.Visible = true;
                _mBackHint.Visible = false;
                _mText.Visible = false;
                _eloRatingBack.Visible = false;
                _mSpellText.Visible = false;
                _mStatus.Visible = false;
                _mLevel.Visible = false;
                _mIcon.Visible = false;
                _mSpellIcon.Visible = false;
                _mPlatform.Visible = false;
                _mSpellPlatform.Visible = false;
                _mGift.Visible = false;
                _mSpellBorder.Visible = false;
                _mSpellButton.Visible = false;
                _mSpellUsed.Visible = false;
                _mSpellUsedDay.Visible = false;
                _mSpellDisable.Visible = false;
                _mSpellHint.Visible = false;
            }
            else if (_state == State.SpellEmpty)
            {
                _mBackInvite.Visible = false;
                // SpellEmpty shows its own back plate, the back hint and the offline spell text.
                _mBack.ImageId = "textures/interface/friends/plank_spell_empty";
                _mBack.Visible = true;
                _mBackHint.Visible = true;
                _mText.Visible = false;
                _eloRatingBack.Visible = false;
                _mSpellText.TextId = "FRSpellOffline";
                _mSpellText.Visible = true;
                _mStatus.Visible = false;
                _mLevel.Visible = false;
                _mIcon.Visible = false;
                _mSpellIcon.Visible = false;
                _mPlatform.Visible = false;
                _mSpellPlatform.Visible = false;
                _mGift.Visible = false;
                _mSpellBorder.Visible = false;
                _mSpellButton.Visible = false;
                _mSpellUsed.Visible = false;
                _mSpellUsedDay.Visible = false;
                _mSpellDisable.Visible = false;
                _mSpellHint.Visible = false;
            }
        }

        /// <summary>
        /// Context resolver for the rating text and tooltip. It returns at once when an earlier
        /// resolver already set result, and leaves value and result untouched for keys it does not
        /// know.
        /// </summary>
        private void _resolveContextKey(string key, ref string value, ref bool result)
        {
            if (result)
                return;

            switch (key)
            {
                // The rating is shown as an unsigned integer.
                case "hero.elo_rating":
                    value = System.Convert.ToUInt32(_item.eloRating).ToString();
                    result = true;
                    break;

                case "hero.legion_index":
                    int index = GameCore.getSession().ratingsManagerData.getLegion(_item.eloRating);
                    value = index.ToString();
                    result = true;
                    break;

                // Returns the first threshold in list order that is above the rating, or "0" when
                // none is. With thresholds 1000, 1500, 2000 and a rating of 1200 the value is
                // "1500"; with 2100 it stays "0".
                case "hero.rating.next":
                    value = "0";
                    result = true;
                    SharedTypes.RatingsManagerData m = GameCore.getSession().ratingsManagerData;
                    foreach (var score in m.legionRatingNeed)
                    {
                        if (_item.eloRating < (int) score)
                        {
                            value = ((int) score).ToString();
                            break;
                        }
                    }
                    break;

                case "hero.rating.tooltip":
                    SharedTypes.RatingsManagerData manager = GameCore.getSession().ratingsManagerData;
                    // Requires legionRatingNeed to be non-empty. A rating above the last threshold
                    // selects the l2 text id, equal or below selects l1; with a last threshold of
                    // 2000 and a rating of 2000 it is l1. The chosen id is then formatted with an
                    // inner resolver that answers only hero.rating.next, using the same rule as
                    // above.
                    value = (manager.legionRatingNeed[manager.legionRatingNeed.Count - 1] <  _item.eloRating) ? "elo_rating.tooltip.l2" : "elo_rating.tooltip.l1";
                    result = true;
                    value = TextManager.Singleton.ParseAndFormat(value, (string key1, ref string value1, ref bool result1) =>
                    {
                        if (key1 == "hero.rating.next")
                        {
                            value1 = "0";
                            result1 = true;
                            foreach (var score in manager.legionRatingNeed)
                            {
                                if (_item.eloRating < (int)score)
                                {
                                    value1 = ((int) score).ToString();
                                    break;
                                }
                            }
                        }
                    });
                    break;

                case "hero.rating.legion":
                    result = true;
                    SharedTypes.RatingsManagerData data = GameCore.getSession().ratingsManagerData;
                    // The text id is AS_PvP_Legion_ followed by the legion index for the rating.
                    value = TextManager.Singleton.ParseAndFormat(
                        String.Format("AS_PvP_Legion_{0}", data.getLegion(_item.eloRating)));
                    break;
            }
        }

        /// <summary>
        /// Clipping is turned on only when the hosting form is an ArenaForm.
        /// </summary>
        public override void OnAddedToForm()
        {
            base.OnAddedToForm();
            if (form is ArenaForm)
                Clip = true;

        }

        /// <summary>
        /// Remove is enabled only for an in-game friend who is not in the middle of removal. Clan
        /// invite needs an item and a clan, and all four conditions below. With a minimum clan
        /// level of 10, a friend at level 9 leaves it disabled.
        /// </summary>
        public override void OnUpdateData()
        {
            base.OnUpdateData();
            Logic.LogicSession session = GameCore.getSession();
            SharedTypes.ClanDescription clanDescription = session.playerData.clanDescription;

            if (_item == null)
            {
                _mBtnRemove.Enabled = false;
            }
            else
            {
                _mBtnRemove.Enabled = GameCore.getFriendsBarCache().IsInGameFriend(_item.mSocNetId) && !_removed;
            }

            if (clanDescription == null || _item == null)
            {
                _mBtnClanInvite.Enabled = false;
            }
            else
            {
                // The friend must be online, the local hero must have invite permission, the
                // friend must have no clan chevron, and the friend's level must reach the clan
                // minimum.
                _mBtnClanInvite.Enabled =
                    _item.mOnline &&
                    clanDescription.checkPermission( ClanDescription.ClanAction.InviteInClan, session.playerData.description.heroId ) &&
                    String.IsNullOrEmpty( _item.mClanChevron ) &&
                    _item.mLevel >= session.baseCoefficients.clan_minPlayerLevel;
            }
        }

        /// <summary>
        /// Uses the child animation named blink; the strategy gets null if no such child exists.
        /// </summary>
        public BlinkStrategy makeDefaultBlinkStrategy()
        {
            return new AnimationBlinkStrategy(FindWidget<AnimationWidget>(w => w.Name == "blink"));
        }
    }
}
