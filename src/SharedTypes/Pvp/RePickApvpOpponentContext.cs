using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Answer to a request to pick another async-PvP opponent: the purchase context (empty when refused).</summary>
    public class RePickApvpOpponentContext : IDataStruct
    {
        public string tradeContext = string.Empty;
        /// <summary>How many times the opponent was picked again today.</summary>
        public uint repickCount;

        public void serialize(ISaver saver)
        {
            saver.Add(ref tradeContext);
            saver.Add(ref repickCount);
        }
    }
}
