using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Названия и описания особых коробок (CustomLotteryBox) на языке игрока: сервер присылает их вместе со
    /// списком коробок; TextContainer.addValuesEx делает из них тексты item_system_&lt;id&gt;_name/_description.
    /// </summary>
    public class LocalizeCustomLotteryBox : IDataStruct
    {
        public class Item : IDataStruct
        {
            public uint id = uint.MaxValue;
            public string name = string.Empty;
            public string description = string.Empty;

            public Item()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref id);
                saver.Add(ref name);
                saver.Add(ref description);
            }
        }

        public List<Item> items = new List<Item>();

        public LocalizeCustomLotteryBox()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
        }
    }
}
