/*
 * Reports what one source stack's ability did to a set of stacks. Each touched stack gets one
 * StackChange with its health delta, new count and health, dead flag and ability lists, and loot
 * may be attached. serialize writes the header fields, then the change list, then the loot
 * reference.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // Result of an action for the stacks it touched: damage or healing, deaths, resurrections, gained abilities.
    public class ChangedStackParams : IDataStruct
    {
        public class StackChange : IDataStruct
        {
            public uint         stackId         = 0;
            public int          deltaHealth     = 0;        // total health lost (<0) or healed (>0)
            public uint         newCount        = 0;
            public uint         newCurrHealth   = 0;
            public bool         isDead          = false;
            public List<uint>   addedAbilities  = new List<uint>();
            public List<uint>   removedAbilities = new List<uint>();

            /// <summary>
            /// Both counts are cast to int before subtracting, so a loss comes out negative instead
            /// of wrapping. An old count of 10 and a new count of 7 give -3; 7 and 10 give 3.
            /// </summary>
            public int deltaCount(uint oldCount)
            {
                return (int)newCount - (int)oldCount;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref stackId);
                saver.Add(ref deltaHealth);
                saver.Add(ref newCount);
                saver.Add(ref newCurrHealth);
                saver.Add(ref isDead);
                saver.Add(ref addedAbilities);
                saver.Add(ref removedAbilities);
            }
        }

        public uint                 sourceStackId   = 0;
        public uint                 abilityId       = uint.MaxValue;
        public List<StackChange>    changes         = new List<StackChange>();
        /// <summary>
        /// Starts null, so a message with no drop hands a null reference to the saver.
        /// </summary>
        public BattleLootInfo       loot            = null;

        public void serialize(ISaver saver)
        {
            saver.Add(ref sourceStackId);
            saver.Add(ref abilityId);
            saver.Add(ref changes);
            saver.Add(ref loot);
        }
    }
}
