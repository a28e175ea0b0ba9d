/*
 * Army templates keyed by army id. Deserialize swaps in a new dictionary, and getArmy returns null
 * for an unknown id.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>The enemy army templates, by army id.</summary>
    public class CArmiesContainer
    {
        private Dictionary<uint, ArmyTemplate> _armies = new Dictionary<uint, ArmyTemplate>();

        public int Count
        {
            get { return _armies.Count; }
        }

        public void Deserialize(CStorageFolder from)
        {
            _armies = InfoDictionaryLoader<ArmyTemplate>.Load(from);
        }

        public ArmyTemplate getArmy(uint armyId)
        {
            ArmyTemplate res = null;
            _armies.TryGetValue(armyId, out res);
            return res;
        }
    }
}
