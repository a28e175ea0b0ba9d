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
                    result = _answer("getInfoByClientId", _list<uint>(pars, 1, ListDeserializer.fromArray_UInt32), id => players.byClientId((int)id));
                    return true;
                case 1:
                    result = _answer("getInfoByHeroId", _list<ulong>(pars, 1, ListDeserializer.fromArray_UInt64), players.byHeroId);
                    return true;
                case 2:
                    result = _answer("getInfoBySocNetworkIds", _list<string>(pars, 1, ListDeserializer.fromArray_String), players.bySocNetworkId);
                    return true;
                case 3:
                {
                    bool reject = flag(pars, 1);
                    lock (players.sync)
                    {
                        player.autoRejectFriendshipRequests = reject;
                    }
                    log("setAutoRejectFrienshipRequests", reject.ToString(), "=> kept");
                    connection.sendHeroDescription();
                    return true;
                }
                default:
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }

        /// <summary>The heroes of the ids that the server knows (each once).</summary>
        private object _answer<T>(string method, List<T> ids, System.Func<T, PlayerState> find)
        {
            List<PlayerState> found = new List<PlayerState>();
            foreach (T id in ids)
            {
                PlayerState p = find(id);
                if (p != null && !found.Contains(p))
                {
                    found.Add(p);
                }
            }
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
            log(method, string.Join(",", ids), "=> [" + string.Join(", ", names) + "]");
            return ListSerializer.toArray(heroes);
        }
    }
}
