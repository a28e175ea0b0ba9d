/*
 * Declares the remote interface of a location client, marked with RemoteClass and with
 * RemoteMethod on each method. Its calls deliver location managers, hero and node state, movement,
 * battles, quests, chat, shop, gifts, ratings, dungeons, castle and clan data. Only
 * getExtraConnectionParameters and getChatClient return values; every other method is void.
 */
using Network.Core;
using Network.Core.RClasses;
using System.Collections.Generic;
using ZENRAVIA.Server.Battle;
using SharedTypes;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;
using static Loot.ItemDecl;
using Protocol;
using AI;

namespace ZENRAVIAClient.UnityClient
{
    [RemoteClass]
    [LCallsProfiler(false)]
    public interface ILocationClient
    {
        [RemoteMethod]
        ExtraConnectionParams getExtraConnectionParameters();

        [RemoteMethod]
        void enterToLocation(RAILocation location, int locationId);

        /// <summary>
        /// Hands over the neighbour, army and castle managers, custom settings, the chat service
        /// and a server version hash in a single call.
        /// </summary>
        [RemoteMethod]
        void setManagers(RINeighbourManager neighbourManager, RIArmyManager armyManager, RICastleManager castleManager, RICustomSettings settings, ZENRAVIA.Server.Location.RIChatService chatService, string serverVersionHash);

        [RemoteMethod]
        void setHeroDescription(HeroDescription description);

        [RemoteMethod]
        void playerInited(ObjectId playerId);

        [RemoteMethod]
        void setCurrentEvents(List<TextEventInfoSimple> currentEvents);

        [RemoteMethod]
        void setSpecificStates(List<ActorLogicState> states);

        [RemoteMethod]
        void setHeroNodesVisible(List<uint> nodes);

        /// <summary>
        /// Takes two lists: nodes given as EntityFlags entries and nodes given as uint ids.
        /// </summary>
        [RemoteMethod]
        void setHeroNodesActivity(List<EntityFlags> nodesDisabled, List<uint> nodesActive);

        [RemoteMethod]
        void initHeroNodesMedal(List<uint> nodes, List<CountLimitPair> nodesVictories);

        [RemoteMethod]
        void onSetValorMedal(uint nodeId, bool bSet);

        /// <summary>
        /// Carries a session id beside the reward, unlike onSetValorMedal, which takes a node id
        /// and an on/off flag.
        /// </summary>
        [RemoteMethod]
        void onSetValorMedalReward(ValorMedalReward reward, int sessionId);

        [RemoteMethod]
        void onSetValorMedalVictoriesCount(CountLimitPair victoriesCount);

        [RemoteMethod]
        void setPlayerNodeId(uint nodeId, bool bForceMovedFromLocked);

        [RemoteMethod]
        void moveOnGraphError(int moveError);

        /// <summary>
        /// Times arrive as doubles; the part still to travel is totalMoveTime minus
        /// consumedMoveTime, so 5.0 and 2.0 leave 3.0.
        /// </summary>
        [RemoteMethod]
        void moveObjectOnGraph(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime, bool isPathRestore);

        [RemoteMethod]
        void onStartBattle(RBattleInstance battle, bool showCountdownTimer);

        /// <summary>
        /// The failure counterpart of onStartBattle carries only an int errorCode.
        /// </summary>
        [RemoteMethod]
        void onStartBattleFailed(int errorCode);

        [RemoteMethod]
        void onFinishBattle(BattleResult battleResult);

        [RemoteMethod]
        void onShowChat(ChatDataDescription chatContent, int chatId);

        [RemoteMethod]
        void onShowMessageBox(string label, bool isQuestion, bool isUseTemplate, int mbId);

        [RemoteMethod]
        void onExecuteScript(string name, string param);

        [RemoteMethod]
        void onInitQuestData(QuestsInitData questinitData);

        [RemoteMethod]
        void onAddNewQuest(ActiveQuestDescription quest);
    
        [RemoteMethod]
        void onUpdateQuest(ActiveQuestDescription quest);

        [RemoteMethod]
        void onUpdateQuestCounter(RemoteQuestsCounterDesc counter);

        [RemoteMethod]
        void onAddHistoryQuest(ArchiveQuest history);

        /// <summary>
        /// The aggressor ObjectId appears in both the request and its cancellation, while requestId
        /// comes only with the request.
        /// </summary>
        [RemoteMethod]
        void onBattleInviteRequest(ObjectId agressor, int requestId);

        [RemoteMethod]
        void onBattleInviteRequestCanceled(ObjectId agressor, int errorCode);

		/// <summary>
		/// A node's active and dungeon armies arrive together as two lists in one call.
		/// </summary>
		[RemoteMethod]
		void onSetNodeArmies(uint nodeId, List<NodeArmyDescription> activeArmies, List<NodeArmyDescription> dungeonArmies);

        [RemoteMethod]
        RIChatClient getChatClient();

        [RemoteMethod]
        void onSetNodeShoplInfo(LocationNodesShopInfo mallInfo);

        [RemoteMethod]
        void onPurchaseResult(TradeSessionResultData result);

        /// <summary>
        /// Delivers credit shop items, custom lottery boxes and their localization data in one
        /// call.
        /// </summary>
        [RemoteMethod]
        void onSetItemsForCredits(ItemForCreditList2 malls, List<CustomLotteryBox> listCustomLotteryBox, LocalizeCustomLotteryBox localizeData);

        [RemoteMethod]
	    void onPopStoredEvents(PlayerRuntimeEventsDataList events);

        [RemoteMethod]
        void upgradeSpellAnswer(int result, uint abilityId, uint level);

        /// <summary>
        /// Three id and count pairs arrive as six separate uint parameters.
        /// </summary>
        [RemoteMethod]
        void onBoosterOpened(uint creature_id1, uint count1, uint creature_id2, uint count2, uint creature_id3, uint count3);

        /// <summary>
        /// The server time comes as a 32-bit int.
        /// </summary>
        [RemoteMethod]
        void serverTimeSync(int serverUnixTime);

        [RemoteMethod]
        void OnSetGiftResult(GiftOperationResult result);

        [RemoteMethod]
        void onSetRatingsManagerData(RatingsManagerData data);

        [RemoteMethod]
        void OnSetInvites(List<string> invites);

        [RemoteMethod]
        void OnSetDungeons(HeroDungeons dungeons);

		[RemoteMethod]
		void OnSetCollectionInfo(HeroCollection collectionInfo);

		[RemoteMethod]
		void OnSetCastleInfo(HeroCastleData castle);

        [RemoteMethod]
        void updateClanDescription(ClanDescription description);

        /// <summary>
        /// Takes both the last and the next clan challenge in one call.
        /// </summary>
        [RemoteMethod]
        void updateClanChallengeInfo(ClanPvPChallenge last, ClanPvPChallenge next);

        [RemoteMethod]
        void updatePveChallengeInfo(List<PveChallenge> pveChallenges);

        /// <summary>
        /// Identifies the challenge by its uint id, alongside its ladder and a flag for a newly
        /// defeated wave.
        /// </summary>
        [RemoteMethod]
        void updatePveChallengeLadderInfo(uint pveChallengeId, PveChallengeLadder ladder, bool newWaveDefeaded);

    }
}
