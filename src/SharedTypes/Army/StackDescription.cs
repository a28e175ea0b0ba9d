using System;
using System.Collections.Generic;
using DataStructs;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A stack of an army: a creature type and how many.</summary>
    public class StackDescription : IDataStruct
    {
        public uint creature_id = uint.MaxValue;
        public uint count;

        public StackDescription()
        {
        }

        public StackDescription(uint creatureId, uint count)
        {
            this.creature_id = creatureId;
            this.count = count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref creature_id);
            saver.Add(ref count);
        }

        /// <summary>Leadership one creature of the type takes (0 for an unknown type).</summary>
        public static uint getCreatureLeadershipCost(uint creatureId)
        {
            ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
            return unit == null ? 0 : unit.leaderShipCost;
        }

        public uint getUnitLeadership()
        {
            return getCreatureLeadershipCost(creature_id);
        }

        /// <summary>Leadership the whole stack takes.</summary>
        public ulong getStackLeadership()
        {
            return (ulong)getUnitLeadership() * count;
        }
    }
}
