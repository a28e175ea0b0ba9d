using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A quest the hero has taken: its template uid, when it was taken, and its goal counters.</summary>
    public class ActiveQuestDescription : IDataStruct
    {
        public uint UID = uint.MaxValue;
        /// <summary>Unix time when the quest was taken.</summary>
        public int startTime;
        public List<QuestCounter> counters = new List<QuestCounter>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref UID);
            saver.Add(ref startTime);
            saver.Add(ref counters);
        }

        /// <summary>All goals reached.</summary>
        public bool isComplete
        {
            get { return counters != null && counters.TrueForAll(c => c == null || c.isDone); }
        }

        public QuestCounter getCounter(string name)
        {
            return counters == null ? null : counters.Find(c => c != null && c.name == name);
        }

        /// <summary>Takes the new value of a counter from the server (adds the counter if new).</summary>
        public void updateCounter(RemoteQuestsCounterDesc desc)
        {
            if (desc == null || desc.counter == null)
            {
                return;
            }
            if (counters == null)
            {
                counters = new List<QuestCounter>();
            }
            int index = counters.FindIndex(c => c != null && c.name == desc.counter.name);
            if (index < 0)
            {
                counters.Add(desc.counter);
            }
            else
            {
                counters[index] = desc.counter;
            }
        }
    }
}
