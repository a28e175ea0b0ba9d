/*
 * Tracks friend spells for one battle as per-friend entries found by hero id, plus shared counters
 * that canUse checks together. onUsed consumes a cast, onNewRound reopens the per-round slot, and
 * serialize reads or writes everything in one fixed order.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using Protocol;
using RPG;

namespace BattleLogic1
{
    // Spells that the friends of a hero lend it for a battle: one spell a friend, a few casts a battle,
    // at most one a round, none in the first rounds (start cooldown).
    public class FriendSpells : IDataStruct
    {
        /// <summary>
        /// A spellId of uint.MaxValue means no spell, and spellInstance then stays null.
        /// </summary>
        public class SpellData : IDataStruct
        {
            public ObjectId heroId      = ObjectId.invalidId;
            public uint     spellId     = uint.MaxValue;
            public bool     alreadyUse  = false;
            public bool     online      = false;

            private AbilityBase _spellInstance;

            public AbilityBase spellInstance
            {
                get
                {
                    // The looked-up instance is cached, but a failed lookup leaves it null, so the
                    // lookup runs again on the next read.
                    if (_spellInstance == null && spellId != uint.MaxValue)
                    {
                        AbilityBase ab = AbilityBase.getAbilityById(spellId);
                        _spellInstance = (ab == null) ? null : ab.getInstance();
                    }
                    return _spellInstance;
                }
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref heroId.value);
                saver.Add(ref spellId);
                saver.Add(ref alreadyUse);
                saver.Add(ref online);
                // Reading may bring a new spellId, so the cache is dropped and rebuilt on the next
                // access instead of keeping the old spell.
                if (saver.isReader())
                {
                    _spellInstance = null;
                }
            }
        }

        public List<SpellData>  spellsList              = new List<SpellData>();
        public uint             spellsLeft              = 0;
        public bool             inStartCooldown         = false;
        public bool             alreadyUseInThisRound   = false;

        public SpellData find(ObjectId heroId)
        {
            // Gives the first entry with this hero id, or null when none matches.
            return (spellsList == null) ? null : spellsList.Find(sd => sd.heroId == heroId);
        }

        public bool canUse(ObjectId heroId)
        {
            SpellData sd = find(heroId);
            // Example: spellsLeft 2, no cooldown, nothing cast this round and an unused entry
            // gives true; after onUsed it is false until the next round, and false for that friend
            // for good.
            return sd != null && !sd.alreadyUse && spellsLeft > 0 && !inStartCooldown && !alreadyUseInThisRound;
        }

        // The cast of a spell, as the server confirmed it.
        public void onUsed(ObjectId heroId)
        {
            SpellData sd = find(heroId);
            if (sd != null)
            {
                sd.alreadyUse = true;
            }
            // The guard stops the uint from wrapping to uint.MaxValue at zero.
            if (spellsLeft > 0)
            {
                --spellsLeft;
            }
            alreadyUseInThisRound = true;
        }

        public void onNewRound()
        {
            alreadyUseInThisRound = false;
        }

        public void serialize(ISaver saver)
        {
            // Reading and writing share this order, so reordering fields changes the stored
            // layout.
            saver.Add(ref spellsList);
            saver.Add(ref spellsLeft);
            saver.Add(ref inStartCooldown);
            saver.Add(ref alreadyUseInThisRound);
        }
    }
}
