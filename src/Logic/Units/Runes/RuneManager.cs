/*
 * Keeps one lazily created set of rune descriptions keyed by rune uid, filled from the runes data
 * on the first load request and read through getRuneInstance. Until a load succeeds the table is
 * null, isLoaded is false and every lookup returns null.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Runes
{
    /// <summary>All rune descriptions, loaded from the "runes" data.</summary>
    public class RuneManager
    {
        private static readonly Logger _Log = Logger.get(typeof(RuneManager));

        public const string RUNES_FILE_NAME = "runes";

        private static RuneManager _instance;
        public static RuneManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RuneManager();
                }
                return _instance;
            }
        }

        private Dictionary<uint, Rune> _runes;

        public bool isLoaded
        {
            get { return _runes != null; }
        }

        /// <summary>Loads the runes once (LogicSession and Arena both ask).</summary>
        public bool loadRunesDataForClient()
        {
            // After any successful load, including a direct loadFromStorageFolder call, this
            // returns true without reading the data again.
            if (_runes != null)
            {
                return true;
            }
            CStorageFolder root = ResourceLoader.loadData(RUNES_FILE_NAME);
            if (root == null)
            {
                // A missing data file leaves the table null, so the next call tries again.
                _Log.Error("RuneManager.loadRunesDataForClient(): no '{0}' data", RUNES_FILE_NAME);
                return false;
            }
            return loadFromStorageFolder(root);
        }

        public bool loadFromStorageFolder(CStorageFolder root)
        {
            var runes = new Dictionary<uint, Rune>();
            foreach (CStorageItem item in root.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                Rune rune = new Rune();
                rune.Deserialize(fld);
                // uint.MaxValue is the default Rune.Deserialize uses for a missing uid; of two
                // folders with the same uid, the first is kept.
                if (rune.uid == uint.MaxValue || runes.ContainsKey(rune.uid))
                {
                    _Log.Error("RuneManager: wrong or duplicate rune uid in '{0}'", fld.Name);
                    continue;
                }
                runes.Add(rune.uid, rune);
            }
            // The table is swapped in only after all folders are read, and the result is true even
            // if every folder was rejected.
            _runes = runes;
            return true;
        }

        /// <summary>The rune whose id is the value of a rune item, or null.</summary>
        public Rune getRuneInstance(uint runeId)
        {
            Rune res = null;
            if (_runes != null)
            {
                _runes.TryGetValue(runeId, out res);
            }
            return res;
        }
    }
}
