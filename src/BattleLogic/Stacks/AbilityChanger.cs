/*
 * Keeps a map from an ability id to the id standing in for it; getActual returns the id itself
 * when nothing replaces it.
 */
using System.Collections.Generic;

namespace Units
{
    // Some effects (a polymorph, for instance) replace abilities of a stack by others for a while.
    public class AbilityChanger
    {
        private readonly Dictionary<uint, uint> _changed = new Dictionary<uint, uint>();

        public bool isChanged(uint abilityId)
        {
            return _changed.ContainsKey(abilityId);
        }

        public uint getActual(uint abilityId)
        {
            uint res;
            return _changed.TryGetValue(abilityId, out res) ? res : abilityId;
        }

        public void change(uint abilityId, uint newAbilityId)
        {
            // A second change of the same id overwrites the first instead of throwing or chaining.
            _changed[abilityId] = newAbilityId;
        }

        public void restore(uint abilityId)
        {
            _changed.Remove(abilityId);
        }

        public void restoreAll()
        {
            _changed.Clear();
        }
    }
}
