using System;
using System.Collections.Generic;
using DataStructs;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>An army: the hero's active or garrison army, or an enemy army on a node (with its template id, loot and quests).</summary>
    public class ArmyDescription : IDataStruct
    {
        public uint armyId = uint.MaxValue;
        /// <summary>Server id of this appearance of the army (it changes when the army respawns).</summary>
        public uint armySessionId;
        public List<StackDescription> stacks = new List<StackDescription>();
        public List<LootTableSimple> loot = new List<LootTableSimple>();
        /// <summary>Quests that ask to beat this army.</summary>
        public List<uint> quests = new List<uint>();
        public bool isQuestArmy;

        public void serialize(ISaver saver)
        {
            saver.Add(ref armyId);
            saver.Add(ref armySessionId);
            saver.Add(ref stacks);
            saver.Add(ref loot);
            saver.Add(ref quests);
            saver.Add(ref isQuestArmy);
        }

        /// <summary>No stack with creatures.</summary>
        public bool isArmyEmpty
        {
            get { return stacks == null || !stacks.Exists(s => s != null && s.creature_id != uint.MaxValue && s.count > 0); }
        }

        /// <summary>Number of stacks with creatures.</summary>
        public int countNonEmptyStacks
        {
            get { return stacks == null ? 0 : stacks.FindAll(s => s != null && s.creature_id != uint.MaxValue && s.count > 0).Count; }
        }

        /// <summary>Leadership that all the stacks take.</summary>
        public static ulong getArmyMonsterLeadership(List<StackDescription> stacks)
        {
            ulong res = 0;
            if (stacks != null)
            {
                foreach (StackDescription s in stacks)
                {
                    if (s != null)
                    {
                        res += s.getStackLeadership();
                    }
                }
            }
            return res;
        }

        public ulong getArmyMonsterLeadership()
        {
            return getArmyMonsterLeadership(stacks);
        }

        /// <summary>True when all creatures of the stacks are of one race (an army bonus).</summary>
        public static bool isTheSameRace(List<StackDescription> stacks)
        {
            bool first = true;
            Units.UnitRace race = Units.UnitRace.Kingdom;
            if (stacks == null)
            {
                return false;
            }
            foreach (StackDescription s in stacks)
            {
                if (s == null || s.count == 0)
                {
                    continue;
                }
                ArmyUnit unit = ArmyUnit.getDescByCreatureId(s.creature_id);
                if (unit == null)
                {
                    return false;
                }
                if (first)
                {
                    race = unit.race;
                    first = false;
                }
                else if (unit.race != race)
                {
                    return false;
                }
            }
            return !first;
        }
    }
}
