using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: a quest changed its state (finished, failed...); state is an eQuestState.</summary>
    public class QuestEndMessage : IDataStruct
    {
        public uint questUid = uint.MaxValue;
        public int state;

        public void serialize(ISaver saver)
        {
            saver.Add(ref questUid);
            saver.Add(ref state);
        }
    }
}
