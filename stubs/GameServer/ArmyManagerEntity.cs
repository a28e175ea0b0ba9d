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
                    _feed(_structList<ArmyStoreDescription>(pars, 1));
                    return true;
                case 2:
                    _resurrect(_structList<ArmyStoreDescription>(pars, 1));
                    return true;
                default:
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }

        /// <summary>
        /// The hero's new active army or garrison (PlayerState.setArmy: the hero's creatures, by the rules of the army
        /// form); taken or refused, the hero's description goes back (after a refusal the client shows the old army).
        /// </summary>
        private void _setArmy(List<StackDescription> stacks, bool isActiveArmy)
        {
            string args = _text(stacks) + ", " + isActiveArmy;
            string refusal;
            lock (players.sync)
            {
                HeroDescription hero = player.toHeroDescription(world);
                hero.impacts.calcImpacts(hero);
                refusal = player.setArmy(world, stacks, isActiveArmy, hero.buffedLeadership(isActiveArmy));
            }
            log("onSetArmyDescription", args, refusal == null ? "=> taken" : "=> refused: " + refusal);
            connection.sendHeroDescription();
        }

        /// <summary>Feeds each hungry creature type of the list with its tier's food from the bag (PlayerState.feed).</summary>
        private void _feed(List<ArmyStoreDescription> creatures)
        {
            List<string> outcomes = new List<string>();
            lock (players.sync)
            {
                foreach (ArmyStoreDescription c in creatures)
                {
                    string refusal = player.feed(c.creature_id);
                    outcomes.Add(c.creature_id + (refusal == null ? " fed" : " refused: " + refusal));
                }
            }
            log("onFeedCreatures", _text(creatures), "=> " + string.Join("; ", outcomes));
            connection.sendHeroDescription();
        }

        /// <summary>Resurrects creatures of the graveyard for gold (PlayerState.resurrect); refused, nothing is.</summary>
        private void _resurrect(List<ArmyStoreDescription> creatures)
        {
            string refusal;
            lock (players.sync)
            {
                refusal = player.resurrect(creatures);
            }
            log("onResurrectCreatures", _text(creatures), refusal == null ? "=> resurrected into the reserve" : "=> refused: " + refusal);
            connection.sendHeroDescription();
        }

        private static string _text(List<ArmyStoreDescription> creatures)
        {
            return _text(creatures.ConvertAll(c => new StackDescription(c.creature_id, c.count)));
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
