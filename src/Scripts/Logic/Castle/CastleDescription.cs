/*
 * Loads castle buildings from a storage folder, looks them up by id or tag, validates them and
 * writes them back. Deserialize clears the list and reads each subfolder of the buildings folder
 * as one building. checkData is a separate pass that loading does not run. Serialize writes the
 * same three keys, so a saved list can be read again.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Castle
{
    /// <summary>Постройка замка в data/castle_config.xml: id, тег и наибольший уровень.</summary>
    public class CastleBuildingDescription
    {
        public uint id;
        public string tag = string.Empty;
        public uint maxLevel;
    }

    /// <summary>
    /// Статическое описание замка героя (data/castle_config.xml, LogicSession.castleDescription):
    /// постройки и пределы их уровней.
    /// </summary>
    public class CastleDescription : IDeserialisable
    {
        private static readonly Logger _log = Logger.get(typeof(CastleDescription));

        /// <summary>
        /// These keys are shared by Deserialize and Serialize, so reading and writing use the same
        /// names.
        /// </summary>
        private const string AD_BUILDINGS = "buildings";
        private const string AD_ID = "id";
        private const string AD_TAG = "tag";
        private const string AD_MAX_LEVEL = "max_level";

        public readonly List<CastleBuildingDescription> buildings = new List<CastleBuildingDescription>();

        public CastleBuildingDescription getBuilding(uint id)
        {
            // Both lookups return the first match or null, so an entry whose id or tag repeats an
            // earlier one is never found. checkData rejects duplicate ids but not duplicate tags.
            return buildings.Find(b => b.id == id);
        }

        public CastleBuildingDescription getBuilding(string tag)
        {
            return buildings.Find(b => b.tag == tag);
        }

        /// <summary>Данные годны: у построек разные id, есть теги и наибольший уровень не меньше 1.</summary>
        public bool checkData()
        {
            HashSet<uint> ids = new HashSet<uint>();
            foreach (CastleBuildingDescription building in buildings)
            {
                // HashSet.Add returns false for an id already seen, so the check fails on the
                // second entry of a pair. Ids 1, 2, 1 fail on the third building.
                if (!ids.Add(building.id))
                {
                    _log.Error("Castle building id {0} is used twice", building.id);
                    return false;
                }
                // A building with tag "wall" and maxLevel 0 fails here even when its id is unique.
                if (string.IsNullOrEmpty(building.tag) || building.maxLevel == 0)
                {
                    _log.Error("Castle building {0} has no tag or max level", building.id);
                    return false;
                }
            }
            return true;
        }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            // The list is cleared before the folder check, so a source with no buildings folder
            // leaves it empty instead of keeping old entries.
            buildings.Clear();
            CStorageFolder folder = from.GetFolder(AD_BUILDINGS);
            if (folder == null)
            {
                return;
            }
            foreach (CStorageItem item in folder.Items)
            {
                CStorageFolder node = item as CStorageFolder;
                if (node == null)
                {
                    continue;
                }
                buildings.Add(new CastleBuildingDescription
                {
                    id = node.GetItemAsUInt(AD_ID),
                    tag = node.GetItemAsString(AD_TAG),
                    maxLevel = node.GetItemAsUInt(AD_MAX_LEVEL)
                });
            }
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            CStorageFolder folder = to.GetOrAddFolder(AD_BUILDINGS);
            foreach (CastleBuildingDescription building in buildings)
            {
                // Each building becomes a folder with an empty name, because Deserialize walks the
                // children in order and ignores their names.
                CStorageFolder node = folder.AddFolder(string.Empty);
                node.AddItem(AD_ID, building.id);
                node.AddItem(AD_TAG, building.tag);
                node.AddItem(AD_MAX_LEVEL, building.maxLevel);
            }
        }
    }
}
