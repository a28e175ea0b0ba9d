using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using SharedTypes;

namespace ParsePush
{
    /// <summary>
    /// A device from which the player played last, kept in the hero's description (HeroDescription.lastDevicesIdentifier)
    /// so that push notifications (through Parse) reach it: the device's unique id, its kind, the push token that
    /// the notification service gave it, and when the player last came from it (unix time).
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PushDeviceDescription : IDataStruct
    {
        [BsonElement("deviceId", Order = 1)]
        public string deviceId = string.Empty;

        [BsonElement("deviceType", Order = 2)]
        public int deviceType = (int)DEVICE_TYPE.UNKNOWN;

        [BsonElement("pushToken", Order = 3), BsonIgnoreIfNull]
        public string pushToken = string.Empty;

        [BsonElement("lastAccessTime", Order = 4)]
        public int lastAccessTime;

        public PushDeviceDescription()
        {
        }

        public PushDeviceDescription(string deviceId, DEVICE_TYPE deviceType, string pushToken, int lastAccessTime)
        {
            this.deviceId = deviceId ?? string.Empty;
            this.deviceType = (int)deviceType;
            this.pushToken = pushToken ?? string.Empty;
            this.lastAccessTime = lastAccessTime;
        }

        /// <summary>The kind of the device.</summary>
        [BsonIgnore]
        public DEVICE_TYPE type
        {
            get { return (DEVICE_TYPE)deviceType; }
            set { deviceType = (int)value; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref deviceId);
            saver.Add(ref deviceType);
            saver.Add(ref pushToken);
            saver.Add(ref lastAccessTime);
        }
    }
}
