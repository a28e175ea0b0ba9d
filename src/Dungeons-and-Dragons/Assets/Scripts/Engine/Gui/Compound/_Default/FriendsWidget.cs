/*
 * Drives a horizontal bar of friend slots in two modes. In the lobby it lists friends from the
 * friends-bar cache, with an optional online-only filter, an optional invite slot and a refresh
 * every 60 seconds. In an arena it lists friends whose spells can be cast and tracks each spell's
 * state. Setup needs both Init and OnAddedToParent, in either order, and whichever runs second
 * calls OnInitedAndBinded. Data goes from cache callbacks or spell updates into _items, is
 * filtered and sorted into _appusers, and UpdateFriendsWidgets maps a window starting at
 * _curOffset onto the fixed slot widgets, which arrow buttons and held presses move.
 */
using System;
using System.Collections.Generic;
using Battle;
using UnityEngine;
using Logic;
using ZENRAVIA.Server.Location.Neighbours;
using Protocol;
using BattleLogic1;
using SharedTypes;
using Common;

namespace Gui {
    public class FriendsWidget : Gui.CustomWidget {
        public const string TypeName = "friends";

        private const int FriendNameMaxLength = 10;
        /// <summary>
        /// Seconds between lobby refreshes requested from OnUpdate.
        /// </summary>
        private const float FriendUpdateCountdown = 60;
        
        private bool _isInited = false;
        private bool _isBinded = false;        
        private Arena _arena;
        private SocialNetworkApi _snApi;

        public float _update_countdown = FriendUpdateCountdown;

        [BindWidget("background")]
        protected ImageWidget _mBackground = null;
        [BindWidget("banners")]
        protected Widget _mBannersWidget = null;
        [BindWidget("contents")]
        protected Widget _mContentsWidget = null;
        [BindWidget("contents_right")]
        protected Widget _mContentsWidget_Right = null;
        [BindWidget("left_1")]
        protected ButtonWidget _mLeft1 = null;
        [BindWidget("left_5")]
        protected ButtonWidget _mLeft5 = null;
        [BindWidget("online")]
        protected CheckboxWidget _mOnline = null;
        [BindWidget("spell_counter")]
        protected ImageWidget _mSpellCounter = null;
        [BindWidget("spell_counts")]
        protected ImageWidget _mSpellCounts = null;
        [BindWidget("spell_counter_hint")]
        protected HintAreaWidget _mSpellHint = null;
        [BindWidget("right_1")]
        protected ButtonWidget _mRight1 = null;
        [BindWidget("right_5")]
        protected ButtonWidget _mRight5 = null;
        [BindWidget("items")]
        protected Widget _mItemsWidget = null;

        /// <summary>
        /// One slot widget per visible column. _initFriendItems rebuilds these whenever the slot
        /// count changes.
        /// </summary>
        protected FriendItemWidget[] _mItems = null;

        /// <summary>
        /// _appusers is the filtered, ordered list that the slots show. _items is the raw list from
        /// the cache or from spell setup.
        /// </summary>
        private List<FriendsBarItem> _appusers = new List<FriendsBarItem>();
        
        private bool _online = false;
        private int _minOffset = 0;
        private int _maxOffset = 0;
        /// <summary>
        /// _curOffset is the _appusers index shown in the first friend slot. A value of -1 means
        /// not yet positioned, so UpdatePanelCacheData recentres it on the player.
        /// </summary>
        private int _curOffset = -1;
        private int _userOffset = -1;
        private List<FriendsBarItem> _items = null;
        private bool _mIsRequested = false;
        /// <summary>
        /// _skipCount is how many friend slots show at once: the slot count, minus one when the
        /// invite slot takes the first column.
        /// </summary>
        private int _skipCount = 0;
        private bool _showInvite = false;
        private int _iItemCount = 0;
        private int _iDefaultWidth = 0;

        protected Geom2d.Vector _ItemStartPos = Geom2d.Vector.Empty;
        protected Geom2d.Vector _ItemDeltaPos = Geom2d.Vector.Empty;

        public FriendsWidget() {
            // Reset runs here only for this exact type, not for derived types.
            if (GetType() == typeof(FriendsWidget)) {
                Reset();
            }
        }

        public bool isInited {
            get { return _isInited; }
        }

        public bool isBinded {
            get { return _isBinded; }
        }

        public bool showInvite
        {
            get
            {
                return _showInvite;
            }
            set
            {
                // Both setters recompute _skipCount, so it stays right whichever is set last.
                // Example: with 7 slots, turning the invite on gives 7 - 1 = 6.
                _skipCount = _iItemCount - (value ? 1 : 0);
                _showInvite = value;
            }
        }

        [BindAttribute("items_count")]
        public int iItemCount
        {
            get
            {
                return _iItemCount;
            }
            set
            {
                _skipCount = value - (_showInvite ? 1 : 0);
                _iItemCount = value;
            }
        }

        [BindAttribute("item_start_pos")]
        public Geom2d.Vector ItemStartPos
        {
            get
            {
                return _ItemStartPos;
            }
            set
            {
                _ItemStartPos = value;
            }
        }

        [BindAttribute("item_delta_pos")]
        public Geom2d.Vector ItemDeltaPos
        {
            get
            {
                return _ItemDeltaPos;
            }
            set
            {
                _ItemDeltaPos = value;
            }
        }

        public override string GetTypeName() {
            return TypeName;
        }

        public override void OnAddedToParent() {
            base.OnAddedToParent();
            _mLeft1.Listener += new ButtonListener(this.OnButtonEvent);
            _mRight1.Listener += new ButtonListener(this.OnButtonEvent);
            _mLeft5.Listener += new ButtonListener(this.OnButtonEvent);            
            _mRight5.Listener += new ButtonListener(this.OnButtonEvent);
            _mOnline.Listener += new CheckboxListener(this.OnCheckboxEvent);
            _initFriendItems();
            // This is the width not taken by the slot strip. Later width changes use it to work
            // out how many slots fit.
            _iDefaultWidth = Width - _mItemsWidget.Width;
            _isBinded = true;
            // The online-only filter is kept in PlayerPrefs and restored here, defaulting to off.
            _online = (PlayerPrefs.GetInt("friends_online", 0) == 1);
            _mOnline.Checked = _online;

            // Shared setup runs here only if Init already ran; otherwise Init runs it.
            if (isInited)
                OnInitedAndBinded();
        }

        private void _initFriendItems()
        {
            _mItemsWidget.RemoveAllChilds();
            // On the first call _iDefaultWidth is still 0, so the bound items_count is used. After
            // that the count comes from the width. Example: Width 600, default width 100 and step
            // 70 give 500 / 70 = 7 slots under integer division, and a strip 490 wide.
            if (_iDefaultWidth != 0)
            {
                int n = this.Width - _iDefaultWidth;
                iItemCount = n / ItemDeltaPos.X;
            }
            _mItems = new FriendItemWidget[iItemCount];
            for (int i = 0; i < _mItems.Length; i++)
            {
                FriendItemWidget widget = new FriendItemWidget();
                // Slots sit at equal steps from the start position.
                widget.Position = ItemStartPos + ItemDeltaPos * i;
                this._mItemsWidget.AddChild(widget);
                _mItems[i] = widget;
            }
            _mItemsWidget.Width = iItemCount * ItemDeltaPos.X;
        }

        public void OnButtonEvent(ButtonWidget button, ButtonEvent buttonEvent, object param) {
            // Ignored until Init has run, because offsets and data are not set before then.
            if (!_isInited)
                return;
            switch (buttonEvent) {
                case ButtonEvent.Click:
                    switch (button.Name) {
                        case "left_1":
                            // Single steps move by one and page steps by _skipCount. Rightward
                            // moves stop at _maxOffset - _skipCount so the last page stays full:
                            // 20 friends and 6 slots cap the offset at 14. The outer Max keeps the
                            // offset at 0 or above when there are fewer friends than slots.
                            _curOffset = Mathf.Max(_minOffset, _curOffset - 1);
                            break;
                        case "left_5":
                            _curOffset = Mathf.Max(_minOffset, _curOffset - _skipCount);
                            break;
                        case "right_1":
                            _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset + 1));
                            break;
                        case "right_5":
                            _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset + _skipCount));
                            break;
                    }
                    UpdateFriendsWidgets();
                    break;
                case ButtonEvent.MouseDown:
                    // A press starts a repeat coroutine on GameCore. The flag keeps a second
                    // coroutine from starting while the first still runs.
                    if (!_isScrollWhilePressedRunning)
                    {
                        GameCore.instance.StartCoroutine(_scrollWhilePressed(button));
                    }
                    break;
            }
        }

        private bool _isScrollWhilePressedRunning = false;
        private System.Collections.IEnumerator _scrollWhilePressed(ButtonWidget button)
        {
            _isScrollWhilePressedRunning = true;
            float baseTime = UnityEngine.Time.time;
            // While the button stays pressed, a synthetic Click is sent every third of a second,
            // so the first repeat comes a third of a second after the press.
            while (button.state == ButtonState.Pressed)
            {
                float currentTime = UnityEngine.Time.time;
                if (currentTime - baseTime >= 1.0f / 3.0f)
                {
                    baseTime = currentTime;
                    this.OnButtonEvent(button, ButtonEvent.Click, null);
                }
                yield return null;
            }
            _isScrollWhilePressedRunning = false;
        }

        public void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent) {
            if (!_isInited)
                return;
            if (theEvent == CheckboxEvent.Changed) {
                if (theButton.Name == "online") {
                    showOnlineFriendsOnly(theButton.Checked);
                }
            }
        }

        public void showOnlineFriendsOnly(bool online) {
            // Saves the choice and resets the offset to -1, so the rebuilt list recentres on the
            // player.
            _mOnline.Checked = online;
            _online = online;
            PlayerPrefs.SetInt("friends_online", (_online)? 1 : 0);
			PlayerPrefs.Save();
            _curOffset = -1;
            UpdatePanelCacheData();
        }

        public override void OnUpdate(float theDelta) {
            if (!_isInited)
                return;

            base.OnUpdate(theDelta);
            // Periodic refresh happens only in the lobby. Adding the period back keeps the
            // leftover time, and the update callback later restarts the full period.
            if (_arena == null)
            {
                _update_countdown -= theDelta;
                if (_update_countdown < 0)
                {
                    _update_countdown += FriendUpdateCountdown;
                    RequestUpdateData();
                }
            }
        }

        /// <summary>
        /// A null arena selects lobby mode.
        /// </summary>
        public void Init(Arena arena) {
            _arena = arena;
            _isInited = true;

            if (isBinded)
                OnInitedAndBinded();
        }

        private void OnInitedAndBinded()
        {
            _snApi = GameCore.getSocialNetworkApi();

            // Arena mode registers with the friend spell manager, swaps the online filter for the
            // spell counter and its hint, and draws whatever data is already held.
            if (_arena != null)
            {
                _arena.friendSpellManager.setFriendWidget(this);

                _mOnline.Visible = false;
                _mSpellCounter.Visible = true;
                _mSpellCounts.Visible = true;
                _mSpellHint.Visible = true;

                UpdateFriendsWidgets();
            }
            else
            {
                // Lobby mode offers the invite slot only when the FinalPart tutorial is not
                // enabled and the social network API supports invites, then requests friend data.
                showInvite = !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) && _arena == null && _snApi != null && _snApi.IsSupportedInvite(); ;

                RequestData();
            }
        }

        public void onItemMouseEnter(FriendItemWidget friendItem)
        {
            // Clears the hover state of every other slot, so only the entered one shows it.
            for(int i = 0; i < iItemCount; i++)
            {
                FriendItemWidget item = _mItems[i];
                if (item != null && item != friendItem)
                    item.onMouseLeave();
            }
        }

        private void UpdateFriendsUserTexture(FriendsBarItem item) { 
            // The bar is redrawn through the passed callback once the texture loads.
            item.UpdateTexture(UpdateFriendsWidgets);
        }

        public void UpdateFriendsWidgets() {
            if (!_isInited)
                return;
            if (_arena != null) {
                // In an arena with no friend entries, the bar shows the offline plank and banners
                // instead of slots.
                if (_items == null || _items.Count == 0) {
                    _mBackground.ImageId = "textures/interface/friends/plank_offline";
                    _mBannersWidget.Visible = true;
                    _mContentsWidget.Visible = false;
                    _mItemsWidget.Visible = false;
                    FriendsBarCache cache = GameCore.getFriendsBarCache();
                    _mContentsWidget_Right.Visible = false;
                    return;
                }
            }
            _mBackground.ImageId = "textures/interface/friends/plank";
            _mBannersWidget.Visible = false;
            _mContentsWidget.Visible = true;
            _mItemsWidget.Visible = true;
            _mContentsWidget_Right.Visible = true;
            showInvite = !TutorialManager.Singleton.Enabled(TutorialPart.FinalPart) && _arena == null && _snApi != null && _snApi.IsSupportedInvite();
            for (int i = 0; i < iItemCount; i++) {
                // Slot i shows _appusers[j], and the invite slot in column 0 shifts the columns by
                // one. Example: _curOffset 3 with the invite on puts _appusers[4] in slot 2.
                int j = _curOffset + (showInvite ? i - 1 : i);
                // Slot content is chosen in this order: invite, lobby friend, arena spell friend,
                // then an empty lobby or empty arena slot once j runs past the list.
                if (i == 0 && showInvite && _arena == null) {
                    FriendsBarItem item = null;
                    _mItems[i].UpdateWidget(item, FriendItemWidget.State.Invite);
                    _mItems[i].Invalidate();
                }
                else if (_arena == null && _appusers.Count > 0 && j < _maxOffset) {
                    FriendsBarItem item = _appusers[j];
                    // A missing avatar is loaded, and the bar redraws when it arrives.
                    if (item.mTexture == null)
                        UpdateFriendsUserTexture(item);
                    _mItems[i].UpdateWidget(item, FriendItemWidget.State.Normal);
                } else if (_appusers.Count > 0 && j < _maxOffset) {
                    FriendsBarItem item = _appusers[j];
                    if (item.mTexture == null)
                        UpdateFriendsUserTexture(item);
                    _mItems[i].UpdateWidget(item, FriendItemWidget.State.SpellNormal);
                } else if (_arena == null) {
                    _mItems[i].UpdateWidget(null, FriendItemWidget.State.Empty);
                } else {
                    _mItems[i].UpdateWidget(null, FriendItemWidget.State.SpellEmpty);
                }
            }
        }

        /// <summary>
        /// This lobby-only rebuild always recentres on the player when a fresh list arrives.
        /// UpdatePanelCacheData instead keeps the current offset.
        /// </summary>
        private void SetPanelCacheData() {
            if (_arena != null)
                return;

            Debug.Log("Set Panel Cache Data");

            _appusers.Clear();
            if (_items != null) {
                foreach (FriendsBarItem item in _items) {
                    switch (item.mStatus) {
                        case FriendsBarItem.ItemStatus.User:
                            // The player's own entry is always kept. Other app users are kept
                            // unless the online filter is on and they are offline. Plain friends
                            // are left out.
                            _appusers.Add(item);
                            break;
                        case FriendsBarItem.ItemStatus.AppUser:
                            if (!_online || item.mOnline)
                                _appusers.Add(item);
                            break;
                        case FriendsBarItem.ItemStatus.Friend:
                            break;
                    }
                }
            }
            else {
                Debug.Log("Cache Data is Null");
            }
            // Sorted by level ascending; within a level, online entries come first, because the
            // arguments are swapped and true compares greater than false.
            _appusers.Sort(delegate(FriendsBarItem item1, FriendsBarItem item2) {
                int result = item1.mLevel.CompareTo(item2.mLevel);
                if (result == 0)
                    result = item2.mOnline.CompareTo(item1.mOnline);
                return result;
            });
            int index = _appusers.FindIndex(delegate(FriendsBarItem item) {
                return item.mStatus.Equals(FriendsBarItem.ItemStatus.User);
            });

            _minOffset = 0;
            _maxOffset = _appusers.Count;
            // Places the player two positions after the first shown entry. Example: player at
            // index 5 among 20 entries with 6 slots gives Min(14, 3) = 3. With no player entry,
            // FindIndex gives -1 and the offset clamps to 0.
            _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, index - 2));
            UpdateFriendsWidgets();
        }
        
        public void rfcRequestFriendsCallback(List<FriendsBarItem> items) {
            // Gift flags are refreshed before the list is filtered and drawn.
            _items = items;
            UpdateGiftsState();
            SetPanelCacheData();
        }

        public void RequestData(bool forced = false) {
            // Requests only once unless forced. The list returned by the cache is used at once,
            // and rfcRequestFriendsCallback replaces it when invoked.
            if (!_mIsRequested || forced) {
                _mIsRequested = true;
                FriendsBarCache cache = GameCore.getFriendsBarCache();
                if (cache != null) {
                    _items = cache.RequestFriends(rfcRequestFriendsCallback);
                }
                // In an arena the returned list is only stored, because arena slots are built from
                // spell data instead.
                if (_arena == null) {
                    UpdateGiftsState();
                    SetPanelCacheData();
                }
            }
        }

        private void UpdatePanelCacheData() {
            // Shared rebuild for both modes. The lobby keeps the player plus filtered, sorted app
            // users; the arena keeps every app user unsorted and leaves out the player.
            _appusers.Clear();

            if (_items == null)
                return;

            foreach (FriendsBarItem item in _items) {
                switch (item.mStatus) {
                    case FriendsBarItem.ItemStatus.User:
                        if (_arena == null)
                            _appusers.Add(item);
                        break;
                    case FriendsBarItem.ItemStatus.AppUser:
                        if (_arena == null) {
                            if (!_online || item.mOnline)
                                _appusers.Add(item);
                        } else
                            _appusers.Add(item);
                        break;
                    case FriendsBarItem.ItemStatus.Friend:
                        break;
                }
            }
            if (_arena == null) {
                _appusers.Sort(delegate(FriendsBarItem item1, FriendsBarItem item2) {
                    int result = item1.mLevel.CompareTo(item2.mLevel);
                    if (result == 0)
                        result = item2.mOnline.CompareTo(item1.mOnline);
                    return result;
                });
            }
            _minOffset = 0;
            _maxOffset = _appusers.Count;
            // Only an unpositioned offset recentres, using the last User entry found. If none is
            // found, _userOffset keeps its previous value, and the initial -1 gives -3, which is
            // clamped to 0.
            if (_curOffset < 0) {
                foreach (FriendsBarItem item in _appusers) {
                    if (item.mStatus == FriendsBarItem.ItemStatus.User)
                        _userOffset = _appusers.IndexOf(item);
                }
                _curOffset = _userOffset - 2;
            }
            // Clamps a kept offset into the range the current list allows.
            _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset));
            UpdateFriendsWidgets();
        }

        public void rfcRequestFriendsUpdateCallback(List<FriendsBarItem> items) {
            _items = items;
            UpdateGiftsState();
            UpdatePanelCacheData();
            // Restarts the refresh period from the moment fresh data arrived.
            _update_countdown = FriendUpdateCountdown;
        }

        public void RequestUpdateData() {
            FriendsBarCache cache = GameCore.getFriendsBarCache();
            if (cache != null) {
                cache.RequestFriendsUpdate(rfcRequestFriendsUpdateCallback);
            }
            else {
                // Without a cache, the session is notified and the bar is rebuilt from whatever
                // _items holds.
                Logic.LogicSession session = GameCore.getSession();
                if (session != null)
                    session.sendFriendsCount(29);
                UpdateGiftsState();
                UpdatePanelCacheData();
            }
        }

        internal void UpdateGiftsState() {
            if (_items != null) {
                Logic.LogicSession session = GameCore.getSession();
                if (session != null) {
                    Logic.PlayerPersistentData pData = session.playerData;
                    if (pData != null) {
                        foreach (FriendsBarItem item in _items) {
                            // Each item's in-progress gift flag is cleared, and its gift flag is
                            // recomputed from the player's gifts manager by client id. Nothing
                            // changes when _items or the session is missing.
                            item.mSendingGift = false;
                            item.mHasGift = pData.giftsManager.hasGiftForPlayer(item.mClientId);
                        }
                    }
                    else {
                        Debug.Log("Player Data is Null");
                    }
                }
            }
        }

        public Battle.FriendSpellManager.ButtonState getState(ObjectId heroId) {
            // Maps the first item with this hero id: Active and Enabled map to their matching
            // button states, and every other ability state gives Disable. A hero id not found in
            // the list also gives Disable.
            foreach (FriendsBarItem item in _items) {
                if (item.heroId == heroId) {
                    if (item.mState == FriendsBarItem.AbilityState.Active) {
                        return FriendSpellManager.ButtonState.Active;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.Enabled) {
                        return FriendSpellManager.ButtonState.Enable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.Disabled) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.Used) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.UsedAllBattle) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.UsedDay) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.Friend) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.Cooldown) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                    else if (item.mState == FriendsBarItem.AbilityState.EnemyTurn) {
                        return FriendSpellManager.ButtonState.Disable;
                    }
                }
            }
            return FriendSpellManager.ButtonState.Disable;
        }

        /// <summary>
        /// Arena setup moves from NotInit to Wait when hero info is requested, then to Ready when
        /// the info arrives or when there were no spells at all.
        /// </summary>
        private enum InitFriendSpellsState
        {
            NotInit,
            Wait,
            Ready
        }

        private InitFriendSpellsState _initFriendSpellsState = InitFriendSpellsState.NotInit;
        public void updateSpellsState(bool isMyTurn, FriendSpells spellsInfo, ObjectId enemyHeroId) {
            if (_initFriendSpellsState == InitFriendSpellsState.NotInit)
            {
                // The first call builds placeholder app-user items from the spell list and asks
                // the neighbour manager for their hero details. Until the callback runs, states
                // are computed but the panel is not rebuilt.
                if (spellsInfo.spellsList == null || spellsInfo.spellsList.Count == 0)
                {
                    _initFriendSpellsState = InitFriendSpellsState.Ready;
                }
                else
                {
                    List<ulong> heroIds = new List<ulong>();
                    _items = new List<FriendsBarItem>();
                    spellsInfo.spellsList.ForEach(sd =>
                        {
                            heroIds.Add(sd.heroId.value);
                            FriendsBarItem item = new FriendsBarItem(String.Empty, -1,
                                FriendsBarItem.ItemStatus.AppUser,
                                String.Empty, String.Empty, String.Empty, 0, true, false, false, 0, 0, String.Empty,
                                DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER, 0, false);
                            item.mSpellOnline = sd.online;
                            item.setHeroId(sd.heroId);
                            _items.Add(item);
                        });
                    _initFriendSpellsState = InitFriendSpellsState.Wait;
                    GameCore.getSession().neighbourManager.getInfoByHeroId(heroIds, SetSpellsInfoCallback);
                }
            }

            // Spell states are recomputed on every call, including while hero info is still
            // pending.
            _updateSpellsState(isMyTurn, spellsInfo, enemyHeroId);

            if (_initFriendSpellsState == InitFriendSpellsState.Ready)
                UpdatePanelCacheData();
        }

        public void SetSpellsInfoCallback(List<SimpleHeroDescription> result, int status)
        {
            // On an error status the state stays Wait, so later updateSpellsState calls still skip
            // the panel rebuild.
            if (status != 0)
            {
                Debug.LogError(String.Format("Callback SetSpellsInfoCallback called with error status {0}",
                    status));
                return;
            }

            for (int i = 0; i < _items.Count; ++i)
            {
                FriendsBarItem it = _items[i];
                // Items whose hero has no description are removed, and the index steps back so the
                // next item is not skipped.
                SimpleHeroDescription sh = result.Find(d => d.heroId == it.heroId);
                if (sh == null)
                {
                    _items.RemoveAt(i);
                    --i;
                    continue;
                }
                //prefix because of translating requirements
                it.mSocNetId = sh.socNetworkId;
                it.mClientId = sh.clientId;
                it.mTitle = TextManager.Singleton.GetText("AS_PvP_Title_" + sh.title);
                it.mName = sh.name;
                it.mClanChevron = sh.clanChevron;
                it.mSex = sh.sex;
                it.mLevel = sh.level;
                it.mPhoto = sh.avatar;
                it.mLastDeviceType = sh.lastDeviceType;
                it.mLastDeviceSubType = sh.lastDeviceSubType;
            }

            _initFriendSpellsState = InitFriendSpellsState.Ready;
            
            UpdatePanelCacheData();
        }

        private void SetFriendsSpellCount(uint spellCount) {
            // Walks up the parents to the first ArenaForm and reports the spells left to it.
            // Nothing happens if no ArenaForm is found.
            Widget parent = Parent;
            while (parent != null) {
                if (parent is ArenaForm) {
                    ArenaForm arenaForm = parent as ArenaForm;
                    arenaForm.onFriendsSpellCount(spellCount);
                    break;
                }
                parent = parent.Parent;
            }
        }

        private void _updateSpellsState(bool isMyTurn, FriendSpells spellsInfo, ObjectId enemyHeroId) {
            if (_items == null || _items.Count == 0) {
                return;
            }

            // The counter image frame equals the number of spells left.
            _mSpellCounts.ImageFrame = spellsInfo.spellsLeft;
            SetFriendsSpellCount(spellsInfo.spellsLeft);

            if (spellsInfo.spellsList == null || spellsInfo.spellsList.Count == 0) {
                return;
            }

            foreach (FriendsBarItem item in _items) {
                // Each item starts as used for the day with no ability. Only items with a spell
                // instance in the list get a real state.
                item.mAbility = null;
                item.mState = FriendsBarItem.AbilityState.UsedDay;

                FriendSpells.SpellData spellData = spellsInfo.spellsList.Find(sd => sd.heroId == item.heroId);
                if (spellData != null && spellData.spellInstance != null) {
                    item.mAbility = spellData.spellInstance;
                    if (spellsInfo.inStartCooldown) {
                        item.mState = FriendsBarItem.AbilityState.Cooldown;
                    }
                    else {
                        bool isEnemyHeroId = enemyHeroId == spellData.heroId;
                        bool isPvpOpponent = _arena.bl.isRatedPvp || _arena.bl.isFriendPvp || _arena.bl.isAsyncPvp;

                        // In an async PvP against a fake player, the enemy id is masked with a
                        // constant before it is compared with the friend's hero id value.
                        if (_arena.bl.isAsyncPvp && enemyHeroId.isFakePlayer)
                        {
                            ulong idEnemyClient = enemyHeroId.value & 0xFFFFFFFDFFFFFFFFul;
                            isEnemyHeroId = idEnemyClient == spellData.heroId.value;
                        }
                          
                        // Checked in this order: the friend is the current PvP opponent, the spell
                        // is already used, no spells are left this battle, it is not the player's
                        // turn, a spell was already used this round, otherwise enabled. Example:
                        // on the enemy's turn, with spells left and this spell unused, the state
                        // is EnemyTurn.
                        item.mState = (isPvpOpponent && isEnemyHeroId)
                            ? FriendsBarItem.AbilityState.Friend
                            : spellData.alreadyUse
                                ? FriendsBarItem.AbilityState.UsedDay
                                : spellsInfo.spellsLeft == 0
                                    ? FriendsBarItem.AbilityState.UsedAllBattle
                                    : !isMyTurn
                                        ? FriendsBarItem.AbilityState.EnemyTurn
                                        : spellsInfo.alreadyUseInThisRound
                                            ? FriendsBarItem.AbilityState.Disabled
                                            : FriendsBarItem.AbilityState.Enabled;
                    }
                }
            }
        }

        public void setState(Battle.FriendSpellManager.ButtonState state, ObjectId heroId) {
            // Only the first matching item changes, and a Disable request becomes the Disabled
            // ability state. The panel is redrawn afterwards either way.
            foreach (FriendsBarItem item in _items) {
                if (item.heroId == heroId) {
                    if (state == FriendSpellManager.ButtonState.Active) {
                        item.mState = FriendsBarItem.AbilityState.Active;
                    }
                    else if (state == FriendSpellManager.ButtonState.Enable) {
                        item.mState = FriendsBarItem.AbilityState.Enabled;
                    }
                    else if (state == FriendSpellManager.ButtonState.Disable) {
                        item.mState = FriendsBarItem.AbilityState.Disabled;
                    }
                    break;
                }
            }
            UpdatePanelCacheData();
        }

        public ObjectId findActiveStateHeroId() {
            ObjectId id = ObjectId.invalidId;
            // Returns the hero of the first item in Active state, or the invalid id when none is
            // active.
            FriendsBarItem oldBarItem = _items.Find(fbi => FriendsBarItem.AbilityState.Active == fbi.mState);
            if (oldBarItem != null) {
                id = oldBarItem.heroId;
            }
            return id;
        }

        public override int Width {
            get {
                return base.Width;
            }
            set {
                // A real change rebuilds the slot widgets for the new width and clamps the offset
                // to the new page size before redrawing.
                bool change = (value != base.Width);
                base.Width = value;
                if (change)
                {
                    _initFriendItems();
                    _curOffset = Mathf.Max(_minOffset, _curOffset);
                    _curOffset = Mathf.Max(_minOffset, Mathf.Min(_maxOffset - _skipCount, _curOffset));
                    UpdateFriendsWidgets();
                }
            }
        }
    }
}
