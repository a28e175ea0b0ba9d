/*
 * Tracks the hero's dungeon state: own dungeons with how many friends joined, invite cooldowns,
 * friends' incoming requests with their state, and friends' replies the hero can thank. The
 * constructor subscribes to heroDescUpdated, so each description update syncs incoming requests.
 * Changes to incoming requests raise the request event, and changes to own dungeons or replies
 * raise the accept event; both also refresh the mail button. An incoming request goes from Calling
 * to Accepting when the hero answers. The server callback then moves it to Accepted, or back to
 * Calling on failure. A description update also turns an Accepting request that has vanished into
 * Accepted.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;
using ZENRAVIA.Server.Times;

namespace Logic
{
    /// <summary>Просьба друга помочь в подземелье (из описания героя) и её состояние.</summary>
    public class IncomingDungeonRequestInfo
    {
        public IncomingDungeonRequestInfo(DungeonRequestInfo info, DungeonManager.RequestState requestState)
        {
            this.info = info;
            this.requestState = requestState;
        }

        /// <summary>
        /// Compared with isEqual when syncing, so a fresh object for the same request counts as the
        /// same entry.
        /// </summary>
        public DungeonRequestInfo info;
        public DungeonManager.RequestState requestState;
    }

    /// <summary>Друг откликнулся на просьбу героя о помощи в подземелье; gifted - герой уже отблагодарил его подарком.</summary>
    public class AcceptedHeroDungeonRequest
    {
        public AcceptedHeroDungeonRequest(HeroDungeonRequest info)
        {
            this.info = info;
        }

        public HeroDungeonRequest info;
        /// <summary>
        /// Set by trySendGift; gifted entries stay in acceptedRequests until
        /// removeGiftedAcceptedRequests runs.
        /// </summary>
        public bool gifted;
    }

    /// <summary>
    /// Подземелья героя: свои подземелья, в которые он позвал друзей (сколько друзей уже откликнулось),
    /// просьбы друзей о помощи (почта), отклики друзей на свои просьбы и кулдауны приглашений друзей.
    /// </summary>
    public class DungeonManager
    {
        private static readonly Logger _log = Logger.get(typeof(DungeonManager));

        public enum RequestState
        {
            /// <summary>
            /// Calling: not answered yet. Accepting: sent to the server, answer pending. Accepted:
            /// confirmed, or gone from the description while Accepting.
            /// </summary>
            Calling = 0,
            Accepting = 1,
            Accepted = 2
        }

        public delegate void onIncomingDungeonRequestFunc();
        public delegate void onIncomingDungeonAcceptFunc();

        /// <summary>
        /// Listeners get no arguments and re-read the public lists; they register only through the
        /// Subscribe methods.
        /// </summary>
        private event onIncomingDungeonRequestFunc _onIncomingDungeonRequest;
        private event onIncomingDungeonAcceptFunc _onIncomingDungeonAccept;

        public readonly List<IncomingDungeonRequestInfo> incomingRequests = new List<IncomingDungeonRequestInfo>();
        public readonly List<AcceptedHeroDungeonRequest> acceptedRequests = new List<AcceptedHeroDungeonRequest>();

        private readonly LogicSession _session;
        private readonly List<HeroDungeonInfo> _dungeons = new List<HeroDungeonInfo>();
        private readonly List<DungeonRequestCooldown> _cooldowns = new List<DungeonRequestCooldown>();

        /// <summary>
        /// True from sending an accept until its callback runs or a description update changes the
        /// incoming list.
        /// </summary>
        public bool waitForServerOperation { get; private set; }

        public DungeonManager(LogicSession session)
        {
            _session = session;
            // With a null session there is no subscription, so incoming requests are never synced
            // from the description.
            if (_session != null)
            {
                _session.heroDescUpdated += onUpdateHeroDescription;
            }
        }

        #region subscriptions

        public void SubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc callback)
        {
            _onIncomingDungeonRequest += callback;
        }

        public void UnsubscribeOnIncomingDungeonRequest(onIncomingDungeonRequestFunc callback)
        {
            _onIncomingDungeonRequest -= callback;
        }

        public void SubscribeOnIncomingDungeonAccept(onIncomingDungeonAcceptFunc callback)
        {
            _onIncomingDungeonAccept += callback;
        }

        public void UnsubscribeOnIncomingDungeonAccept(onIncomingDungeonAcceptFunc callback)
        {
            _onIncomingDungeonAccept -= callback;
        }

        #endregion

        #region own dungeons

        /// <summary>Подземелья и кулдауны героя целиком (при входе в игру).</summary>
        public void onSetDungeons(HeroDungeons dungeons)
        {
            // Cleared first, so a null argument leaves no dungeons and no cooldowns.
            _dungeons.Clear();
            _cooldowns.Clear();
            if (dungeons != null)
            {
                if (dungeons.requests != null)
                {
                    _dungeons.AddRange(dungeons.requests);
                }
                if (dungeons.cooldown != null)
                {
                    _cooldowns.AddRange(dungeons.cooldown);
                }
            }
            _raiseAccept();
        }

        /// <summary>Подземелье героя на этом узле с этой армией; null - герой друзей туда не звал.</summary>
        public HeroDungeonInfo getDungeonInfo(uint nodeId, uint armyId)
        {
            // Both node and army must match; the first match is returned.
            return _dungeons.Find(d => d.nodeId == nodeId && d.armyId == armyId);
        }

        /// <summary>Подземелье пройдено: приглашения в него больше не нужны.</summary>
        public void completeDungeonData(HeroDungeonSimpleInfo info)
        {
            if (info == null)
            {
                return;
            }
            // Replies for the same dungeon are removed as well, gifted or not.
            _dungeons.RemoveAll(d => d.nodeId == info.nodeId && d.armyId == info.armyId);
            acceptedRequests.RemoveAll(r => r.info.nodeId == info.nodeId && r.info.armyId == info.armyId);
            _raiseAccept();
        }

        /// <summary>Друг откликнулся на просьбу героя (или герой докупил помощников): учитываем в подземелье.</summary>
        public void acceptDungeonRequest(HeroDungeonRequest request)
        {
            if (request == null)
            {
                return;
            }
            HeroDungeonInfo dungeon = getDungeonInfo(request.nodeId, request.armyId);
            if (dungeon == null)
            {
                // A reply for an unknown dungeon creates it, so the friend count is not lost.
                dungeon = new HeroDungeonInfo
                {
                    nodeId = request.nodeId,
                    armyId = request.armyId,
                    limitCount = request.limitCount,
                    acceptedClients = new List<int>()
                };
                _dungeons.Add(dungeon);
            }
            dungeon.limitCount = request.limitCount;
            dungeon.addFriend(request.acceptedClient);

            // Only a positive client id makes an entry the hero can thank; otherwise only the
            // dungeon is updated.
            if (request.acceptedClient > 0)
            {
                acceptedRequests.Add(new AcceptedHeroDungeonRequest(request));
            }
            // The dungeon friends form is refreshed directly, before the listeners run.
            Gui.DungeonFriendsForm.updateData();
            _raiseAccept();
        }

        /// <summary>Благодарит откликнувшегося друга подарком.</summary>
        public void trySendGift(HeroDungeonRequest request)
        {
            if (request == null || _session == null || _session.isInterfaceLocked)
            {
                return;
            }
            // Matches the same request object by reference and only if not yet gifted, so a second
            // call for it does nothing.
            AcceptedHeroDungeonRequest accepted = acceptedRequests.Find(r => r.info == request && !r.gifted);
            if (accepted == null)
            {
                return;
            }
            // Marked before sending; the entry stays in the list and still counts in
            // getAcceptsCount.
            accepted.gifted = true;
            _session.playerData.giftsManager.sendGiftInternal(request.acceptedClient);
            _raiseAccept();
        }

        public void removeGiftedAcceptedRequests()
        {
            acceptedRequests.RemoveAll(r => r.gifted);
        }

        public bool hasIncomingAccepts()
        {
            // Gifted entries count too until removeGiftedAcceptedRequests drops them.
            return acceptedRequests.Count > 0;
        }

        public int getAcceptsCount()
        {
            return acceptedRequests.Count;
        }

        #endregion

        #region cooldowns

        /// <summary>Друзья, которых нельзя звать снова до конца кулдауна.</summary>
        public List<DungeonRequestCooldown> getDungeonsCooldown()
        {
            // Returns the internal list itself, not a copy; it changes as updates and expiries
            // arrive.
            return _cooldowns;
        }

        public void updateDungeonInviteCooldown(HeroDungeonsCooldown cooldown)
        {
            // The whole cooldown list is replaced, not merged.
            _cooldowns.Clear();
            if (cooldown != null && cooldown.cooldown != null)
            {
                _cooldowns.AddRange(cooldown.cooldown);
            }
        }

        /// <summary>Снимает истёкшие кулдауны (раз в минуту из LogicSession).</summary>
        public void checkExpiredDungeonCooldown(DateTime now)
        {
            int unixNow = TimeManager.convertDateTimeToUnixTime(now);
            // An entry whose date equals the converted now is removed too: with now at 1000, a
            // date of 1000 goes and 1001 stays. No event is raised.
            int removed = _cooldowns.RemoveAll(c => c.cooldownDate <= unixNow);
            if (removed > 0)
            {
                _log.Debug("{0} dungeon invite cooldowns expired", removed);
            }
        }

        #endregion

        #region friends' requests

        /// <summary>Сверяет просьбы друзей с описанием героя: новые добавляет, исчезнувшие убирает.</summary>
        public void onUpdateHeroDescription()
        {
            // With no description or request list, nothing is removed or added.
            HeroDescription description = _session.playerData != null ? _session.playerData.description : null;
            if (description == null || description.dungeonRequests == null)
            {
                return;
            }

            bool isChanged = false;
            // The index only moves when nothing is removed, so RemoveAt does not skip the next
            // entry.
            for (int i = 0; i < incomingRequests.Count; )
            {
                IncomingDungeonRequestInfo request = incomingRequests[i];
                bool present = description.dungeonRequests.Find(x => x.isEqual(request.info)) != null;
                if (!present)
                {
                    // A vanished Calling request is dropped. A vanished Accepting one becomes
                    // Accepted, and Accepted entries stay until removeAcceptedIncomingRequests.
                    if (request.requestState == RequestState.Calling)
                    {
                        incomingRequests.RemoveAt(i);
                        isChanged = true;
                        continue;
                    }
                    if (request.requestState == RequestState.Accepting)
                    {
                        request.requestState = RequestState.Accepted;
                        isChanged = true;
                    }
                }
                ++i;
            }

            foreach (DungeonRequestInfo info in description.dungeonRequests)
            {
                // Any entry for the request, Accepted ones included, keeps it from being added
                // again.
                if (incomingRequests.Find(x => x.info.isEqual(info)) == null)
                {
                    incomingRequests.Add(new IncomingDungeonRequestInfo(info, RequestState.Calling));
                    isChanged = true;
                }
            }

            if (isChanged)
            {
                // Any change clears the wait flag, even if a server callback is still to come.
                waitForServerOperation = false;
                _raiseRequest();
            }
        }

        /// <summary>Герой соглашается помочь другу.</summary>
        public void acceptIncomingDungeonRequest(DungeonRequestInfo info)
        {
            if (info == null || _session == null || _session.isInterfaceLocked || _session.serverLocation == null)
            {
                return;
            }
            // Matches by reference or isEqual and only in Calling, so answering an Accepting
            // request again does nothing.
            IncomingDungeonRequestInfo request = incomingRequests.Find(x => (x.info == info || x.info.isEqual(info)) && x.requestState == RequestState.Calling);
            if (request == null)
            {
                return;
            }
            // The state is set and listeners are raised (see below) before the server answers, so
            // the form can show the pending state right away.
            request.requestState = RequestState.Accepting;
            waitForServerOperation = true;
            _session.serverLocation.acceptDungeonRequest(info.fromPlayer, info.time, delegate(bool result, int status)
            {
                waitForServerOperation = false;
                if (status != 0 || !result)
                {
                    _log.Error("acceptDungeonRequest from {0} failed, result {1}, status {2}", info.fromPlayer, result, status);
                    // On failure the request goes back to Calling so the hero can answer again.
                    request.requestState = RequestState.Calling;
                }
                else
                {
                    request.requestState = RequestState.Accepted;
                }
                _raiseRequest();
            });
            _raiseRequest();
        }

        /// <summary>Герой соглашается помочь всем друзьям разом.</summary>
        public void acceptAllDungeonRequests()
        {
            // Runs only when at least one request is still Calling.
            if (_session == null || _session.isInterfaceLocked || _session.serverLocation == null || !hasIncomingRequests())
            {
                return;
            }
            foreach (IncomingDungeonRequestInfo request in incomingRequests)
            {
                if (request.requestState == RequestState.Calling)
                {
                    request.requestState = RequestState.Accepting;
                }
            }
            waitForServerOperation = true;
            _session.serverLocation.acceptAllDungeonRequests(delegate(bool result, int status)
            {
                waitForServerOperation = false;
                bool ok = status == 0 && result;
                if (!ok)
                {
                    _log.Error("acceptAllDungeonRequests failed, result {0}, status {1}", result, status);
                }
                // Settles every Accepting entry, including one set by a single accept whose own
                // callback has not run yet.
                foreach (IncomingDungeonRequestInfo request in incomingRequests)
                {
                    if (request.requestState == RequestState.Accepting)
                    {
                        request.requestState = ok ? RequestState.Accepted : RequestState.Calling;
                    }
                }
                _raiseRequest();
            });
            _raiseRequest();
        }

        public void removeAcceptedIncomingRequests()
        {
            // Accepted entries stay in the list until this is called.
            incomingRequests.RemoveAll(x => x.requestState == RequestState.Accepted);
        }

        public bool hasIncomingRequests()
        {
            return getIncomingRequestsCount() > 0;
        }

        /// <summary>Просьбы, на которые герой ещё не откликнулся.</summary>
        public int getIncomingRequestsCount()
        {
            // Only Calling requests count, so hasIncomingRequests ignores pending and accepted
            // ones.
            int count = 0;
            foreach (IncomingDungeonRequestInfo request in incomingRequests)
            {
                if (request.requestState == RequestState.Calling)
                {
                    ++count;
                }
            }
            return count;
        }

        #endregion

        private void _raiseRequest()
        {
            // An event with no subscribers is null, hence the check.
            if (_onIncomingDungeonRequest != null)
            {
                _onIncomingDungeonRequest();
            }
            _updateMailButton();
        }

        private void _raiseAccept()
        {
            if (_onIncomingDungeonAccept != null)
            {
                _onIncomingDungeonAccept();
            }
            _updateMailButton();
        }

        private void _updateMailButton()
        {
            // The mail button is refreshed only when the location form exists.
            if (_session != null && _session.location != null && _session.location.form != null)
            {
                _session.location.form.updateMailBtn();
            }
        }
    }
}
