/*
 * Holds the hero's per-army PvE results; serialize sends the whole list and findData looks one
 * entry up by army.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's results in the PvE challenges.</summary>
    public class PveChallengeStatList : IDataStruct
    {
        public List<PveChallengeStat> list = new List<PveChallengeStat>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref list);
        }

        public PveChallengeStat findData(uint armyId)
        {
            // Null entries are skipped and the first match wins; a null list or no match gives
            // null.
            return list == null ? null : list.Find(s => s != null && s.armyId == armyId);
        }
    }
}
