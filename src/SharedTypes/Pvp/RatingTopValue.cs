using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A rating threshold of the PvP top: the rating needed to be in the top number.</summary>
    public class RatingTopValue : IDataStruct
    {
        /// <summary>Size of the top (e.g. 1000 for "top 1000").</summary>
        public uint number;
        public double rating;

        public void serialize(ISaver saver)
        {
            saver.Add(ref number);
            saver.Add(ref rating);
        }
    }
}
