/*
 * Keeps the hero's received achievements in one list. The list is stored in MongoDB under the
 * element "list" and is written or read over the network by serialize.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes.GlobalImpacts
{
    /// <summary>Полученные героем достижения (HeroDescription.achievements), в порядке получения.</summary>
    [BsonIgnoreExtraElements]
    public class AchievementList : IDataStruct
    {
        [BsonElement("list", Order = 1)]
        public List<AchievementId> list = new List<AchievementId>();

        public AchievementList()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref list);
        }
    }
}
