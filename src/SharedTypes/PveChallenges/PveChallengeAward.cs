using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: the PvE challenge ended; the hero's place in it and the award for that place (empty - none).</summary>
    public class PveChallengeAward : IDataStruct
    {
        public uint challengeId = uint.MaxValue;
        /// <summary>Place of the hero in the challenge ladder.</summary>
        public uint place;
        /// <summary>A ClanPvPChallenge.Subchallenge.AwardDescription.Type.</summary>
        public byte awardType;
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> award = new List<ClanPvPChallenge.Subchallenge.AwardDescription>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref challengeId);
            saver.Add(ref place);
            saver.Add(ref awardType);
            saver.Add(ref award);
        }
    }
}
