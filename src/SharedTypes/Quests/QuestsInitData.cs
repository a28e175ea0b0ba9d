using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's quests sent on entering the game: active ones and history.</summary>
    public class QuestsInitData : IDataStruct
    {
        public List<ActiveQuestDescription> questsActive = new List<ActiveQuestDescription>();
        public List<ArchiveQuest> questsHistory = new List<ArchiveQuest>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref questsActive);
            saver.Add(ref questsHistory);
        }
    }
}
