using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The PvP top: the best heroes and the rating thresholds of the wider tops.</summary>
    public class PvpTopHeroes : IDataStruct
    {
        public List<PvpTopHeroEntry> topHeroes = new List<PvpTopHeroEntry>();
        public List<RatingTopValue> ratingTopValues = new List<RatingTopValue>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref topHeroes);
            saver.Add(ref ratingTopValues);
        }
    }
}
