/*
 * Keeps the static collection templates in one process-wide registry and combines them with
 * templates built from the craft event collections that are currently active. load fills the
 * registry once and sets isInit; the query methods return null or false until that has happened.
 * Event data is pushed in through setEvents and read per platform, language and hero level from
 * one shared TextEventsData instance.
 */
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Logger;

using Storage;

using SharedTypes;

namespace ItemsCollections
{
	public static class Manager
	{
		private static readonly Logger _log = Logger.get(typeof(Manager));

		/// <summary>
		/// Replaced as a whole by _deserialize, and keyed by templateId.
		/// </summary>
		private static Dictionary<int, ItemCollectionTemplate> _staticTemplates = new Dictionary<int, ItemCollectionTemplate>();

		/// <summary>
		/// Becomes true only after one load succeeds; after that, later loads do nothing.
		/// </summary>
		public static bool isInit																{ get; private set; }

		private static readonly TextEventsData _eventsData = new TextEventsData();

		static Manager()
		{
			isInit = false;
		}

		/// <summary>
		/// Builds a new list on every call; returns null before init.
		/// </summary>
		public static List<ItemCollectionTemplate> StaticTemplates
		{
			get
			{
				if(false == isInit)
					return null;

				return _staticTemplates.Values.ToList();
			}
		}

		/// <summary>
		/// Static templates come first, then one template for each current event collection.
		/// </summary>
		public static List<ItemCollectionTemplate> AllTemplates(SocialNetworkOrPlatformIDs platform, string lang, uint heroLevel)
		{
			if(false == isInit)
				return null;

			List<ItemCollectionTemplate> result = _staticTemplates.Values.ToList();

			List<CraftEventCollections.Collection> currentCollections = _eventsData.GetCurrentEventCollections(platform, lang, heroLevel);
			if(null != currentCollections)
			{
				foreach(CraftEventCollections.Collection eventCollection in currentCollections)
				{
					// fromCraftEventCollection returns null for event collections without a result
					// or ingredients, so the result list can hold null entries.
					result.Add(ItemCollectionTemplate.fromCraftEventCollection(eventCollection));
				}
			}
			return result;
		}

		public static uint getEventVersion(SocialNetworkOrPlatformIDs platform, string lang, uint eventId)
		{
			return _eventsData.GetEventVersion(platform, lang, eventId);
		}

		public static bool hasStaticTemplate(int collectionTemplateId)
		{
			if(false == isInit)
			{
				_log.Error("ItemsCollections.Manager.hasStaticTemplate(): Error, list 'item collection templates' not inited.");
				return false;
			}

			return _staticTemplates.ContainsKey(collectionTemplateId);
		}

		public static ItemCollectionTemplate getStaticCollectionTemplate(int collectionTemplateId)
		{
			// The platform, language and level passed here are used only for event lookups, so
			// they have no effect on this static lookup.
			return getCollectionTemplate(collectionTemplateId, false, SharedTypes.SocialNetworkOrPlatformIDs.unknown, "en", uint.MaxValue);
		}

		/// <summary>
		/// Event templates are rebuilt on each call from the first current collection with the
		/// matching templateId; a missing event template is not logged, but a missing static one
		/// is.
		/// </summary>
		public static ItemCollectionTemplate getCollectionTemplate(int collectionTemplateId, bool isEventCollection, SocialNetworkOrPlatformIDs platform, string lang, uint heroLevel)
		{
			if(false == isInit)
			{
				_log.Error("ItemsCollections.Manager.getCollectionTemplate(): Error, list 'item collection templates' not inited.");
				return null;
			}

			ItemCollectionTemplate template = null;
			if(isEventCollection)
			{
				//This is CraftEventCollection
				List<CraftEventCollections.Collection> currentCollections = _eventsData.GetCurrentEventCollections(platform, lang, heroLevel);
				if(null != currentCollections)
				{
					CraftEventCollections.Collection eventCollection = currentCollections.FirstOrDefault(coll => coll.templateId == collectionTemplateId);
					if(null != eventCollection)
					{
						template = ItemCollectionTemplate.fromCraftEventCollection(eventCollection);
					}
				}
			}
			else
			{
				if(false == _staticTemplates.TryGetValue(collectionTemplateId, out template))
					_log.Error("ItemsCollections.Manager.getCollectionTemplate(): templateId={0} not found.", collectionTemplateId);
			}
			return template;
		}

		public static bool load(CStorageFolder folder)
		{
			// Returns true right away once loaded, even if a different folder is passed.
			if(isInit)
				return true;

			if(null == folder)
			{
				_log.Error("ItemsCollections.Manager.load(): 'null == folder'");
				return false;
			}

			// If this fails, isInit stays false, so load can be called again.
			isInit = _deserialize(folder);
			if(false == isInit)
			{
				_log.Error("ItemsCollections.Manager.load(): Error deserialize folder name='{0}'", folder.Name);
			}
			return isInit;
		}

		/// <summary>
		/// Bad entries are logged and skipped rather than stopping the load; it succeeds if at
		/// least one template is accepted.
		/// </summary>
		private static bool _deserialize(CStorageFolder folder)
		{
			int count = folder.Count;
			if(0 >= count)
			{
				_log.Error("ItemsCollections.Manager._deserialize(): zero items in folder name='{0}'", folder.Name);
				return false;
			}

			// Sized to the number of items, which is an upper bound on how many templates are
			// accepted.
			_staticTemplates = new Dictionary<int, ItemCollectionTemplate>(count);
			for(int i = 0; i < count; ++i)
			{
				CStorageFolder itemFolder = folder.GetItem(i) as CStorageFolder;
				ItemCollectionTemplate template = new ItemCollectionTemplate();
				// A template is accepted only if it is a folder, deserializes, has a new
				// templateId and has a free position in its group; for a duplicate id, the first
				// one wins.
				if(null == itemFolder)
				{
					_log.Error("ItemsCollections.Manager._deserialize(): Can't cast item index={0} to 'CStorageFolder', folder name='{1}'", i, folder.Name);
				}
				else if(!template.deserialize(itemFolder))
				{
					_log.Error("ItemsCollections.Manager._deserialize(): Error deserialize item (name='{0}', index={1}) in folder name='{2}'", itemFolder.Name, i, folder.Name);
				}
				else if(_staticTemplates.ContainsKey(template.templateId))
				{
					_log.Error("ItemsCollections.Manager._deserialize(): Template id={0} already present", template.templateId);
				}
				else
				{
					if(false == _checkPosition(template))
						continue;

					_staticTemplates.Add(template.templateId, template);
				}
			}
			return _staticTemplates.Count > 0;
		}

		/// <summary>
		/// Checks the new template against every template already accepted: for example, two
		/// templates in group "armor" at position 3 cannot both be kept, and the later one is
		/// dropped.
		/// </summary>
		private static bool _checkPosition(ItemCollectionTemplate template)
		{
			foreach(var tpl in _staticTemplates)
			{
				if(0 == string.Compare(tpl.Value.group, template.group) && tpl.Value.position == template.position)
				{
					_log.Error("ItemsCollections.Manager._checkPosition(): Dublicate template position, group='{0}', id1={1}, id2={2}"
						, template.group, template.templateId, tpl.Value.templateId);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the template folder from ResourceLoader and passes it to load.
		/// </summary>
		public static bool loadDataForClientCode()
		{
			CStorageFolder folder = ResourceLoader.getItemCollectionTemplates();
			if(null == folder)
			{
				_log.Error("Can't get 'item collection templates' data.");
				return false;
			}
			return load(folder);
		}

		/// <summary>
		/// Returns an empty string if there is no session, no player data or no hero description.
		/// </summary>
		public static string getCurrentLanguage()
		{
			string lang = string.Empty;
			Logic.LogicSession session = GameCore.getSession();
			if(null == session)
				return lang;

			Logic.PlayerPersistentData playerData = session.playerData;
			if(null != playerData)
			{
				SharedTypes.HeroDescription desc = playerData.description;
				if(null != desc)
					lang = desc.defaultLanguage;
			}

			return lang;
		}

		/// <summary>
		/// True when any current event is a craft event whose collection info turns on the crafting
		/// tab.
		/// </summary>
		public static bool isWorkshopEventTabEnabled(SocialNetworkOrPlatformIDs platform, string lang)
		{
			List<TextEventInfoSimple> currentEvents = _eventsData.GetCurrentEvents(platform, lang);
			return (null != currentEvents) && currentEvents.Any(evt => evt.isCraftEvent && (null != evt.collectionsInfo) && evt.collectionsInfo.enableCraftingTab);
		}

		/// <summary>
		/// The language comes from the current session, so without one the events are stored under
		/// an empty language.
		/// </summary>
		public static void setEvents(List<TextEventInfoSimple> eventInfos)
		{
			_eventsData.SetEvents(GameCore.getItemMallType(), getCurrentLanguage(), eventInfos);
		}
	}
}
