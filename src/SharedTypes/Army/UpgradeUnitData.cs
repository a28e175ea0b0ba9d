using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The upgrade level the hero has bought for one creature type.</summary>
    public class UpgradeUnitData : IDataStruct
    {
        public uint creatureId = uint.MaxValue;
        public uint upgradeLevel;

        public void serialize(ISaver saver)
        {
            saver.Add(ref creatureId);
            saver.Add(ref upgradeLevel);
        }
    }
}
