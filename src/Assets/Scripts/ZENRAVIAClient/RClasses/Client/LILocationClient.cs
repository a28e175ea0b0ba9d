/*
 * Unpacks each incoming call on the location interface into a typed call on the wrapped
 * ILocationClient. The network layer hands _call a method id and a dictionary of parameters keyed
 * by their position (0, 1, 2 ...). Each case reads those positions with the base class helpers
 * (_param for plain values, _list and _structList for lists, _struct for one struct, _robj for
 * remote objects), converts them to the target's parameter types and makes the call. Only methods
 * 13 and 42 produce a reply, which is serialized into result; every other case leaves result null.
 */
using System;
using System.Collections.Generic;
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
    /// Local dispatcher of ILocationClient: turns the RCALLs that a server makes through RILocationClient
    /// (same method ids, parameters decoded as RILocationClient encodes them) into the calls of the LocationClient
    /// </summary>
    public sealed class LILocationClient : LEntityBase
    {
        /// <summary>
        /// Receives every decoded call; it is set once in the constructor and never replaced.
        /// </summary>
        private readonly ILocationClient _target;

        /// <summary>
        /// The base class gets the target and the interface type ILocationClient; the field keeps
        /// the target typed, so each case can call its methods directly without a cast.
        /// </summary>
        public LILocationClient(ILocationClient target)
            : base(target, typeof(ILocationClient))
        {
            _target = target;
        }

        /// <summary>
        /// Both the type id and md5 are read from the RILocationClient proxy, so this dispatcher
        /// reports exactly the values of the proxy whose calls it decodes, and a change to those
        /// constants needs no edit here.
        /// </summary>
        public override int typeId
        {
            get { return RILocationClient._typeId; }
        }

        public override string md5
        {
            get { return RILocationClient.MD5; }
        }

        /// <summary>
        /// Returns true when methodId has a case here, after the target's method has run.
        /// Parameters are looked up by position, so the index passed to each helper must match the
        /// order in which the sender writes them.
        /// </summary>
        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            // Set before the switch because result is an out parameter that every path, including
            // the default, must assign; calls without a reply leave it null.
            result = null;
            switch (methodId)
            {
                // uint parameters travel as int and are cast back; in the default unchecked
                // context the cast keeps all 32 bits, so an int of -1 arrives as 4294967295.
                case 0:
                    _target.onSetValorMedal((uint)_param<int>(pars, 0), _param<bool>(pars, 1));
                    return true;
                case 1:
                    _target.initHeroNodesMedal(
                        _list<uint>(pars, 0, ListDeserializer.fromArray_UInt32),
                        _structList<CountLimitPair>(pars, 1));
                    return true;
                case 2:
                    _target.onAddHistoryQuest(_struct<ArchiveQuest>(pars, 0));
                    return true;
                // Six parameters at positions 0 to 5: five remote object references decoded by
                // _robj, then a string.
                case 3:
                    _target.setManagers(
                        _robj<RINeighbourManager>(pars, 0),
                        _robj<RIArmyManager>(pars, 1),
                        _robj<RICastleManager>(pars, 2),
                        _robj<RICustomSettings>(pars, 3),
                        _robj<RIChatService>(pars, 4),
                        _param<string>(pars, 5));
                    return true;
                case 4:
                    _target.onStartBattle(_robj<RBattleInstance>(pars, 0), _param<bool>(pars, 1));
                    return true;
                case 5:
                    _target.onShowMessageBox(
                        _param<string>(pars, 0),
                        _param<bool>(pars, 1),
                        _param<bool>(pars, 2),
                        _param<int>(pars, 3));
                    return true;
                case 6:
                    _target.onSetItemsForCredits(
                        _struct<ItemForCreditList2>(pars, 0),
                        _structList<CustomLotteryBox>(pars, 1),
                        _struct<LocalizeCustomLotteryBox>(pars, 2));
                    return true;
                case 7:
                    // An ObjectId travels as a long and the cast to ulong keeps its bits: a long
                    // of -1 becomes ulong.MaxValue, which equals ObjectId.invalidId, and an id
                    // with MOB_ID_FLAG set is sent as a negative long.
                    _target.onBattleInviteRequestCanceled(new ObjectId((ulong)_param<long>(pars, 0)), _param<int>(pars, 1));
                    return true;
                case 8:
                    _target.serverTimeSync(_param<int>(pars, 0));
                    return true;
                case 9:
                    _target.OnSetDungeons(_struct<HeroDungeons>(pars, 0));
                    return true;
                case 10:
                    // Two uint values, then two doubles and a bool, read from positions 0 to 4 in
                    // that order.
                    _target.moveObjectOnGraph(
                        (uint)_param<int>(pars, 0),
                        (uint)_param<int>(pars, 1),
                        _param<double>(pars, 2),
                        _param<double>(pars, 3),
                        _param<bool>(pars, 4));
                    return true;
                case 11:
                    _target.onSetRatingsManagerData(_struct<RatingsManagerData>(pars, 0));
                    return true;
                case 12:
                    _target.onShowChat(_struct<ChatDataDescription>(pars, 0), _param<int>(pars, 1));
                    return true;
                case 13:
                {
                    // One of the two cases with a reply: the returned chat client object is
                    // serialized by RObjSerializer.toArray into result.
                    RIChatClient ret = _target.getChatClient();
                    result = RObjSerializer.toArray(ret);
                    return true;
                }
                case 14:
                    _target.onBoosterOpened(
                        (uint)_param<int>(pars, 0),
                        (uint)_param<int>(pars, 1),
                        (uint)_param<int>(pars, 2),
                        (uint)_param<int>(pars, 3),
                        (uint)_param<int>(pars, 4),
                        (uint)_param<int>(pars, 5));
                    return true;
                case 15:
                    _target.onExecuteScript(_param<string>(pars, 0), _param<string>(pars, 1));
                    return true;
                case 16:
                    _target.moveOnGraphError(_param<int>(pars, 0));
                    return true;
                case 17:
                    _target.OnSetCastleInfo(_struct<HeroCastleData>(pars, 0));
                    return true;
                case 18:
                    _target.setSpecificStates(_structList<ActorLogicState>(pars, 0));
                    return true;
                case 19:
                    _target.setCurrentEvents(_structList<TextEventInfoSimple>(pars, 0));
                    return true;
                case 20:
                    _target.setHeroNodesVisible(_list<uint>(pars, 0, ListDeserializer.fromArray_UInt32));
                    return true;
                case 21:
                    _target.OnSetCollectionInfo(_struct<HeroCollection>(pars, 0));
                    return true;
                case 22:
                    _target.onAddNewQuest(_struct<ActiveQuestDescription>(pars, 0));
                    return true;
                case 23:
                    // Both arguments have the same struct type, so only their positions 0 and 1
                    // tell them apart; swapping the indices would swap the arguments without any
                    // error.
                    _target.updateClanChallengeInfo(_struct<ClanPvPChallenge>(pars, 0), _struct<ClanPvPChallenge>(pars, 1));
                    return true;
                case 24:
                    _target.playerInited(new ObjectId((ulong)_param<long>(pars, 0)));
                    return true;
                case 25:
                    _target.setHeroDescription(_struct<HeroDescription>(pars, 0));
                    return true;
                case 26:
                    _target.onPopStoredEvents(_struct<PlayerRuntimeEventsDataList>(pars, 0));
                    return true;
                case 27:
                    _target.onSetValorMedalVictoriesCount(_struct<CountLimitPair>(pars, 0));
                    return true;
                case 28:
                    _target.updatePveChallengeInfo(_structList<PveChallenge>(pars, 0));
                    return true;
                case 29:
                    _target.setPlayerNodeId((uint)_param<int>(pars, 0), _param<bool>(pars, 1));
                    return true;
                case 30:
                    _target.onSetNodeShoplInfo(_struct<LocationNodesShopInfo>(pars, 0));
                    return true;
                case 31:
                    _target.onInitQuestData(_struct<QuestsInitData>(pars, 0));
                    return true;
                case 32:
                    _target.onFinishBattle(_struct<BattleResult>(pars, 0));
                    return true;
                case 33:
                    _target.onUpdateQuestCounter(_struct<RemoteQuestsCounterDesc>(pars, 0));
                    return true;
                case 34:
                    // The NodeArmyDescription lists at positions 1 and 2 share a type, so their
                    // order is the only thing that distinguishes them.
                    _target.onSetNodeArmies(
                        (uint)_param<int>(pars, 0),
                        _structList<NodeArmyDescription>(pars, 1),
                        _structList<NodeArmyDescription>(pars, 2));
                    return true;
                case 35:
                    _target.onSetValorMedalReward(_struct<ValorMedalReward>(pars, 0), _param<int>(pars, 1));
                    return true;
                case 36:
                    _target.onUpdateQuest(_struct<ActiveQuestDescription>(pars, 0));
                    return true;
                case 37:
                    _target.enterToLocation(_robj<RAILocation>(pars, 0), _param<int>(pars, 1));
                    return true;
                case 38:
                    // Mixes a struct list at position 0 with a uint list at position 1, each read
                    // with its own helper.
                    _target.setHeroNodesActivity(_structList<EntityFlags>(pars, 0), _list<uint>(pars, 1, ListDeserializer.fromArray_UInt32));
                    return true;
                case 39:
                    _target.OnSetGiftResult(_struct<GiftOperationResult>(pars, 0));
                    return true;
                case 40:
                    _target.onBattleInviteRequest(new ObjectId((ulong)_param<long>(pars, 0)), _param<int>(pars, 1));
                    return true;
                case 41:
                    _target.onStartBattleFailed(_param<int>(pars, 0));
                    return true;
                case 42:
                {
                    // StructSerializer.toArray takes the struct by ref, which needs a variable, so
                    // the returned value is first stored in a local and then serialized into
                    // result.
                    SharedTypes.ExtraConnectionParams ret = _target.getExtraConnectionParameters();
                    result = StructSerializer.toArray(ref ret);
                    return true;
                }
                case 43:
                    _target.OnSetInvites(_list<string>(pars, 0, ListDeserializer.fromArray_String));
                    return true;
                case 44:
                    _target.updateClanDescription(_struct<ClanDescription>(pars, 0));
                    return true;
                case 45:
                    _target.onPurchaseResult(_struct<TradeSessionResultData>(pars, 0));
                    return true;
                case 46:
                    _target.upgradeSpellAnswer(
                        _param<int>(pars, 0),
                        (uint)_param<int>(pars, 1),
                        (uint)_param<int>(pars, 2));
                    return true;
                case 47:
                    _target.updatePveChallengeLadderInfo(
                        (uint)_param<int>(pars, 0),
                        _struct<PveChallengeLadder>(pars, 1),
                        _param<bool>(pars, 2));
                    return true;
                // An id with no case here returns false with result still null, and nothing is
                // called on the target.
                default:
                    return false;
            }
        }
    }
}
