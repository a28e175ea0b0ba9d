/*
 * Quest templates keyed by uid. Deserialize replaces the dictionary. Find returns null for an
 * unknown uid, and FindAll returns a new list of the quests that pass the predicate.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>The quest templates, by quest uid.</summary>
    public class CQuestContainer
    {
        private Dictionary<uint, CQuest> _quests = new Dictionary<uint, CQuest>();

        public int Count
        {
            get { return _quests.Count; }
        }

        public void Deserialize(CStorageFolder from)
        {
            _quests = InfoDictionaryLoader<CQuest>.Load(from);
        }

        public CQuest Find(uint questUid)
        {
            CQuest res = null;
            _quests.TryGetValue(questUid, out res);
            return res;
        }

        public List<CQuest> FindAll(Predicate<CQuest> match)
        {
            var res = new List<CQuest>();
            // Scans every quest. Results follow the dictionary's enumeration order, which is not
            // the uid order.
            foreach (CQuest q in _quests.Values)
            {
                if (match(q))
                {
                    res.Add(q);
                }
            }
            return res;
        }
    }
}
