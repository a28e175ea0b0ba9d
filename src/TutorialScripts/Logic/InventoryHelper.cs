/*
 * Serves inventory data to the interface by reading it from the session's hero description on each
 * access, and relays change notifications through three events. It also keeps the components
 * friends sent in answer to the hero's collection requests. acceptCollectionRequest appends one,
 * trySendGift marks it gifted and has the gifts manager send a gift back, and
 * removeGiftedAcceptedRequests drops the marked entries. Expired cooldowns of the hero's own
 * requests are cleared by checkExpiredRequestsCooldown, which notifies subscribers only when
 * something changed.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Инвентарь игрока для интерфейса: счёт предметов, событие "инвентарь изменился", удержание показа
    /// инвентаря на время боя, а также просьбы о компонентах коллекций мастерской: присланные друзьями
    /// компоненты (принятые просьбы, за которые можно отдарить) и кулдауны своих просьб.
    /// </summary>
    public class InventoryHelper
    {
        private static readonly Logger _log = Logger.get(typeof(InventoryHelper));

        /// <summary>Друг прислал компонент коллекции по просьбе героя; gifted - герой уже отдарил его.</summary>
        public class AcceptedHeroCollectionRequest
        {
            /// <summary>
            /// gifted starts false, so a new entry counts as not yet answered.
            /// </summary>
            public AcceptedHeroCollectionRequest(AskCollectionItemData info)
            {
                this.info = info;
            }

            public AskCollectionItemData info;
            public bool gifted;
        }

        public delegate void onInventoryUpdatedFunc();
        public delegate void onCollectionCooldownUpdatedFunc();
        public delegate void onIncomingCollectionAcceptFunc();

        private event onInventoryUpdatedFunc _onInventoryUpdated;
        private event onCollectionCooldownUpdatedFunc _onCollectionCooldownUpdated;
        private event onIncomingCollectionAcceptFunc _onIncomingCollectionAccept;

        private readonly LogicSession _session;
        /// <summary>
        /// Gifted entries stay in the list until removeGiftedAcceptedRequests runs; the count skips
        /// them in the meantime.
        /// </summary>
        private readonly List<AcceptedHeroCollectionRequest> _acceptedCollectionRequests = new List<AcceptedHeroCollectionRequest>();

        public InventoryHelper(LogicSession session)
        {
            _session = session;
        }

        /// <summary>Инвентарь из описания героя; null, пока его нет.</summary>
        public InventoryDescription inventory
        {
            // Computed on each read, so it follows whichever description the session holds now.
            get
            {
                PlayerPersistentData data = _session != null ? _session.playerData : null;
                return data != null && data.description != null ? data.description.inventory : null;
            }
        }

        /// <summary>Собранные героем коллекции (присылает сервер).</summary>
        public HeroCollection collectionInfo { get; set; }

        /// <summary>Не показывать изменения инвентаря сразу (идёт бой; показ - после него).</summary>
        public bool isHolded { get; set; }

        /// <summary>
        /// Returns the live list rather than a copy, so callers see later additions, and changes
        /// they make affect the counts.
        /// </summary>
        public List<AcceptedHeroCollectionRequest> acceptedCollectionRequests
        {
            get { return _acceptedCollectionRequests; }
        }

        /// <summary>Сколько у героя предметов с этим id.</summary>
        public ulong countItems(uint itemId)
        {
            InventoryDescription inv = inventory;
            // Returns 0 before any description arrives, the same result as owning none.
            return inv != null ? inv.countItems(itemId) : 0;
        }

        /// <summary>Подсказка компонента коллекции: текст WS_ComponentTooltip с параметрами предмета (ItemTooltipHelper).</summary>
        public static void setComponentTooltip(Gui.ToolTipData toolTip, Loot.ItemDesc itemDesc)
        {
            if (toolTip == null)
            {
                return;
            }
            // A null item clears both text and context, so a reused tooltip does not keep a
            // previous item's parameters.
            if (itemDesc == null)
            {
                toolTip.Text = string.Empty;
                toolTip.Context = null;
                return;
            }
            toolTip.TextId = "WS_ComponentTooltip";
            // Parameters are resolved through this delegate when the text asks for them. Because
            // the delegate captures itemDesc, the tooltip keeps referring to that item until it is
            // set again.
            toolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
            {
                Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
            };
        }

        #region inventory events

        public void subscribeOnInventoryUpdated(onInventoryUpdatedFunc callback)
        {
            _onInventoryUpdated += callback;
        }

        public void usubscribeFromInventoryUpdated(onInventoryUpdatedFunc callback)
        {
            _onInventoryUpdated -= callback;
        }

        public void raiseInventoryUpdatedEvent()
        {
            if (_onInventoryUpdated != null)
            {
                _onInventoryUpdated();
            }
        }

        #endregion

        #region collection requests

        public void subscribeOnCollectionCooldownUpdated(onCollectionCooldownUpdatedFunc callback)
        {
            _onCollectionCooldownUpdated += callback;
        }

        public void usubscribeOnCollectionCooldownUpdated(onCollectionCooldownUpdatedFunc callback)
        {
            _onCollectionCooldownUpdated -= callback;
        }

        public void SubscribeOnIncomingCollectionAccept(onIncomingCollectionAcceptFunc callback)
        {
            _onIncomingCollectionAccept += callback;
        }

        public void UnsubscribeOnIncomingCollectionAccept(onIncomingCollectionAcceptFunc callback)
        {
            _onIncomingCollectionAccept -= callback;
        }

        /// <summary>Снимает истёкшие кулдауны своих просьб о компонентах (раз в минуту из LogicSession).</summary>
        public void checkExpiredRequestsCooldown(DateTime now)
        {
            PlayerPersistentData data = _session != null ? _session.playerData : null;
            if (data == null || data.description == null || data.description.listAskCollectionItems == null)
            {
                return;
            }
            // The cooldown event fires only when cleanup returns true and there is at least one
            // subscriber.
            if (data.description.listAskCollectionItems.cleanup(now) && _onCollectionCooldownUpdated != null)
            {
                _onCollectionCooldownUpdated();
            }
        }

        /// <summary>Друг прислал компонент по просьбе героя (событие MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM).</summary>
        public void acceptCollectionRequest(AskCollectionItemData info)
        {
            if (info == null)
            {
                return;
            }
            // Each message adds an entry, duplicates included. Inventory subscribers, accept
            // subscribers and the mail button are then refreshed in that order.
            _acceptedCollectionRequests.Add(new AcceptedHeroCollectionRequest(info));
            raiseInventoryUpdatedEvent();
            if (_onIncomingCollectionAccept != null)
            {
                _onIncomingCollectionAccept();
            }
            if (_session != null && _session.location != null && _session.location.form != null)
            {
                _session.location.form.updateMailBtn();
            }
        }

        public bool hasIncomingCollectionAccepts()
        {
            return getAcceptCollectionRequestsCount() > 0;
        }

        /// <summary>Сколько присланных компонентов герой ещё не отдарил.</summary>
        public int getAcceptCollectionRequestsCount()
        {
            // Example: three entries, one already gifted, give 2.
            return _acceptedCollectionRequests.FindAll(request => !request.gifted).Count;
        }

        /// <summary>Отдаривает друга, приславшего компонент (подарком через GiftsManager).</summary>
        public void trySendGift(AskCollectionItemData info)
        {
            if (info == null || _session == null || _session.isInterfaceLocked)
            {
                return;
            }
            // Matches the same info object by reference, not by value, and only among entries not
            // yet gifted. An equal but separate object gets a warning and no gift.
            AcceptedHeroCollectionRequest request = _acceptedCollectionRequests.Find(r => r.info == info && !r.gifted);
            if (request == null)
            {
                _log.Warn("InventoryHelper.trySendGift(): no accepted request from client {0}, item {1}", info.clientId, info.itemId);
                return;
            }
            // The entry is marked before the send, so it is not offered again; the mark stays set
            // whatever the gifts manager then does.
            request.gifted = true;
            _session.playerData.giftsManager.sendGiftInternal(info.clientId);
            // Raised again so mail forms redraw the counter without the gifted entry.
            if (_onIncomingCollectionAccept != null)
            {
                _onIncomingCollectionAccept();
            }
        }

        /// <summary>Убирает присланные компоненты, за которые герой уже отдарил.</summary>
        public void removeGiftedAcceptedRequests()
        {
            // Does not raise any event; the count was already lowered when each entry was marked
            // gifted.
            _acceptedCollectionRequests.RemoveAll(request => request.gifted);
        }

        #endregion
    }
}
