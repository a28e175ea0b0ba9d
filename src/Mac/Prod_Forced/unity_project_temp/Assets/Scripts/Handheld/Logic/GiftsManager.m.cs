/*
 * Tracks gifts sent to the local player and the gifts this player has sent out, and keeps both in
 * line with the server. Each hero-description update from the session is checked against the local
 * incomingGifts list. Gifts move from Incoming to Accepting when the player accepts them, and to
 * Accepted once the server no longer lists them. Accept and send requests go through the session,
 * and posts and statistics go to the social network API when one exists. setGiftsState records the
 * server's reply to a send: the list of players already gifted and the daily maximum. Every change
 * to the state is announced through one parameterless event, and waitForServerOperation shows
 * whether a request is still waiting for an answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Logic
{
    public class GiftsManager
    {
        /// <summary>
        /// New has the same value as Incoming, so the two compare equal everywhere.
        /// </summary>
        public enum GiftState
        {
            Incoming = 0,
            Accepting = 1,
            Accepted = 2,
            New = Incoming
        }
        public class IncomingGiftInfo
        {
            public IncomingGiftInfo(SharedTypes.PlayerGiftInfo info, GiftState giftState)
            {
                this.info = info;
                this.giftState = giftState;
            }

            public SharedTypes.PlayerGiftInfo info;
            public GiftState giftState;
        };
        public delegate void onIncomingGiftInfoChangedFunc();
        private event onIncomingGiftInfoChangedFunc _onIncomingGiftInfoChanged;
        public void SubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc callback)
        {
            _onIncomingGiftInfoChanged += callback;
        }
        public void UnsubscribeOnIncomingGiftInfoChanged(onIncomingGiftInfoChangedFunc callback)
        {
            _onIncomingGiftInfoChanged -= callback;
        }
        /// <summary>
        /// The list is readonly but is changed in place. Subscribers read it again after each
        /// change event.
        /// </summary>
        public readonly List<IncomingGiftInfo> incomingGifts = new List<IncomingGiftInfo>();
        private LogicSession _session;
        /// <summary>
        /// Ids of players already gifted, as reported by the server. setGiftsState replaces the
        /// whole list rather than merging into it.
        /// </summary>
        private List<int> _giftAllPlayers = new List<int>();
        private uint _maxGiftsCount;
        /// <summary>
        /// Set to true by sendGiftInternal and to the return value of acceptGiftFromPlayer. It is
        /// cleared when a description update changes the list or when setGiftsState runs.
        /// </summary>
        public bool waitForServerOperation { get; private set; }

        public GiftsManager(LogicSession session)
        {
            _session = session;
            _session.heroDescUpdated += new Action(this.onUpdateHeroDescription);
        }
        /// <summary>
        /// Brings the local list in line with the server's gift list in two passes, matching gifts
        /// with isEqual. First, missing Incoming entries are removed and missing Accepting entries
        /// become Accepted, because the server consumed them. Second, server gifts not yet tracked
        /// are added as Incoming. Example: local [A Incoming, B Accepting] against server [C] gives
        /// [B Accepted, C Incoming].
        /// </summary>
        public void onUpdateHeroDescription()
        {	
            SharedTypes.HeroDescription description = _session.playerData.description;
            if(description == null)
            {
                return;
            }
            var isChanged = false;
            if(description.gifts == null)
            {
                return;
            }

            // The index only moves forward when no entry was removed, so the entry that shifts
            // into slot i is checked too.
            for(var i = 0; i < incomingGifts.Count;)
            {
                var info = incomingGifts[i];
                if(info.giftState == GiftState.Incoming)
                {
                    var newGift = description.gifts.Find(x => x.isEqual(info.info));
                    if (newGift == null)
                    {
                        // запись удалена на текущем сервере - удаляем _gifts
                        incomingGifts.RemoveAt(i);
                        isChanged = true;
                        continue;
                    }
                }
                else if(info.giftState == GiftState.Accepting)
                {
                    var newGift = description.gifts.Find(x => x.isEqual(info.info));
                    if (newGift == null)
                    {
                        info.giftState = GiftState.Accepted;
                        isChanged = true;
                    }                    
                }
                ++i;
            }

            // Accepted entries still count as tracked here, so a server gift equal to one of them
            // is not added again.
            foreach(var newGift in description.gifts)
            {
                var currentGift = incomingGifts.Find(x => x.info.isEqual(newGift));
                if (currentGift == null)
                {
                    incomingGifts.Add(new IncomingGiftInfo(newGift, GiftState.Incoming));
                    isChanged = true;
                }
            }

            // The wait flag is cleared and listeners are told only when the list really changed.
            // An update that changes nothing leaves a pending operation waiting.
            if(isChanged)
            {
                waitForServerOperation = false;
                if(_onIncomingGiftInfoChanged != null)
                {
                    _onIncomingGiftInfoChanged();
                }
                
                if(_session.location != null)
                {
                    _session.location.form.updateMailBtn();
                }
            }
        }
        /// <summary>
        /// Acts only on an Incoming entry whose info compares == to pgi, and only while the
        /// interface is not locked. The order is social post, then the Accepting state, then the
        /// server request, then listeners, then statistics.
        /// </summary>
        public void tryAcceptGift(SharedTypes.PlayerGiftInfo pgi)
        {
            LogicSession session = GameCore.getSession();
            if(session == null || session.isInterfaceLocked)
            {
                return;
            }
            var giftInfo = incomingGifts.Find(igi => igi.info == pgi 
                                              && igi.giftState == GiftState.Incoming);
			if(giftInfo != null)
			{
				SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
				SharingInfo sharing_info = new SharingInfo();
				sharing_info.SharingType = SharingInfo.Type.Implicit;
				sharing_info.OpenGraphType = "get?gift";
				sharing_info.OpenGraphEventUID = pgi.fromPlayer.ToString();
				if(socialNetwork != null)
				{	//	сообщаем социалке, что мы получили gift
					socialNetwork.Publish(sharing_info);
				}
                
				giftInfo.giftState = GiftState.Accepting;
				// The session call's result becomes the wait flag. The state stays Accepting until
				// a later description update drops the gift from the server list.
				waitForServerOperation = session.acceptGiftFromPlayer(pgi.fromPlayer,  pgi.time);
				if(_onIncomingGiftInfoChanged != null)
				{
					_onIncomingGiftInfoChanged();
				}
                
                //	сообщаем статистике, что мы получили gift
                _sendGiftStat( pgi );
			}
        }
        
        /// <summary>
        /// Builds the tag from the sender in the high 32 bits and the time added into the low bits,
        /// written as 16 hex digits. Example: fromPlayer 5 and time 0x10 give "0000000500000010".
        /// </summary>
        static void _sendGiftStat( SharedTypes.PlayerGiftInfo pgi )
        {
			SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
			if(socialNetwork != null)
			{
                ulong bigUniqueTag = pgi.fromPlayer << 32;
                bigUniqueTag += pgi.time;
                string uniqueTag = bigUniqueTag.ToString("X16");

                socialNetwork.SendStatisticsInfo("InviteResponse", "Gift", new List<PostParamPair>(){
                    new PostParamPair("sender",     pgi.fromPlayer.ToString()),
                    new PostParamPair("uniqueTag",  uniqueTag)
                }, null);
			}            
        }
        
        /// <summary>
        /// Allows a gift back only to senders whose gift is already Accepted. The sender id is cast
        /// to int for the request.
        /// </summary>
        public void trySendGift(SharedTypes.PlayerGiftInfo pgi)
        {
            if(_session == null || _session.isInterfaceLocked)
            {
                return;
            }            

            var giftInfo = incomingGifts.Find(igi => igi.info == pgi 
                                              && igi.giftState == GiftState.Accepted);
            if(giftInfo != null)
            {
                sendGiftInternal((int)pgi.fromPlayer);
            }
        }
        
        /// <summary>
        /// Checks neither the interface lock nor the gift state, so callers must do those checks.
        /// The wait flag is set before the request so listeners show it as pending.
        /// </summary>
        public void sendGiftInternal(int playerId)
        {
            waitForServerOperation = true;
            _session.serverLocation.sendGiftToPlayer(playerId);
            if(_onIncomingGiftInfoChanged != null)
            {
                _onIncomingGiftInfoChanged();
            }
        }
        
        /// <summary>
        /// Does not raise the change event, so callers must refresh any view themselves.
        /// </summary>
        public void removeAcceptedGifts()
        {
            incomingGifts.RemoveAll(igi => GiftState.Accepted == igi.giftState);
        }
        
        /// <summary>
        /// Clears only the gifted-players list and keeps _maxGiftsCount. It then notifies listeners
        /// and queues the session's gift-state update task.
        /// </summary>
        internal void clearPlayersGift()
        {
            _giftAllPlayers.Clear();

            if(_onIncomingGiftInfoChanged != null)
            {
                _onIncomingGiftInfoChanged();
            }

            _session.addTask(new UpdateCallbackTask(_session.updateGiftsSate));
        }
        /// <summary>
        /// Handles the server's reply to a send. The wait flag is cleared first. On AllOk it posts
        /// and records statistics using a tag built like _sendGiftStat's from heroId and dateTime.
        /// The listed errors show an OK-only message whose text key is "MT_" plus the error name.
        /// </summary>
        internal void setGiftsState(SharedTypes.GiftOperationResult result)
        {
            waitForServerOperation = false;

            Protocol.GiftOperationError error = (Protocol.GiftOperationError)result.operationResult;
            switch (error)
            {
                case Protocol.GiftOperationError.AllOk:
                {
				    SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
				    if(socialNetwork != null)
                    {
                        // Prepare uniqueTag.
                        ulong bigUniqueTag = _session.playerData.description.heroId << 32;
                        bigUniqueTag += (ulong)result.dateTime;
                        string uniqueTag = bigUniqueTag.ToString("X16");
                        
                        //	сообщаем социалке, что мы отправили gift
				    	string recipient = result.giftToPlayer.ToString();
				    	socialNetwork.Publish(new SharingInfo() {
                                OpenGraphType = "send_gift?profile",
                                OpenGraphEventUID = recipient,
                                OpenGraphCallback = delegate (string json_result)
                                {
                                    Debug.Log(json_result);
                                },
                                SharingType = SharingInfo.Type.Implicit
						});
                        
                        //	сообщаем статистике, что мы отправили gift
                        socialNetwork.SendStatisticsInfo("InviteSent", "Gift", new List<PostParamPair>(){
                            new PostParamPair("recipient", result.giftToPlayer.ToString()),
                            new PostParamPair("uniqueTag", uniqueTag)
                        }, null);
				    }

                    break;
                }
                case Protocol.GiftOperationError.MaxGiftsPerDayExceeded:
                case Protocol.GiftOperationError.GiftToPlayerAlreadySended:
                case Protocol.GiftOperationError.GiftNotFoundForPlayerLevel:
                case Protocol.GiftOperationError.CannotSendToHimself:
                case Protocol.GiftOperationError.GiftInternalServerError:
                {
                        
                    InfoMessageTask infoMsg = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
                    infoMsg.setTitle(new object[] { "MT_Error" });
                    infoMsg.setText(new object[] { "MT_" + error.ToString() });
                    _session.addTask(infoMsg);
                    break;
                }
            }

            // Error values not listed in the switch show no message, yet their counts are still
            // copied here.
            if (error != Protocol.GiftOperationError.CannotSendToHimself &&
                error != Protocol.GiftOperationError.GiftInternalServerError)
            {
                // Only in there cases leave unchanged local state value.

                _maxGiftsCount = result.maxGiftsCount;
                _giftAllPlayers = result.giftAllPlayers;
            }

            if (_onIncomingGiftInfoChanged != null)
            {
                _onIncomingGiftInfoChanged();
            }

            _session.addTask(new UpdateCallbackTask(_session.updateGiftsSate));
        }

        /// <summary>
        /// A null list never counts as full. With a maximum of 0 and an empty list, 0 &gt;= 0 makes
        /// it full.
        /// </summary>
        internal bool hasMaxGifts()
        {
            return ((_giftAllPlayers != null) && (_giftAllPlayers.Count >= _maxGiftsCount));
        }

        internal uint getMaxGifts()
        {
            return _maxGiftsCount;
        }

        internal int getPlayersGifts()
        {
            return _giftAllPlayers == null ? 0 : _giftAllPlayers.Count;
        }

        internal bool hasGiftForPlayer(int clientId)
        {
            return ((_giftAllPlayers != null) && (_giftAllPlayers.Contains(clientId)));
        }

        /// <summary>
        /// Allowed only while the daily limit is not reached and this player is not in the gifted
        /// list.
        /// </summary>
        internal bool canSendGift(int clientId)
        {
            return !hasMaxGifts() && !hasGiftForPlayer(clientId);
        }

        internal bool hasIncomingGifts()
        {
            return (incomingGifts != null) && (getIncomingGiftsCount() > 0);
        }

        /// <summary>
        /// Counts only Incoming entries; Accepting and Accepted entries are left out.
        /// </summary>
        internal int getIncomingGiftsCount()
        {
            return incomingGifts == null ? 0 : incomingGifts.Count(giftInfo => giftInfo.giftState == GiftState.Incoming);
        }

        /// <summary>
        /// Sends one request with ulong.MaxValue and uint.MaxValue in place of a single sender and
        /// time. It then marks every Incoming entry as Accepting and sends statistics for each one.
        /// Unlike tryAcceptGift, it posts nothing to the social network.
        /// </summary>
        internal void tryAcceptAllGigts()
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.isInterfaceLocked)
            {
                return;
            }

            waitForServerOperation = session.acceptGiftFromPlayer(ulong.MaxValue, uint.MaxValue);

            foreach (var giftInfo in incomingGifts)
			{
                if (giftInfo.giftState == GiftState.Incoming)
			    {
				    giftInfo.giftState = GiftState.Accepting;

                    _sendGiftStat(giftInfo.info);
			    }
			}

            if (_onIncomingGiftInfoChanged != null)
            {
                _onIncomingGiftInfoChanged();
            }
        }
    }
}
