using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A clan's progress in the clan challenge, as the clan top shows it (sent as JSON or by the struct saver).</summary>
    public class SubchallengeProgress : IDataStruct
    {
        /// <summary>A ClanPvPChallenge.Subchallenge.IndexNumber: the last sub-challenge with wins.</summary>
        public byte indexNumber;
        public ushort currWins;
        /// <summary>Wins the sub-challenge takes.</summary>
        public ushort commonWins;
        /// <summary>All sub-challenges finished.</summary>
        public bool completeAll;

        public void serialize(ISaver saver)
        {
            saver.Add(ref indexNumber);
            saver.Add(ref currWins);
            saver.Add(ref commonWins);
            saver.Add(ref completeAll);
        }
    }
}
