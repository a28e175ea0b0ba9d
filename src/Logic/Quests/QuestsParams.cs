using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>Quest settings of the balance table (folder "quest_params" of rpg_params, read by BaseCoefficients).</summary>
    public class QuestsParams
    {
        /// <summary>A quest within this many levels of the hero is of normal difficulty.</summary>
        public uint questLevelDelta { get; private set; }
        /// <summary>How many quests the hero may have active at once.</summary>
        public uint maxActiveQuests { get; private set; }

        public QuestsParams()
        {
            questLevelDelta = 2;
            maxActiveQuests = 10;
        }

        public bool Deserialize(CStorageFolder from)
        {
            if (from == null)
            {
                return false;
            }
            questLevelDelta = from.GetItemAsUInt("questLevelDelta", questLevelDelta);
            maxActiveQuests = from.GetItemAsUInt("maxActiveQuests", maxActiveQuests);
            return true;
        }
    }
}
