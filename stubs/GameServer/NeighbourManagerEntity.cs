// Stand-in for the game's servers: the neighbour manager that the client calls through
// ZENRAVIA.Server.Location.Neighbours.RINeighbourManager (the friends bar, the senders of mail): the heroes that
// the server knows, looked up by client id, hero id or social network id.
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using Protocol;
using ZENRAVIA.Server.Location.Neighbours;

namespace GameServer
{
    public sealed class NeighbourManagerEntity : ServerEntity
    {
        public NeighbourManagerEntity(GameConnection connection)
            : base(connection)
        {
        }

        public override int typeId
        {
            get { return RINeighbourManager._typeId; }
        }

        public override string md5
        {
            get { return RINeighbourManager.MD5; }
        }

        protected override string entityName
        {
            get { return "NeighbourManager"; }
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            switch (methodId)
            {
                case 0:
                {
                    List<uint> ids = _list<uint>(pars, 1, ListDeserializer.fromArray_UInt32);
                    List<PlayerState> found = new List<PlayerState>();
                    foreach (uint id in ids)
                    {
                        _add(found, players.byClientId((int)id));
                    }
                    result = _answer("getInfoByClientId", string.Join(",", ids), found);
                    return true;
                }
                case 1:
                {
                    List<ulong> ids = _list<ulong>(pars, 1, ListDeserializer.fromArray_UInt64);
                    List<PlayerState> found = new List<PlayerState>();
                    foreach (ulong id in ids)
                    {
                        _add(found, players.byHeroId(id));
                    }
                    result = _answer("getInfoByHeroId", string.Join(",", ids), found);
                    return true;
                }
                case 2:
                {
                    List<string> ids = _list<string>(pars, 1, ListDeserializer.fromArray_String);
                    List<PlayerState> found = new List<PlayerState>();
                    foreach (string id in ids)
                    {
                        _add(found, players.bySocNetworkId(id));
                    }
                    result = _answer("getInfoBySocNetworkIds", string.Join(",", ids), found);
                    return true;
                }
                case 3:
                {
                    bool reject = flag(pars, 1);
                    lock (players.sync)
                    {
                        player.autoRejectFriendshipRequests = reject;
                    }
                    log("setAutoRejectFrienshipRequests", reject.ToString(), "=> kept");
                    return true;
                }
                default:
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }

        private static void _add(List<PlayerState> found, PlayerState p)
        {
            if (p != null && !found.Contains(p))
            {
                found.Add(p);
            }
        }

        private object _answer(string method, string args, List<PlayerState> found)
        {
            List<SimpleHeroDescription> heroes = new List<SimpleHeroDescription>();
            List<string> names = new List<string>();
            lock (players.sync)
            {
                foreach (PlayerState p in found)
                {
                    heroes.Add(p.toSimpleHeroDescription(world));
                    names.Add(p.ToString());
                }
            }
            log(method, args, "=> [" + string.Join(", ", names) + "]");
            return ListSerializer.toArray(heroes);
        }
    }
}
