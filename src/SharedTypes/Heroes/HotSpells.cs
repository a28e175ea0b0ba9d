using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's quick-spell panel: the scroll item in each slot (uint.MaxValue for an empty slot).</summary>
    public class HotSpells : IDataStruct
    {
        public List<uint> scrolls = new List<uint>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref scrolls);
        }

        /// <summary>True when at least one slot of the panel holds a scroll, so that a spell can be cast.</summary>
        public bool canUseSpells()
        {
            if (scrolls == null)
            {
                return false;
            }
            foreach (uint scroll in scrolls)
            {
                if (scroll != uint.MaxValue)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
