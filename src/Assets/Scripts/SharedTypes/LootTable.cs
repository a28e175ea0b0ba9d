/*
 * Describes a loot table as nested binary structs: a table holds a money amount, a count-scaling
 * value, a probability flag and its chance groups; each group holds a chance and its item records;
 * each record holds an id, a unit flag and a count range. Each serialize call passes its fields to
 * the saver in a fixed order, and the saver handles the nested lists, so writers and readers must
 * keep that order.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class LootTableSimple : IDataStruct
    {
       public  uint             money;
       public  int              countScaleBy;
       public  bool             isProbability;
       public  List<LootTableItemsSimple> chances = new List<LootTableItemsSimple>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref money);
            saver.Add(ref countScaleBy);
            saver.Add(ref isProbability);
            saver.Add(ref chances);
        }
    }

    public class LootTableItemsSimple : IDataStruct
    {
       public  int          chance;
      
       public  List<LootTableRecSimple> items = new List<LootTableRecSimple>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref chance);
            saver.Add(ref items);
        }
    }

    public class LootTableRecSimple : IDataStruct
    {
       public  uint          id;
       public  bool          isUnit;
        public int minCount;
        public int maxCount;

        public void serialize(ISaver saver)
        {
            saver.Add( ref id );
            saver.Add( ref isUnit );
            saver.Add( ref minCount );
            saver.Add( ref maxCount );
        }
    }
}
