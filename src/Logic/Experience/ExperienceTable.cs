using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Experience
{
    /// <summary>
    /// Hero experience by level, from the "exp_level" data: each item (or folder with "level" and "exp")
    /// gives the total experience at which that level is reached.
    /// </summary>
    public class ExperienceTable
    {
        private static readonly Logger _Log = Logger.get(typeof(ExperienceTable));

        /// <summary>_expByLevel[n] is the experience at which level n + 1 starts.</summary>
        private List<uint> _expByLevel = new List<uint>();

        public int maxLevel
        {
            get { return _expByLevel.Count; }
        }

        public bool loadFromStorageFolder(CStorageFolder from)
        {
            _expByLevel = new List<uint>();
            if (from == null)
            {
                _Log.Error("ExperienceTable: no data");
                return false;
            }
            var pairs = new List<KeyValuePair<int, uint>>();
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld != null)
                {
                    pairs.Add(new KeyValuePair<int, uint>(fld.GetItemAsInt("level", pairs.Count + 1), fld.GetItemAsUInt("exp", 0)));
                }
                else
                {
                    int level;
                    if (!int.TryParse(item.Name.TrimStart('l', 'v', 'L', 'V', '_'), out level))
                    {
                        level = pairs.Count + 1;
                    }
                    pairs.Add(new KeyValuePair<int, uint>(level, item.asUInt()));
                }
            }
            pairs.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (var p in pairs)
            {
                _expByLevel.Add(p.Value);
            }
            return _expByLevel.Count > 0;
        }

        /// <summary>Experience at which the hero reaches level (levels start at 1).</summary>
        public uint getExpByLvl(int level)
        {
            if (_expByLevel.Count == 0 || level < 1)
            {
                return 0;
            }
            return _expByLevel[Math.Min(level, _expByLevel.Count) - 1];
        }

        /// <summary>Experience needed for the level after level; at the last level, the last level's experience.</summary>
        public uint getNextExpByLvl(int level)
        {
            return getExpByLvl(level + 1);
        }

        /// <summary>The level reached with exp experience.</summary>
        public int getLvlByExp(uint exp)
        {
            int level = 1;
            for (int i = 0; i < _expByLevel.Count; ++i)
            {
                if (exp >= _expByLevel[i])
                {
                    level = i + 1;
                }
            }
            return level;
        }
    }
}
