using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The best heroes of a PvE challenge, best first.</summary>
    public class PveChallengeLadder : IDataStruct
    {
        public List<PveChallengeLadderRecord> top = new List<PveChallengeLadderRecord>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref top);
        }
    }
}
