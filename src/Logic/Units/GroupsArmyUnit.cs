/*
 * Builds a table from a storage tree that maps each top-level folder's name to the uids of the
 * creatures its non-folder items name by shortcut, and answers group lookups and membership tests
 * from it. Each loadData call replaces the whole table, so with no load or a null root every group
 * lookup finds nothing.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace DataStructs
{
    /// <summary>
    /// Named groups of creature types (ResourceLoader.getGroupUnitsData()): each folder is a group whose
    /// items are creature shortcuts.
    /// </summary>
    public static class GroupsArmyUnit
    {
        private static readonly Logger _Log = Logger.get(typeof(GroupsArmyUnit));

        private static Dictionary<string, List<uint>> _groups = new Dictionary<string, List<uint>>();

        public static void loadData(CStorageFolder root)
        {
            // The reset comes before the null check, so a null root clears the earlier groups.
            _groups = new Dictionary<string, List<uint>>();
            if (root == null)
            {
                return;
            }
            foreach (CStorageItem item in root.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                var units = new List<uint>();
                foreach (CStorageItem u in fld.Items)
                {
                    if (u.IsFolder)
                    {
                        continue;
                    }
                    ArmyUnit unit = ArmyUnit.getDescByShortcut(u.asString());
                    if (unit == null)
                    {
                        // An unknown shortcut is logged and dropped; the group keeps its other
                        // creatures and may end up empty.
                        _Log.Error("GroupsArmyUnit.loadData(): unknown creature '{0}' in group '{1}'", u.asString(), fld.Name);
                        continue;
                    }
                    units.Add(unit.uid);
                }
                // A later folder with the same name replaces the earlier group.
                _groups[fld.Name] = units;
            }
        }

        public static List<uint> getGroup(string name)
        {
            List<uint> res;
            return _groups.TryGetValue(name, out res) ? res : null;
        }

        public static bool isInGroup(string name, uint creatureId)
        {
            List<uint> units = getGroup(name);
            return units != null && units.Contains(creatureId);
        }
    }
}
