using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The server's update of one counter of an active quest.</summary>
    public class RemoteQuestsCounterDesc : IDataStruct
    {
        public uint questUID = uint.MaxValue;
        public QuestCounter counter = new QuestCounter();

        public void serialize(ISaver saver)
        {
            saver.Add(ref questUID);
            saver.Add(ref counter);
        }
    }
}
