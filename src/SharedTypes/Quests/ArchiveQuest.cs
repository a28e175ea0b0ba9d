using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A quest the hero has finished (or failed): its template uid, the outcome and when.</summary>
    public class ArchiveQuest : IDataStruct
    {
        public uint UID = uint.MaxValue;
        public bool completed;
        /// <summary>Unix time when the quest ended.</summary>
        public int endTime;

        public void serialize(ISaver saver)
        {
            saver.Add(ref UID);
            saver.Add(ref completed);
            saver.Add(ref endTime);
        }
    }
}
