using Common.Logger;
using Storage;

namespace ItemsCollections
{
	/// <summary>
	/// Составная часть коллекции мастерской: какой предмет и сколько его нужно; можно ли его купить и
	/// попросить у друзей. Папка из list_items шаблона коллекции (ItemCollectionTemplate) или
	/// элемент коллекции события (CraftEventCollections.Collection.Element).
	/// </summary>
	public class ComponentData
	{
		private static readonly Logger _log = Logger.get(typeof(ComponentData));

		private const string				_ITEM_ID												= "item_id";
		private const string				_COUNT_ITEMS											= "count_items";
		private const string				_IS_BUYABLE												= "is_buyable";
		private const string				_IS_ASKABLE												= "is_askable";

		public uint							itemId													{ get; private set; }
		public uint							countItems												{ get; private set; }
		public bool							isBuyable												{ get; private set; }
		public bool							isAskable												{ get; private set; }

		public ComponentData()
		{
			itemId = uint.MaxValue;
			countItems = 0;
			isBuyable = false;
			isAskable = false;
		}

		public bool deserialize(CStorageFolder folder)
		{
			itemId = folder.GetItemAsUInt(_ITEM_ID, uint.MaxValue);
			if(uint.MaxValue == itemId)
			{
				_log.Error("ItemsCollections.ComponentData.deserialize(): no '{0}' in folder name='{1}'", _ITEM_ID, folder.Name);
				return false;
			}

			countItems = folder.GetItemAsUInt(_COUNT_ITEMS, 0);
			if(0 == countItems)
			{
				_log.Error("ItemsCollections.ComponentData.deserialize(): zero '{0}' in folder name='{1}'", _COUNT_ITEMS, folder.Name);
				return false;
			}

			isBuyable = 0 != folder.GetItemAsInt(_IS_BUYABLE, 0);
			isAskable = 0 != folder.GetItemAsInt(_IS_ASKABLE, 0);
			return true;
		}

		/// <summary>Часть коллекции события: её нельзя купить и попросить у друзей.</summary>
		public static ComponentData fromCraftEventCollectionElement(SharedTypes.CraftEventCollections.Collection.Element element)
		{
			return new ComponentData()
			{
				itemId = element.itemId,
				countItems = element.count,
				isBuyable = false,
				isAskable = false,
			};
		}
	}
}
