/*
 * Shows a mail window listing incoming gifts, dungeon invitations and acceptances, collection
 * acceptances, castle attack log entries and friendship requests, acceptances, removals and
 * rejections, each as a group of message widgets under a title widget in one shared panel. A
 * static field tracks the open instance: Show sets it and OnDeactivate clears it. OnActivate
 * builds the group titles, subscribes change handlers on the session's player data managers, then
 * fills every group once. Each handler later re-runs one or more update methods. OnDeactivate
 * prunes processed entries from those managers, removes the same handlers and refreshes the
 * location's mail button.
 */
using System.Collections.Generic;
using UnityEngine;
using Common;


namespace Gui
{
    public sealed class MailForm : Form
    {
        /// <summary>
        /// Key passed to Manager.ActivateForm in Show and returned by GetTypeName; Show casts the
        /// activated form to MailForm, so the key must lead to this type or the cast yields null.
        /// </summary>
        public const string TypeName = "MailForm";
        public const int PLAYERS_WIDGET_POS_STEP_Y = 81;
        /// <summary>
        /// The tracked instance: non-null from Show's activation until OnDeactivate sets it back to
        /// null. Show, Close and Active all read it.
        /// </summary>
        static MailForm _form;

        /// <summary>
        /// Both close buttons are matched in OnButtonEvent and close the form the same way.
        /// </summary>
        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeBtn;

        [BindWidget("closeBtn2")]
        private ButtonExWidget _closeBtn2;

        /// <summary>
        /// Parent of every title and message widget. The update methods add and remove children
        /// here and give it focus after each refresh.
        /// </summary>
        [BindWidget("messagePanel")]
        private ContainerWidget _messagePanel;

        /// <summary>
        /// Fed with the ratio of gifts held to the gift limit, clamped to 1, in
        /// updateIncomingGifts.
        /// </summary>
        [BindWidget("giftsCount")]
        private ProgressWidget _giftsCount;

        [BindWidget("giftCountText")]
        private RichTextWidget _giftCountText;

        /// <summary>
        /// Group headers created anew in each OnActivate. Each update method anchors new rows on
        /// its header and sets its text and visibility, so the headers must exist before any update
        /// runs.
        /// </summary>
        private MailGroupTitleWidget _giftsTitle;
        private MailGroupTitleWidget _dungeonAcceptTitle;
        private MailGroupTitleWidget _dungeonInviteTitle;

        private MailGroupTitleWidget _friendshipAcceptTitle;
        private MailGroupTitleWidget _friendshipRemoveTitle;
        private MailGroupTitleWidget _friendshipRejectedTitle;
        private MailGroupTitleWidget _friendshipInviteTitle;

        private MailGroupTitleWidget _collectionAcceptTitle;

        private MailGroupTitleWidget _castleLogTitle;

        /// <summary>
        /// Each list mirrors one manager list by position. After an update, widget i shows item i
        /// and the list length equals the item count.
        /// </summary>
        private readonly List<GiftMessageWidget> _giftWidgets =                             new List<GiftMessageWidget>();

        /// <summary>
        /// Dungeon and friendship rows share a widget type across groups but live in separate
        /// lists, each anchored on its own title and built in its own mode.
        /// </summary>
        private readonly List<DungeonMessageWidget> _dungeonRequestWidgets =                new List<DungeonMessageWidget>();
        private readonly List<FriendshipMessageWidget> _friendshipRequestWidgets =          new List<FriendshipMessageWidget>();

        private readonly List<DungeonMessageWidget> _dungeonAcceptWidgets =                 new List<DungeonMessageWidget>();
        private readonly List<FriendshipMessageWidget> _friendshipAcceptWidgets =           new List<FriendshipMessageWidget>();
        private readonly List<FriendshipMessageWidget> _friendshipRemoveWidgets =           new List<FriendshipMessageWidget>();
        private readonly List<FriendshipMessageWidget> _friendshipRejectedWidgets =         new List<FriendshipMessageWidget>();

        private readonly List<CollectionMessageWidget> _collectionAcceptWidgets =               new List<CollectionMessageWidget>();

        private readonly List<CastleAttackMessageWidget> _castleAttackLogWidgets = new List<CastleAttackMessageWidget>();

        /// <summary>
        /// Read once when the form object is built, because field initializers run before the
        /// constructor body. OnActivate and OnDeactivate skip all manager work when it is null.
        /// </summary>
        Logic.LogicSession _session = GameCore.getSession();

        public MailForm()
        {
            Reset();
        }

        public static MailForm Form
        {
            get { return _form; }
            private set { _form = value; }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm( _form );
        }

        public static bool Active()
        {
            // True only for a tracked form that is also visible; a tracked but hidden form counts
            // as inactive.
            return ( (null != _form) && _form.Visible );
        }

        /// <summary>
        /// Works as a toggle. The first call activates and returns the form. A call while a form is
        /// tracked closes it and returns null, so callers must check the result.
        /// </summary>
        public static MailForm Show()
        {
            if (null == _form )
            {
                _form = Manager.Singleton.ActivateForm(TypeName, true) as MailForm;
                return _form;
            }
            else
            {
                Close();
                return null;
            }
        }

        /// <summary>
        /// Fills every group once from current manager data. Each call touches only its own widget
        /// list and title, so the order does not change the result.
        /// </summary>
        void _init()
        {
            updateIncomingGifts();
            updateIncomingDungeonRequests();
            updateIncomingDungeonAccepts();
            updateIncomingCollectionAccepts();
            updateIncomingCastleLog();
            updateIncomingFriendshipAccepts();
            updateIncomingFriendshipRequests();
            updateIncomingFriendshipRemoves();
            updateIncomingFriendshipRejectes();
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Titles are created and added before the handlers are subscribed and before _init,
            // because every update method writes to its title and anchors rows on it. They are
            // added in this order, castle log first and gifts last.
            _castleLogTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_castleLogTitle);
            // Four headers get a button handler: castle log, dungeon invites, friendship invites
            // and gifts. The other headers only label their groups.
            _castleLogTitle.acceptButonListener = OnAcceptCastleLogButtonEvent;
            _castleLogTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_CastleLogAcceptBtnText");

            _collectionAcceptTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_collectionAcceptTitle);

            _dungeonInviteTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_dungeonInviteTitle);
            _dungeonInviteTitle.acceptButonListener = OnAcceptInvitesButtonEvent;
            _dungeonInviteTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_DungeonAcceptBtnText");

            _dungeonAcceptTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_dungeonAcceptTitle);

            _friendshipInviteTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_friendshipInviteTitle);
            // The friendship invite header's button is wired to reject every pending request and
            // carries the reject-all label, not an accept label.
            _friendshipInviteTitle.acceptButonListener = OnRejectFriendshipInvitesButtonEvent;
            _friendshipInviteTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_RejectAllBtn");

            _friendshipAcceptTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_friendshipAcceptTitle);

            _friendshipRemoveTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_friendshipRemoveTitle);

            _friendshipRejectedTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_friendshipRejectedTitle);

            _giftsTitle = new MailGroupTitleWidget();
            _messagePanel.AddChild(_giftsTitle);
            _giftsTitle.acceptButonListener = OnAcceptGiftsButtonEvent;
            _giftsTitle.acceptButtonText = TextManager.Singleton.GetText("RMF_GiftsAcceptBtnText");


            // Nine handlers are subscribed here, and the same nine are removed in OnDeactivate.
            // Any handler added here must also be unsubscribed there, or a closed form would keep
            // receiving updates.
            if ( null != _session )
            {
                Logic.GiftsManager giftsManager =             _session.playerData.giftsManager;
                Logic.DungeonManager dungeonManager =         _session.playerData.dungeonManager;
                Logic.InventoryHelper inventoryHelper =       _session.playerData.inventoryHelper;
                Logic.CastleAttackLogManager castleAttackLog =_session.playerData.castleAttackLogManager;
                Logic.FriendshipManager friendshipManager =   _session.playerData.friendshipManager;

                giftsManager.SubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc);
                
                dungeonManager.SubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc);
                dungeonManager.SubscribeOnIncomingDungeonAccept(onIncomingDungeonAcceptFunc);

                inventoryHelper.SubscribeOnIncomingCollectionAccept( onIncomingCollectionAcceptFunc );

                castleAttackLog.SubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleLog);
                
                friendshipManager.SubscribeOnIncomingFriendshipAccept  ( onIncomingFriendshipAcceptFunc );
                friendshipManager.SubscribeOnIncomingFriendshipRequest ( onIncomingFriendshipRequestFunc );
                friendshipManager.SubscribeOnIncomingFriendshipRemove  ( onIncomingFriendshipRemoveFunc );
                friendshipManager.SubscribeOnIncomingFriendshipRejected( onIncomingFriendshipRejectedFunc );
                

                // Pruned before _init, so the first gift refresh reads the list after
                // removeAcceptedGifts has run.
                giftsManager.removeAcceptedGifts();
            }

            _init();
        }


        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (null != _session)
            {
                Logic.GiftsManager giftsManager =             _session.playerData.giftsManager;
                Logic.DungeonManager dungeonManager =         _session.playerData.dungeonManager;
                Logic.InventoryHelper inventoryHelper =       _session.playerData.inventoryHelper;
                Logic.CastleAttackLogManager castleAttackLog =_session.playerData.castleAttackLogManager;
                Logic.FriendshipManager friendshipManager =   _session.playerData.friendshipManager;

                // Before unsubscribing, each manager drops the entry kinds named by these calls,
                // so the next OnActivate rebuilds from what remains.
                giftsManager.removeAcceptedGifts();
                dungeonManager.removeAcceptedIncomingRequests();
                dungeonManager.removeGiftedAcceptedRequests();
                inventoryHelper.removeGiftedAcceptedRequests();
                castleAttackLog.removeWinMessages(true);
                friendshipManager.removeAcceptedRequests();
                friendshipManager.removeAcceptedIncomingRequests();
                friendshipManager.removeRemoveRequests();
                friendshipManager.removeRejects();

                // Handlers are passed as method groups on both subscribe and unsubscribe. C#
                // delegate equality compares target and method, so the fresh delegates here match
                // the ones added in OnActivate.
                giftsManager.UnsubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc);

                dungeonManager.UnsubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc);
                dungeonManager.UnsubscribeOnIncomingDungeonAccept(onIncomingDungeonAcceptFunc);


                friendshipManager.UnsubscribeOnIncomingFriendshipAccept(onIncomingFriendshipAcceptFunc);
                friendshipManager.UnsubscribeOnIncomingFriendshipRequest(onIncomingFriendshipRequestFunc);
                friendshipManager.UnsubscribeOnIncomingFriendshipRemove(onIncomingFriendshipRemoveFunc);
                friendshipManager.UnsubscribeOnIncomingFriendshipRejected(onIncomingFriendshipRejectedFunc);

                inventoryHelper.UnsubscribeOnIncomingCollectionAccept( onIncomingCollectionAcceptFunc );

                castleAttackLog.UnsubscribeOnIncomingCastleAttackLogChanged(onIncomingCastleLog);

                // Runs after the pruning above, so the location's mail button is refreshed from
                // the reduced lists. It is skipped when the session has no location.
                if (null != _session.location)
                {
                    _session.location.form.updateMailBtn();
                }
            }
            // Cleared even without a session, so the next Show activates a new form instead of
            // closing this one.
            _form = null;
        }



        /// <summary>
        /// A gift info change also redraws dungeon accepts and collection accepts, which otherwise
        /// refresh only on their own events.
        /// </summary>
        public void onIncomingGiftInfoChangedFunc()
        {
            updateIncomingGifts();
            updateIncomingDungeonAccepts();
            updateIncomingCollectionAccepts();
        }

        /// <summary>
        /// This handler and the ones below each forward one manager event to the matching update
        /// method.
        /// </summary>
        public void onIncomingDungeonRequestFunc()
        {
            updateIncomingDungeonRequests();
        }

        public void onIncomingDungeonAcceptFunc()
        {
            updateIncomingDungeonAccepts();
        }

        public void onIncomingFriendshipRequestFunc()
        {
            updateIncomingFriendshipRequests();
        }

        public void onIncomingFriendshipAcceptFunc()
        {
            updateIncomingFriendshipAccepts();
        }

        public void onIncomingFriendshipRemoveFunc()
        {
            updateIncomingFriendshipRemoves();
        }

        public void onIncomingFriendshipRejectedFunc()
        {
            updateIncomingFriendshipRejectes();
        }

        public void onIncomingCollectionAcceptFunc()
        {
            updateIncomingCollectionAccepts();
        }

        public void onIncomingCastleLog()
        {
            updateIncomingCastleLog();
        }

        public void updateIncomingGifts()
        {
            Logic.GiftsManager giftsManager =      _session.playerData.giftsManager;
            List <Logic.GiftsManager.IncomingGiftInfo> incomingGifts = giftsManager.incomingGifts;
            // Stays 0 when the limit is zero or there is no session, leaving the bar empty.
            float giftsProgressValue =             0;

            if (_session != null)
            {
                uint   _maxGifts =      giftsManager.getMaxGifts();
                int        _gifts =     giftsManager.getPlayersGifts();

                _giftCountText.TextId = "RMF_CountText";
                // Guards the division. With a zero limit the text keeps the normal key and is
                // still formatted with both numbers. For example, 3 gifts of 10 gives 0.3, while
                // 12 of 10 gives 1.2, clamped to 1.0 with the overloaded text key.
                if ( 0 < _maxGifts )
                {
                    giftsProgressValue = (float)_gifts / (float)_maxGifts;
                    if( 1.0f <= giftsProgressValue )
                    {
                        giftsProgressValue = 1.0f;
                         _giftCountText.TextId = "RMF_CountOverloadedText";
                    }
                }
                // Runs after TextId is chosen, so the gift count and limit fill whichever of the
                // two keys was picked.
                _giftCountText.Format( new object[]{_gifts, _maxGifts} );
            }
            _giftsCount.Value = giftsProgressValue;

            // A null gift list counts as empty, which removes every gift row.
            int n = ( null == incomingGifts ) ? 0 : incomingGifts.Count;


            // Reconciles by position. Surplus rows are removed from the end, so 5 rows and 3 gifts
            // drops the last two; missing rows are appended, so 2 rows and 4 gifts adds two. Kept
            // rows are reused and refilled below.
            while (_giftWidgets.Count > n)
            {
                MailMessageWidget _w = _giftWidgets[_giftWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _giftWidgets.RemoveAt(_giftWidgets.Count - 1);
            }
            while (_giftWidgets.Count < n)
            {
                GiftMessageWidget _w = new GiftMessageWidget();
                // The gifts title is passed as the anchor so new rows land in the gifts group of
                // the shared panel.
                _messagePanel.AddChildAfterLastOf<GiftMessageWidget>(_w, _giftsTitle);
                _giftWidgets.Add(_w);
            }
            // Counts only gifts whose widget reports, after its update, that it can be accepted,
            // so this can be below n. It drives both the title count and the accept-all button.
            int acceptedGiftsCount = 0;
            for (int i = 0; i < n; ++i)
            {
                _giftWidgets[i].update(incomingGifts[i]);
                if ( _giftWidgets[i].isCanAcceptGift  )
                {
                    ++acceptedGiftsCount;
                }
            }
            if (0 != acceptedGiftsCount)
            {
                _giftsTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalGifts", new object[] { acceptedGiftsCount });
            }
            else
            {
                _giftsTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoNewGifts");
            }

            // Header visibility follows the number of rows, not the acceptable count. With rows
            // present but none acceptable, the header shows the no-new-gifts text and no button.
            _giftsTitle.Visible = (0 != _giftWidgets.Count);
            _giftsTitle.acceptButonVisible = (0 != acceptedGiftsCount);
            _giftsTitle.acceptButonEnabled = !giftsManager.waitForServerOperation; // for no more gif cheat

            // Every update method ends by focusing the panel.
            Manager.Singleton.SetFocus(_messagePanel);
        }






        /// <summary>
        /// Follows the gift pattern for pending dungeon requests. Rows are built in Request mode,
        /// and the accept-all button appears only when at least one request can be accepted. It is
        /// disabled while the dungeon manager waits on a server operation.
        /// </summary>
        public void updateIncomingDungeonRequests()
        {
            Logic.DungeonManager dungeonManager = _session.playerData.dungeonManager;
            List<Logic.IncomingDungeonRequestInfo> requests = dungeonManager.incomingRequests;
            int requestsCount = (null == requests) ? 0 : requests.Count;

            while (_dungeonRequestWidgets.Count > requestsCount)
            {
                MailMessageWidget _w = _dungeonRequestWidgets[_dungeonRequestWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _dungeonRequestWidgets.RemoveAt(_dungeonRequestWidgets.Count - 1);
            }
            while (_dungeonRequestWidgets.Count < requestsCount)
            {
                DungeonMessageWidget _w = new DungeonMessageWidget(DungeonMessageWidget.Mode.Request);
                _messagePanel.AddChildAfterLastOf<DungeonMessageWidget>(_w, _dungeonInviteTitle);
                _dungeonRequestWidgets.Add(_w);
            }
            int acceptedRequestsCount = 0;
            for (var i = 0; i < requestsCount; ++i)
            {
                _dungeonRequestWidgets[i].updateRequest(requests[i]);
                if (_dungeonRequestWidgets[i].isCanAcceptRequest)
                {
                    ++acceptedRequestsCount;
                }
            }
            if (0 != acceptedRequestsCount)
            {
                _dungeonInviteTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalDungRequests", new object[] { acceptedRequestsCount });
            }
            else
            {
                _dungeonInviteTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoDungRequests");
            }

            _dungeonInviteTitle.Visible = (0 != _dungeonRequestWidgets.Count);
            _dungeonInviteTitle.acceptButonVisible = (0 != acceptedRequestsCount);
            _dungeonInviteTitle.acceptButonEnabled = !dungeonManager.waitForServerOperation;

            Manager.Singleton.SetFocus(_messagePanel);
        }


        /// <summary>
        /// Every accepted request counts toward the title, unlike the request group, which counts
        /// only acceptable ones. No button state is set for this header.
        /// </summary>
        public void updateIncomingDungeonAccepts()
        {
            Logic.DungeonManager dungeonManager = _session.playerData.dungeonManager;
            List<Logic.AcceptedHeroDungeonRequest> acceptedRequests = dungeonManager.acceptedRequests;
            int requestsCount = (null == acceptedRequests) ? 0 : acceptedRequests.Count;
            while (_dungeonAcceptWidgets.Count > requestsCount)
            {
                MailMessageWidget _w = _dungeonAcceptWidgets[_dungeonAcceptWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _dungeonAcceptWidgets.RemoveAt(_dungeonAcceptWidgets.Count - 1);
            }
            while (_dungeonAcceptWidgets.Count < requestsCount)
            {
                DungeonMessageWidget _w = new DungeonMessageWidget(DungeonMessageWidget.Mode.Accept);
                _messagePanel.AddChildAfterLastOf<DungeonMessageWidget>(_w, _dungeonAcceptTitle);
                _dungeonAcceptWidgets.Add(_w);
            }

            // Equals the row count, so the title shows every accepted entry.
            int acceptedRequestsCount = requestsCount;
            for (var i = 0; i < requestsCount; ++i)
            {
                _dungeonAcceptWidgets[i].updateAccept(acceptedRequests[i]);
            }

            if (0 != acceptedRequestsCount)
            {
                _dungeonAcceptTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalDungAccepts", new object[] { acceptedRequestsCount });
            }
            else
            {
                _dungeonAcceptTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoDungAccepts");
            }

            _dungeonAcceptTitle.Visible = (0 != _dungeonAcceptWidgets.Count);

            Manager.Singleton.SetFocus(_messagePanel);
        }



        /// <summary>
        /// Mirrors the dungeon request group with friendship data. The title shows the acceptable
        /// count, while the reject-all button shows when that count is non-zero and is disabled
        /// during a pending server operation.
        /// </summary>
        public void updateIncomingFriendshipRequests()
        {
            Logic.FriendshipManager friendshipManager = _session.playerData.friendshipManager;
            List<Logic.IncomingFriendshipRequestInfo> requests = friendshipManager.incomingRequests;
            int requestsCount = (null == requests) ? 0 : requests.Count;
            while (_friendshipRequestWidgets.Count > requestsCount)
            {
                MailMessageWidget _w = _friendshipRequestWidgets[_friendshipRequestWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _friendshipRequestWidgets.RemoveAt(_friendshipRequestWidgets.Count - 1);
            }
            while (_friendshipRequestWidgets.Count < requestsCount)
            {
                FriendshipMessageWidget _w = new FriendshipMessageWidget(FriendshipMessageWidget.Mode.Request);
                _messagePanel.AddChildAfterLastOf<FriendshipMessageWidget>(_w, _friendshipInviteTitle);
                _friendshipRequestWidgets.Add(_w);
            }
            int acceptedRequestsCount = 0;
            for (var i = 0; i < requestsCount; ++i)
            {
                _friendshipRequestWidgets[i].updateRequest(requests[i]);
                if ( _friendshipRequestWidgets[i].isCanAcceptRequest )
                {
                    ++acceptedRequestsCount;
                }
            }

            if (0 != acceptedRequestsCount)
            {
                _friendshipInviteTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalFriedAccepts", new object[] { acceptedRequestsCount });
            }
            else
            {
                _friendshipInviteTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoFriedAccepts");
            }

            _friendshipInviteTitle.Visible = (0 != _friendshipRequestWidgets.Count);
            _friendshipInviteTitle.acceptButonVisible = (0 != acceptedRequestsCount);
            _friendshipInviteTitle.acceptButonEnabled = !friendshipManager.waitForServerOperation;

            Manager.Singleton.SetFocus(_messagePanel);
        }


        /// <summary>
        /// Rows are built in Accept mode and all counted. No button state is set.
        /// </summary>
        public void updateIncomingFriendshipAccepts()
        {
            Logic.FriendshipManager        friendshipManager = _session.playerData.friendshipManager;
            List<Logic.AcceptedFriendshipRequest> acceptedRequests = friendshipManager.acceptedRequests;
            int  acceptedRequestsCount = ( null == acceptedRequests ) ? 0 : acceptedRequests.Count;

            while (_friendshipAcceptWidgets.Count > acceptedRequestsCount)
            {
                MailMessageWidget _w = _friendshipAcceptWidgets[_friendshipAcceptWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _friendshipAcceptWidgets.RemoveAt(_friendshipAcceptWidgets.Count - 1);
            }
            while (_friendshipAcceptWidgets.Count < acceptedRequestsCount)
            {
                FriendshipMessageWidget _w = new FriendshipMessageWidget(FriendshipMessageWidget.Mode.Accept);
                _messagePanel.AddChildAfterLastOf<FriendshipMessageWidget>(_w, _friendshipAcceptTitle);
                _friendshipAcceptWidgets.Add(_w);
            }
            int securedRequestsCount = acceptedRequestsCount;
            for (int i = 0; i < acceptedRequestsCount; ++i)
            {
                _friendshipAcceptWidgets[i].updateAccept(acceptedRequests[i]);
            }

            if (0 != securedRequestsCount)
            {
                _friendshipAcceptTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalFriedAccepts", new object[] { securedRequestsCount });
            }
            else
            {
                _friendshipAcceptTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoFriedAccepts");
            }

            _friendshipAcceptTitle.Visible = (0 != _friendshipAcceptWidgets.Count);

            Manager.Singleton.SetFocus(_messagePanel);
        }


        /// <summary>
        /// Rows are built in Remove mode and all counted. After reconciling, the row count equals
        /// the item count, so the else branch below only runs while the header is hidden.
        /// </summary>
        public void updateIncomingFriendshipRemoves()
        {
            Logic.FriendshipManager        friendshipManager = _session.playerData.friendshipManager;
            List<Logic.RemoveFriendshipRequest> removedRequests = friendshipManager.removedRequests;
            int  removedRequestsCount = ( null == removedRequests ) ? 0 : removedRequests.Count;

            while (_friendshipRemoveWidgets.Count > removedRequestsCount)
            {
                MailMessageWidget _w = _friendshipRemoveWidgets[_friendshipRemoveWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _friendshipRemoveWidgets.RemoveAt(_friendshipRemoveWidgets.Count - 1);
            }
            while (_friendshipRemoveWidgets.Count < removedRequestsCount)
            {
                FriendshipMessageWidget _w = new FriendshipMessageWidget(FriendshipMessageWidget.Mode.Remove );
                _messagePanel.AddChildAfterLastOf<FriendshipMessageWidget>(_w, _friendshipRemoveTitle);
                _friendshipRemoveWidgets.Add(_w);
            }
            int securedRequestsCount = removedRequestsCount;
            for (int i = 0; i < removedRequestsCount; ++i)
            {
                _friendshipRemoveWidgets[i].updateRemove(removedRequests[i]);
            }

            if (0 != securedRequestsCount)
            {
                _friendshipRemoveTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalFriedRemoved", new object[] { securedRequestsCount });
            }
            else
            {
                _friendshipRemoveTitle.Title = TextManager.Singleton.GetText(string.Empty);
            }

            _friendshipRemoveTitle.Visible = (0 != _friendshipRemoveWidgets.Count);

            Manager.Singleton.SetFocus(_messagePanel);
        }
        /// <summary>
        /// Same as the remove group, with Rejected mode rows and updateRejected. The empty-count
        /// title is likewise set only while the header is hidden.
        /// </summary>
        public void updateIncomingFriendshipRejectes()
        {
            Logic.FriendshipManager friendshipManager = _session.playerData.friendshipManager;
            List<Logic.RejectedFriendshipRequest> rejectedRequests = friendshipManager.rejectedRequests;
            int rejectedRequestsCount = (null == rejectedRequests) ? 0 : rejectedRequests.Count;

            while (_friendshipRejectedWidgets.Count > rejectedRequestsCount)
            {
                MailMessageWidget _w = _friendshipRejectedWidgets[_friendshipRejectedWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _friendshipRejectedWidgets.RemoveAt(_friendshipRejectedWidgets.Count - 1);
            }
            while (_friendshipRejectedWidgets.Count < rejectedRequestsCount)
            {
                FriendshipMessageWidget _w = new FriendshipMessageWidget(FriendshipMessageWidget.Mode.Rejected);
                _messagePanel.AddChildAfterLastOf<FriendshipMessageWidget>(_w, _friendshipRejectedTitle);
                _friendshipRejectedWidgets.Add(_w);
            }
            int securedRequestsCount = rejectedRequestsCount;
            for (int i = 0; i < rejectedRequestsCount; ++i)
            {
                _friendshipRejectedWidgets[i].updateRejected(rejectedRequests[i]);
            }

            if (0 != securedRequestsCount)
            {
                _friendshipRejectedTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalRejects", new object[] { securedRequestsCount });
            }
            else
            {
                _friendshipRejectedTitle.Title = TextManager.Singleton.GetText(string.Empty);
            }

            _friendshipRejectedTitle.Visible = (0 != _friendshipRejectedWidgets.Count);

            Manager.Singleton.SetFocus(_messagePanel);
        }




        /// <summary>
        /// Collection acceptances use a widget with no mode, and every entry counts toward the
        /// title.
        /// </summary>
        public void updateIncomingCollectionAccepts()
        {
            Logic.InventoryHelper inventoryHelper = _session.playerData.inventoryHelper;
            List<Logic.InventoryHelper.AcceptedHeroCollectionRequest> acceptedCollectionRequests = inventoryHelper.acceptedCollectionRequests;
            int requestsCount = ( null == acceptedCollectionRequests ) ? 0 : acceptedCollectionRequests.Count;

            while (_collectionAcceptWidgets.Count > requestsCount)
            {
                MailMessageWidget _w = _collectionAcceptWidgets[_collectionAcceptWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _collectionAcceptWidgets.RemoveAt(_collectionAcceptWidgets.Count - 1);
            }
            while (_collectionAcceptWidgets.Count < requestsCount)
            {
                CollectionMessageWidget _w = new CollectionMessageWidget();
                _messagePanel.AddChildAfterLastOf<CollectionMessageWidget>(_w, _collectionAcceptTitle);
                _collectionAcceptWidgets.Add(_w);
            }
            int acceptedRequestsCount = requestsCount;
            for (int i = 0; i < requestsCount; ++i)
            {
                _collectionAcceptWidgets[i].updateAccept(acceptedCollectionRequests[i]);
            }

            if (0 != acceptedRequestsCount)
            {
                _collectionAcceptTitle.Title = TextManager.Singleton.ParseAndFormat("RMF_TitleTotalCollectionAccepts", new object[] { acceptedRequestsCount });
            }
            else
            {
                _collectionAcceptTitle.Title = TextManager.Singleton.GetText("RMF_TitleNoCollectionAccepts");
            }

            _collectionAcceptTitle.Visible = (0 != _collectionAcceptWidgets.Count);

            Manager.Singleton.SetFocus(_messagePanel);
        }




        /// <summary>
        /// Rows are refilled per log entry. The title is a fixed text chosen by whether any entries
        /// exist, with no count, and the button shows whenever there is at least one entry.
        /// </summary>
        public void updateIncomingCastleLog()
        {
            Logic.CastleAttackLogManager castleAttackLog = _session.playerData.castleAttackLogManager;
            List<Logic.CastleAttackLogManager.IncomingCastleLog> castleAttackLogItems = castleAttackLog.attackLog;

            int castleLogItemsCount = (null == castleAttackLogItems) ? 0 : castleAttackLogItems.Count;

            while (_castleAttackLogWidgets.Count > castleLogItemsCount)
            {
                MailMessageWidget _w = _castleAttackLogWidgets[_castleAttackLogWidgets.Count - 1];
                _messagePanel.RemoveChild(_w);
                _castleAttackLogWidgets.RemoveAt(_castleAttackLogWidgets.Count - 1);
            }
            while (_castleAttackLogWidgets.Count < castleLogItemsCount)
            {
                CastleAttackMessageWidget _w = new CastleAttackMessageWidget();
                _messagePanel.AddChildAfterLastOf<CastleAttackMessageWidget>(_w, _castleLogTitle);
                _castleAttackLogWidgets.Add(_w);
            }
            int acceptedLogsCount = castleLogItemsCount;
            for (int i = 0; i < castleLogItemsCount; ++i)
            {
                _castleAttackLogWidgets[i].update(castleAttackLogItems[i]);
            }

            // The key is picked before lookup: any entry gives the log title, none gives the
            // empty-log title.
            _castleLogTitle.Title = TextManager.Singleton.GetText(  0 != acceptedLogsCount ? "RMF_TitleCastleAttackLog" : "RMF_TitleNoCastleAttackLogItems" );

            _castleLogTitle.Visible = (0 != _castleAttackLogWidgets.Count);
            _castleLogTitle.acceptButonVisible = (0 != castleLogItemsCount);

            // The enabled state is split out so it can be recomputed without rebuilding the rows.
            updateCastleLogTitle();

            Manager.Singleton.SetFocus(_messagePanel);
        }

        /// <summary>
        /// Enables the castle log button only when the log manager has no pending server operation
        /// and the static bLockCounterAttack flag on CastleAttackMessageWidget is off. The button
        /// reflects that flag only as of the last call here.
        /// </summary>
        public void updateCastleLogTitle()
        {
            _castleLogTitle.acceptButonEnabled = 
                !_session.playerData.castleAttackLogManager.waitForServerOperation &&
                !CastleAttackMessageWidget.bLockCounterAttack;
        }

        /// <summary>
        /// Each header button handler passes the event to the base form first and acts only on
        /// Click. This one asks the gift manager to accept all gifts.
        /// </summary>
        public void OnAcceptGiftsButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, object theParam )
        {
            base.OnButtonEvent( theButton, theEvent, theParam );
            switch(theEvent)
            {
            	case ButtonEvent.Click:
            	{
                    _session.playerData.giftsManager.tryAcceptAllGigts();
            	} break;
            }
        }

        /// <summary>
        /// On Click, asks the dungeon manager to accept every pending request.
        /// </summary>
        public void OnAcceptInvitesButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, object theParam )
        {
            base.OnButtonEvent( theButton, theEvent, theParam );
            switch(theEvent)
            {
            	case ButtonEvent.Click:
            	{
                    _session.playerData.dungeonManager.acceptAllDungeonRequests();
            	} break;
            }
        }

        /// <summary>
        /// Unlike the other header actions, this one redraws its group directly after the manager
        /// call rather than only through a manager event.
        /// </summary>
        public void OnRejectFriendshipInvitesButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click:
            	{
                    _session.playerData.friendshipManager.rejectAllFriendshipRequests();

                    updateIncomingFriendshipRequests();
            	} break;
            }
        }

        /// <summary>
        /// Removes all castle log messages through the manager. The button label comes from the
        /// text set on this header in OnActivate.
        /// </summary>
        public void OnAcceptCastleLogButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
                        _session.playerData.castleAttackLogManager.removeAllMessages();
                    }
                    break;
            }
        }        

        /// <summary>
        /// Handles the two bound close buttons. Any other button only reaches the base handler.
        /// </summary>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
            	case ButtonEvent.Click:
            	{
                    if(_closeBtn == theButton || _closeBtn2 == theButton)
                    {
                        // Close deactivates the tracked static form, which is this instance while
                        // it is open.
                        Close();
                    }
            	}
            	break;
            }
        }
    }
}
