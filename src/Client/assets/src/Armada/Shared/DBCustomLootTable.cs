/*
 * Maps a loot table stored in MongoDB and converts it to a CustomLootTable. convert drops items
 * that fail validation and copies uid and the remaining items into the new table; name is not
 * carried over.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    public class DBCustomLootTable
    {
        public class Item
        {
            private int _weight;
            [BsonElement("weight")]
            public int weight { get { return _weight; } set { _weight = value; } }

            private int _minCount;
            [BsonElement("minCount")]
            public int minCount { get { return _minCount; } set { _minCount = value; } }

            private int _maxCount;
            [BsonElement("maxCount")]
            public int maxCount { get { return _maxCount; } set { _maxCount = value; } }

            private uint _itemId = NetworkServiceConst.NO_ID;
            [BsonElement("itemId")]
            public uint itemId { get { return _itemId; } set { _itemId = value; } }

            public Item()
            {
            }

            /// <summary>
            /// Copies field by field with no validation; the table's convert validates each item
            /// before calling this.
            /// </summary>
            public CustomLootTable.Item convert()
            {
                return new CustomLootTable.Item()
                {
                    itemId = this.itemId,
                    maxCount = this.maxCount,
                    minCount = this.minCount,
                    weight = this.weight,
                };
            }
        }

        private uint _uid = NetworkServiceConst.NO_ID;
        /// <summary>
        /// BsonId maps uid to the document's _id in MongoDB, so it must be unique per table.
        /// </summary>
        [BsonId]
        public uint uid { get { return _uid; } set { _uid = value; } }

        private string _name = string.Empty;
        [BsonElement("name")]
        public string name { get { return _name; } set { _name = value; } }

        private List<Item> _items;
        [BsonElement("items")]
        public List<Item> items { get { return _items; } set { _items = value; } }

        public DBCustomLootTable()
        {
        }

        public CustomLootTable convert()
        {
            if (items != null)
            {
                var retval = new CustomLootTable();
                retval.uid = this.uid;
                retval.items = new List<CustomLootTable.Item>(this.items.Count);
                foreach (var it in this.items)
                {
                    // An item is kept only if it is non-null, has an itemId other than NO_ID, has
                    // positive weight and satisfies 0 <= minCount <= maxCount. For example, an
                    // item with minCount 2 and maxCount 1, or with weight 0, is dropped.
                    if ((it != null) && (it.itemId != NetworkServiceConst.NO_ID) && (it.weight > 0) && (it.minCount >= 0) && (it.minCount <= it.maxCount))
                    {
                        retval.items.Add(it.convert());
                    }
                }
                // Returns null both when items is null and when every item was filtered out.
                // Callers therefore get either a table with at least one item or null.
                if (retval.items.Count > 0)
                {
                    return retval;
                }
            }
            return null;
        }
    }
}
