using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>One goal counter of an active quest ("beat 3 armies"): its name, progress and the value that completes it.</summary>
    public class QuestCounter : IDataStruct
    {
        public string name = string.Empty;
        public int value;
        public int checkValue;

        public bool isDone
        {
            get { return value >= checkValue; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref value);
            saver.Add(ref checkValue);
        }
    }
}
