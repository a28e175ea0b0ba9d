/*
 * Holds one stack's cooldowns as pairs of an ability id and the rounds remaining. getRemain looks
 * up a single ability, and serialize writes the stack id followed by the list.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // Rounds left before the abilities (or the spell scrolls) of a stack can be used again.
    public class CooldownsData : IDataStruct
    {
        public class AbilityCooldown : IDataStruct
        {
            public uint abilityId   = uint.MaxValue;
            public int  remain      = 0;

            public AbilityCooldown()
            {
            }

            public AbilityCooldown(uint abilityId, int remain)
            {
                this.abilityId = abilityId;
                this.remain = remain;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref abilityId);
                saver.Add(ref remain);
            }
        }

        public uint                     stackId     = 0;
        public List<AbilityCooldown>    cooldowns   = new List<AbilityCooldown>();

        public int getRemain(uint abilityId)
        {
            // Find returns the first match, so with duplicate ability ids the earlier entry wins.
            // A null list or a missing id gives 0. With cooldowns {(5, 2)}, getRemain(5) is 2 and
            // getRemain(6) is 0.
            var cd = (cooldowns == null) ? null : cooldowns.Find(c => c.abilityId == abilityId);
            return (cd == null) ? 0 : cd.remain;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref cooldowns);
        }
    }
}
