/*
 * Describes a clan PvP challenge period and its sub-challenges. Each sub-challenge has entry
 * limits, creature requirements, localized texts and three award lists, one for each place. The
 * same classes map to MongoDB documents by their BsonElement names, ignoring unknown stored
 * fields, and travel to clients through the binary saver, where every serialize writes its fields
 * in a fixed order. getChallengeByIndex picks a sub-challenge by its bronze, silver or gold index.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// A clan PvP challenge (a period with up to three sub-challenges, bronze/silver/gold): who may fight in
    /// each, with which creatures, how many wins it takes and what it awards.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class ClanPvPChallenge : IDataStruct
    {
        /// <summary>
        /// getChallengeByIndex returns the first stage whose currIndex matches, so a later stage
        /// with the same index is never found.
        /// </summary>
        [BsonIgnoreExtraElements]
        public class Subchallenge : IDataStruct
        {
            /// <summary>Which sub-challenge; Unknown (0) also means "after none".</summary>
            public enum IndexNumber : byte
            {
                Unknown = 0,
                /// <summary>
                /// Bronze, Silver and Gold follow Unknown and so take the values 1, 2 and 3.
                /// </summary>
                Bronze,
                Silver,
                Gold,
            }

            /// <summary>Result of one battle of a sub-challenge (sent with the battle-result event).</summary>
            public enum BattleResult : byte
            {
                /// <summary>
                /// The values are 0, 1 and 2 in the order written, and they travel as a single
                /// byte.
                /// </summary>
                Lose,
                Win,
                /// <summary>A win that completed the sub-challenge.</summary>
                WinDone,
            }

            /// <summary>A creature the army must (necessaryUnits) or may (availableUnits) hold.</summary>
            [BsonIgnoreExtraElements]
            public class UnitDescription : IDataStruct
            {
                [BsonElement("unitId")]
                public uint unitId = uint.MaxValue;
                [BsonElement("minStack")]
                public int minStack;
                [BsonElement("minLeadershipPercent")]
                public double minLeadershipPercent;
                [BsonElement("minUpgradeLevel")]
                public byte minUpgradeLevel;

                /// <summary>
                /// Writes four fields in this fixed order, which the reading side must match.
                /// </summary>
                public void serialize(ISaver saver)
                {
                    saver.Add(ref unitId);
                    saver.Add(ref minStack);
                    saver.Add(ref minLeadershipPercent);
                    saver.Add(ref minUpgradeLevel);
                }
            }

            [BsonIgnoreExtraElements]
            public class AwardDescription : IDataStruct
            {
                /// <summary>Which award of the sub-challenge (by the clan's place).</summary>
                public enum Type : byte
                {
                    /// <summary>
                    /// These values start at 0, unlike IndexNumber, so Type.Bronze is 0 while
                    /// IndexNumber.Bronze is 1. ClanChallengeAward.awardType carries this enum as a
                    /// byte.
                    /// </summary>
                    Bronze,
                    Silver,
                    Gold,
                }

                /// <summary>
                /// Defaults to uint.MaxValue until an item is set, matching the other ids in these
                /// types.
                /// </summary>
                [BsonElement("itemId")]
                public uint itemId = uint.MaxValue;
                [BsonElement("count")]
                public uint count;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref itemId);
                    saver.Add(ref count);
                }
            }

            /// <summary>Text of the sub-challenge in one language.</summary>
            [BsonIgnoreExtraElements]
            public class Description : IDataStruct
            {
                /// <summary>
                /// Neither field has a default, so a new Description holds a null language and a
                /// null text until it is filled or read.
                /// </summary>
                [BsonElement("language")]
                public string language;
                [BsonElement("description")]
                public string description;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref language);
                    saver.Add(ref description);
                }
            }

            /// <summary>
            /// Stored as "index" in MongoDB. This is the value getChallengeByIndex matches on.
            /// </summary>
            [BsonElement("index")]
            public IndexNumber currIndex;
            /// <summary>The sub-challenge that must be finished first (Unknown: open from the start).</summary>
            [BsonElement("canStartAfter")]
            public IndexNumber canStartAfter;
            /// <summary>Wins that finish the sub-challenge.</summary>
            [BsonElement("win")]
            public ushort win;
            [BsonElement("eloRating")]
            public double eloRating;
            [BsonElement("maxEloRating")]
            public double maxEloRating;
            [BsonElement("minPlayerLevel")]
            public uint minPlayerLevel;
            [BsonElement("maxPlayerLevel")]
            public uint maxPlayerLevel;
            [BsonElement("minClanLevel")]
            public uint minClanLevel;
            [BsonElement("maxClanLevel")]
            public uint maxClanLevel;
            [BsonElement("necessaryUnits")]
            public List<UnitDescription> necessaryUnits = new List<UnitDescription>();
            [BsonElement("availableUnits")]
            public List<UnitDescription> availableUnits = new List<UnitDescription>();
            [BsonElement("descriptions")]
            public List<Description> descriptions = new List<Description>();
            [BsonElement("bronzeAward")]
            public List<AwardDescription> bronzeAward = new List<AwardDescription>();
            [BsonElement("silverAward")]
            public List<AwardDescription> silverAward = new List<AwardDescription>();
            [BsonElement("goldAward")]
            public List<AwardDescription> goldAward = new List<AwardDescription>();

            public void serialize(ISaver saver)
            {
                // The enums are copied into bytes because the saver takes a byte by ref, and the
                // bytes are cast back after both calls. When reading, the enums take the values
                // that arrived; when writing, they keep the values they had.
                byte index = (byte)currIndex;
                byte after = (byte)canStartAfter;
                saver.Add(ref index);
                saver.Add(ref after);
                currIndex = (IndexNumber)index;
                canStartAfter = (IndexNumber)after;
                // From here on, the order must match the other side exactly: the win count, the
                // ratings, the level limits, and then the six lists.
                saver.Add(ref win);
                saver.Add(ref eloRating);
                saver.Add(ref maxEloRating);
                saver.Add(ref minPlayerLevel);
                saver.Add(ref maxPlayerLevel);
                saver.Add(ref minClanLevel);
                saver.Add(ref maxClanLevel);
                saver.Add(ref necessaryUnits);
                saver.Add(ref availableUnits);
                saver.Add(ref descriptions);
                saver.Add(ref bronzeAward);
                saver.Add(ref silverAward);
                saver.Add(ref goldAward);
            }
        }

        /// <summary>
        /// The MongoDB document key. It holds uint.MaxValue until a real id is set.
        /// </summary>
        [BsonId]
        public uint _id = uint.MaxValue;
        /// <summary>Unix time of the start.</summary>
        [BsonElement("startTime")]
        public int startTime;
        /// <summary>Unix time of the end.</summary>
        [BsonElement("endTime")]
        public int endTime;
        [BsonElement("subchallenges")]
        public List<Subchallenge> subchallenges = new List<Subchallenge>();

        /// <summary>
        /// Writes the id and the start and end times, then the sub-challenge list, each of which
        /// serializes itself in its own fixed order.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _id);
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            saver.Add(ref subchallenges);
        }

        public bool getChallengeByIndex(Subchallenge.IndexNumber index, out Subchallenge subchallenge)
        {
            // A null list leaves subchallenge null. Null entries are skipped and the first stage
            // with a matching currIndex is taken. For example, asking for Silver in a list holding
            // only Bronze and Gold sets subchallenge to null and returns false.
            subchallenge = subchallenges == null ? null : subchallenges.Find(s => s != null && s.currIndex == index);
            return subchallenge != null;
        }
    }
}
