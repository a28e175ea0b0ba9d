using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>A dungeon army of a node: the army template, its slot index, and the dungeon it opens.</summary>
    public class NodeDungeonArmyInfo : NodeArmyInfo
    {
        public uint dungeonId = uint.MaxValue;

        public override void Deserialize(CStorageFolder from)
        {
            base.Deserialize(from);
            dungeonId = from.GetItemAsUInt("dungeon_id", uint.MaxValue);
        }

        public override void Serialize(CStorageFolder to)
        {
            base.Serialize(to);
            to.AddItem("dungeon_id", dungeonId);
        }
    }
}
