/*
 * Stores a hero's dungeon requests and request cooldowns in two forms. The BSON document takes its
 * element names and order from the property attributes, while the binary form is built by
 * serialize.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class HeroDungeons : IDataStruct
    {
        private ulong _heroId;
        private List<HeroDungeonInfo> _requests = new List<HeroDungeonInfo>();
        private List<DungeonRequestCooldown> _cooldown = new List<DungeonRequestCooldown>();
        
        public HeroDungeons() { ;}
        
        [BsonId]
        public ObjectId _id { get; set; }

        [BsonElement("heroId", Order = 1)]
        public ulong heroId
        {
            get { return _heroId; }
            set { _heroId = value; }
        }

        [BsonElement("requests", Order = 2)]
        public List<HeroDungeonInfo> requests
        {
            get { return _requests; }
            set { _requests = value; }
        }

        [BsonElement("cooldown", Order = 3)]
        public List<DungeonRequestCooldown> cooldown
        {
            get { return _cooldown; }
            set { _cooldown = value; }
        }

        /// <summary>
        /// The binary data carries the requests list and then the cooldown list; heroId and _id are
        /// left out, so they exist only in the BSON document.
        /// </summary>
        public void serialize(ISaver saver)
        {
           
            saver.Add(ref _requests);
            saver.Add(ref _cooldown);
        }
    }
}
