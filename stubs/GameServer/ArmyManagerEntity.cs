// Stand-in for the game's servers: the army manager that the client calls through
// ZENRAVIA.Server.Location.ArmyManager.RIArmyManager (the army form sends the hero's new army).
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using SharedTypes;
using ZENRAVIA.Server.Location.ArmyManager;

namespace GameServer
{
    public sealed class ArmyManagerEntity : ServerEntity
    {
        public ArmyManagerEntity(GameConnection connection)
            : base(connection)
        {
        }

        public override int typeId
        {
            get { return RIArmyManager._typeId; }
        }

        public override string md5
        {
            get { return RIArmyManager.MD5; }
        }

        protected override string entityName
        {
            get { return "ArmyManager"; }
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            switch (methodId)
            {
                case 0:
                    _setArmy(_structList<StackDescription>(pars, 1), flag(pars, 2));
                    return true;
                case 1:
                    notImplemented("onFeedCreatures", pars, null);
                    return true;
                case 2:
                    notImplemented("onResurrectCreatures", pars, null);
                    return true;
                default:
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }

        /// <summary>
        /// The hero's new active army: taken when it holds no more of each creature than the hero has and fits
        /// his leadership; otherwise refused and the hero's description sent again (the client shows the old army).
        /// </summary>
        private void _setArmy(List<StackDescription> stacks, bool isActiveArmy)
        {
            string args = _text(stacks) + ", " + isActiveArmy;
            string refusal = null;
            lock (players.sync)
            {
                if (!isActiveArmy)
                {
                    refusal = "the stand-in keeps no garrison";
                }
                else
                {
                    Dictionary<uint, long> have = new Dictionary<uint, long>();
                    foreach (StackDescription s in player.army)
                    {
                        long n;
                        have.TryGetValue(s.creature_id, out n);
                        have[s.creature_id] = n + s.count;
                    }
                    foreach (StackDescription s in stacks)
                    {
                        long n;
                        have.TryGetValue(s.creature_id, out n);
                        have[s.creature_id] = n - s.count;
                        if (n - s.count < 0)
                        {
                            refusal = "the hero has not " + s.count + " of creature " + s.creature_id;
                        }
                    }
                    uint need = world.leadershipOf(stacks), can = world.leadershipOfLevel(player.level);
                    if (refusal == null && need > can)
                    {
                        refusal = "the army needs leadership " + need + " of " + can;
                    }
                    if (refusal == null)
                    {
                        List<StackDescription> army = new List<StackDescription>();
                        foreach (StackDescription s in stacks)
                        {
                            if (s.count > 0 && s.creature_id != uint.MaxValue)
                            {
                                army.Add(new StackDescription(s.creature_id, s.count));
                            }
                        }
                        player.army = army;
                    }
                }
            }
            log("onSetArmyDescription", args, refusal == null ? "=> taken" : "=> refused: " + refusal);
            if (refusal != null)
            {
                connection.sendHeroDescription();
            }
        }

        private static string _text(List<StackDescription> stacks)
        {
            List<string> parts = new List<string>();
            foreach (StackDescription s in stacks)
            {
                parts.Add(s.creature_id + "x" + s.count);
            }
            return "[" + string.Join(",", parts) + "]";
        }
    }
}
