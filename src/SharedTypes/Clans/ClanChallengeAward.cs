using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: the clan finished a sub-challenge and its members get the award.</summary>
    public class ClanChallengeAward : IDataStruct
    {
        public uint challengeId = uint.MaxValue;
        /// <summary>A ClanPvPChallenge.Subchallenge.IndexNumber.</summary>
        public byte subchallengeIndex;
        /// <summary>Place of the clan in the sub-challenge.</summary>
        public uint place;
        /// <summary>A ClanPvPChallenge.Subchallenge.AwardDescription.Type.</summary>
        public byte awardType;
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> award = new List<ClanPvPChallenge.Subchallenge.AwardDescription>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref challengeId);
            saver.Add(ref subchallengeIndex);
            saver.Add(ref place);
            saver.Add(ref awardType);
            saver.Add(ref award);
        }
    }
}
