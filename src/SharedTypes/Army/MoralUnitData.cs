using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Morale of one creature type of the hero, and when it last started to restore.</summary>
    public class MoralUnitData : IDataStruct
    {
        public uint creatureId = uint.MaxValue;
        /// <summary>Morale points (between the tier's min and max, BaseCoefficients).</summary>
        public float moral;
        /// <summary>Unix time from which the morale restores by one point each restore period.</summary>
        public int restoreTime;

        public void serialize(ISaver saver)
        {
            saver.Add(ref creatureId);
            saver.Add(ref moral);
            saver.Add(ref restoreTime);
        }
    }
}
