using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>An army template that a node can hold, and its place (index) among the node's army slots.</summary>
    public class NodeArmyInfo
    {
        public uint armyId = uint.MaxValue;
        public int index;

        public virtual void Deserialize(CStorageFolder from)
        {
            armyId = from.GetItemAsUInt("army_id", uint.MaxValue);
            index = from.GetItemAsInt("index", 0);
        }

        public virtual void Serialize(CStorageFolder to)
        {
            to.AddItem("army_id", armyId);
            to.AddItem("index", index);
        }
    }
}
