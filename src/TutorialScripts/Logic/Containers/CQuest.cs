/*
 * Holds one quest record. Deserialize reads each key with a fallback, including army ids from the
 * "armies" subfolder, and Serialize writes the same keys back. getRelativeDifficulty compares the
 * quest level with a hero level, using a tolerance taken from the session's coefficients. Clone
 * returns a copy that owns its own Armies list.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>Static description of a quest (the "quests" data): who gives it, its texts, level and kind.</summary>
    public class CQuest : IUid, IDeserialisable, ICloneable
    {
        /// <summary>Difficulty of a quest relative to the hero level, in growing order.</summary>
        public enum DifficultyType
        {
            Easy,
            Normal,
            Hard,
        }

        public uint UID { get; private set; }
        public string Tag { get; private set; }
        /// <summary>The actor who gives the quest.</summary>
        public uint ActorUID { get; private set; }
        public string NameLabel { get; private set; }
        public string DescLabel { get; private set; }
        /// <summary>Level of the quest.</summary>
        public uint Difficulty { get; private set; }
        /// <summary>A story (primary) quest rather than a side one.</summary>
        public bool Primary { get; private set; }
        public bool isDaily { get; private set; }
        /// <summary>Armies that the quest asks to beat.</summary>
        public List<uint> Armies { get; private set; }

        public CQuest()
        {
            // uint.MaxValue marks a missing uid or actor, matching the Deserialize defaults.
            UID = uint.MaxValue;
            ActorUID = uint.MaxValue;
            Tag = NameLabel = DescLabel = string.Empty;
            Armies = new List<uint>();
        }

        public uint getUid()
        {
            return UID;
        }

        public bool IsPrimary()
        {
            return Primary;
        }

        /// <summary>How hard the quest is for a hero of playerLvl (QuestsParams.questLevelDelta levels either way is Normal).</summary>
        public DifficultyType getRelativeDifficulty(uint playerLvl)
        {
            // Casting to int lets the difference go negative: quest level 3 against hero level 5
            // gives -2 instead of a wrapped uint.
            int delta = (int)Difficulty - (int)playerLvl;
            // Without a session or its quest parameters the tolerance stays 0, so only an exact
            // level match is Normal.
            int levelDelta = 0;
            var session = GameCore.getSession();
            if (session != null && session.baseCoefficients != null && session.baseCoefficients.questsParams != null)
            {
                levelDelta = (int)session.baseCoefficients.questsParams.questLevelDelta;
            }
            // With a tolerance of 2: quest 8 against hero 5 gives delta 3 > 2, so Hard; quest 3
            // against hero 5 gives -2, which is not < -2, so Normal; quest 2 gives -3, so Easy.
            if (delta > levelDelta)
            {
                return DifficultyType.Hard;
            }
            if (delta < -levelDelta)
            {
                return DifficultyType.Easy;
            }
            return DifficultyType.Normal;
        }

        public object Clone()
        {
            CQuest res = (CQuest)MemberwiseClone();
            // MemberwiseClone would share the Armies list. A new list keeps edits to the clone's
            // armies from reaching the original.
            res.Armies = new List<uint>(Armies);
            return res;
        }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            UID = from.GetItemAsUInt("uid", uint.MaxValue);
            Tag = from.GetItemAsString("tag", string.Empty);
            ActorUID = from.GetItemAsUInt("actor", uint.MaxValue);
            // UID is read first so the default label can use it; for example, uid 12 gives
            // "quest_12_name".
            NameLabel = from.GetItemAsString("name", "quest_" + UID + "_name");
            DescLabel = from.GetItemAsString("desc", "quest_" + UID + "_desc");
            // A missing level gives 1.
            Difficulty = from.GetItemAsUInt("level", 1);
            Primary = from.GetItemAsBool("primary", false);
            isDaily = from.GetItemAsBool("daily", false);
            // The list is recreated so a repeated Deserialize does not add to the old army ids.
            Armies = new List<uint>();
            CStorageFolder armies = from.GetFolder("armies");
            if (armies != null)
            {
                foreach (CStorageItem item in armies.Items)
                {
                    // Subfolders are skipped; every plain item counts as an army id, whatever its
                    // key.
                    if (!item.IsFolder)
                    {
                        Armies.Add(item.asUInt());
                    }
                }
            }
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem("uid", UID);
            to.AddItem("tag", Tag);
            to.AddItem("actor", ActorUID);
            to.AddItem("name", NameLabel);
            to.AddItem("desc", DescLabel);
            to.AddItem("level", Difficulty);
            to.AddItem("primary", Primary);
            to.AddItem("daily", isDaily);
            CStorageFolder armies = to.AddFolder("armies");
            // Every army is written under the same key "army"; Deserialize does not look at the
            // key.
            Armies.ForEach(a => armies.AddItem("army", a));
        }
    }
}
