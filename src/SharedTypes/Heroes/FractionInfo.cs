using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's standing with a fraction: reputation and the fraction's currency (also sent as a change event).</summary>
    public class FractionInfo : IDataStruct
    {
        public uint fractionId = uint.MaxValue;
        public int reputation;
        public int currency;

        public void serialize(ISaver saver)
        {
            saver.Add(ref fractionId);
            saver.Add(ref reputation);
            saver.Add(ref currency);
        }
    }
}
