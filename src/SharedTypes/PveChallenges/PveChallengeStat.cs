using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's results in one PvE challenge (by its army template).</summary>
    public class PveChallengeStat : IDataStruct
    {
        public uint armyId = uint.MaxValue;
        /// <summary>Hero level when he entered the challenge (the level range is checked against it).</summary>
        public uint startPlayerLevel;
        /// <summary>Best wave reached.</summary>
        public int maxWinWave;
        /// <summary>Waves beaten in the last run.</summary>
        public uint numWinWaves;
        /// <summary>Unix time of the last win.</summary>
        public int lastWinTime;

        public void serialize(ISaver saver)
        {
            saver.Add(ref armyId);
            saver.Add(ref startPlayerLevel);
            saver.Add(ref maxWinWave);
            saver.Add(ref numWinWaves);
            saver.Add(ref lastWinTime);
        }
    }
}
