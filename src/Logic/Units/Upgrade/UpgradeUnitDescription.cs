/*
 * Holds the upgrade levels of one creature, read from the subfolders of its folder and served by
 * 1-based level number.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace DataStructs.UpgradeUnit
{
    /// <summary>All upgrade levels of one creature type; level n is the n-th entry.</summary>
    public class UpgradeUnitDescription
    {
        public uint creatureId;
        private List<UpgradeDescOneLevel> _levels = new List<UpgradeDescOneLevel>();

        public int getUpgradesCount()
        {
            return _levels.Count;
        }

        public UpgradeDescOneLevel getUpgradeDescByLevel(int level)
        {
            // Lookup is by position, not by the level field: with levels 1, 2 and 4 stored, level
            // 3 returns the level-4 entry and level 4 returns null.
            if (level < 1 || level > _levels.Count)
            {
                return null;
            }
            return _levels[level - 1];
        }

        public void Deserialize(CStorageFolder from)
        {
            _levels = new List<UpgradeDescOneLevel>();
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                UpgradeDescOneLevel lvl = new UpgradeDescOneLevel();
                lvl.Deserialize(fld, _levels.Count + 1);
                _levels.Add(lvl);
            }
            // Sorting orders the levels by their level field; equal levels keep no guaranteed
            // order.
            _levels.Sort((a, b) => a.level.CompareTo(b.level));
        }
    }
}
