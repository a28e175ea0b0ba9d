// Stand-in for the game's servers: what a player's state keeps of the battles: the armies on the nodes of his map
// (each appearance has its session id; a beaten army stands again after its cooldown), his battle under way, the
// creatures that fell for good (the graveyard) and those in treatment after his last battle.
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
        /// <summary>The creatures that fell in battle (HeroDescription.unitsSklep).</summary>
        public readonly ArmySetDescription graveyard = new ArmySetDescription();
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

        /// <summary>Adds (or with a negative count takes) creatures to the active army; empty stacks go.</summary>
        public void changeArmy(uint creatureId, long delta)
        {
            StackDescription stack = army.Find(s => s.creature_id == creatureId);
            if (stack == null && delta > 0)
            {
                army.Add(new StackDescription(creatureId, (uint)delta));
            }
            else if (stack != null)
            {
                stack.count = (uint)Math.Max(0, stack.count + delta);
                if (stack.count == 0)
                {
                    army.Remove(stack);
                }
            }
        }

        partial void _describeBattle(HeroDescription d, World world)
        {
            d.unitsSklep = new ArmySetDescription();
            foreach (ArmyStoreDescription s in graveyard.reserve)
            {
                d.unitsSklep.reserve.Add(new ArmyStoreDescription(s.creature_id, s.count));
            }
            // the scrolls of the bag stand in the spellbook and, unless another part set the panel, on the panel of hot spells
            bool panelSet = d.hotSpells.scrolls.Count > 0;
            foreach (InventoryItemDescription item in inventory.items)
            {
                if (world.scrollSpells.ContainsKey(item.itemId) && !item.wearing && d.spellbook.findScroll(item.itemId) == null)
                {
                    d.spellbook.scrolls.Add(new SpellbookDescription.ScrollInfo { itemId = item.itemId, count = (uint)item.count });
                    if (!panelSet && d.hotSpells.scrolls.Count < HotSpellSlots)
                    {
                        d.hotSpells.scrolls.Add(item.itemId);
                    }
                }
            }
            d.hotSpellsSlots = Math.Max(d.hotSpellsSlots, HotSpellSlots);
        }

        /// <summary>The slots of the first row of the panel of hot spells (HotScrollsWidget).</summary>
        public const int HotSpellSlots = 6;
    }
}
