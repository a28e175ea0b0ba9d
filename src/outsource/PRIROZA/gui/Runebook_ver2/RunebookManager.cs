/*
 * Caches the player's active rune panels and rune store for the current session and changes them
 * optimistically. setRunes edits copies of the panel and store, sends the new panel to the server
 * with a fresh request id, and records a Request holding both the before and after states. It then
 * installs the edited copies at once, which fires onUpdatePanelListener, and the server callback
 * later rolls back or reloads the caches and drops the request. Hero description updates from the
 * session reset the caches only while no request is pending. Rune descriptions and shop offers are
 * loaded lazily, together.
 */
using AI;
using Loot;
using SharedTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gui
{
    class RunebookManager
    {
        static RunebookManager _instance = null;
        /// <summary>
        /// A new manager replaces the cached one whenever GameCore's session differs from the one
        /// it was built for, so each session gets its own caches and request list.
        /// </summary>
        public static RunebookManager instance
        {
            get
            {
                if (_instance == null || _instance._session != GameCore.getSession())
                {
                    _instance = new RunebookManager();
                }
                return _instance;
            }
        }
        private readonly Logic.LogicSession _session; // a restarted game has a new session

        private RunebookManager()
        {
            Logic.LogicSession session = _session = GameCore.getSession();
            // The subscription lasts for the manager's lifetime, so each hero description change
            // reaches onUpdateHeroDescriptionFunc, which may drop the caches.
            session.heroDescUpdated += new System.Action(onUpdateHeroDescriptionFunc);
        }

        public delegate void onUpdatePanel(RunebookManager manager);
        public event onUpdatePanel onUpdatePanelListener;

        protected uint _iRequestCache = 0;
        /// <summary>
        /// Each read increments the counter before returning it, so ids start at 1 and every read
        /// uses up one id.
        /// </summary>
        protected uint iNextRequestId
        {
            get 
            {
                ++_iRequestCache;
                return _iRequestCache;
            }
        }
        
        protected SharedTypes.RunesData.Panels _currentRunesPanel = null;
        public SharedTypes.RunesData.Panels currentRunesPanel
        {
            get
            {
                // The panel is loaded from the session on the first read, or after being set to
                // null. The cached panel is the session's own object, not a copy, so the loops
                // below change the session data in place. Any slot with count 0 gets id
                // uint.MaxValue, which marks an empty slot throughout this class.
                if (_currentRunesPanel == null)
                {
                    Logic.LogicSession session = GameCore.getSession();
                    _currentRunesPanel = session.playerData.description.runesData.activePanels;
                    foreach (RunesData.Item item in _currentRunesPanel.attackPanel)
                    {
                        if (item.count == 0 && item.id != uint.MaxValue)
                        {
                            item.id = uint.MaxValue;
                        }
                    }
                    foreach (RunesData.Item item in _currentRunesPanel.castlePanel)
                    {
                        if (item.count == 0 && item.id != uint.MaxValue)
                        {
                            item.id = uint.MaxValue;
                        }
                    }
                }
                return _currentRunesPanel;
            }
            // Assigning a different reference, including null, notifies listeners. After null, the
            // next read reloads from the session.
            private set
            {
                if (_currentRunesPanel != value)
                {
                    _currentRunesPanel = value;
                    if (onUpdatePanelListener != null)
                    {
                        onUpdatePanelListener(this);
                    }
                }
            }
        }

        /// <summary>
        /// Holds one pending change: the panel and store before and after it, keyed by the id sent
        /// to the server.
        /// </summary>
        public class Request
        {
            public Request(
                uint iRequestId,
                SharedTypes.RunesData.Panels last,
                SharedTypes.RunesData.Panels next,
                List<SharedTypes.RunesData.Item> lastStore,
                List<SharedTypes.RunesData.Item> nextStore)
            {
                this.iRequestId = iRequestId;
                this.lastActivePanel = last;
                this.nextActivePanel = next;
                this.lastActiveStore = lastStore;
                this.nextActiveStore = nextStore;
            }

            public uint iRequestId { get; private set; }
            public SharedTypes.RunesData.Panels lastActivePanel { get; private set; }
            public SharedTypes.RunesData.Panels nextActivePanel { get; private set; }
            protected List<SharedTypes.RunesData.Item> lastActiveStore { get; private set; }
            protected List<SharedTypes.RunesData.Item> nextActiveStore { get; private set; }
        }

        /// <summary>
        /// Pending requests in the order they were sent; the setRunes callback treats the last
        /// entry as the newest.
        /// </summary>
        protected List<Request> _requestCollection = new List<Request>();

        /// <summary>
        /// Takes the next id, appends the request, and returns the id for the server call.
        /// </summary>
        public uint createRequest(
            SharedTypes.RunesData.Panels last,
            SharedTypes.RunesData.Panels next,
            List<SharedTypes.RunesData.Item> lastStore,
            List<SharedTypes.RunesData.Item> nextStore)
        {
            uint result = iNextRequestId;
            Request request = new Request(result, last, next, lastStore, nextStore);
            _requestCollection.Add(request);
            return result;
        }

        protected Dictionary<uint, Loot.ItemDesc> _runeDescriptions = null;

        public Dictionary<uint, Loot.ItemDesc> RuneDescriptions
        {
            get
            {
                if (_runeDescriptions == null)
                {
                    // Maps every item default of type Rune by uid; ToDictionary throws if two
                    // runes share a uid. The same first read also fills _runeItemForCredits from
                    // the player's credit offers for runes in this map, passing the player's level
                    // and last pay time to findItems, and keeps the first offer per item id.
                    _runeDescriptions = GameCore.getSession().itemsCollection.dictItemDefaults.Values.Where(item => item.type == Loot.ItemDecl.ItemTypes.Rune).ToDictionary(item => item.uid);
                    Logic.LogicSession session = GameCore.getSession();
                    _runeItemForCredits = session.playerData.itemsForCredits.findItems(item => _runeDescriptions.ContainsKey(item.itemId), session.playerData.description.level, session.playerData.description.payLastUnixTime).GroupBy(item => item.itemId).ToDictionary(items => items.Key, items => items.First());
                }
                return _runeDescriptions;
            }
        }

        protected Dictionary<uint,SharedTypes.ItemForCredits2> _runeItemForCredits;

        public Loot.ItemDesc getRuneDescription(uint runeId)
        {
            // An id that has no rune description yields null.
            Loot.ItemDesc result = null;
            Dictionary<uint, Loot.ItemDesc> runeDescriptions = RuneDescriptions;
            if (runeDescriptions.ContainsKey(runeId))
            {
                result = runeDescriptions[runeId];
            }
            return result;
        }

        public SharedTypes.ItemForCredits2 getRuneItemForCredit(uint runeId)
        {
            // Reading RuneDescriptions here forces the lazy load that also fills
            // _runeItemForCredits.
            if (RuneDescriptions == null)
            {
                return null;
            }
            SharedTypes.ItemForCredits2 result = null;
            if (_runeItemForCredits.ContainsKey(runeId))
            {
                result = _runeItemForCredits[runeId];
            }
            return result;
        }

        protected List<SharedTypes.RunesData.Item> _currentRunesStore = null;
        public List<SharedTypes.RunesData.Item> currentRunesStore
        {
            get
            {
                // Like the panel, the cached store is the session's own list until setRunes
                // installs a copy.
                if (_currentRunesStore == null)
                {
                    Logic.LogicSession session = GameCore.getSession();
                    _currentRunesStore = session.playerData.description.runesData.store;
                }
                return _currentRunesStore;
            }
            set
            {
                if (_currentRunesStore != value)
                {
                    _currentRunesStore = value;
                    if (onUpdatePanelListener != null)
                    {
                        onUpdatePanelListener(this);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each hero description update from the session. With no request pending, any
        /// cache that is no longer the same object as the session's data is set to null, which
        /// notifies listeners and reloads it on the next read. While a request is pending, the
        /// local copies stay.
        /// </summary>
        public void onUpdateHeroDescriptionFunc()
        {
            if (_requestCollection.Count == 0)
            {
                Logic.LogicSession session = GameCore.getSession();

                if (currentRunesPanel != session.playerData.description.runesData.activePanels)
                {
                    currentRunesPanel = null;
                }

                if (currentRunesStore != session.playerData.description.runesData.store)
                {
                    currentRunesStore = null;
                }
            }
        }

        /// <summary>
        /// Puts iCount runes of iItemId into slot iRunePos of the attack or castle panel, working
        /// on copies. Every slot in either panel holding that rune is emptied and its count
        /// gathered. The rune's store entry gets that count back minus iCount, and a different rune
        /// in the target slot goes back to the store. Example: attack slot 0 holds rune 7 x2 and
        /// the store has 7 x5; placing 3 at slot 2 empties slot 0, the store becomes 5+2-3=4, and
        /// slot 2 holds 7 x3.
        /// </summary>
        public bool setRunes(RunebookWidget.RuneTypes iType, uint iItemId, short iRunePos, int iCount)
        {
            // A negative slot index fails the call, though the copies below are still made.
            bool success = iRunePos >= 0;

            // Two copies of each: current* stay untouched as snapshots, and new* receive the
            // edits.
            SharedTypes.RunesData.Panels newPanel = (SharedTypes.RunesData.Panels)currentRunesPanel.getCopy();
            SharedTypes.RunesData.Panels currentPanel = (SharedTypes.RunesData.Panels)currentRunesPanel.getCopy();
            List<SharedTypes.RunesData.Item> newStore = Copy.Copy.getListCopy<RunesData.Item>(currentRunesStore);
            List<SharedTypes.RunesData.Item> currentStore = Copy.Copy.getListCopy<RunesData.Item>(currentRunesStore);

            List<RunesData.Item> fromPanel = null;
            List<RunesData.Item> toPanel = null;

            switch (iType)
            {
                case RunebookWidget.RuneTypes.RT_ATTACK:
                    {
                        toPanel = newPanel.attackPanel;
                        fromPanel = newPanel.castlePanel;
                    }
                    break;

                case RunebookWidget.RuneTypes.RT_CASTLE:
                    {
                        toPanel = newPanel.castlePanel;
                        fromPanel = newPanel.attackPanel;
                    }
                    break;

                // The book is not a panel, so placing into it fails.
                case RunebookWidget.RuneTypes.RT_BOOK:
                    {
                        success = false;
                    }
                    break;
            }

            if (success == true)
            {
                int fromSlotCount = 0;
                foreach (RunesData.Item item in fromPanel)
                {
                    if (item.id == iItemId)
                    {
                        if (item.count > 0)
                        {
                            fromSlotCount += item.count;
                        }
                        item.count = 0;
                        item.id = uint.MaxValue;
                    }
                }

                foreach (RunesData.Item item in toPanel)
                {
                    if (item.id == iItemId)
                    {
                        if (item.count > 0)
                        {
                            fromSlotCount += item.count;
                        }
                        item.count = 0;
                        item.id = uint.MaxValue;
                    }
                }

                foreach (RunesData.Item item in newStore)
                {
                    if (item.id == iItemId)
                    {
                        item.count += fromSlotCount;
                        item.count -= iCount;
                        // Asking for more runes than the store plus the gathered panel counts hold
                        // fails the call, and the edited copies are then discarded.
                        if (item.count < 0)
                        {
                            success = false;
                        }
                    }
                    else if (item.id == toPanel[iRunePos].id)
                    {
                        if (toPanel[iRunePos].count > 0)
                        {
                            item.count += toPanel[iRunePos].count;
                            toPanel[iRunePos].count = 0;
                            toPanel[iRunePos].id = uint.MaxValue;
                        }
                    }
                }

                // A count of 0 removes the rune: the slot becomes empty and all the gathered runes
                // stay in the store.
                if (iCount == 0)
                {
                    toPanel[iRunePos].id = uint.MaxValue;
                    toPanel[iRunePos].count = iCount;
                }
                else
                {
                    toPanel[iRunePos].id = iItemId;
                    toPanel[iRunePos].count = iCount;
                }
            }

            // Panels.isValid and the non-negative count are checked last. On any failure nothing
            // is sent and no cache changes.
            success &= SharedTypes.RunesData.Panels.isValid(newPanel);
            success &= iCount >= 0;

            if (success == true)
            {
                // The request is recorded before sending so the callback can find it by id.
                uint iRequestId = createRequest(currentPanel, newPanel, currentStore, newStore);

                GameCore.getSession().serverLocation.changeActiveRuneRequest(
                    newPanel,
                    iRequestId,
                    (uint result, int status) =>
                    {
                        // A nonzero status leaves the caches and the request list untouched. When
                        // the high bit of result is clear and this request is still the newest,
                        // the caches go back to the snapshots taken before the change. When the
                        // high bit is clear and it is not the newest, all pending requests are
                        // dropped and both caches reset to reload from the session.
                        if (status == 0)
                        {
                            if ((result & 0x80000000u) == 0)
                            {
                                if (_requestCollection.Count > 0 && _requestCollection[_requestCollection.Count - 1].iRequestId == iRequestId)
                                {
                                    currentRunesPanel = currentPanel;
                                    currentRunesStore = currentStore;
                                }
                                else
                                {
                                    _requestCollection.Clear();
                                    currentRunesPanel = null;
                                    currentRunesStore = null;
                                }
                            }

                            // The loop breaks right after Remove, so the foreach never continues
                            // over the changed list.
                            foreach (Request request in _requestCollection)
                            {
                                if (request.iRequestId == iRequestId)
                                {
                                    _requestCollection.Remove(request);
                                    break;
                                }
                            }
                        }
                    });

                // The edited copies become the caches at once and fire onUpdatePanelListener,
                // whatever the server replies later.
                currentRunesPanel = newPanel;
                currentRunesStore = newStore;
            }

            return success;
        }
    }
}
