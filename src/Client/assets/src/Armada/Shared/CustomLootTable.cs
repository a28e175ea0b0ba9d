/*
 * Holds a loot table as used with the binary saver: a uid and a list of items. Each item has an
 * item id, a weight and a count range, and both uid and itemId start at NO_ID until set.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class CustomLootTable : IDataStruct
    {
        public class Item : IDataStruct
        {
            public uint itemId;
            public int weight;
            public int minCount;
            public int maxCount;

            public Item()
            {
                itemId = NetworkServiceConst.NO_ID;
            }

            public void serialize(ISaver saver)
            {
                // Item fields go to the saver in this order, with itemId last rather than in
                // declaration order.
                saver.Add(ref weight);
                saver.Add(ref minCount);
                saver.Add(ref maxCount);
                saver.Add(ref itemId);
            }
        }

        public uint uid;
        public List<Item> items;
        public int summWeights;

        public CustomLootTable()
        {
            uid = NetworkServiceConst.NO_ID;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref uid);
            saver.Add(ref items);
        }
    }
}
