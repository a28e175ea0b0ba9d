/*
 * Turns server callbacks for the player's location session into client state changes: a small
 * frame-stepped Timer, plus LocationClient, which implements ILocationClient. Most handlers fetch
 * the shared LogicSession from GameCore and either write the payload into the session or player
 * data directly, or queue a task with addTask for later processing. The parent NetworkClient
 * supplies the chat and battle clients and is told of key server actions. setManagers must install
 * the remote interfaces only after every interface is present and the version hashes match.
 * setHeroDescription has to run before playerInited, which reads the stored hero level.
 */
using System.Linq;
using Common;
using AI;
using Common.Logger;
using ZENRAVIA.Server.Battle;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;
using Network.Core;
using Protocol;
using SharedTypes;
using Logic;
using Gui;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;
using Audio;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// Countdown driven by whatever calls service each frame, not by a thread. _currTime is -1
    /// while stopped and counts up from 0 once start is called.
    /// </summary>
    class Timer
    {
        /// <summary>
        /// Sentinel -1 means stopped; any value above -1 means running, as the started property
        /// checks.
        /// </summary>
        private double _currTime = -1.0;

        public Timer(double period)
        {
            this.period = period;
        }

        public double period { get; set; }

        public void start()
        {
            _currTime = 0.0;
        }

        public void stop()
        {
            _currTime = -1.0;
        }

        public bool autoReset = false;

        public delegate void onTimer();

        /// <summary>
        /// Callback run when the period is exceeded; while it is null the timer keeps counting but
        /// never fires.
        /// </summary>
        public onTimer elapsed { get; set; }

        public bool started
        {
            get { return _currTime > -1.0; }
        }

        /// <summary>
        /// Adds dt and fires once the accumulated time is strictly greater than period. Example:
        /// period 1.0 with dt 0.4 gives 0.4, 0.8, then 1.2, which fires on the third call. With
        /// autoReset the overshoot is dropped by resetting to 0 rather than subtracting period. The
        /// time argument is not read.
        /// </summary>
        public void service(double dt, double time)
        {
            if(started)
            {
                _currTime += dt;
                if(_currTime > period && elapsed != null)
                {
                    elapsed();
                    if (!autoReset)
                    {
                        stop();
                    }
                    else if (started)
                    {
                        _currTime = 0.0;
                    }
                }
            }
        }
    }

    public class LocationClient : ILocationClient
    {
        private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LocationClient));

	    public LocationClient(NetworkClient parent)
	    {
		    _parent = parent;            
	    }

        /// <summary>
        /// Builds the language, currency and platform values sent when connecting. Without an
        /// initialised social network API it falls back to Crystal and a fixed platform id. The
        /// device token is always null and the device type always web player.
        /// </summary>
        public SharedTypes.ExtraConnectionParams getExtraConnectionParameters()
        {
            SharedTypes.ExtraConnectionParams ret = new SharedTypes.ExtraConnectionParams();
            ret.lng = GameCore.gameLanguage;
            SocialNetworkApi socNetApi = GameCore.getSocialNetworkApi();
            if(socNetApi != null && socNetApi.Inited())
            {
                ret.moneyType = socNetApi.GetCurrency();
                ret.socNetOrPlatform = socNetApi.GetItemMallType();
            }
            else
            {
                ret.moneyType = MoneyType.Crystal;
                ret.socNetOrPlatform = SocialNetworkOrPlatformIDs.facebook;
            }
            ret.deviceToken = null;
            ret.deviceType = DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER;
            return ret;
        }

        /// <summary>
        /// Reports the key server action to the parent first, so the report happens even when the
        /// location is null. An InitLocationTask is queued on every valid call, but a scene load is
        /// queued only when the id differs from the session's current locationId.
        /// </summary>
        public void enterToLocation(AI.RAILocation location, int locationId)
	    {
            _parent.onKeyServerAction();
		    if(location == null)
		    {
                _log.Error("enterToLocation got location == null");
                return;
		    }
		    LogicSession lSes = GameCore.getSession();
		    if(lSes == null)
		    {
                _log.Error("Session is null.");
                return;
		    }

		    lSes.addTask(new InitLocationTask(location));

		    if(locationId == lSes.locationId)
			    return;

    		// The id is stored before the description lookup, so the session holds the new id even
    		// when the lookup below fails and returns.
    		lSes.locationId = locationId;
            LocationDescription locDescr = lSes.locationDescriptions.getInfo(locationId);
		    if(locDescr == null)
		    {
                _log.ErrorA("Not found info for location id {0}", locationId);
                return;
		    }
		    lSes.addTask(new LoadSceneTask(locDescr.clientName, SceneMode.Adventure, (uint)locationId, false));
	    }

        /// <summary>
        /// Static, so the limit below counts offers across every LocationClient in the process, not
        /// per instance.
        /// </summary>
        static uint _PremiumLicenseOffersCount = 0;
        /// <summary>
        /// Decides whether the Tablet SDK update should run. The time check applies only to the
        /// first description of a session (oldDescr null): it passes when the stored time is at or
        /// before the value TimeManager gives for -86400 seconds. The language check runs every
        /// time and also stores the new language. newDescr is not read.
        /// </summary>
        bool _checkUpdateToParse(HeroDescription newDescr, HeroDescription oldDescr)
        {
            bool bUpdate = false;
            if (oldDescr == null)
            {
                int lastTime = GameSettings.GetIntOption(GameSettings.Options.PARSE_PUSH_UPDATE_LAST_TIME);
                if (lastTime <= ZENRAVIA.Server.Times.TimeManager.getFutureTimeFromSeconds(-(60 * 60 * 24))) // 1 день, первый раз - обязательно
                {
                    bUpdate = true;
                }
            }
            int last = GameSettings.GetIntOption(GameSettings.Options.PARSE_PUSH_UPDATE_LAST_LANGUAGE);
            int curr = (int)Application.systemLanguage;
            if (curr != last) // На всякий случай.
            {
                GameSettings.SetIntOption(GameSettings.Options.PARSE_PUSH_UPDATE_LAST_LANGUAGE, curr);
                bUpdate = true;
            }

            // The last-update time is refreshed only when an update is reported, so a run of
            // skipped checks keeps the old time.
            if (bUpdate)
            {
                GameSettings.SetIntOption(GameSettings.Options.PARSE_PUSH_UPDATE_LAST_TIME, ZENRAVIA.Server.Times.TimeManager.getUnixTime());
            }

            return bUpdate;
        }

        /// <summary>
        /// All comparisons against ses.playerData.description must happen before the assignment
        /// further down replaces it. The tutorial-friend step runs first and handles a null
        /// description itself.
        /// </summary>
        public void setHeroDescription(HeroDescription description)
	    {
            _tryGetTutorialBattleFriend(description);

            LogicSession ses = GameCore.getSession();

            if (description != null)
            {
                if(this._checkUpdateToParse(description, ses.playerData.description))
                {
                    Tablet.ParseSDKUpdate();
                }

                // Active events are refreshed only on the first description or when the level
                // rises. Example: stored level 4 and incoming 5 refreshes; incoming 4 does not.
                if (ses.playerData.description == null || ses.playerData.description.level < description.level)
                {
                    ses.updateActiveEvents(description.level);
                }
            }


            bool premiumLicenseOffer = false;
            uint oldWinsCount = 0;
            uint curWinsCount = 0;

            if (ses.playerData.description != null && description != null)
            {
                premiumLicenseOffer = false;
                oldWinsCount = ses.playerData.description.pvpHeroInfo.winsRPvp;
            }

            if (description != null)
            {
                curWinsCount = description.pvpHeroInfo.winsRPvp;
            }
            // Wins are published when there was no earlier description or the rated PvP win count
            // changed. Example: old 5, new 7 publishes 7; old 7, new 7 publishes nothing.
            if (description != null && (ses.playerData.description == null || oldWinsCount != curWinsCount))
            {
                GameCore.getSocialNetworkApi().PublishWins((int)curWinsCount); // Win count updated - publish it
            }


            // Stored even when null, after which the checks above see no earlier description on
            // the next call.
            ses.playerData.description = description;

            ses.addTask(new UpdateHeroDescriptionTask());

            if (premiumLicenseOffer && _PremiumLicenseOffersCount < 1 /* Max number of premium license offers to hero (per session)*/)
            {
                if(!ses.hasTaskOfType<ShowPremiumLicenseOfferTask>())
                {
                    ses.addTask(new ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade.Bronze));
                }
                ++_PremiumLicenseOffersCount;
            }
	    }

        /// <summary>
        /// Either asks the social network for friend data to fill the tutorial friend, or, when the
        /// server already holds it, loads that friend's avatar. _sendTutorialFriendRequest is set
        /// before the asynchronous call, so descriptions arriving while the answer is pending do
        /// not send a second request.
        /// </summary>
        private void _tryGetTutorialBattleFriend(HeroDescription description)
        {
            if(description != null)
            {
                if (description.tutorialFriendData.isNeedInit())
                {
                    if (!_sendTutorialFriendRequest)
                    {
                        SocialNetworkApi api = GameCore.getSocialNetworkApi();
                        if (api != null)
                        {
                            _sendTutorialFriendRequest = true;

                            // Runs when the friend list arrives. An empty or null list still
                            // queues SendTutorialFriendDataTask, with empty strings and sex -1.
                            api.GetUserFriendsData((List<SocialNetworkUserData> list) =>
                            {
                                string first     = string.Empty;
                                string last      = string.Empty; 
                                string url       = string.Empty; 
                                int    sex       = -1; 

                                _log.Warn("tfb: get friends list, count={0}", list == null ? 0 : list.Count);

                                if (list == null || list.Count == 0)
                                {

                                }
                                else
                                {

                                    // Prefers friends who are not app users. If every friend is an
                                    // app user, the pick is drawn from the whole list instead.
                                    List<SocialNetworkUserData> fList = list.FindAll((SocialNetworkUserData d) =>
                                    {
                                        return d.app_user == false;
                                    });


                                    SocialNetworkUserData data = null;
                                    if (fList == null || fList.Count == 0)
                                    {
                                        data = list[SharedTypes.RandomStatic.Next(list.Count)];
                                    }
                                    else
                                    {
                                        data = fList[SharedTypes.RandomStatic.Next(fList.Count)];
                                    }

                                    first = data.first_name;
                                    last = data.last_name;
                                    url = data.photo;
                                    sex = data.sex;
                                }

                                GameCore.getSession().addTask(new SendTutorialFriendDataTask(first, last, url, sex));
                            });
                        }
                    }
                }
                else
                {
                    if (description.tutorialFriendData.isInit)
                    {
                        GameCore.getSession().tryGetAvatarTutorialFriend(description.tutorialFriendData.avatarUrl, description.tutorialFriendData.sex);
                    }
                }
            }
        }

        /// <summary>
        /// Reuses an open private chat with this client id when one exists. Otherwise it asks the
        /// session's chat service. The answer goes to the PrivateChatRequest, which carries this
        /// client.
        /// </summary>
        internal void startChatWithFriend(int clientId)
        {
            //  Проверяем, не соедены ли мы уже с этим чатом.
            if (!_parent.chatClient.activatePrivateChatcIfExist(clientId))
            {
                LogicSession ses = GameCore.getSession();
                if (ses != null && Network.Core.RClasses.REntityBase.isValid(ses.chatService))
                {
                    PrivateChatRequest pChatReq = new PrivateChatRequest(this, clientId);
                    // Nothing is shown here; the chat window opens or the error dialog appears
                    // only once the server answers through onRequestResult.
                    ses.chatService.requestChatWithPlayer(clientId, pChatReq.onRequestResult);
                }
                else
                {
                    _log.Error("Cant create chat.Session is not valid.");
                }
            }
        }


        /// <summary>
        /// A non-zero result is turned into text by PrivateChatRequest.errorCodeToString and shown
        /// in an OK-only error dialog.
        /// </summary>
        internal void onRequestResult(PrivateChatRequest privateChatRequest, byte result)
        {
            //  На стороне сервера запрос об открытии чата выполнен успешно.
            if (result == 0)
            {
                _parent.chatClient.showChat();
            }
            else
            {
                string errorText = PrivateChatRequest.errorCodeToString(result);
                var infoMessageTask = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
                GameCore.getSession().addTask(infoMessageTask);
                infoMessageTask.setTitle("MT_Error");
                infoMessageTask.setText(errorText);
                return;
            }
        }

        /// <summary>
        /// Checks each interface in order and returns at the first null one, so none are stored
        /// unless all five are present.
        /// </summary>
        public void setManagers(RINeighbourManager neighbourManager, RIArmyManager armyManager, RICastleManager castleManager, RICustomSettings settings, RIChatService chatService, string serverVersionHash)
        {
	        if (neighbourManager == null)
	        {
                _log.Error("Can't get NeighbourManager interface");
                return;
	        }

	        if (armyManager == null)
	        {
                _log.Error("Can't get ArmyManager interface");
                return;
	        }

            if (castleManager == null)
            {
                _log.Error("Can't get CastleManager interface");
                return;
            }

            if(settings == null)
            {
                _log.Error("Can't get CustomSettings interface");
                return;
            }

            if (chatService == null)
            {
                _log.Error("Can't get ChatService interface");
                return;
            }

            // Computes the client's version hash before comparing it with the one the server sent.
            Common.VersionChecking.doCheck(Network.Client.ClientNetwork.the.versionCheck);

            // On a mismatch the connection is closed, both hashes are logged, a disconnect message
            // is queued and no managers are installed.
            if (Network.Client.ClientNetwork.the.versionCheck.versionHashCode != serverVersionHash)
            {
                Network.Client.ClientNetwork.the.closeConnection();

                _log.Error("Version check failed, R-objects declarations are not the same on the client and on the server" + Environment.NewLine
                    + "Client version hash: '{0}'" + Environment.NewLine
                    + "Server version hash: '{1}'",
                    Network.Client.ClientNetwork.the.versionCheck.versionHashCode,
                    serverVersionHash);

                GameCore.getSession().addTask(new ShowSimpleMassageBoxTask("MT_DisconnectedWrongVersion", false, true));

                return;
            }

            _log.Debug("Got NeighbourManager and ArmyManager interfaces");

            // Only reached when all interfaces exist and the versions match; the five interfaces
            // are installed together on the session.
            LogicSession ses = GameCore.getSession();
	        ses.setRINeibourManager(neighbourManager);
	        ses.setRIArmyManager(armyManager);
            ses.setRICastleManager(castleManager);
            ses.setRICustomSettings(settings);
            ses.setRIChatService(chatService);
        }

        /// <summary>
        /// Reads ses.playerData.description.level, so a hero description must already have been
        /// set. bInited is set last, after the id is stored and the level published.
        /// </summary>
        public void playerInited(ObjectId playerId)
        {
            LogicSession ses = GameCore.getSession();
            ses.setPlayerId(playerId);
            GameCore.getSocialNetworkApi().PublishLevel((int)ses.playerData.description.level); // Autopost level
            ses.bInited = true;
        }

        public void setCurrentEvents(List<TextEventInfoSimple> currentEvents)
        {
            GameCore.getSession().currentEvents = currentEvents;
        }

        /// <summary>
        /// The battle connector is stored on the battle client before any init-data request,
        /// because _tryGetBattleInitData reads it back from there.
        /// </summary>
        public void onStartBattle(RBattleInstance battle, bool showCountdownTimer)
        {
            _parent.onKeyServerAction();
            _parent.battleClient.setBattleConnector(battle);
    		if(showCountdownTimer && GameCore.getSession().seekingRatedMatchForm != null)
            {
                StartBattleTimerForm.show(null);
            }

            // При старте PvP бой, если вы его начинаете как атакующий, то мы проигрываем специфический звук начала пвп-боя.

            switch (GameCore.getSession().waitBattleState)
            {
                case LogicSession.WaitBattleState.WAIT_PVP_RANKED:
                case LogicSession.WaitBattleState.WAIT_APVP:
                    // For ranked and APVP waits the init-data request is passed as the sound's
                    // callback. When PlaySound returns false, the request is made directly here so
                    // the battle still starts.
                    if(!SoundManager.Singleton.PlaySound("start_rated_battle", this._tryGetBattleInitData))
                    {
                        _tryGetBattleInitData();
                    }
                    break;

                default:
                    _tryGetBattleInitData();
                    break;
            }

        }

        /// <summary>
        /// Asks the stored battle instance for its init data, using the parent's remote battle
        /// client. Status 0 hands the answer to the battle client; any other status is only logged.
        /// </summary>
        private void _tryGetBattleInitData()
        {
            RIBattleClient battleClient = _parent.rBattleClient;
            RBattleInstance battle = _parent.battleClient.battleConnector;

            if (Network.Core.RClasses.REntityBase.isValid(battle))
            {
                battle.getBattleInitData(battleClient, (BattleInitDataAnswer result, int status) =>
                {
                    if (status == 0)
                    {
                        _parent.battleClient.onGetBattleInitData(result);
                    }
                    else
                    {
                        _log.Error("Callback _tryGetBattleInitData called with error status {0}", status);
                    }
                });
            }
            else
            {
                _log.Error("LocationClient._callBattleAddPlayer(): invalid 'RBattleInstance'");
            }
        }

        /// <summary>
        /// Casts the raw code to BattleStartErrorCodes and lets the session handle it.
        /// </summary>
        public void onStartBattleFailed(int errorCode)
        {
            LogicSession lSes = GameCore.getSession();
            lSes.onStartBattleFailed((BattleStartErrorCodes)errorCode);
        }

        public void onFinishBattle(SharedTypes.BattleResult battleResult)
        {
            _log.Debug("onFinishBattle");
        }

        public void upgradeSpellAnswer(int result, uint abilityId, uint level)
        {
            Gui.UpgradeSpellForm.upgradeSpellAnswer(result, abilityId, level);
        }

        public void onBoosterOpened(uint creature_id1, uint count1, uint creature_id2, uint count2, uint creature_id3, uint count3)
        {

        }

        /// <summary>
        /// Records the node id at once as lastNodUid; the move to that node is left to the queued
        /// SetNodeTask.
        /// </summary>
        public void setPlayerNodeId(uint nodeId, bool bForceMovedFromLocked)
        {
            var lSes = GameCore.getSession();
            lSes.lastNodUid = nodeId;
            lSes.addTask(new SetNodeTask(nodeId, bForceMovedFromLocked));
        }

        /// <summary>
        /// The error is only logged, but the session's waiting-for-move state is still cleared so
        /// later moves are not blocked.
        /// </summary>
        public void moveOnGraphError(int moveError)
        {
            ClientMoveOnGraphRequestError err = (ClientMoveOnGraphRequestError)moveError;
            _log.Info("Move on graph error {0}", err);
            GameCore.getSession().dropWaitingForMoveResult();
        }

        /// <summary>
        /// Queues the move animation with its consumed and total time, then clears the waiting
        /// state, as the error path above also does.
        /// </summary>
        public void moveObjectOnGraph(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime, bool isPathRestore)
        {
            GameCore.getSession().addTask(new MoveToNodeTask(startNodeId, destNodeId, consumedMoveTime, totalMoveTime, isPathRestore));
            GameCore.getSession().dropWaitingForMoveResult();
        }

        public void setSpecificStates(List<SharedTypes.ActorLogicState> states)
        {
            LogicSession ses = GameCore.getSession();
            ses.playerData.processActorStates(states);
        }

        public void setHeroNodesVisible(List<UInt32> nodes)
        {
            LogicSession ses = GameCore.getSession();
            ses.playerData.processNodesVisibility(nodes);
        }

        public void setHeroNodesActivity(List<EntityFlags> nodesDisabled, List<UInt32> nodesActive)
        {
            LogicSession ses = GameCore.getSession();
            ses.playerData.processNodesActivity(nodesDisabled, nodesActive);
        }


        /* -- Valor medal on map -- */

        public void initHeroNodesMedal(List<UInt32> nodes, List<CountLimitPair> nodesVictories)
        {
            GameCore.getSession().playerData.initNodeMedals(nodes, nodesVictories);
        }

        public void onSetValorMedal(uint nodeId, bool bSet)
        {
            GameCore.getSession().playerData.setValorMedal(nodeId, bSet);
        }

        public void onSetValorMedalVictoriesCount(CountLimitPair victoriesCount)
        {
            GameCore.getSession().playerData.setValorMedalVictoriesCount(victoriesCount);
        }

        public void onSetValorMedalReward(ValorMedalReward reward, int sessionId)
        {
            // Shown through a queued task with no second argument, passing along the server's
            // session id.
            GameCore.getSession().addTask(new ShowValorMedalTask(reward, null, sessionId));
        }

        /* -- /Valor medal on map -- */


        public void onShowChat(ChatDataDescription chatContent, int chatId)
        {
            GameCore.getSession().addTask(new ShowActorDialogTask(chatContent, chatId));
        }

        /// <summary>
        /// Question boxes map to DialogMode value 1 and the others to 0. With a template, the label
        /// goes through setText; without one, setSimpleText shows it as given.
        /// </summary>
        public void onShowMessageBox(string label, bool isQuestion, bool isUseTemplate, int mbId)
        {
            InfoMessageForm.DialogMode mode = (InfoMessageForm.DialogMode)(isQuestion ? 1 : 0);
            InfoMessageTask messageTask = new InfoMessageTask(mode, InfoMessageForm.BackType.Experience);
            messageTask.setTitle("MT_Info");
            if (isUseTemplate)
            {
                messageTask.setText(label);
            }
            else
            {
                messageTask.setSimpleText(label);
            }
            // Sends 3 plus the pressed button's enum value back with the box id. Example: a button
            // whose value is 1 sends 4.
            messageTask.setButtonsCallback((InfoMessageForm.InfoButton button) =>
            {
                //так оно на клиенте и выглядит
                GameCore.getSession().sendMessage(3 + (int)button, ObjectId.invalidId, string.Empty, mbId);
            });
            GameCore.getSession().addTask(messageTask);
        }

    	public void onExecuteScript(string name, string param)
	    {
	    }

        /// <summary>
        /// Loads active and history quests into player data, then refreshes quest info with false,
        /// as adding a history quest also does.
        /// </summary>
        public void onInitQuestData(QuestsInitData questinitData)
        {
            _log.Debug("Quests data. Active: {0}, History: {1}", questinitData.questsActive.Count, questinitData.questsHistory.Count);
            LogicSession ses = GameCore.getSession();
            ses.playerData.initQuestsData(questinitData);
            ses.updateQuestsInfo(false);
        }

        public void onAddNewQuest(ActiveQuestDescription quest)
        {
            // Shows the map-node tutorial when the new quest's UID, as text, equals tutorial
            // parameter 1 for that part. The quest is then added and the accepted event raised.
            if (quest.UID.ToString() == TutorialManager.Singleton.GetParam(TutorialPart.Map_Node, 1))
            {
                TutorialManager.Singleton.Show(TutorialPart.Map_Node);
            }
            LogicSession ses = GameCore.getSession();
            ses.playerData.addNewQuest(quest);
            ses.updateQuestsInfo(true);
            ses.raiseQuestAcceptedEvent(quest);
        }

        public void onUpdateQuest(ActiveQuestDescription quest)
        {
            LogicSession ses = GameCore.getSession();
            ses.playerData.updateQuest(quest);
            ses.updateQuestsInfo(true);
        }

        public void onUpdateQuestCounter(RemoteQuestsCounterDesc counter)
        {
            _log.Debug("Counter {0}: {1} of {2}", counter.counter.name, counter.counter.value, counter.counter.checkValue);
            LogicSession ses = GameCore.getSession();
            ses.playerData.updateQuestCounter(counter);
            ses.updateQuestsInfo(true);
        }

        public void onAddHistoryQuest(ArchiveQuest history)
        {
            LogicSession ses = GameCore.getSession();
            ses.playerData.addHistoryQuest(history);
            ses.updateQuestsInfo(false);
        }

        /// <summary>
        /// Accepts the friend without changing any state; the remove handler below always returns
        /// false.
        /// </summary>
        public bool onAddInGameFriend(ulong friendHeroId)
        {
            return true;
        }

        public bool onRemoveInGameFriend(ulong friendHeroId)
        {
            return false;
        }


        public void onBattleInviteRequest(ObjectId agressor, int requestId)
        {
            GameCore.getSession().onBattleInviteRequest(agressor, requestId);
        }


        public void onBattleInviteRequestCanceled(ObjectId agressor, int errorCode)
        {
            GameCore.getSession().onBattleInviteRequestCanceled(agressor, (BattleStartErrorCodes)errorCode);
        }

        public void onSetNodeArmies(uint nodeId, List<NodeArmyDescription> activeArmies, List<NodeArmyDescription> dungeonArmies)
        {
            GameCore.getSession().addTask(new SetActiveNodeArmiesTask(nodeId, activeArmies, dungeonArmies));
        }

        public RIChatClient getChatClient()
        {
            return _parent.getRChatClient();
        }

        public void onSetNodeShoplInfo(LocationNodesShopInfo mallInfo)
        {
            GameCore.getSession().addTask(new SetLocationNodeShopsInfoTask(mallInfo));
        }

        public void onSetItemsForCredits(ItemForCreditList2 items, List<CustomLotteryBox> listCustomLotteryBox, LocalizeCustomLotteryBox localizeData)
        {
            GameCore.getSession().addTask(new SetItemsForCreditsTask(items, listCustomLotteryBox, localizeData));
        }

        public void onPurchaseResult(TradeSessionResultData result)
        {
            GameCore.getSession().onPurchaseResult(result);
        }


        /// <summary>
        /// Queues one StoredEventTask per event, in list order. A null container, null list or
        /// empty list queues nothing.
        /// </summary>
        public void onPopStoredEvents(PlayerRuntimeEventsDataList events)
        {
            if (events != null && events.events != null && events.events.Count > 0)
            {
                foreach (PlayerRuntimeEventsData evnt in events.events)
                {
                    GameCore.getSession().addTask(new StoredEventTask(evnt));
                }
            }
        }

        public void serverTimeSync(int serverUnixTime)
        {
            GameCore.getSession().serverTimeSync(serverUnixTime);
        }

        /// <summary>
        /// Compares the old and new member counts before the old description is replaced. The |=
        /// keeps the widget flag set until something else clears it.
        /// </summary>
        public void updateClanDescription(ClanDescription description)
        {
            ClanInfoWidget.bMembersChanged |= ClanDescription.membersCountIsChanged(GameCore.getSession().playerData.clanDescription, description);
            GameCore.getSession().playerData.clanDescription = description;
            ClanInfoForm.onUpdateClanDescription();
        }

        /// <summary>
        /// Both challenges are stored before the widget decides whether the next one has started
        /// and becomes the last.
        /// </summary>
        public void updateClanChallengeInfo(ClanPvPChallenge last, ClanPvPChallenge next)
        {
            ClanChallengeWidget.lastChallenge = last;
            ClanChallengeWidget.nextChallenge = next;
            ClanChallengeWidget.makeNextChallengeLastIfNextStarted();
        }

        public void updatePveChallengeInfo(List<PveChallenge> pveChallenges)
        {
            LogicSession ses = GameCore.getSession();
            ses.setPveChallanges(pveChallenges);
        }

        /// <summary>
        /// The ladder is stored first, even when it is null. A chat message is added only when a
        /// new wave was defeated and the ladder exists.
        /// </summary>
        public void updatePveChallengeLadderInfo(UInt32 pveChallengeId, PveChallengeLadder ladder, bool newWaveDefeaded)
        {
            LogicSession ses = GameCore.getSession();
            ses.addPveChallangeLadder(pveChallengeId, ladder);
            if (newWaveDefeaded && ladder != null)
            {
                // The first top record is treated as the leader. The challenge must already be in
                // ses.pveChallenges from updatePveChallengeInfo, or no message is posted.
                PveChallengeLadderRecord pveChallengeLadderRecord = ladder.top.FirstOrDefault();
                PveChallenge pveChallenge = ses.pveChallenges.FirstOrDefault(c => c._id == pveChallengeId);
                if (pveChallengeLadderRecord != null && pveChallenge != null)
                {
                    // Formats the leader's name, waves defeated and the challenge's level range
                    // into the localized text.
                    string message = Common.TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PVECHALLENGE_LEADER_CHANGED",
                        pveChallengeLadderRecord.heroName, pveChallengeLadderRecord.maxWavesDefeated, pveChallenge.minPlayerLevel, pveChallenge.maxPlayerLevel);

                    ses.eventProcessor.AddChatItem(0, message);
                }
            }
        }

        public void OnSetGiftResult(GiftOperationResult result)
        {
            GameCore.getSession().proceedGiftResult(result);
        }

        public void onSetRatingsManagerData(RatingsManagerData data)
        {
            GameCore.getSession().ratingsManagerData = data;
        }

        /// <summary>
        /// A null list is ignored, leaving the cached invited friends as they were.
        /// </summary>
        public void OnSetInvites(System.Collections.Generic.List<string> invites)
        {
            if (invites != null)
            {
                GameCore.getFriendsBarCache().SetInvitedFriends(invites);
            }
        }

        public void OnSetDungeons(HeroDungeons dungeons)
        {
            GameCore.getSession().playerData.dungeonManager.onSetDungeons(dungeons);
        }

        /// <summary>
        /// Unlike most handlers here, this checks the session for null and silently drops the data
        /// when there is none. The castle handler below does the same.
        /// </summary>
        public void OnSetCollectionInfo(HeroCollection collectionInfo)
        {
            var session = GameCore.getSession();
            if (session != null)
            {
                session.playerData.inventoryHelper.collectionInfo = collectionInfo;
            }
        }

        public void OnSetCastleInfo(HeroCastleData castle)
        {
            var session = GameCore.getSession();
            if (session != null)
            {
                session.playerData.initCastleData(castle);
            }
        }

        /// <summary>
        /// Owning network client; it supplies the chat and battle clients and the key-action
        /// notification.
        /// </summary>
        private NetworkClient _parent;
        /// <summary>
        /// Set once the tutorial-friend request is sent and never cleared here, so each client
        /// sends at most one such request.
        /// </summary>
        private bool _sendTutorialFriendRequest;
    }
}
