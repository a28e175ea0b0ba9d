// Stand-in for the game's servers: the location object (AILocation) that the client calls through AI.RAILocation
// (src/Battle/AI/RAILocation.cs: method ids, parameters from key 1, results as its processResponse reads them).
using System;
using System.Collections.Generic;
using System.Globalization;
using AI;
using Network.Core;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using ZENRAVIAClient.UnityClient;

namespace GameServer
{
    public sealed partial class LocationEntity : ServerEntity
    {
        private readonly LocationMap _map;

        public LocationEntity(GameConnection connection, LocationMap map)
            : base(connection)
        {
            _map = map;
        }

        public override int typeId
        {
            get { return RAILocation._typeId; }
        }

        public override string md5
        {
            get { return RAILocation.MD5; }
        }

        protected override string entityName
        {
            get { return "AILocation"; }
        }

        private RILocationClient client
        {
            get { return connection.client; }
        }

        // The calls of each part of the game, carried out in LocationEntity.<Part>.cs; done: the part answered it.
        partial void _callArmy(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callShop(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callOffer(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callBattle(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callPvp(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callSocial(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callClan(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callQuest(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);
        partial void _callTutorial(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done);

        // The messages (sendMessage) of each part of the game; done: the part took it.
        partial void _messageArmy(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageShop(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageOffer(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageBattle(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messagePvp(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageSocial(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageClan(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageQuest(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);
        partial void _messageTutorial(MESSAGES message, ulong objectTo, string strData, int data, ref bool done);

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            bool done = false;
            _callArmy(methodId, pars, ref result, ref done);
            if (!done) _callShop(methodId, pars, ref result, ref done);
            if (!done) _callOffer(methodId, pars, ref result, ref done);
            if (!done) _callBattle(methodId, pars, ref result, ref done);
            if (!done) _callPvp(methodId, pars, ref result, ref done);
            if (!done) _callSocial(methodId, pars, ref result, ref done);
            if (!done) _callClan(methodId, pars, ref result, ref done);
            if (!done) _callQuest(methodId, pars, ref result, ref done);
            if (!done) _callTutorial(methodId, pars, ref result, ref done);
            if (done)
            {
                return true;
            }
            switch (methodId)
            {
                case 2:
                    _tryToMoveToVertex(u32(pars, 1));
                    return true;
                case 3:
                    _sendMessage(i32(pars, 1), u64(pars, 2), text(pars, 3), i32(pars, 4));
                    return true;
                case 20:
                    result = encode(_removeFriend(u64(pars, 1)));
                    return true;
                case 28:
                    result = encode(_addFriend(u32(pars, 1)));
                    return true;
                case 30:
                    _cheat(text(pars, 1));
                    return true;
                case 41:
                    result = _mallTradeContext(u32(pars, 1), i32(pars, 2), i32(pars, 3));
                    return true;
                case 42:
                {
                    List<ulong> friends;
                    lock (players.sync)
                    {
                        friends = new List<ulong>(player.friends);
                    }
                    result = ListSerializer.toArray(friends);
                    log("getInGameFriends", string.Empty, "=> [" + string.Join(",", friends) + "]");
                    return true;
                }
                case 45:
                    // the ping comes back as it came (key 0, as the proxy puts it)
                    result = _param<byte[]>(pars, 0);
                    log("__debugPing", ((byte[])result).Length + " bytes", "=> echoed");
                    return true;
                case 65:
                    _acceptGift(u64(pars, 1), u32(pars, 2));
                    return true;
                default:
                    return _notCarriedOut(methodId, pars, out result);
            }
        }

        // ---- walking on the map

        /// <summary>
        /// A walk to a node by the path of its links (the client's Location.movePlayer walks them one after another):
        /// moveObjectOnGraph(start, dest, 0, travel time) now, setPlayerNodeId(dest) on arrival. The travel time is the
        /// path's length over the hero's speed (data/player_params.xml moveSpeed).
        /// Anything else is refused with moveOnGraphError.
        /// </summary>
        private void _tryToMoveToVertex(uint requested)
        {
            PlayerState p = player;
            uint dest = _map.toLocalNodeId(requested);
            uint requestedLocation = Logic.PlayerPersistentData.getLocationId(requested);
            ClientMoveOnGraphRequestError error = ClientMoveOnGraphRequestError.None;
            uint start;
            double seconds = 0;
            int number = 0;
            lock (players.sync)
            {
                DateTime now = DateTime.UtcNow;
                p.updateMove(now);
                start = p.nodeId;
                if (requestedLocation != 0 && requestedLocation != (uint)_map.locationId || !_map.graph.hasNode(dest))
                {
                    error = ClientMoveOnGraphRequestError.NodeNotFound;
                }
                else if (p.isMoving)
                {
                    error = ClientMoveOnGraphRequestError.AlreadyMoving;
                }
                else if (dest == start)
                {
                    error = ClientMoveOnGraphRequestError.SameNode;
                }
                else
                {
                    // the shortest path that passes through no locked node, as the client's Location.tryNodeSelect plans it
                    WorldGraph.MultiLink path = _map.graph.makePath(start, dest, id => p.nodeLockFlags(_map.nodes.getNodeInfo(id), _map.toGlobalNodeId(id)) == 0);
                    Logic.NodeDescription node = _map.nodes.getNodeInfo(dest);
                    if (path == null)
                    {
                        error = ClientMoveOnGraphRequestError.PathNotFound;
                    }
                    else if (p.nodeLockFlags(node, _map.toGlobalNodeId(dest)) != 0)
                    {
                        error = ClientMoveOnGraphRequestError.NodeLocked;
                    }
                    else
                    {
                        seconds = path.length / world.moveSpeed;
                        p.destNodeId = dest;
                        p.moveStart = now;
                        p.moveSeconds = seconds;
                        number = ++p.moveNumber;
                    }
                }
            }
            if (error != ClientMoveOnGraphRequestError.None)
            {
                log("tryToMoveToVertex", requested.ToString(), "=> moveOnGraphError(" + error + ") from node " + start);
                client.moveOnGraphError((int)error);
                return;
            }
            log("tryToMoveToVertex", requested.ToString(), string.Format(CultureInfo.InvariantCulture,
                "=> moveObjectOnGraph({0}, {1}, 0, {2:0.###}, false)", start, dest, seconds));
            client.moveObjectOnGraph(start, dest, 0.0, seconds, false);
            _arriveLater(number, dest, seconds);
        }

        private void _arriveLater(int number, uint dest, double seconds)
        {
            PlayerState p = player;
            connection.later(seconds, () =>
            {
                lock (players.sync)
                {
                    if (p.moveNumber != number || p.destNodeId != dest)
                    {
                        return;
                    }
                    p.nodeId = dest;
                    p.destNodeId = uint.MaxValue;
                }
                connection.log("-> setPlayerNodeId({0}, false): arrived", dest);
                client.setPlayerNodeId(dest, false);
                _onArrivedQuest(dest);
            });
        }

        /// <summary>A walk that was under way when the client (re)entered goes on where it is (isPathRestore).</summary>
        public void restoreMove()
        {
            PlayerState p = player;
            uint start, dest;
            double consumed, total;
            int number;
            lock (players.sync)
            {
                if (!p.isMoving)
                {
                    return;
                }
                start = p.nodeId;
                dest = p.destNodeId;
                total = p.moveSeconds;
                consumed = Math.Min(total, (DateTime.UtcNow - p.moveStart).TotalSeconds);
                number = p.moveNumber;
            }
            connection.log("-> moveObjectOnGraph({0}, {1}, {2:0.###}, {3:0.###}, true): walk restored", start, dest, consumed, total);
            client.moveObjectOnGraph(start, dest, consumed, total, true);
            _arriveLater(number, dest, total - consumed);
        }

        // ---- messages

        /// <summary>
        /// Messages of the client (Protocol.MESSAGES): the answers to the server's message boxes (MB_RESULT_YES/NO with
        /// the box id in data), node interactions (data: RAILocation.InteractionMode) and the rest, logged.
        /// </summary>
        private void _sendMessage(int messageId, ulong objectTo, string strData, int data)
        {
            MESSAGES message = (MESSAGES)messageId;
            string args = string.Format("{0}, {1}, \"{2}\", {3}", message, objectTo == ObjectId.invalidId.value ? "none" : objectTo.ToString(), strData, data);
            bool done = false;
            _messageArmy(message, objectTo, strData, data, ref done);
            if (!done) _messageShop(message, objectTo, strData, data, ref done);
            if (!done) _messageOffer(message, objectTo, strData, data, ref done);
            if (!done) _messageBattle(message, objectTo, strData, data, ref done);
            if (!done) _messagePvp(message, objectTo, strData, data, ref done);
            if (!done) _messageSocial(message, objectTo, strData, data, ref done);
            if (!done) _messageClan(message, objectTo, strData, data, ref done);
            if (!done) _messageQuest(message, objectTo, strData, data, ref done);
            if (!done) _messageTutorial(message, objectTo, strData, data, ref done);
            if (done)
            {
                return;
            }
            switch (message)
            {
                case MESSAGES.MB_RESULT_YES:
                case MESSAGES.MB_RESULT_NO:
                    log("sendMessage", args, "answer to message box " + data + (data == GameConnection.WELCOME_MESSAGE_BOX_ID ? " (the welcome)" : string.Empty));
                    return;
                case MESSAGES.MALL_INTERACTION:
                    _buy(strData);
                    return;
                case MESSAGES.NODE_INTERACTION:
                    if (data == (int)RAILocation.InteractionMode.StartBattle)
                    {
                        bool walking;
                        lock (players.sync)
                        {
                            player.updateMove(DateTime.UtcNow);
                            walking = player.isMoving;
                        }
                        BattleStartErrorCodes code = walking ? BattleStartErrorCodes.PlayerIsWalking : BattleStartErrorCodes.InternalServerError;
                        log("sendMessage", args, "=> onStartBattleFailed(" + code + "): the stand-in serves no battles");
                        client.onStartBattleFailed((int)code);
                        return;
                    }
                    log("sendMessage", args, "node interaction " + (RAILocation.InteractionMode)data + " not implemented by the stand-in");
                    return;
                default:
                    log("sendMessage", args, "not implemented by the stand-in");
                    return;
            }
        }

        // ---- friends and gifts

        /// <summary>A friendship request to the player of that client id (1: sent, 0: refused; GameConnection.requestFriendship).</summary>
        private uint _addFriend(uint friendClientId)
        {
            PlayerState other = players.byClientId((int)friendClientId);
            uint result = connection.requestFriendship(player, other);
            log("sendFriendRequest", friendClientId.ToString(), "=> " + result + (other == null ? " (no such player)" : string.Empty));
            return result;
        }

        private uint _removeFriend(ulong friendHeroId)
        {
            PlayerState other = players.byHeroId(friendHeroId);
            uint result;
            lock (players.sync)
            {
                result = player.friends.Remove(friendHeroId) ? 1u : 0u;
                if (other != null)
                {
                    other.friends.Remove(player.heroId);
                }
            }
            log("removeInGameFriend", friendHeroId.ToString(), "=> " + result);
            if (result == 1 && other != null)
            {
                connection.deliver(other, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REMOVED, new HeroFriendshipRemoved { removedClient = player.clientId }, true);
            }
            return result;
        }

        /// <summary>Puts the gift (or all of them: GiftsManager.tryAcceptAllGigts sends the largest values) in the bag.</summary>
        private void _acceptGift(ulong fromPlayer, uint time)
        {
            bool all = fromPlayer == ulong.MaxValue && time == uint.MaxValue;
            List<PlayerGiftInfo> gifts;
            lock (players.sync)
            {
                gifts = player.gifts.FindAll(g => all || g.fromPlayer == fromPlayer && g.time == time);
                foreach (PlayerGiftInfo gift in gifts)
                {
                    player.gifts.Remove(gift);
                    player.giveItem(gift.itemId, 1);
                }
            }
            log("acceptGiftFromPlayer", fromPlayer + ", " + time, gifts.Count > 0
                ? "=> " + gifts.Count + " gift(s) put in the bag (items " + string.Join(",", gifts.ConvertAll(g => g.itemId)) + ")"
                : "=> no such gift");
            if (gifts.Count > 0)
            {
                connection.sendHeroDescription();
            }
        }

        // ---- cheats (the client's test console: LogicSession sends the typed text)

        /// <summary>"gold N", "crystals N", "level N", "exp N": sets the hero's value and sends the new description.</summary>
        private void _cheat(string command)
        {
            string[] words = (command ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i + 1 < words.Length; ++i)
            {
                long value;
                if (!long.TryParse(words[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value < 0)
                {
                    continue;
                }
                string key = words[i].TrimStart('/').ToLowerInvariant();
                bool done = true;
                LevelUpData levelUp = null;
                lock (players.sync)
                {
                    switch (key)
                    {
                        case "gold":
                        case "money":
                            player.gold = value;
                            break;
                        case "crystals":
                        case "crystal":
                            player.crystals = value;
                            break;
                        case "level":
                            player.level = (uint)Math.Max(1, Math.Min(value, Math.Max(1, world.maxLevel)));
                            break;
                        case "exp":
                            levelUp = player.setExp((uint)Math.Min(value, uint.MaxValue), world);
                            break;
                        default:
                            done = false;
                            break;
                    }
                }
                if (done)
                {
                    log("test_ExecuteCheatCommand", "\"" + command + "\"", "=> " + key + " set");
                    connection.sendHeroDescription();
                    sendLevelUp(levelUp);
                    return;
                }
            }
            log("test_ExecuteCheatCommand", "\"" + command + "\"", "unknown command (gold|crystals|level|exp N)");
        }

        // ---- the rest: logged, answered with a refusal of the type the callback reads

        private bool _notCarriedOut(short methodId, Dictionary<byte, object> pars, out object result)
        {
            string name;
            switch (methodId)
            {
                case 0: name = "getDungeonTradeContext"; result = string.Empty; break;
                case 1: name = "startApvpBattleRequest"; result = false; break;
                case 6: name = "setDungeonSendedRequestsPlayers"; result = encode(0u); break;
                case 8: name = "getPvpTop"; result = empty<PvpTopHeroes>(); break;
                case 11: name = "clientCancelsPvPBattleRequest"; result = null; break;
                case 13: name = "getUnitResurrectionTradeContext"; result = string.Empty; break;
                case 16: name = "getPveLadderRecordsByCharacterIds"; result = emptyList<PveChallengeLadderRecord>(); break;
                case 21: name = "getApvpOpponent"; result = empty<BattleHeroDescription>(); break;
                case 24: name = "getSimpleExternalLink"; result = string.Empty; break;
                case 25: name = "clearOTOState"; result = null; break;
                case 31: name = "tryStartBattleWithPlayer"; result = null; break;
                case 48: name = "patrolCloseRequest"; result = byte.MaxValue; break;
                case 50: name = "sendSubscriptionCompleted"; result = null; break;
                case 51: name = "patrolStartRequest"; result = byte.MaxValue; break;
                case 54: name = "leavePvPPool"; result = null; break;
                case 57: name = "updateSteamDlcPlayerData"; result = null; break;
                case 59: name = "getRePickApvpOpponentTradeContext"; result = empty<RePickApvpOpponentContext>(); break;
                case 61: name = "getDungeonRequestLinkId"; result = string.Empty; break;
                case 64: name = "tryJoinPvPPool"; result = empty<TryJoinPvPPoolResult>(); break;
                case 69: name = "getShareRewardLinkId"; result = string.Empty; break;
                default:
                    result = null;
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
            notImplemented(name, pars, result);
            return true;
        }
    }
}
