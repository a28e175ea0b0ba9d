using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>One hero in the ladder of a PvE challenge.</summary>
    public class PveChallengeLadderRecord : IDataStruct
    {
        public ulong heroId = ulong.MaxValue;
        public uint heroLevel;
        public string heroName = string.Empty;
        /// <summary>Best number of waves beaten in one run.</summary>
        public int maxWavesDefeated;
        /// <summary>Waves beaten in the last run.</summary>
        public int numWavesDefeated;
        /// <summary>Unix time of the last win.</summary>
        public int time;

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref heroLevel);
            saver.Add(ref heroName);
            saver.Add(ref maxWavesDefeated);
            saver.Add(ref numWavesDefeated);
            saver.Add(ref time);
        }
    }
}
