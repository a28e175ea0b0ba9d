/*
 * Describes one item collection template: the component items a player gathers, the collection
 * item it gives, an optional special item with a drop chance, and display data such as group,
 * position and minimum level. Templates come either from a storage folder, where deserialize
 * checks each field in turn and stops at the first bad one, or from a craft event collection,
 * which skips those checks. containsItem then finds components by item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharedTypes;
using Storage;

using Common;
using Common.Logger;

namespace ItemsCollections
{
	public class ItemCollectionTemplate
	{
		private static readonly Logger _log = Logger.get(typeof(ItemCollectionTemplate));

		public int							templateId												{ get; private set; }
		public string						group													{ get; private set; }
		public uint							minPlayerLevel											{ get; private set; }
		public int							position												{ get; private set; }
		public List<ComponentData>			listItems												{ get; private set; }
		public uint							collectionItemId										{ get; private set; }
		public uint							collectionItemCount										{ get; private set; }
		public uint							specialCollectionItemId									{ get; private set; }
		public uint							specialCollectionItemCount								{ get; private set; }
		public float						specialCollectionItemChance								{ get; private set; }

		/// <summary>
		/// deserialize does not read canBuy or textEventId, so only templates built from event
		/// collections set them.
		/// </summary>
		public bool							canBuy													{ get;	private set; }
		public uint							textEventId 											{ get;	private set; }

		private const string				_TEMPLATE_ID											= "template_id";
		private const string				_GROUP													= "group";
		private const string				_POSITION												= "position";
		private const string				_MIN_PLAYER_LEVEL										= "min_player_level";
		private const string				_LIST_ITEMS												= "list_items";
		private const string				_COLLECTION_ITEM_ID										= "collection_item_id";
		private const string				_COLLECTION_ITEM_COUNT									= "collection_item_count";
		private const string				_SPECIAL_COLLECTION_ITEM_ID								= "special_collection_item_id";
		private const string				_SPECIAL_COLLECTION_ITEM_COUNT							= "special_collection_item_count";
		private const string				_SPECIAL_COLLECTION_ITEM_CHANCE							= "special_collection_item_chance";


		/// <summary>
		/// The defaults are the sentinels that deserialize tests for: -1, 0 and uint.MaxValue mean
		/// a value is missing.
		/// </summary>
		public ItemCollectionTemplate()
		{
			templateId = -1;
			group = string.Empty;
			position = -1;
			minPlayerLevel = 0;
			listItems = null;
			collectionItemId = uint.MaxValue;
			collectionItemCount = 0;
			specialCollectionItemId = uint.MaxValue;
			specialCollectionItemCount = 0;
			specialCollectionItemChance = 0.0f;
			canBuy = false;
			textEventId = uint.MaxValue;
		}

		/// <summary>
		/// Returns false at the first missing or invalid field and logs it. Fields read before that
		/// point keep their new values, so a template that fails is left partly filled.
		/// </summary>
		public bool deserialize(CStorageFolder folder)
		{
			//Templete id
			templateId = folder.GetItemAsInt(_TEMPLATE_ID, -1);
			if(-1 == templateId)
			{
				_badItem(_TEMPLATE_ID, templateId.ToString());
				return false;
			}

			//Folder name
			group = folder.GetItemAsString(_GROUP, string.Empty);
			if(string.IsNullOrEmpty(group))
			{
				_badItem(_GROUP, string.Empty);
				return false;
			}

			//Folder position
			position = folder.GetItemAsInt(_POSITION, -1);
			// Zero is a valid position; only negative values, including the -1 default for a
			// missing key, are rejected.
			if(0 > position)
			{
				_badItem(_POSITION, position.ToString());
				return false;
			}

			//Min player level
			minPlayerLevel = folder.GetItemAsUInt(_MIN_PLAYER_LEVEL, 0);
			if(0 == minPlayerLevel)
			{
				_badItem(_MIN_PLAYER_LEVEL, minPlayerLevel.ToString());
				return false;
			}

			//Id collection item
			collectionItemId = folder.GetItemAsUInt(_COLLECTION_ITEM_ID, uint.MaxValue);
			// uint.MaxValue is the marker for a missing id, so it can never be used as a real item
			// id.
			if(uint.MaxValue == collectionItemId)
			{
				_badItem(_COLLECTION_ITEM_ID, collectionItemId.ToString());
				return false;
			}

			//Count collection items
			collectionItemCount = folder.GetItemAsUInt(_COLLECTION_ITEM_COUNT, 0);
			if(0 == collectionItemCount)
			{
				_badItem(_COLLECTION_ITEM_COUNT, collectionItemCount.ToString());
				return false;
			}

			//Special id collection item
			specialCollectionItemId = folder.GetItemAsUInt(_SPECIAL_COLLECTION_ITEM_ID, uint.MaxValue);
			// The special item is optional: without an id, its count and chance are forced to zero
			// and the count and chance keys are not read.
			if(uint.MaxValue == specialCollectionItemId)
			{
				specialCollectionItemCount = 0;
				specialCollectionItemChance = 0.0f;
			}
			else
			{
				//Special count collection item
				specialCollectionItemCount = folder.GetItemAsUInt(_SPECIAL_COLLECTION_ITEM_COUNT, 0);
				if(0 == specialCollectionItemCount)
				{
					_badItem(_SPECIAL_COLLECTION_ITEM_COUNT, specialCollectionItemCount.ToString());
					return false;
				}

				//Speccial drop chance
				specialCollectionItemChance = folder.GetItemAsFloat(_SPECIAL_COLLECTION_ITEM_CHANCE, float.NaN);
				// A missing chance is rejected, but out-of-range values are clamped rather than
				// rejected, e.g. 1.5 becomes 1.0 and -0.2 becomes 0.0.
				if(float.IsNaN(specialCollectionItemChance))
				{
					_badItem(_SPECIAL_COLLECTION_ITEM_CHANCE, specialCollectionItemChance.ToString());
					return false;
				}
				else if(0.0f > specialCollectionItemChance)
				{
					specialCollectionItemChance = 0.0f;
				}
				else if(1.0f < specialCollectionItemChance)
				{
					specialCollectionItemChance = 1.0f;
				}
			}

			//Items
			CStorageFolder _folder_items = folder.GetFolder(_LIST_ITEMS);
			// The components come from a required sub-folder; each child of it must be a folder
			// that ComponentData can deserialize.
			if(null == _folder_items)
			{
				_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Can't get floder name='{0}' from folder name-'{1}'", _LIST_ITEMS, folder.Name);
				return false;
			}

			int count = _folder_items.Count;
			if(0 >= count)
			{
				_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): zero count items in floder name='{0}'", folder.Name);
				return false;
			}

			// The list is created only at this point, so listItems stays null if an earlier check
			// fails.
			listItems = new List<ComponentData>(count);
			for(int i = 0; i < count; ++i)
			{
				CStorageFolder _folder_item = _folder_items.GetItem(i) as CStorageFolder;
				if(null == _folder_item)
				{
					_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Can't cast item index={0} to 'CStorageFolder' in floder name='{1}'", i, _folder_items.Name);
					return false;
				}

				ComponentData component_item = new ComponentData();
				if(!component_item.deserialize(_folder_item))
				{
					_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Error deserialize item (name='{0}', index={1}) in folder name='{2}')"
						, _folder_item.Name, i, _folder_items.Name);
					return false;
				}

				// Each new component is checked against the ones already added, so two entries
				// with the same itemId make the whole template fail.
				if(null != listItems.Find(delegate(ComponentData id) { return id.itemId == component_item.itemId; }))
				{
					_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Collection component (itemId={0}) already contains in list, index={1}) in folder name='{2}'"
						, component_item.itemId, i, _folder_items.Name);
					return false;
				}

				listItems.Add(component_item);
			}

			// When the loop finishes, the list holds count entries, and count is above zero.
			return listItems.Count > 0;
		}

		/// <summary>
		/// Returns null if the collection, its result or its ingredients are null, or if there are
		/// no ingredients.
		/// </summary>
		public static ItemCollectionTemplate fromCraftEventCollection(SharedTypes.CraftEventCollections.Collection eventCollection)
		{
			ItemCollectionTemplate newTemplate = null;
			if(null != eventCollection && null != eventCollection.result && null != eventCollection.ingridients && eventCollection.ingridients.Count != 0)
			{
				// Event templates get group "event" and minimum level 1; position and the special
				// item keep their defaults (-1 and uint.MaxValue).
				newTemplate = new ItemCollectionTemplate()
				{
					group = "event",
					minPlayerLevel = 1,
					collectionItemId = eventCollection.result.itemId,
					collectionItemCount = eventCollection.result.count,
					listItems = new List<ComponentData>(eventCollection.ingridients.Count),
					templateId = eventCollection.templateId,
					canBuy = eventCollection.canBuy,
					textEventId = eventCollection.eventId,
				};

				foreach (SharedTypes.CraftEventCollections.Collection.Element colElem in eventCollection.ingridients)
				{
					newTemplate.listItems.Add(ComponentData.fromCraftEventCollectionElement(colElem));
				}
			}
			return newTemplate;
		}

		public bool containsItem(uint itemId)
		{
			ComponentData component = null;
			return containsItem(itemId, out component);
		}

		public bool containsItem(uint itemId, out ComponentData component)
		{
			component = null;
			// When listItems is null, the template has no components and the result is false.
			if(null != listItems)
				component = listItems.Find(delegate(ComponentData it) { return itemId == it.itemId; });
			return null != component;
		}

		private void _badItem(string name, string val)
		{
			_log.Error("ItemsCollections.ItemCollectionTemplate.deserialize(): Incorrect value (item name='{0}', val='{1}')"
				, name, val);
		}
	}
}
