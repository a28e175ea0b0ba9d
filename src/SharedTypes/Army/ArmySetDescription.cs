using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's creatures outside the army (his reserve, or the creatures waiting for resurrection).</summary>
    public class ArmySetDescription : IDataStruct
    {
        public List<ArmyStoreDescription> reserve = new List<ArmyStoreDescription>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref reserve);
        }

        public ArmyStoreDescription find(uint creatureId)
        {
            return reserve == null ? null : reserve.Find(d => d.creature_id == creatureId);
        }

        public uint getCreatureCountByCreatureId(uint creatureId)
        {
            ArmyStoreDescription desc = find(creatureId);
            return desc == null ? 0 : desc.count;
        }

        /// <summary>True when the set has an entry for the creature type (the type is open); count receives its count.</summary>
        public bool getCreatureCountWithCheck(uint creatureId, out uint count)
        {
            ArmyStoreDescription desc = find(creatureId);
            count = desc == null ? 0 : desc.count;
            return desc != null;
        }

        /// <summary>Adds (or with a negative delta removes) creatures; an entry stays with count 0.</summary>
        public void change(uint creatureId, long delta)
        {
            ArmyStoreDescription desc = find(creatureId);
            if (desc == null)
            {
                desc = new ArmyStoreDescription(creatureId, 0);
                reserve.Add(desc);
            }
            desc.count = (uint)Math.Max(0L, desc.count + delta);
        }
    }
}
