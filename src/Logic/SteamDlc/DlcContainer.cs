/*
 * Builds a name-keyed index of DLC descriptions from a storage folder. create walks the root's
 * child folders and lets DlcDescription.Deserialize fill each one. It logs and skips entries that
 * fail or repeat an earlier name. Callers then enumerate the entries or look one up through
 * tryGetDlc.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace SteamDlc
{
    /// <summary>
    /// Дополнения Steam из rpg_params.xml (папка steam_dlc, по папке на дополнение). Пустая или отсутствующая
    /// папка - дополнений нет.
    /// </summary>
    public class DlcContainer
    {
        private static readonly Logger _log = Logger.get(typeof(DlcContainer));

        private readonly Dictionary<string, DlcDescription> _dlcs = new Dictionary<string, DlcDescription>();

        /// <summary>
        /// The constructor is private, so create is the only way to get an instance.
        /// </summary>
        private DlcContainer()
        {
        }

        /// <summary>Контейнер из папки данных (null - пустой контейнер). Описания без имени пропускаются.</summary>
        public static DlcContainer create(CStorageFolder root)
        {
            DlcContainer container = new DlcContainer();
            if (root == null)
            {
                return container;
            }
            foreach (CStorageItem item in root.Items)
            {
                // Plain values directly under the root are ignored; only subfolders describe DLCs.
                CStorageFolder node = item as CStorageFolder;
                if (node == null)
                {
                    continue;
                }
                DlcDescription dlc = new DlcDescription();
                if (!dlc.Deserialize(node))
                {
                    _log.Error("Steam DLC description without name is skipped");
                    continue;
                }
                // On a duplicate, the first folder in Items order wins and later ones are only
                // logged.
                if (container._dlcs.ContainsKey(dlc.name))
                {
                    _log.Error("Steam DLC '{0}' is described twice", dlc.name);
                    continue;
                }
                container._dlcs.Add(dlc.name, dlc);
            }
            return container;
        }

        public int Count
        {
            get { return _dlcs.Count; }
        }

        public IEnumerable<DlcDescription> dlcs
        {
            get { return _dlcs.Values; }
        }

        public bool tryGetDlc(string name, out DlcDescription description)
        {
            // description is set to null first, so every false return leaves it null. This
            // includes a null name, which TryGetValue would reject with an exception.
            description = null;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return _dlcs.TryGetValue(name, out description);
        }
    }
}
