/*
 * Describes an enemy army read from storage: uid, text id of the name, portrait, level, and stacks
 * of creature id and count. Deserialize fills it from a folder and uses defaults for missing
 * items. Serialize writes the same item names back, so InfoDictionaryLoader can load it again.
 */
using System;
using System.Collections.Generic;
using SharedTypes;
using Storage;

namespace Logic
{
    /// <summary>Static description of an enemy army (the "army_templates" data): its name, portrait and stacks.</summary>
    public class ArmyTemplate : IUid, IDeserialisable
    {
        public uint uid { get; private set; }
        /// <summary>Text id of the army name.</summary>
        public string name { get; private set; }
        /// <summary>Portrait file under the avatars folder.</summary>
        public string icon { get; private set; }
        public uint level { get; private set; }
        public List<StackDescription> stacks { get; private set; }

        public ArmyTemplate()
        {
            // uint.MaxValue marks a template whose uid has not been read.
            uid = uint.MaxValue;
            name = icon = string.Empty;
            stacks = new List<StackDescription>();
        }

        public uint getUid()
        {
            return uid;
        }

        public void Deserialize(CStorageFolder from, params object[] parameters)
        {
            uid = from.GetItemAsUInt("uid", uint.MaxValue);
            // A missing name falls back to a text id built from the uid; uid 12 gives
            // "army_12_name".
            name = from.GetItemAsString("name", "army_" + uid + "_name");
            icon = from.GetItemAsString("icon", string.Empty);
            level = from.GetItemAsUInt("level", 1);
            stacks = new List<StackDescription>();
            CStorageFolder stacksFld = from.GetFolder("stacks");
            // A template without a stacks folder keeps an empty stack list.
            if (stacksFld == null)
            {
                return;
            }
            foreach (CStorageItem item in stacksFld.Items)
            {
                CStorageFolder s = item as CStorageFolder;
                if (s == null)
                {
                    continue;
                }
                uint creatureId = s.GetItemAsUInt("creature_id", uint.MaxValue);
                // A stack gives its creature either by id or by a "tag" shortcut. If neither
                // resolves, the stack is still added with uint.MaxValue as its creature, and its
                // count defaults to 0.
                if (creatureId == uint.MaxValue)
                {
                    DataStructs.ArmyUnit unit = DataStructs.ArmyUnit.getDescByShortcut(s.GetItemAsString("tag", string.Empty));
                    creatureId = unit == null ? uint.MaxValue : unit.uid;
                }
                stacks.Add(new StackDescription(creatureId, s.GetItemAsUInt("count", 0)));
            }
        }

        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            to.AddItem("uid", uid);
            to.AddItem("name", name);
            to.AddItem("icon", icon);
            to.AddItem("level", level);
            CStorageFolder stacksFld = to.AddFolder("stacks");
            foreach (StackDescription s in stacks)
            {
                // Each stack is written with creature_id only, so a stack read from a tag reads
                // back by id after a save.
                CStorageFolder f = stacksFld.AddFolder("stack");
                f.AddItem("creature_id", s.creature_id);
                f.AddItem("count", s.count);
            }
        }
    }
}
