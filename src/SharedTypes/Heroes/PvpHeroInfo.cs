using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's rated PvP standing: Elo rating and rated wins/losses.</summary>
    public class PvpHeroInfo : IDataStruct
    {
        public double eloRating;
        public uint winsRPvp;
        public uint losesRPvp;

        /// <summary>The rating rounded for display.</summary>
        public uint iEloRating
        {
            get { return (uint)Math.Round(Math.Max(0.0, eloRating)); }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref eloRating);
            saver.Add(ref winsRPvp);
            saver.Add(ref losesRPvp);
        }
    }
}
