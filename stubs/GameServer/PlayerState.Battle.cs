// Stand-in for the game's servers: what a player's state keeps of the battles: the armies on the nodes of his map
// (each appearance has its session id; a beaten army stands again after its cooldown), his battle under way and the
// creatures in treatment after his last battle (those that fell for good go to the army part's graveyard).
using System;
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    /// <summary>An army of a node as the player sees it: the id of its appearance and when it stands again.</summary>
    public sealed class NodeArmyState
    {
        public uint sessionId;
        public DateTime cooldownEnd = DateTime.MinValue;
    }

    public sealed partial class PlayerState
    {
        /// <summary>The node armies by "node:army": created the first time the map's armies are sent.</summary>
        public readonly Dictionary<string, NodeArmyState> nodeArmies = new Dictionary<string, NodeArmyState>();
        public uint nodeArmySessions;
        /// <summary>The battle under way, null when none.</summary>
        public BattleEntity battle;
        /// <summary>The creatures of the last battle that can still be treated for money (restoreCreatureRequest).</summary>
        public readonly ArmySetDescription inTreatment = new ArmySetDescription();

        public NodeArmyState nodeArmy(uint nodeId, uint armyId)
        {
            string key = nodeId + ":" + armyId;
            NodeArmyState state;
            if (!nodeArmies.TryGetValue(key, out state))
            {
                state = new NodeArmyState { sessionId = ++nodeArmySessions };
                nodeArmies[key] = state;
            }
            return state;
        }

        /// <summary>
        /// Adds creatures to the hero (giveCreatures), or with a negative count takes them from the army's stack, whose
        /// place stays empty when none is left.
        /// </summary>
        public void changeArmy(uint creatureId, long delta)
        {
            if (delta > 0)
            {
                giveCreatures(creatureId, (uint)delta);
                return;
            }
            StackDescription stack = army.Find(s => s.creature_id == creatureId);
            if (stack != null)
            {
                stack.count = (uint)Math.Max(0, stack.count + delta);
                if (stack.count == 0)
                {
                    stack.creature_id = uint.MaxValue;
                }
            }
        }
    }
}
