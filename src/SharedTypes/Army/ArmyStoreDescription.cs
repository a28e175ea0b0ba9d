using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Creatures of one type kept outside the army (reserve, resurrection shop) or added/removed by an event.</summary>
    public class ArmyStoreDescription : IDataStruct
    {
        public uint creature_id = uint.MaxValue;
        public uint count;

        public ArmyStoreDescription()
        {
        }

        public ArmyStoreDescription(uint creatureId, uint count)
        {
            this.creature_id = creatureId;
            this.count = count;
        }

        /// <summary>A copy.</summary>
        public ArmyStoreDescription(ArmyStoreDescription other)
        {
            this.creature_id = other.creature_id;
            this.count = other.count;
        }

        /// <summary>The creatures of an army stack.</summary>
        public ArmyStoreDescription(StackDescription stack)
        {
            this.creature_id = stack.creature_id;
            this.count = stack.count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref creature_id);
            saver.Add(ref count);
        }
    }
}
