using System;
using Network.Core.BinSaver;
using SharedTypes;

namespace Protocol
{
    /// <summary>
    /// An event the server stored for the player (money changed, level up, a gift, a friend's request...):
    /// its type and its data, whose type depends on the event (StoredEventProcessor casts it).
    /// The data is written with the name of its type before it, so that any IDataStruct can travel.
    /// </summary>
    public class PlayerRuntimeEventsData : IDataStruct
    {
        public EVENT_MESSAGE_TYPES msgType;
        /// <summary>unix-time of the event.</summary>
        public int time;
        public IDataStruct messageData;

        public PlayerRuntimeEventsData()
        {
        }

        public PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES msgType, IDataStruct messageData)
        {
            this.msgType = msgType;
            this.messageData = messageData;
        }

        public void serialize(ISaver saver)
        {
            int type = (int)msgType;
            saver.Add(ref type);
            msgType = (EVENT_MESSAGE_TYPES)type;
            saver.Add(ref time);

            string dataType = messageData != null ? messageData.GetType().FullName : string.Empty;
            saver.Add(ref dataType);
            if (saver.isReader())
            {
                messageData = _create(dataType);
            }
            if (messageData != null)
            {
                messageData.serialize(saver);
            }
        }

        private static IDataStruct _create(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            Type type = typeof(PlayerRuntimeEventsData).Assembly.GetType(typeName);
            if (type == null || !typeof(IDataStruct).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new InvalidOperationException("Unknown stored event data type '" + typeName + "'");
            }
            return (IDataStruct)Activator.CreateInstance(type);
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", msgType, messageData != null ? messageData.GetType().Name : "null");
        }
    }
}
