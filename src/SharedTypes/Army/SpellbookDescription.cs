using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's spellbook: the spell scrolls he carries and how many of each.</summary>
    public class SpellbookDescription : IDataStruct
    {
        /// <summary>Scrolls of one kind in the spellbook.</summary>
        public class ScrollInfo : IDataStruct
        {
            public uint itemId = uint.MaxValue;
            public uint count;

            public void serialize(ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref count);
            }
        }

        /// <summary>How many scrolls of a kind the hero has used in the current battle (sent by the battle server).</summary>
        public class ScrollUsageInfo : IDataStruct
        {
            public uint itemId = uint.MaxValue;
            public uint usedCount;

            public void serialize(ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref usedCount);
            }
        }

        public List<ScrollInfo> scrolls = new List<ScrollInfo>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref scrolls);
        }

        public ScrollInfo findScroll(uint scrollItemId)
        {
            return scrolls == null ? null : scrolls.Find(s => s != null && s.itemId == scrollItemId);
        }
    }
}
