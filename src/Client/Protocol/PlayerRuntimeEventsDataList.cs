using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace Protocol
{
    /// <summary>The stored events the server pops for the player at once (ILocationClient.onPopStoredEvents).</summary>
    public class PlayerRuntimeEventsDataList : IDataStruct
    {
        public List<PlayerRuntimeEventsData> events = new List<PlayerRuntimeEventsData>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref events);
        }
    }
}
