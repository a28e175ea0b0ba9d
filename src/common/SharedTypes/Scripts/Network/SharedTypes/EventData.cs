/*
 * Maps a stored event message to a MongoDB document with short element names in a fixed order. It
 * is not an IDataStruct and has no serialize, so it does not go through the ISaver stream.
 */
using Network.Core.BinSaver;

using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;


namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class EventData 
    {
        [BsonElement("client_id", Order = 1)]
        public uint clientId;
        [BsonElement("type", Order = 2)]
        public uint msgType;
        [BsonElement("from", Order = 3)]
        public uint from;
        [BsonElement("time", Order = 4)]
        public uint dateTime;
        [BsonElement("data", Order = 5)]
        public string messageData;
        [BsonElement("disp", Order = 6)]
        public bool dispatched;

        // MongoDB
        [BsonId]
        public MongoDB.Bson.ObjectId _id { get; set;}

        public EventData()
        {
        }
    }
}
