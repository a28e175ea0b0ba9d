/*
 * Holds one hero's collected item ids, both as a document mapped to BSON by its attributes and as
 * a binary struct.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class HeroCollection : IDataStruct
    {
        private ulong _heroId;
        private List<int> _collectedItems = new List<int>();
        
        public HeroCollection() { ;}

        [BsonId]
        public ObjectId _id { get; set; }

        [BsonElement("heroId", Order = 1)]
        public ulong heroId
        {
            get { return _heroId; }
            set { _heroId = value; }
        }

        [BsonElement("collected_items", Order = 2)]
        public List<int> collectedItems
        {
            get { return _collectedItems; }
            set { _collectedItems = value; }
        }

        /// <summary>
        /// Only the collected item list goes into the binary data; heroId and _id are carried by
        /// the BSON mapping alone.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _collectedItems);
        }
    } 
}
