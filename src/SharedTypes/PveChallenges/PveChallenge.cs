/*
 * Describes one PvE challenge both as a MongoDB document and as a network message. The Bson
 * attributes map each field to its document name, while serialize sends the same fields in a fixed
 * order. isLevelSuitable is the only logic: it tests a hero level against the stored range.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A PvE challenge: waves of an army template for heroes of a level range, with bronze/silver/gold awards.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class PveChallenge : IDataStruct
    {
        [BsonId]
        public uint _id = uint.MaxValue;
        [BsonElement("armyId")]
        public uint armyId = uint.MaxValue;
        [BsonElement("minPlayerLevel")]
        public uint minPlayerLevel;
        [BsonElement("maxPlayerLevel")]
        public uint maxPlayerLevel;
        [BsonElement("bronzeAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> bronzeAward = new List<ClanPvPChallenge.Subchallenge.AwardDescription>();
        [BsonElement("silverAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> silverAward = new List<ClanPvPChallenge.Subchallenge.AwardDescription>();
        [BsonElement("goldAward")]
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> goldAward = new List<ClanPvPChallenge.Subchallenge.AwardDescription>();

        /// <summary>
        /// The order of the Add calls is the binary layout, so both ends must use the same order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref armyId);
            saver.Add(ref minPlayerLevel);
            saver.Add(ref maxPlayerLevel);
            saver.Add(ref bronzeAward);
            saver.Add(ref silverAward);
            saver.Add(ref goldAward);
        }

        public bool isLevelSuitable(uint level)
        {
            // Both bounds are inclusive. With min 10 and max 20, levels 10 and 20 pass and 21
            // fails. With the defaults of 0 only level 0 passes, and a min above the max lets no
            // level pass.
            return minPlayerLevel <= level && level <= maxPlayerLevel;
        }
    }
}
