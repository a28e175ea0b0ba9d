/*
 * Dispatches battle events from server to client. The base class is given the target and the
 * IBattleClient interface type. _call receives each incoming call as a method id plus a byte-keyed
 * parameter dictionary, decodes the parameters by position and invokes the matching IBattleClient
 * method. It reports the same type id and hash as RIBattleClient, so both ends describe one
 * interface. None of the handled methods returns data, so result stays null, and unknown ids
 * return false.
 */
using System;
using System.Collections.Generic;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// Local dispatcher of IBattleClient: turns the RCALLs that a battle server makes through RIBattleClient
    /// (same method ids, parameters decoded as RIBattleClient encodes them) into the calls of the BattleClient
    /// </summary>
    public sealed class LIBattleClient : LEntityBase
    {
        /// <summary>
        /// All 28 handled ids call into this one object, the same one passed to the base
        /// constructor.
        /// </summary>
        private readonly IBattleClient _target;

        public LIBattleClient(IBattleClient target)
            : base(target, typeof(IBattleClient))
        {
            _target = target;
        }

        /// <summary>
        /// Taken from RIBattleClient instead of being declared here, so a change to the remote
        /// proxy's id is picked up by this side too.
        /// </summary>
        public override int typeId
        {
            get { return RIBattleClient._typeId; }
        }

        public override string md5
        {
            get { return RIBattleClient.MD5; }
        }

        /// <summary>
        /// Parameters are read by key, starting at 0, in declared order. Returning true marks the
        /// id as handled; ids outside 0..27 get false.
        /// </summary>
        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            switch (methodId)
            {
                case 0:
                    // Unsigned values arrive as int and are cast back. Under the default unchecked
                    // context the bits are kept, so an int of -1 becomes 4294967295.
                    _target.skipTurn((uint)_param<int>(pars, 0));
                    return true;
                case 1:
                    _target.startBattleMode(_struct<BattleClientProtocol.DeltaWorld>(pars, 0), _param<float>(pars, 1));
                    return true;
                case 2:
                    // Lists are rebuilt by _list with the fromArray_UInt32 converter instead of a
                    // plain _param read.
                    _target.deadForRPvpPenalty(_list<uint>(pars, 0, ListDeserializer.fromArray_UInt32));
                    return true;
                case 3:
                    _target.nextStep(_struct<BattleClientProtocol.DeltaWorld>(pars, 0));
                    return true;
                case 4:
                    _target.synchroStartBattleTime(_param<float>(pars, 0), _param<float>(pars, 1));
                    return true;
                case 5:
                    _target.actionNotmovedAttack(_struct<BattleClientProtocol.ActionNotmovedAttack>(pars, 0));
                    return true;
                case 6:
                    _target.battleFinish(_struct<SharedTypes.BattleResult>(pars, 0));
                    return true;
                case 7:
                    _target.actionUseSpell(_struct<BattleClientProtocol.ActionUseSpell>(pars, 0));
                    return true;
                case 8:
                    _target.actionMovedAttack(_struct<BattleClientProtocol.ActionMovedAttack>(pars, 0));
                    return true;
                case 9:
                    _target.battleNotStarted();
                    return true;
                case 10:
                    _target.setHotSpellCount((uint)_param<int>(pars, 0), (uint)_param<int>(pars, 1));
                    return true;
                case 11:
                    _target.resetTutorialMode(_struct<BattleClientProtocol.TurnInfo>(pars, 0));
                    return true;
                case 12:
                    _target.pingRequest();
                    return true;
                case 13:
                    // The object id arrives as a long and is cast to ulong before being wrapped in
                    // ObjectId. The cast keeps the bit pattern, so a negative long maps to an id
                    // above long.MaxValue.
                    _target.setAutoBattleState(new Protocol.ObjectId((ulong)_param<long>(pars, 0)), _param<bool>(pars, 1));
                    return true;
                case 14:
                    _target.notifyPostponementStep((uint)_param<int>(pars, 0));
                    return true;
                case 15:
                    _target.onEndTurnTime();
                    return true;
                case 16:
                    _target.actionUseFriendSpell(_struct<BattleClientProtocol.ActionUseFriendSpell>(pars, 0));
                    return true;
                case 17:
                    _target.setNewPredictionMode(_param<bool>(pars, 0));
                    return true;
                case 18:
                    _target.setUnitNewRpgParams(_struct<BattleClientProtocol.DeltaUnitRpgParams>(pars, 0));
                    return true;
                case 19:
                    _target.actionMove(_struct<BattleClientProtocol.ActionMove>(pars, 0));
                    return true;
                case 20:
                    _target.onEndAnimation();
                    return true;
                case 21:
                    // The only three-parameter call: a DeltaWorld at key 0, followed by floats at
                    // keys 1 and 2.
                    _target.recoveryBattle(
                        _struct<BattleClientProtocol.DeltaWorld>(pars, 0),
                        _param<float>(pars, 1),
                        _param<float>(pars, 2));
                    return true;
                case 22:
                    _target.newRound(_param<int>(pars, 0));
                    return true;
                case 23:
                    _target.setSpellCooldown(_struct<BattleClientProtocol.CooldownsData>(pars, 0));
                    return true;
                case 24:
                    _target.setWorldSnapshot(_struct<BattleClientProtocol.WorldSnapshot>(pars, 0));
                    return true;
                case 25:
                    _target.changedParams(_struct<BattleClientProtocol.ChangedStackParams>(pars, 0));
                    return true;
                case 26:
                    _target.requestAutoBattlePing();
                    return true;
                case 27:
                    // Unlike _struct, _structList decodes a whole list of ScrollUsageInfo structs
                    // from key 0.
                    _target.setScrollsUsageInfo(_structList<SharedTypes.SpellbookDescription.ScrollUsageInfo>(pars, 0));
                    return true;
                // Negative ids or ids above 27 fall through to false without touching _target.
                default:
                    return false;
            }
        }
    }
}
