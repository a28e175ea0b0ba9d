/*
 * Stores item categories both in MongoDB, with fixed element names and order, and in the ISaver
 * stream, where serialize sends the fields in declaration order. ItemCategoryList.Clone copies
 * each category, so the new list and its entries can be changed without touching the source.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;

namespace SharedTypes
{
    [BsonIgnoreExtraElements]
    public class ItemCategory : IDataStruct
    {
        // IDataStruct

        [BsonElement("category", Order = 1)]
        public uint category;

        [BsonElement("name", Order = 2)]
        public string name;

        [BsonElement("order", Order = 3)]
        public uint order;

        [BsonElement("minLevel", Order = 4)]
        public uint minLevel;

        [BsonElement("isHidden", Order = 5)]
        public bool isHidden;
        
        [BsonElement("maxLevel", Order = 6)]
        public uint maxLevel;

        // MongoDB
        [BsonId]
        public MongoDB.Bson.ObjectId _id { get; set;}

        public ItemCategory()
        {
        }


        public void serialize(ISaver saver) 
        {
            saver.Add(ref category);
            
            saver.Add(ref name);
            saver.Add(ref order);
            saver.Add(ref minLevel);
            saver.Add(ref isHidden);
            saver.Add(ref maxLevel);
        }
        
        public ItemCategory Clone() 
        {
            // MemberwiseClone is a shallow copy, which is enough here because every field is a
            // value type or an immutable string.
            return (ItemCategory)this.MemberwiseClone();
        }

    }
    
    public class ItemCategoryList : IDataStruct
    {
        public List<ItemCategory> categories = new List<ItemCategory>();

        public ItemCategoryList()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref categories);
        }

        public ItemCategoryList Clone()
        {
			// Builds a new list and adds a clone of each category in the same order.
			ItemCategoryList result = new ItemCategoryList();
			
			foreach (ItemCategory category in categories)
			{
				result.categories.Add(category.Clone());
			}

			return result;
        }
    }

}
