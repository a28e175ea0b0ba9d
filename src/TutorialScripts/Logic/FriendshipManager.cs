/*
 * Tracks friendship mail: incoming requests mirrored from the hero description, with the local
 * state of the hero's answer to each, plus three lists of server notices about other players
 * accepting, rejecting or removing friendship. onUpdateHeroDescription runs on each session
 * heroDescUpdated and reconciles incomingRequests with description.friendshipRequests. An accept
 * or reject moves a request to an in-flight state and sends it to the server; the reply either
 * settles it or returns it to New. Changes to incoming requests go through _raiseRequestsChanged,
 * which fires the request event and refreshes the mail button. Server notices fire their own
 * events and refresh the button.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Почта дружбы: входящие просьбы о дружбе (из описания героя), которые герой принимает или отклоняет,
    /// и сообщения сервера о том, что другой игрок принял, отклонил или разорвал дружбу.
    /// Формы почты подписываются на изменения; кнопка почты на панели приключения показывает счётчики.
    /// </summary>
    public class FriendshipManager
    {
        private static readonly Logger _log = Logger.get(typeof(FriendshipManager));

        /// <summary>
        /// New means unanswered. Accepting and Rejecting mean an answer was sent and no reply has
        /// come yet. Accepted and Rejected are settled. Only New requests are counted and can be
        /// answered.
        /// </summary>
        public enum RequestState
        {
            New = 0,
            Accepting = 1,
            Accepted = 2,
            Rejecting = 3,
            Rejected = 4
        }

        public delegate void onIncomingFriendshipRequestFunc();
        public delegate void onIncomingFriendshipAcceptFunc();
        public delegate void onIncomingFriendshipRemoveFunc();
        public delegate void onIncomingFriendshipRejectedFunc();

        /// <summary>
        /// These events are reachable only through the Subscribe/Unsubscribe pairs below. They
        /// carry no arguments, so subscribers reread the public lists themselves.
        /// </summary>
        private event onIncomingFriendshipRequestFunc _onIncomingFriendshipRequest;
        private event onIncomingFriendshipAcceptFunc _onIncomingFriendshipAccept;
        private event onIncomingFriendshipRemoveFunc _onIncomingFriendshipRemove;
        private event onIncomingFriendshipRejectedFunc _onIncomingFriendshipRejected;

        /// <summary>
        /// The list references never change but their contents do, so a form can keep a list and
        /// reread it after each event.
        /// </summary>
        public readonly List<IncomingFriendshipRequestInfo> incomingRequests = new List<IncomingFriendshipRequestInfo>();
        public readonly List<AcceptedFriendshipRequest> acceptedRequests = new List<AcceptedFriendshipRequest>();
        public readonly List<RemoveFriendshipRequest> removedRequests = new List<RemoveFriendshipRequest>();
        public readonly List<RejectedFriendshipRequest> rejectedRequests = new List<RejectedFriendshipRequest>();

        private readonly LogicSession _session;

        /// <summary>Ждём ответа сервера на принятие/отклонение (кнопки заблокированы).</summary>
        public bool waitForServerOperation { get; private set; }

        public FriendshipManager(LogicSession session)
        {
            _session = session;
            if (_session != null)
            {
                // With a session present, every hero description update reruns the reconciliation
                // in onUpdateHeroDescription.
                _session.heroDescUpdated += onUpdateHeroDescription;
            }
        }

        #region subscriptions

        public void SubscribeOnIncomingFriendshipRequest(onIncomingFriendshipRequestFunc callback)
        {
            _onIncomingFriendshipRequest += callback;
        }

        public void UnsubscribeOnIncomingFriendshipRequest(onIncomingFriendshipRequestFunc callback)
        {
            _onIncomingFriendshipRequest -= callback;
        }

        public void SubscribeOnIncomingFriendshipAccept(onIncomingFriendshipAcceptFunc callback)
        {
            _onIncomingFriendshipAccept += callback;
        }

        public void UnsubscribeOnIncomingFriendshipAccept(onIncomingFriendshipAcceptFunc callback)
        {
            _onIncomingFriendshipAccept -= callback;
        }

        public void SubscribeOnIncomingFriendshipRemove(onIncomingFriendshipRemoveFunc callback)
        {
            _onIncomingFriendshipRemove += callback;
        }

        public void UnsubscribeOnIncomingFriendshipRemove(onIncomingFriendshipRemoveFunc callback)
        {
            _onIncomingFriendshipRemove -= callback;
        }

        public void SubscribeOnIncomingFriendshipRejected(onIncomingFriendshipRejectedFunc callback)
        {
            _onIncomingFriendshipRejected += callback;
        }

        public void UnsubscribeOnIncomingFriendshipRejected(onIncomingFriendshipRejectedFunc callback)
        {
            _onIncomingFriendshipRejected -= callback;
        }

        #endregion

        #region incoming requests

        /// <summary>Сверяет входящие просьбы с описанием героя: новые добавляет, исчезнувшие убирает.</summary>
        public void onUpdateHeroDescription()
        {
            // A missing description or request list returns before anything changes, so the mail
            // keeps its current entries.
            HeroDescription description = _session.playerData != null ? _session.playerData.description : null;
            if (description == null || description.friendshipRequests == null)
            {
                return;
            }

            bool isChanged = false;
            // The index is advanced by hand because RemoveAt(i) shifts the next item into slot i,
            // which must then be checked without incrementing.
            for (int i = 0; i < incomingRequests.Count; )
            {
                IncomingFriendshipRequestInfo request = incomingRequests[i];
                // When a tracked request no longer appears in the description, an unanswered one
                // is dropped. For an answer in flight, the disappearance is taken as the answer
                // having taken effect: Accepting becomes Accepted and Rejecting becomes Rejected.
                // Example: tracked [A New, B Accepting] against described [C] gives B Accepted, C
                // New, A removed, and one event.
                bool present = description.friendshipRequests.Find(x => x.isEqual(request.info)) != null;
                if (!present)
                {
                    if (request.requestState == RequestState.New)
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
                    else if (request.requestState == RequestState.Rejecting)
                    {
                        request.requestState = RequestState.Rejected;
                        isChanged = true;
                    }
                }
                ++i;
            }

            // Matching uses isEqual, so a described request that is already tracked in any state
            // is not added a second time.
            foreach (FriendshipRequestInfo info in description.friendshipRequests)
            {
                if (incomingRequests.Find(x => x.info.isEqual(info)) == null)
                {
                    incomingRequests.Add(new IncomingFriendshipRequestInfo(info, RequestState.New));
                    isChanged = true;
                }
            }

            // At most one notification per reconciliation, and none when nothing changed.
            if (isChanged)
            {
                _raiseRequestsChanged();
            }
        }

        public void acceptIncomingFriendshipRequest(FriendshipRequestInfo info)
        {
            _answerRequest(info, true);
        }

        public void rejectIncomingFriendshipRequest(FriendshipRequestInfo info)
        {
            _answerRequest(info, false);
        }

        /// <summary>Убирает просьбу из почты (виджет после ответа на неё).</summary>
        public void removeRequest(FriendshipRequestInfo info)
        {
            if (info == null)
            {
                return;
            }
            // Matches by reference or by isEqual, and removes every match whatever its state.
            if (incomingRequests.RemoveAll(x => x.info == info || x.info.isEqual(info)) > 0)
            {
                _raiseRequestsChanged();
            }
        }

        /// <summary>Отклоняет все новые просьбы о дружбе разом.</summary>
        public void rejectAllFriendshipRequests()
        {
            // Also requires at least one New request; with none, no server call is made and
            // nothing is raised.
            if (_session == null || _session.isInterfaceLocked || _session.serverLocation == null || !hasIncomingRequests())
            {
                return;
            }
            // Only New entries are marked. Requests already being answered individually keep their
            // current state here.
            foreach (IncomingFriendshipRequestInfo request in incomingRequests)
            {
                if (request.requestState == RequestState.New)
                {
                    request.requestState = RequestState.Rejecting;
                }
            }
            waitForServerOperation = true;
            // On success every entry in Rejecting is set to Rejected and then removed in one pass;
            // on failure they go back to New. The pass covers all Rejecting entries, including
            // ones set by a single reject whose own reply is still pending.
            _session.serverLocation.rejectAllFriendRequest(delegate(uint result, int status)
            {
                waitForServerOperation = false;
                if (status != 0)
                {
                    _log.Error("rejectAllFriendRequest failed, status {0}", status);
                }
                foreach (IncomingFriendshipRequestInfo request in incomingRequests)
                {
                    if (request.requestState == RequestState.Rejecting)
                    {
                        request.requestState = status == 0 ? RequestState.Rejected : RequestState.New;
                    }
                }
                incomingRequests.RemoveAll(x => x.requestState == RequestState.Rejected);
                _raiseRequestsChanged();
            });
            // Raised at once so forms show the pending state before the reply; the callback raises
            // again when it settles.
            _raiseRequestsChanged();
        }

        public void removeAcceptedIncomingRequests()
        {
            // Does not raise the change event or refresh the mail button.
            incomingRequests.RemoveAll(x => x.requestState == RequestState.Accepted);
        }

        public bool hasIncomingRequests()
        {
            return getIncomingRequestsCount() > 0;
        }

        /// <summary>Просьбы, на которые герой ещё не ответил.</summary>
        public int getIncomingRequestsCount()
        {
            // Example: states New, Accepting, New, Rejected give 2. hasIncomingRequests is built
            // on this count, so in-flight and settled entries never count as pending mail.
            int count = 0;
            foreach (IncomingFriendshipRequestInfo request in incomingRequests)
            {
                if (request.requestState == RequestState.New)
                {
                    ++count;
                }
            }
            return count;
        }

        private void _answerRequest(FriendshipRequestInfo info, bool accept)
        {
            if (info == null || _session == null || _session.isInterfaceLocked || _session.serverLocation == null)
            {
                return;
            }
            // Only a New request can be answered. A repeat call while an answer is in flight finds
            // no match and returns.
            IncomingFriendshipRequestInfo request = incomingRequests.Find(x => (x.info == info || x.info.isEqual(info)) && x.requestState == RequestState.New);
            if (request == null)
            {
                return;
            }

            // The callback captures this request object, so its state is updated even if
            // reconciliation has already changed it or removed it from the list.
            request.requestState = accept ? RequestState.Accepting : RequestState.Rejecting;
            waitForServerOperation = true;
            uint friendId = (uint)info.fromPlayer;
            if (accept)
            {
                _session.serverLocation.acceptFriendRequest(friendId, delegate(uint result, int status)
                {
                    _onAnswered(request, status, RequestState.Accepted);
                });
            }
            else
            {
                _session.serverLocation.rejectFriendRequest(friendId, delegate(uint result, int status)
                {
                    _onAnswered(request, status, RequestState.Rejected);
                });
            }
            _raiseRequestsChanged();
        }

        /// <summary>
        /// Completion shared by single accepts and rejects. It clears waitForServerOperation. A
        /// nonzero status is logged and the request goes back to New so it can be answered again;
        /// status 0 sets the target state.
        /// </summary>
        private void _onAnswered(IncomingFriendshipRequestInfo request, int status, RequestState done)
        {
            waitForServerOperation = false;
            if (status != 0)
            {
                _log.Error("Answer to friendship request from {0} failed, status {1}", request.info.fromPlayer, status);
                request.requestState = RequestState.New;
            }
            else
            {
                request.requestState = done;
            }
            _raiseRequestsChanged();
        }

        #endregion

        #region server messages

        /// <summary>Другой игрок принял просьбу героя о дружбе.</summary>
        public void acceptFriendshipRequest(HeroFriendshipAccepted accepted)
        {
            if (accepted == null)
            {
                return;
            }
            // Each notice is appended without de-duplication, so the count grows by one per
            // message until removeAcceptedRequests clears it.
            acceptedRequests.Add(new AcceptedFriendshipRequest(accepted));
            if (_onIncomingFriendshipAccept != null)
            {
                _onIncomingFriendshipAccept();
            }
            _updateMailButton();
        }

        /// <summary>Другой игрок разорвал дружбу с героем.</summary>
        public void removeFriendshipRequest(HeroFriendshipRemoved removed)
        {
            if (removed == null)
            {
                return;
            }
            removedRequests.Add(new RemoveFriendshipRequest(removed));
            if (_onIncomingFriendshipRemove != null)
            {
                _onIncomingFriendshipRemove();
            }
            _updateMailButton();
        }

        /// <summary>Другой игрок отклонил просьбу героя о дружбе.</summary>
        public void rejectFriendshipRequest(HeroFriendshipRejected rejected)
        {
            if (rejected == null)
            {
                return;
            }
            rejectedRequests.Add(new RejectedFriendshipRequest(rejected));
            if (_onIncomingFriendshipRejected != null)
            {
                _onIncomingFriendshipRejected();
            }
            _updateMailButton();
        }

        /// <summary>
        /// Clears without raising the accept event or refreshing the mail button.
        /// </summary>
        public void removeAcceptedRequests()
        {
            acceptedRequests.Clear();
        }

        /// <summary>
        /// An empty list returns early with no event. Otherwise the remove event is raised after
        /// clearing so subscribers redraw with the emptied list.
        /// </summary>
        public void removeRemoveRequests()
        {
            if (removedRequests.Count == 0)
            {
                return;
            }
            removedRequests.Clear();
            if (_onIncomingFriendshipRemove != null)
            {
                _onIncomingFriendshipRemove();
            }
        }

        /// <summary>
        /// Clears the rejection notices and also drops the incoming requests the hero has rejected,
        /// without raising any event.
        /// </summary>
        public void removeRejects()
        {
            rejectedRequests.Clear();
            incomingRequests.RemoveAll(x => x.requestState == RequestState.Rejected);
        }

        public bool hasIncomingAccepts()
        {
            return acceptedRequests.Count > 0;
        }

        public bool hasIncomingRemoves()
        {
            return removedRequests.Count > 0;
        }

        public bool hasIncomingRejecting()
        {
            return rejectedRequests.Count > 0;
        }

        public int getAcceptsCount()
        {
            return acceptedRequests.Count;
        }

        public int getRemovedCount()
        {
            return removedRequests.Count;
        }

        public int getRejectedCount()
        {
            return rejectedRequests.Count;
        }

        #endregion

        /// <summary>
        /// Used for every change to incomingRequests, so the request event also acts as a general
        /// refresh signal for mail forms.
        /// </summary>
        private void _raiseRequestsChanged()
        {
            if (_onIncomingFriendshipRequest != null)
            {
                _onIncomingFriendshipRequest();
            }
            _updateMailButton();
        }

        /// <summary>
        /// A missing session, location or form skips the refresh without logging.
        /// </summary>
        private void _updateMailButton()
        {
            if (_session != null && _session.location != null && _session.location.form != null)
            {
                _session.location.form.updateMailBtn();
            }
        }
    }
}
