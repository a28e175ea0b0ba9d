/*
 * Lists the items that came from one stack, each as an id and count pair. serialize writes
 * fromStackId and then the item list, and each Item writes its id before its count.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // Loot dropped in the battle (flies from the killed stack to the player's panel).
    public class BattleLootInfo : IDataStruct
    {
        public class Item : IDataStruct
        {
            public uint id      = uint.MaxValue;    // item id (Loot.ItemDesc.uid)
            public uint count   = 0;

            public Item()
            {
            }

            public Item(uint id, uint count)
            {
                this.id = id;
                this.count = count;
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref count);
            }
        }

        /// <summary>
        /// This is written before the list, so a reader gets the source stack ahead of its items.
        /// </summary>
        public uint         fromStackId = 0;
        public List<Item>   items       = new List<Item>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref fromStackId);
            saver.Add(ref items);
        }
    }
}
