/*
 * Acts as the sending side of a remote ILocationClient: each public method packs its arguments
 * into a dictionary keyed by byte and hands it, with a fixed short method id, to the base class's
 * rCall. Every call first checks isDestroyed, and once the object is destroyed it only logs an
 * error and sends nothing. Two methods, getChatClient and getExtraConnectionParameters, use
 * rCallWithRet with a typed callback instead. Their replies come back through processResponse,
 * which matches the same ids 13 and 42, converts the returned value and invokes the callback.
 * commit forwards the bytes of a reused writer through the private _commitChanges under id 225, a
 * second private method sends raw bytes under id 226, and remoteEntityFactoryFunc builds new
 * proxies from a network and integer parameters.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using AI;
using ZENRAVIA.Server.Battle;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// Represent remote client of ILocationClient interface
    /// </summary>
    public sealed class RILocationClient : REntityBase
    {
        /// <summary>
        /// One logger is shared by all instances. ErrorA records calls on a destroyed proxy and bad
        /// responses, while every Debug call sits behind an IsDebugEnabled check, so those message
        /// strings are not built when debug logging is off.
        /// </summary>
        private static readonly Logger _log = Logger.get(typeof(RILocationClient));

        public const string MD5 = "f17686ae1170f7703cf6560ee5c1ebaa";
        /// <summary>
        /// Returns the MD5 constant, so code holding only an REntityBase instance sees the same
        /// string as code reading the constant through the type.
        /// </summary>
        public override string md5
        {
            get { return MD5; }
        }

        public const int _typeId = 1258931760;
        /// <summary>
        /// Returns the _typeId constant, so the base class and callers of the static field read one
        /// identical value.
        /// </summary>
        public override int typeId
        {
            get { return _typeId; }
        }

        /// <summary>
        /// Callback proxy of result for getExtraConnectionParameters
        /// </summary>
        /// <param name="result">Returned value</param>
        /// <param name="status">Execution status</param>
        public delegate void getExtraConnectionParametersCallbackFunc(SharedTypes.ExtraConnectionParams result, int status);

        /// <summary>
        /// Callback proxy of result for getChatClient
        /// </summary>
        /// <param name="result">Returned value</param>
        /// <param name="status">Execution status</param>
        public delegate void getChatClientCallbackFunc(RIChatClient result, int status);

        /// <summary>
        /// Runs when the garbage collector finalizes the proxy, so _destroy may run on the
        /// finalizer thread rather than on the thread that used the object.
        /// </summary>
        ~RILocationClient()
        {
            // Substitude to _destroy
            _destroy();
        }

        /// <summary>
        /// Passes network and pars straight to REntityBase; this class reads neither directly, and
        /// remoteEntityFactoryFunc calls it with the same pair.
        /// </summary>
        public RILocationClient(NetworkBase network, int[] pars) : base(network, pars) {}

        /// <summary>
        /// Created lazily on the first commit and kept for later ones, so repeated commits reuse
        /// one writer instead of allocating a new one each time.
        /// </summary>
        private ManagedWriter _tinyWriter;

        /// <summary>
        /// Ignores both arguments and always reports success; only the one-argument overload
        /// further down sends bytes anywhere.
        /// </summary>
        private bool _applyChanges(NetworkBase network, byte[] data)
        {
            bool temp = true;
            // No changes for remote object
            return temp;
        }

        /// <summary>
        /// Sends the writer's bytes to the server through _commitChanges under id 225. Nothing is
        /// written into the writer between Clear and GetByteData, so the payload is whatever a
        /// fresh or cleared writer yields.
        /// </summary>
        public void commit()
        {
            // Same guard as in every method here: a destroyed proxy logs an error with its
            // ToString text and returns, so no writer is created and nothing is sent.
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            if (_tinyWriter == null)
            {
                _tinyWriter = new ManagedWriter();
            }
            else
            {
                // Clearing on reuse keeps bytes from an earlier commit out of this one.
                _tinyWriter.Clear();
            }
            _commitChanges(_tinyWriter.GetByteData());
        }

        public void onSetValorMedal(uint nodeId, bool bSet)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            // Dictionary keys are the parameter positions 0, 1, and so on, and the capacity equals
            // the parameter count, so the dictionary never has to grow.
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // uint is cast to int in the default unchecked context, so node ids above int.MaxValue
            // keep their bits but arrive negative; for example 3000000000 becomes -1294967296.
            _pars.Add( (byte)0, (int)nodeId ) ;
            _pars.Add( (byte)1, bSet ) ;
            // Id 0 selects this method. The interface methods in this class use ids 0 to 47, and
            // of these only 13 and 42 expect a reply in processResponse.
            rCall((short)0, _pars);
        }

        public void initHeroNodesMedal(List<uint> nodes, List<CountLimitPair> nodesVictories)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // Lists go through ListSerializer.toArray, struct-like values through
            // StructSerializer.toArray by ref, and remote objects through RObjSerializer.toArray,
            // while ints, bools, doubles and strings are stored unchanged.
            _pars.Add( (byte)0, ListSerializer.toArray( nodes ) ) ;
            _pars.Add( (byte)1, ListSerializer.toArray( nodesVictories ) ) ;
            rCall((short)1, _pars);
        }

        public void onAddHistoryQuest(ArchiveQuest history)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref history) ) ;
            rCall((short)2, _pars);
        }

        public void setManagers(RINeighbourManager neighbourManager, RIArmyManager armyManager, RICastleManager castleManager, RICustomSettings settings, RIChatService chatService, string serverVersionHash)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(6);
            // The five remote managers are serialized one by one in parameter order as keys 0 to
            // 4, and the version hash string follows unchanged as key 5.
            _pars.Add( (byte)0, RObjSerializer.toArray( neighbourManager ) ) ;
            _pars.Add( (byte)1, RObjSerializer.toArray( armyManager ) ) ;
            _pars.Add( (byte)2, RObjSerializer.toArray( castleManager ) ) ;
            _pars.Add( (byte)3, RObjSerializer.toArray( settings ) ) ;
            _pars.Add( (byte)4, RObjSerializer.toArray( chatService ) ) ;
            _pars.Add( (byte)5, serverVersionHash ) ;
            rCall((short)3, _pars);
        }

        public void onStartBattle(RBattleInstance battle, bool showCountdownTimer)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // The battle goes out as a serialized remote object and the countdown flag as a plain
            // bool, in keys 0 and 1.
            _pars.Add( (byte)0, RObjSerializer.toArray( battle ) ) ;
            _pars.Add( (byte)1, showCountdownTimer ) ;
            rCall((short)4, _pars);
        }

        public void onShowMessageBox(string label, bool isQuestion, bool isUseTemplate, int mbId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(4);
            _pars.Add( (byte)0, label ) ;
            _pars.Add( (byte)1, isQuestion ) ;
            _pars.Add( (byte)2, isUseTemplate ) ;
            _pars.Add( (byte)3, mbId ) ;
            rCall((short)5, _pars);
        }

        public void onSetItemsForCredits(ItemForCreditList2 malls, List<CustomLotteryBox> listCustomLotteryBox, LocalizeCustomLotteryBox localizeData)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(3);
            // Two structs and one list share this call; each is serialized separately into its own
            // key, so the receiver gets three independent payloads.
            _pars.Add( (byte)0, StructSerializer.toArray(ref malls) ) ;
            _pars.Add( (byte)1, ListSerializer.toArray( listCustomLotteryBox ) ) ;
            _pars.Add( (byte)2, StructSerializer.toArray(ref localizeData) ) ;
            rCall((short)6, _pars);
        }

        public void onBattleInviteRequestCanceled(ObjectId agressor, int errorCode)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // The double cast keeps the 64-bit pattern of value as a long; for example
            // ulong.MaxValue is sent as -1. The same conversion is used for every ObjectId in this
            // class.
            _pars.Add( (byte)0, (long)(ulong)agressor. value ) ;
            _pars.Add( (byte)1, errorCode ) ;
            rCall((short)7, _pars);
        }

        public void serverTimeSync(int serverUnixTime)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            // The time value is stored as received, with no conversion or range check.
            _pars.Add( (byte)0, serverUnixTime ) ;
            rCall((short)8, _pars);
        }

        public void OnSetDungeons(HeroDungeons dungeons)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref dungeons) ) ;
            rCall((short)9, _pars);
        }

        /// <summary>
        /// Executes move object by graph on client: start movement
        /// </summary>
        public void moveObjectOnGraph(uint startNodeId, uint destNodeId, double consumedMoveTime, double totalMoveTime, bool isPathRestore)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(5);
            // Both node ids are narrowed from uint to int as elsewhere, while the two move-time
            // doubles and the restore flag pass through unchanged.
            _pars.Add( (byte)0, (int)startNodeId ) ;
            _pars.Add( (byte)1, (int)destNodeId ) ;
            _pars.Add( (byte)2, consumedMoveTime ) ;
            _pars.Add( (byte)3, totalMoveTime ) ;
            _pars.Add( (byte)4, isPathRestore ) ;
            rCall((short)10, _pars);
        }

        public void onSetRatingsManagerData(RatingsManagerData data)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref data) ) ;
            rCall((short)11, _pars);
        }

        public void onShowChat(ChatDataDescription chatContent, int chatId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            _pars.Add( (byte)0, StructSerializer.toArray(ref chatContent) ) ;
            _pars.Add( (byte)1, chatId ) ;
            rCall((short)12, _pars);
        }

        public void getChatClient(getChatClientCallbackFunc callback)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            // No arguments are sent: the shared empty parameter dictionary goes out together with
            // this proxy and the callback, and the result arrives later through processResponse
            // case 13, not as a return value. If the proxy is already destroyed, the request is
            // never sent, so the callback never runs.
            rCallWithRet((short)13, RMethodParams.DictionaryEmpty, this, callback);
        }

        public void onBoosterOpened(uint creature_id1, uint count1, uint creature_id2, uint count2, uint creature_id3, uint count3)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(6);
            // Three id/count pairs fill keys 0 to 5 in alternating order, and all six values are
            // narrowed from uint to int.
            _pars.Add( (byte)0, (int)creature_id1 ) ;
            _pars.Add( (byte)1, (int)count1 ) ;
            _pars.Add( (byte)2, (int)creature_id2 ) ;
            _pars.Add( (byte)3, (int)count2 ) ;
            _pars.Add( (byte)4, (int)creature_id3 ) ;
            _pars.Add( (byte)5, (int)count3 ) ;
            rCall((short)14, _pars);
        }

        public void onExecuteScript(string name, string param)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // Neither string is checked for null before it is stored.
            _pars.Add( (byte)0, name ) ;
            _pars.Add( (byte)1, param ) ;
            rCall((short)15, _pars);
        }

        public void moveOnGraphError(int moveError)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, moveError ) ;
            rCall((short)16, _pars);
        }

        public void OnSetCastleInfo(HeroCastleData castle)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref castle) ) ;
            rCall((short)17, _pars);
        }

        public void setSpecificStates(List<ActorLogicState> states)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, ListSerializer.toArray( states ) ) ;
            rCall((short)18, _pars);
        }

        public void setCurrentEvents(List<TextEventInfoSimple> currentEvents)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, ListSerializer.toArray( currentEvents ) ) ;
            rCall((short)19, _pars);
        }

        public void setHeroNodesVisible(List<uint> nodes)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, ListSerializer.toArray( nodes ) ) ;
            rCall((short)20, _pars);
        }

        public void OnSetCollectionInfo(HeroCollection collectionInfo)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref collectionInfo) ) ;
            rCall((short)21, _pars);
        }

        public void onAddNewQuest(ActiveQuestDescription quest)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref quest) ) ;
            rCall((short)22, _pars);
        }

        public void updateClanChallengeInfo(ClanPvPChallenge last, ClanPvPChallenge next)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            _pars.Add( (byte)0, StructSerializer.toArray(ref last) ) ;
            _pars.Add( (byte)1, StructSerializer.toArray(ref next) ) ;
            rCall((short)23, _pars);
        }

        /// <summary>
        /// Commands client side to send connection complite (all scene loaded) requset notification
        /// </summary>
        public void playerInited(ObjectId playerId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            // Sends the player id as a 64-bit long using the same double cast as the battle invite
            // methods.
            _pars.Add( (byte)0, (long)(ulong)playerId. value ) ;
            rCall((short)24, _pars);
        }

        public void setHeroDescription(HeroDescription description)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref description) ) ;
            rCall((short)25, _pars);
        }

        /// <summary>
        /// Notifies all clients with events list
        /// </summary>
        public void onPopStoredEvents(PlayerRuntimeEventsDataList events)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref events) ) ;
            rCall((short)26, _pars);
        }

        public void onSetValorMedalVictoriesCount(CountLimitPair victoriesCount)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref victoriesCount) ) ;
            rCall((short)27, _pars);
        }

        public void updatePveChallengeInfo(List<PveChallenge> pveChallenges)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, ListSerializer.toArray( pveChallenges ) ) ;
            rCall((short)28, _pars);
        }

        public void setPlayerNodeId(uint nodeId, bool bForceMovedFromLocked)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            _pars.Add( (byte)0, (int)nodeId ) ;
            _pars.Add( (byte)1, bForceMovedFromLocked ) ;
            rCall((short)29, _pars);
        }

        public void onSetNodeShoplInfo(LocationNodesShopInfo mallInfo)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref mallInfo) ) ;
            rCall((short)30, _pars);
        }

        public void onInitQuestData(QuestsInitData questinitData)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref questinitData) ) ;
            rCall((short)31, _pars);
        }

        public void onFinishBattle(BattleResult battleResult)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref battleResult) ) ;
            rCall((short)32, _pars);
        }

        public void onUpdateQuestCounter(RemoteQuestsCounterDesc counter)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref counter) ) ;
            rCall((short)33, _pars);
        }

        public void onSetNodeArmies(uint nodeId, List<NodeArmyDescription> activeArmies, List<NodeArmyDescription> dungeonArmies)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(3);
            // The node id is key 0, and the active and dungeon army lists follow as separate
            // serialized payloads in keys 1 and 2, in parameter order.
            _pars.Add( (byte)0, (int)nodeId ) ;
            _pars.Add( (byte)1, ListSerializer.toArray( activeArmies ) ) ;
            _pars.Add( (byte)2, ListSerializer.toArray( dungeonArmies ) ) ;
            rCall((short)34, _pars);
        }

        public void onSetValorMedalReward(ValorMedalReward reward, int sessionId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            _pars.Add( (byte)0, StructSerializer.toArray(ref reward) ) ;
            _pars.Add( (byte)1, sessionId ) ;
            rCall((short)35, _pars);
        }

        public void onUpdateQuest(ActiveQuestDescription quest)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref quest) ) ;
            rCall((short)36, _pars);
        }

        public void enterToLocation(RAILocation location, int locationId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            _pars.Add( (byte)0, RObjSerializer.toArray( location ) ) ;
            _pars.Add( (byte)1, locationId ) ;
            rCall((short)37, _pars);
        }

        public void setHeroNodesActivity(List<EntityFlags> nodesDisabled, List<uint> nodesActive)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // The two lists have different element types: disabled nodes carry EntityFlags, while
            // active nodes are plain uint ids.
            _pars.Add( (byte)0, ListSerializer.toArray( nodesDisabled ) ) ;
            _pars.Add( (byte)1, ListSerializer.toArray( nodesActive ) ) ;
            rCall((short)38, _pars);
        }

        public void OnSetGiftResult(GiftOperationResult result)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref result) ) ;
            rCall((short)39, _pars);
        }

        public void onBattleInviteRequest(ObjectId agressor, int requestId)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(2);
            // The aggressor id is converted like every ObjectId here, and requestId is stored as
            // the int it already is.
            _pars.Add( (byte)0, (long)(ulong)agressor. value ) ;
            _pars.Add( (byte)1, requestId ) ;
            rCall((short)40, _pars);
        }

        public void onStartBattleFailed(int errorCode)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, errorCode ) ;
            rCall((short)41, _pars);
        }

        public void getExtraConnectionParameters(getExtraConnectionParametersCallbackFunc callback)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            // The reply is handled by processResponse case 42, which accepts only a byte array and
            // deserializes it into ExtraConnectionParams before calling back.
            rCallWithRet((short)42, RMethodParams.DictionaryEmpty, this, callback);
        }

        public void OnSetInvites(List<string> invites)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, ListSerializer.toArray( invites ) ) ;
            rCall((short)43, _pars);
        }

        public void updateClanDescription(ClanDescription description)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref description) ) ;
            rCall((short)44, _pars);
        }

        public void onPurchaseResult(TradeSessionResultData result)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, StructSerializer.toArray(ref result) ) ;
            rCall((short)45, _pars);
        }

        public void upgradeSpellAnswer(int result, uint abilityId, uint level)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(3);
            // result is already an int and goes as is; abilityId and level are narrowed from uint.
            _pars.Add( (byte)0, result ) ;
            _pars.Add( (byte)1, (int)abilityId ) ;
            _pars.Add( (byte)2, (int)level ) ;
            rCall((short)46, _pars);
        }

        public void updatePveChallengeLadderInfo(uint pveChallengeId, PveChallengeLadder ladder, bool newWaveDefeaded)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(3);
            // The challenge id is narrowed, the ladder struct is serialized and the defeat flag is
            // stored as a bool, in keys 0 to 2.
            _pars.Add( (byte)0, (int)pveChallengeId ) ;
            _pars.Add( (byte)1, StructSerializer.toArray(ref ladder) ) ;
            _pars.Add( (byte)2, newWaveDefeaded ) ;
            rCall((short)47, _pars);
        }

        /// <summary>
        /// Applies changes to object fields
        /// </summary>
        private void _applyChanges(byte[] data)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            // The raw bytes are stored as the single parameter with no further serialization,
            // under id 226, which lies outside the 0 to 47 range of the interface methods.
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, data ) ;
            rCall((short)226, _pars);
        }

        /// <summary>
        /// Commit changes on serverside
        /// </summary>
        private void _commitChanges(byte[] data)
        {
            if (isDestroyed)
            {
                _log.ErrorA("Object '" + this + "' has been destroyed already");
                return;
            }
            // Called here only by commit, which passes the reused writer's bytes. Id 225 keeps
            // this call apart from the interface ids.
            Dictionary<byte, object> _pars = new Dictionary<byte, object>(1);
            _pars.Add( (byte)0, data ) ;
            rCall((short)225, _pars);
        }

        /// <summary>
        /// Dispatches on methodId, whose only handled values, 13 and 42, match the ids that
        /// getChatClient and getExtraConnectionParameters pass to rCallWithRet. It casts callback
        /// to that method's delegate type, converts retValue, and passes status 0 on success.
        /// </summary>
        public override void processResponse(Node responsedNode, short methodId, object retValue, object callback)
        {
            // A destroyed proxy drops the reply, logging only at debug level, so the callback is
            // never run and no bad response is reported.
            if (isDestroyed)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("Object '" + this + "' has been destroyed already");
                }
                return;
            }
            switch(methodId)
            {
                case 13: 
                    // The cast throws if callback is not a getChatClientCallbackFunc, so id 13
                    // must always be paired with that delegate type.
                    getChatClientCallbackFunc temp_13 = (getChatClientCallbackFunc) callback;
                    // Target is the object the delegate is bound to. For a static method it is
                    // null, so the as-cast gives null and the callback runs.
                    IMayCancelCallback _noCallback_13 = temp_13.Target as IMayCancelCallback;
                    // When the target reports isCancelCallback, the reply is discarded without an
                    // error and without calling onBadRCallProcessResponse.
                    if (_noCallback_13 != null && _noCallback_13.isCancelCallback)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", temp_13.Target, temp_13.Method, methodId, ObjToLogText.Get(retValue));
                        }
                    }
                    else
                    {
                        bool __convertOk_13 = true;
                        RIChatClient _out_result_13 = null;
                        // Any non-null retValue passes, because is object is true for every
                        // non-null value, so only null takes the failure branch.
                        if (retValue != null && retValue is object)
                        { 
                            // network.createREntity builds an entity from the returned value, and
                            // the result is cast to RIChatClient.
                            _out_result_13 = (RIChatClient)network.createREntity(retValue); 
                        }
                        else
                        {
                            __convertOk_13 = false;
                        }
                        if (__convertOk_13)
                        {
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'", temp_13.GetType().FullName, _out_result_13);
                            }
                            // Status is always 0 on this path, because failures never reach the
                            // callback.
                            temp_13.Invoke(_out_result_13, 0);
                        }
                        else
                        {
                            _log.ErrorA("Calling ILocationClient.getChatClient. Unexpected type of data in processResponce");
                            // Bad data is reported to the network for the responding node, and the
                            // method returns at once without calling the callback; a null
                            // retValue, for example, ends here.
                            network.onBadRCallProcessResponse(responsedNode); return;
                        }
                    }
                    break;
                case 42: 
                    getExtraConnectionParametersCallbackFunc temp_42 = (getExtraConnectionParametersCallbackFunc) callback;
                    IMayCancelCallback _noCallback_42 = temp_42.Target as IMayCancelCallback;
                    if (_noCallback_42 != null && _noCallback_42.isCancelCallback)
                    {
                        if (_log.IsDebugEnabled)
                        {
                            _log.Debug("Callback (Target='{0}', Method='{1}') of methodId={2} with retValue='{3}' were skipped because IMayCancelCallback had returned true", temp_42.Target, temp_42.Method, methodId, ObjToLogText.Get(retValue));
                        }
                    }
                    else
                    {
                        bool __convertOk_42 = true;
                        SharedTypes.ExtraConnectionParams _out_result_42 = null;
                        // Only a non-null byte array is accepted; an int reply such as 5 sets
                        // __convertOk_42 to false and goes to the error branch.
                        if (retValue != null && retValue is byte[])
                        { 
                            // fromArray sets __convertOk_42 through its out parameter, so a byte
                            // array that fails to deserialize also ends in the error branch.
                            _out_result_42 = StructDeserializer.fromArray<SharedTypes.ExtraConnectionParams>(network, (byte[])retValue, out __convertOk_42);
                        }
                        else
                        {
                            __convertOk_42 = false;
                        }
                        if (__convertOk_42)
                        {
                            if (_log.IsDebugEnabled)
                            {
                                _log.Debug("Invoking callback of type '{0}', value='{1}'", temp_42.GetType().FullName, _out_result_42);
                            }
                            temp_42.Invoke(_out_result_42, 0);
                        }
                        else
                        {
                            _log.ErrorA("Calling ILocationClient.getExtraConnectionParameters. Unexpected type of data in processResponce");
                            network.onBadRCallProcessResponse(responsedNode); return;
                        }
                    }
                    break;
                default:
                    // Any id other than 13 or 42, including the ids of the one-way methods, is
                    // logged and reported to the network as a bad response.
                    _log.ErrorA("Bad methodId={0} in processResponce", methodId);
                    network.onBadRCallProcessResponse(responsedNode);
                    break;
            }
        }

        /// <summary>
        /// Factory rEntityBase conataining entry point
        /// </summary>
        public static REntityBase remoteEntityFactoryFunc(NetworkBase network, int[] pars)
        {
            // Matches the constructor's network and pars shape and returns the new proxy typed as
            // REntityBase.
            RILocationClient temp = new RILocationClient(network, pars);
            return temp;
        }
    }
}
