using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The clan rating top: parallel lists of clan ids, ratings, clan data (a serialized ClanTop.Data) and
    /// challenge progress (JSON of a SubchallengeProgress, empty when none), and the player's clan place.
    /// </summary>
    public class ClanTop : IDataStruct
    {
        /// <summary>What the top keeps of a clan.</summary>
        public class Data : IDataStruct
        {
            public string fullName = string.Empty;
            public string shortName = string.Empty;
            /// <summary>Clan points (the clan level comes from them).</summary>
            public uint points;

            public void serialize(ISaver saver)
            {
                saver.Add(ref fullName);
                saver.Add(ref shortName);
                saver.Add(ref points);
            }
        }

        public List<string> ids = new List<string>();
        public List<double> ratings = new List<double>();
        public List<string> data = new List<string>();
        public List<string> subchallengeProgress = new List<string>();
        /// <summary>Place of the player's clan (from 1), 0 when it is not rated.</summary>
        public int selfClanPlaceInTheTop;

        public void serialize(ISaver saver)
        {
            saver.Add(ref ids);
            saver.Add(ref ratings);
            saver.Add(ref data);
            saver.Add(ref subchallengeProgress);
            saver.Add(ref selfClanPlaceInTheTop);
        }
    }
}
