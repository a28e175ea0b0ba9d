using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Result of a creature upgrade attempt: the creature, the level it went for, and whether it succeeded.</summary>
    public class UpgradeCreatureResult : IDataStruct
    {
        public uint creatureId = uint.MaxValue;
        public int newUpgradeLevel;
        public bool isOk;

        public UpgradeCreatureResult()
        {
        }

        public UpgradeCreatureResult(uint creatureId, uint newUpgradeLevel, bool isOk)
        {
            this.creatureId = creatureId;
            this.newUpgradeLevel = (int)newUpgradeLevel;
            this.isOk = isOk;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref creatureId);
            saver.Add(ref newUpgradeLevel);
            saver.Add(ref isOk);
        }
    }
}
