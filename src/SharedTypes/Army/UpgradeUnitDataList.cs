/*
 * Keeps the upgrade level of each creature type in one list and lets callers read or set a single
 * creature's level by its id. Each call searches the list from the start, and the whole list goes
 * through the saver as one field.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The hero's creature upgrades (HeroDescription.listUpgradeCreatures).</summary>
    public class UpgradeUnitDataList : IDataStruct
    {
        public List<UpgradeUnitData> listUpgrade = new List<UpgradeUnitData>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref listUpgrade);
        }

        /// <summary>Upgrade level of the creature type (0 when never upgraded).</summary>
        public uint getCreatureUpgradeLevel(uint creatureId)
        {
            // A null list or no matching entry gives level 0. Null entries are skipped, and if an
            // id appears twice, Find returns the first.
            UpgradeUnitData data = listUpgrade == null ? null : listUpgrade.Find(d => d != null && d.creatureId == creatureId);
            return data == null ? 0 : data.upgradeLevel;
        }

        public void setCreatureUpgradeLevel(uint creatureId, uint level)
        {
            // A null list is replaced with an empty one, so the first write has somewhere to go.
            if (listUpgrade == null)
            {
                listUpgrade = new List<UpgradeUnitData>();
            }
            UpgradeUnitData data = listUpgrade.Find(d => d != null && d.creatureId == creatureId);
            if (data == null)
            {
                // An entry is appended only when none exists for the id, so this method never adds
                // a second entry for an id it finds.
                listUpgrade.Add(new UpgradeUnitData { creatureId = creatureId, upgradeLevel = level });
            }
            else
            {
                data.upgradeLevel = level;
            }
        }
    }
}
