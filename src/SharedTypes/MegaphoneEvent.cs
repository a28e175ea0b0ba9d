using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The chat server tells the client about a scheduled megaphone message: it started or was changed
    /// (message holds the data from DB) or it was removed (only message.task_id matters).
    /// </summary>
    public class MegaphoneEvent : IDataStruct
    {
        public enum EventType
        {
            Start = 0,
            Update = 1,
            Remove = 2
        }

        public EventType eventType = EventType.Start;
        public MegaphoneMessageData message;

        public void serialize(ISaver saver)
        {
            int type = (int)eventType;
            saver.Add(ref type);
            eventType = (EventType)type;
            saver.Add(ref message);
        }

        public override string ToString()
        {
            return string.Format("{0} '{1}' ({2})", eventType,
                message != null ? message.message : string.Empty,
                message != null ? message.task_id : string.Empty);
        }
    }
}
