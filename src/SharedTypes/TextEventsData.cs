/*
 * Loads timed text events from MongoDB documents and serves the ones that are currently active for
 * a platform, a language and a hero level. UpdateEvents clears all state and then numbers every
 * input event by its position. For each event that passes the filters, AddEvent places one entry
 * per platform and image into a platform-to-language index. Craft events also have their loot
 * tables and collections stamped with that number, and their loot tables are collected into a
 * shared list. GetCurrentEvents returns the entries that have started and not ended, and removes
 * expired entries and their loot table from the shared state. The level, collection and id queries
 * all go through it, so they have the same pruning effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logger;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    /// <summary>
    /// Unmapped fields in the stored document are ignored instead of failing deserialization. The
    /// same object is also sent through serialize, which leaves out _id.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class TextEventInfo:IDataStruct
    {
        [BsonId]
        public ObjectId _id { get; set; }

        /// <summary>
        /// Keeps uint.MaxValue when the document has no version, which is the same value
        /// GetEventVersion returns for an unknown event.
        /// </summary>
        [BsonElement("version")]
        public uint version = uint.MaxValue;

        [BsonElement("eventType")]
        public string eventType;

        [BsonElement("startTime")]
        public int start;

        /// <summary>
        /// AddEvent compares end with TimeManager.getUnixTime() and drops events that have already
        /// ended when they are loaded.
        /// </summary>
        [BsonElement("endTime")]
        public int end;

        [BsonElement("buttonType")]
        public string buttonType;

        [BsonElement("url")]
        public string url;

        /// <summary>
        /// Each platform string must match a SocialNetworkOrPlatformIDs member name. A name that
        /// does not match makes Enum.Parse throw inside AddEvent, which stops that event at that
        /// point.
        /// </summary>
        [BsonElement("button_data")]
        public List<PlatformData> enabledOnPlatforms;

        /// <summary>
        /// AddEvent creates one index entry per image with a non-empty url, keyed by lang. If this
        /// list is null, the foreach throws and the exception is caught and logged.
        /// </summary>
        [BsonElement("image")]
        public List<ImageData> images;

        [BsonElement("showTime")]
        public bool showTime;

        [BsonElement("showOnGameStart")]
        public bool showOnGameStart;

        [BsonElement("royalShopId")]
        public uint royalShopId;

        [BsonElement("minLevel")]
        public byte minLevel;

        [BsonElement("maxLevel")]
        public byte maxLevel;

        [BsonElement("pveChallengeArmyId")]
        public uint pveChallengeArmyId;

        /// <summary>
        /// The stored element is named enableSpecial but is read into isCraftEvent.
        /// </summary>
        [BsonElement("enableSpecial")]
        public bool isCraftEvent;

        [BsonElement("lootTables")]
        public CraftEventLootTables lootTables;

        [BsonElement("collections")]
        public CraftEventCollections collections;

        /// <summary>
        /// The order of these calls sets the binary layout. For example, version is written after
        /// collections even though it is declared first.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref eventType);
            saver.Add(ref start);
            saver.Add(ref end);
            saver.Add(ref buttonType);
            saver.Add(ref url);
            saver.Add(ref enabledOnPlatforms);
            saver.Add(ref images);
            saver.Add(ref showTime);
            saver.Add(ref showOnGameStart);
            saver.Add(ref royalShopId);
            saver.Add(ref isCraftEvent);
            saver.Add(ref lootTables);
            saver.Add(ref collections);
            saver.Add(ref version);
            saver.Add(ref minLevel);
            saver.Add(ref maxLevel);
            saver.Add(ref pveChallengeArmyId);
        }

        [BsonIgnoreExtraElements]
        public class PlatformData : IDataStruct
        {
            [BsonElement("platform")]
            public string platform;

            public void serialize(ISaver saver)
            {
                saver.Add(ref platform);
            }
        }

        [BsonIgnoreExtraElements]
        public class ImageData : IDataStruct
        {
            [BsonElement("lang")]
            public string lang;

            [BsonElement("url")]
            public string url;

            public void serialize(ISaver saver)
            {
                saver.Add(ref lang);
                saver.Add(ref url);
            }
        }
    }

    [BsonIgnoreExtraElements]
    public class CraftEventLootTables : IDataStruct
    {
        /// <summary>
        /// Keeps float.Epsilon when the document has no dropChance.
        /// </summary>
        [BsonElement("dropChance")]
        public float dropChance = float.Epsilon;

        [BsonElement("tables")]
        public List<Table> tables;

        /// <summary>
        /// Not stored in MongoDB. AddEvent sets it to the event's position number, and
        /// GetCurrentEvents uses it to find the table of an expired event. It stays uint.MaxValue
        /// until set.
        /// </summary>
        [BsonIgnore]
        public uint eventId = uint.MaxValue;

        /// <summary>
        /// Succeeds when dropChance exceeds the next RandomStatic.NextDouble() draw. For example,
        /// 0.25 succeeds against a draw of 0.1 and fails against a draw of 0.4.
        /// </summary>
        public bool checkChance()
        {
            return dropChance > RandomStatic.NextDouble();
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref dropChance);
            saver.Add(ref tables);
            saver.Add(ref eventId);
        }

        [BsonIgnoreExtraElements]
        public class Table : IDataStruct
        {
            [BsonElement("items")]
            public List<Item> items;

            public void serialize(ISaver saver)
            {
                saver.Add(ref items);
            }

            [BsonIgnoreExtraElements]
            public class Item : IDataStruct
            {
                /// <summary>
                /// Keeps uint.MaxValue when the stored item has no itemId.
                /// </summary>
                [BsonElement("itemId")]
                public uint itemId = uint.MaxValue;

                [BsonElement("weight")]
                public uint weight = 0;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref itemId);
                    saver.Add(ref weight);
                }
            }
        }
    }

    [BsonIgnoreExtraElements]
    public class CraftEventCollections : IDataStruct
    {
        [BsonElement("collections")]
        public List<Collection> collections;

        [BsonElement("enableCraftingTab")]
        public bool enableCraftingTab;

        public void serialize(ISaver saver)
        {
            saver.Add(ref collections);
            saver.Add(ref enableCraftingTab);
        }

        [BsonIgnoreExtraElements]
        public class Collection : IDataStruct
        {
            /// <summary>
            /// Stays -1 when the stored collection has no templateId.
            /// </summary>
            [BsonElement("templateId")]
            public int templateId = -1;

            [BsonElement("result")]
            public Element result;

            /// <summary>
            /// The element name must match the stored spelling exactly.
            /// </summary>
            [BsonElement("ingridients")]
            public List<Element> ingridients;

            [BsonElement("canBuy")]
            public bool canBuy;

            /// <summary>
            /// Not stored in MongoDB. AddEvent sets it to the owning event's position number for
            /// craft events, and it keeps that value when GetCurrentEventCollections returns the
            /// collection.
            /// </summary>
            [BsonIgnore]
            public uint eventId = uint.MaxValue;

            public void serialize(ISaver saver)
            {
                saver.Add(ref templateId);
                saver.Add(ref result);
                saver.Add(ref ingridients);
                saver.Add(ref canBuy);
                saver.Add(ref eventId);
            }

            [BsonIgnoreExtraElements]
            public class Element : IDataStruct
            {
                [BsonElement("itemId")]
                public uint itemId = uint.MaxValue;

                [BsonElement("count")]
                public uint count;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref itemId);
                    saver.Add(ref count);
                }
            }
        }
    }

    public class TextEventsData
    {
        /// <summary>
        /// Maps platform to language to the list of event entries. One stored event can appear in
        /// many lists under the same eventId.
        /// </summary>
        public readonly Dictionary<SocialNetworkOrPlatformIDs, Dictionary<string, List<TextEventInfoSimple>>>
            events =
                new Dictionary<SocialNetworkOrPlatformIDs, Dictionary<string, List<TextEventInfoSimple>>>();
        /// <summary>
        /// Holds the loot tables of loaded craft events, at most one per event, each tagged with
        /// its eventId. GetCurrentEvents removes a table when it finds the event expired.
        /// </summary>
        public readonly List<CraftEventLootTables> lootTables = new List<CraftEventLootTables>();

        private static readonly Logger _log = Logger.get(typeof (TextEventsData));

        public void Clear()
        {
            events.Clear();
            lootTables.Clear();
        }

        /// <summary>
        /// Replaces all state. The counter advances for every input, even for events that AddEvent
        /// skips. For example, with three events where the second has ended, the stored ids are 0
        /// and 2.
        /// </summary>
        public void UpdateEvents(IEnumerable<TextEventInfo> eventInfos)
        {
            Clear();
            if (eventInfos != null)
            {
                uint eventInfoId = 0;
                foreach (var eventInfo in eventInfos)
                {
                    AddEvent(eventInfo, eventInfoId++);
                }
            }
        }
        /// <summary>
        /// Replaces all state with a single platform and language. The caller's list object is
        /// stored itself, so later pruning by GetCurrentEvents removes items from that same list,
        /// and lootTables stays empty.
        /// </summary>
        public void SetEvents(SocialNetworkOrPlatformIDs platform, string lang, List<TextEventInfoSimple> eventInfos)
        {
            Clear();
            events.Add(platform, new Dictionary<string, List<TextEventInfoSimple>>());
            events[platform].Add(lang, eventInfos);
        }

        /// <summary>
        /// Returns uint.MaxValue when the platform, the language or an entry with that eventId is
        /// missing, or when a stored map or list is null. Otherwise it returns the version of the
        /// first matching entry.
        /// </summary>
        public uint GetEventVersion(SocialNetworkOrPlatformIDs platform, string lang, uint eventId)
        {
            uint version = uint.MaxValue;
            Dictionary<string, List<TextEventInfoSimple>> platformEvents;
            if (events.TryGetValue(platform,out platformEvents))
            {
                if (platformEvents != null)
                {
                    List<TextEventInfoSimple> langInfo;
                    if (platformEvents.TryGetValue(lang, out langInfo))
                    {
                        if (langInfo != null)
                        {
                            TextEventInfoSimple eventInfoSimple = langInfo.Find((x) => { return x.eventId == eventId; });
                            if (eventInfoSimple != null)
                            {
                                version = eventInfoSimple.version;
                            }
                        }
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Skips events that have already ended, that have no eventType or buttonType, or that have
        /// a null platform list. Every exception is caught and logged, so one bad document does not
        /// stop UpdateEvents, but entries added before the failure remain.
        /// </summary>
        private void AddEvent(TextEventInfo eventInfo, uint eventInfoId)
        {
            try
            {
                if (eventInfo.end > TimeManager.getUnixTime() &&
                    !string.IsNullOrEmpty(eventInfo.eventType) &&
                    !string.IsNullOrEmpty(eventInfo.buttonType) &&
                    eventInfo.enabledOnPlatforms != null)
                {
                    // eventType must be a TextEventType member name, otherwise Enum.Parse throws.
                    TextEventType textEventType =
                        (TextEventType)Enum.Parse(typeof(TextEventType), eventInfo.eventType);
                    
                    // The loot tables are added once per event here, outside the platform loop, so
                    // an event shown on several platforms still has one table.
                    if(eventInfo.isCraftEvent)
                    {
                        if(eventInfo.lootTables != null)
                        {
                            eventInfo.lootTables.eventId = eventInfoId;
                            lootTables.Add(eventInfo.lootTables);
                        }

                        if(eventInfo.collections != null &&
                           eventInfo.collections.collections != null)
                        {
                            foreach(var collections in eventInfo.collections.collections)
                            {
                                collections.eventId = eventInfoId;
                            }
                        }
                    }

                    // Platforms with an empty name are skipped. Each valid platform gets one entry
                    // per image with a url. For example, two platforms and images for en and ru
                    // give four entries that share the same eventId.
                    foreach (var platformData in eventInfo.enabledOnPlatforms)
                    {
                        if (!string.IsNullOrEmpty(platformData.platform))
                        {
                            SocialNetworkOrPlatformIDs platform = (SocialNetworkOrPlatformIDs)
                                Enum.Parse(typeof (SocialNetworkOrPlatformIDs), platformData.platform);
                            foreach (TextEventInfo.ImageData image in eventInfo.images)
                            {
                                if (!string.IsNullOrEmpty(image.url))
                                {
                                    if (!events.ContainsKey(platform))
                                    {
                                        events[platform] = new Dictionary<string, List<TextEventInfoSimple>>();
                                    }
                                    // A null lang makes the dictionary lookup throw, which ends
                                    // this event through the catch block.
                                    if (!events[platform].ContainsKey(image.lang))
                                    {
                                        events[platform][image.lang] = new List<TextEventInfoSimple>();
                                    }
                                    events[platform][image.lang].Add(new TextEventInfoSimple(
                                        eventInfoId, 
                                        textEventType, 
                                        eventInfo, 
                                        image.url));
                                }
                            }
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Fatal("Can't add event.\n{0}",ex.ToString());
            }
        }

        /// <summary>
        /// Returns the entries whose start is before now and whose end is after now, comparing
        /// strictly. Entries that have not started are kept but not returned. Ended entries are
        /// removed only from this platform and language list, so other lists keep them until those
        /// are queried.
        /// </summary>
        public List<TextEventInfoSimple> GetCurrentEvents(SocialNetworkOrPlatformIDs platform, string lang)
        {
            List<TextEventInfoSimple> currentEvents = new List<TextEventInfoSimple>();
            Dictionary<string, List<TextEventInfoSimple>> platformEvents;
            List<TextEventInfoSimple> langEvents;
            if (events.TryGetValue(platform, out platformEvents))
            {
                if (platformEvents != null)
                {
                    if (platformEvents.TryGetValue(lang, out langEvents))
                    {
                        if (langEvents != null)
                        {
                            // Expired entries are collected first and removed afterwards, because
                            // removing from langEvents during its foreach would throw
                            // InvalidOperationException.
                            List<TextEventInfoSimple> needRemove = new List<TextEventInfoSimple>();
                            foreach (var langEvent in langEvents)
                            {
                                if (langEvent.start < TimeManager.utcNow())
                                {
                                    if (langEvent.end > TimeManager.utcNow())
                                    {
                                        currentEvents.Add(langEvent);
                                        continue;
                                    }
                                    needRemove.Add(langEvent);
                                }
                            }
                            
                            foreach (var eventInfo in needRemove)
                            {
                                // Removes the first loot table with the expired event's id.
                                // AddEvent adds at most one table per id.
                                var tables = lootTables.Find(
                                    (x) =>
                                    {
                                        return x.eventId == eventInfo.eventId;
                                    });
                                if (tables != null)
                                {
                                    lootTables.Remove(tables);
                                }

                                langEvents.Remove(eventInfo);
                            }
                        }
                    }
                }
            }
            return currentEvents;
        }

        /// <summary>
        /// The level range is inclusive at both ends. For example, with minLevel 5 and maxLevel 10,
        /// levels 5 through 10 pass.
        /// </summary>
        public List<TextEventInfoSimple> GetCurrentEvents(SocialNetworkOrPlatformIDs platform, string lang, uint heroLevel)
        {
            return GetCurrentEvents(platform, lang).Where((evt) =>
            {
                return evt.minLevel <= heroLevel && heroLevel <= evt.maxLevel;
            }).ToList();
        }

        /// <summary>
        /// Joins the collection lists of every current craft event at this level into one list,
        /// which holds the same collection objects.
        /// </summary>
        public List<CraftEventCollections.Collection> GetCurrentEventCollections(
            SocialNetworkOrPlatformIDs platform, 
            string lang, 
            uint heroLevel)
        {
            List <CraftEventCollections.Collection> collections = new List<CraftEventCollections.Collection>();
            var events = GetCurrentEvents(platform, lang, heroLevel);

            foreach(var e in events)
            {
                if(e.isCraftEvent &&
                   e.collectionsInfo != null &&
                   e.collectionsInfo.collections != null)
                {
                    collections.AddRange(e.collectionsInfo.collections);
                }
            }

            return collections;
        }

        /// <summary>
        /// Returns the eventId of each current entry at this level. The same id appears more than
        /// once only if one platform and language list holds the event twice.
        /// </summary>
        public List<uint> GetCurrentEventsIds(
            SocialNetworkOrPlatformIDs platform,
            string lang,
            uint heroLevel)
        {
            return GetCurrentEvents(platform, lang, heroLevel).Select((evt) =>
            {
                return evt.eventId;
            }).ToList();
        }
    }

    /// <summary>
    /// Reads the id, itemId and count items from one storage node.
    /// </summary>
    public class ShareRewardInfo
    {
        public uint id;
        public uint itemId;
        public uint count;

        static string AD_ID = "id";
        static string AD_ITEM_ID = "itemId";
        static string AD_COUNT = "count";

        public void Deserialize(Storage.CStorageFolder node)
        {
            id = node.GetItemAsUInt (AD_ID);
            itemId = node.GetItemAsUInt (AD_ITEM_ID);
            count = node.GetItemAsUInt (AD_COUNT);
        }        
    }

    /// <summary>
    /// Loads a list of share rewards, one per child node of the config file.
    /// </summary>
    public class ShareRewardData : Storage.IDeserialisable
    {
        private static readonly Logger _log = Logger.get (typeof (ShareRewardData));

        public List<ShareRewardInfo> rewards = new List<ShareRewardInfo>();

        /// <summary>
        /// Returns false for a null path or a file that fails to load. Otherwise it fills rewards
        /// and returns true.
        /// </summary>
        public bool Load (string fileName) 
        {
            var folder = new Storage.CStorageFolder ();

            if (fileName == null) 
            {
                _log.Warn ("ShareRewardData Data config path is null.");
                return false;
            }

            if (!Storage.CStorageSerializer.loadFromFile (fileName, folder, false, false)) 
            {
                _log.Fatal ("Error loading file - '{0}'", fileName);
                return false;
            }

            Deserialize(folder);

            return true;
        }

        public void Serialize (Storage.CStorageFolder to, params System.Object[] parameters)
        {
            throw new System.NotImplementedException ();
        }

        /// <summary>
        /// Appends to rewards without clearing it first, so calling Load twice keeps the entries
        /// from the first load.
        /// </summary>
        public void Deserialize (Storage.CStorageFolder prms, params System.Object[] parameters)
        {
            foreach(Storage.CStorageFolder node in prms.Items)
            {
                var item = new ShareRewardInfo();
                item.Deserialize(node);
                rewards.Add(item);
            }
        }
    }
}
