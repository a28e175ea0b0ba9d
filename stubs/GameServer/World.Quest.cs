// Stand-in for the game's servers: the data of the quests part, read from the program's own data files as the client
// reads them: the quests with their goals and rewards (data/quests.xml), the experience table (data/exp_level.xml),
// the quest parameters (data/rpg_params.xml), the awards (data/achievements.xml), the victories that earn a node's valor medal (the map nodes'
// valor_medal), and the text events that the game's operators run (events.xml beside the program, or the file that
// the environment variable GAME_SERVER_EVENTS names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Experience;
using Logic;
using SharedTypes;
using Storage;

namespace GameServer
{
    /// <summary>One goal of a quest: an army to beat or a node to walk to, count times; its counter's name.</summary>
    public sealed class QuestGoal
    {
        public string name;
        public bool isArmy;
        public uint target;
        public int count;
    }

    /// <summary>What the server keeps of a quest: its template, its goals and the reward for handing it in.</summary>
    public sealed class QuestRules
    {
        public CQuest quest;
        public readonly List<QuestGoal> goals = new List<QuestGoal>();
        public uint exp;
        public uint gold;

        public uint uid
        {
            get { return quest.UID; }
        }

        /// <summary>The quest as the hero takes it: one counter a goal, at 0.</summary>
        public ActiveQuestDescription start(int now)
        {
            ActiveQuestDescription q = new ActiveQuestDescription();
            q.UID = uid;
            q.startTime = now;
            foreach (QuestGoal g in goals)
            {
                q.counters.Add(new QuestCounter { name = g.name, value = 0, checkValue = g.count });
            }
            return q;
        }

        /// <summary>Reads the goals ("armies" and "nodes": an uid given n times is one goal of n) and the reward.</summary>
        public void load(CStorageFolder from)
        {
            _addGoals(from.GetFolder("armies"), true);
            _addGoals(from.GetFolder("nodes"), false);
            exp = from.GetItemAsUInt("exp");
            gold = from.GetItemAsUInt("gold");
        }

        private void _addGoals(CStorageFolder list, bool isArmy)
        {
            if (list == null)
            {
                return;
            }
            foreach (CStorageItem item in list.Items)
            {
                uint target = item.asUInt();
                QuestGoal goal = goals.Find(g => g.isArmy == isArmy && g.target == target);
                if (goal == null)
                {
                    goal = new QuestGoal { isArmy = isArmy, target = target };
                    goal.name = "quest_" + uid + "_goal_" + (goals.Count + 1);
                    goals.Add(goal);
                }
                goal.count++;
            }
        }
    }

    public sealed partial class World
    {
        public const string EVENTS_VARIABLE = "GAME_SERVER_EVENTS";

        /// <summary>The quests in the order of their uids.</summary>
        public readonly List<QuestRules> quests = new List<QuestRules>();
        public readonly ExperienceTable expTable = new ExperienceTable();
        /// <summary>Quest parameters: the levels either way of the hero's that make a quest normal; the active quests' limit.</summary>
        public uint questLevelDelta { get; private set; }
        public uint maxActiveQuests { get; private set; }
        /// <summary>Global node id -> the victories on the node that earn its valor medal.</summary>
        public readonly Dictionary<uint, uint> valorVictories = new Dictionary<uint, uint>();
        /// <summary>The awards (data/achievements.xml): the server gives those that it lists.</summary>
        public readonly AchievementsData achievements = new AchievementsData();
        /// <summary>The text events, each running from the server's start for its time.</summary>
        public readonly List<TextEventInfoSimple> textEvents = new List<TextEventInfoSimple>();

        public QuestRules getQuest(uint uid)
        {
            return quests.Find(q => q.uid == uid);
        }

        partial void _loadQuest()
        {
            CStorageFolder data = ResourceLoader.loadData(LogicSession.QUESTS_FILE_NAME);
            if (data != null)
            {
                foreach (CStorageItem item in data.Items)
                {
                    CStorageFolder folder = item as CStorageFolder;
                    if (folder == null)
                    {
                        continue;
                    }
                    QuestRules rules = new QuestRules();
                    rules.quest = new CQuest();
                    rules.quest.Deserialize(folder);
                    rules.load(folder);
                    quests.Add(rules);
                }
                quests.Sort((a, b) => a.uid.CompareTo(b.uid));
            }
            CStorageFolder awards = ResourceLoader.loadData(LogicSession.ACHIEVEMENTS_FILE_NAME);
            if (awards != null)
            {
                achievements.Deserialize(awards);
            }
            expTable.loadFromStorageFolder(ResourceLoader.loadData(LogicSession.EXPIERENCE_TABLE_FILE_NAME));

            CStorageFolder rpg = ResourceLoader.loadData("rpg_params");
            CStorageFolder questParams = rpg != null ? rpg.GetFolder("quest_params") : null;
            questLevelDelta = questParams != null ? questParams.GetItemAsUInt("questLevelDelta") : 0;
            maxActiveQuests = questParams != null ? questParams.GetItemAsUInt("maxActiveQuests", 10) : 10;

            CStorageFolder worlds = ResourceLoader.loadAllAdventureLocations();
            foreach (LocationMap map in _maps.Values)
            {
                CStorageFolder nodes = worlds.GetFolderByPath(map.description.clientName + "/game_location_map_c/kbamap");
                foreach (CStorageItem item in nodes != null ? nodes.Items : new List<CStorageItem>())
                {
                    CStorageFolder node = item as CStorageFolder;
                    CStorageFolder valor = node != null ? node.GetFolder("valor_medal") : null;
                    if (valor != null)
                    {
                        valorVictories[map.toGlobalNodeId(node.GetItemAsUInt("uid"))] = Math.Max(1u, valor.GetItemAsUInt("victories", 1));
                    }
                }
            }
            _loadEvents(Environment.GetEnvironmentVariable(EVENTS_VARIABLE) ?? Path.Combine(AppContext.BaseDirectory, "events.xml"));
        }

        /// <summary>
        /// events.xml: &lt;event id= type= button= seconds= [image= min_level= max_level= show_time= on_start= url=
        /// royal_shop=]/&gt;; type and button are TextEventType and TextEventButtonType names.
        /// </summary>
        private void _loadEvents(string path)
        {
            if (!File.Exists(path))
            {
                Log.line("data", "no text events file {0}", path);
                return;
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            DateTime now = DateTime.UtcNow;
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("event"))
            {
                TextEventInfoSimple evt = new TextEventInfoSimple();
                evt.eventId = _uint(e, "id");
                evt.version = 1;
                evt.eventType = (TextEventType)Enum.Parse(typeof(TextEventType), e.GetAttribute("type"));
                evt.buttonType = (TextEventButtonType)Enum.Parse(typeof(TextEventButtonType), e.GetAttribute("button"));
                evt.start = now;
                evt.end = now.AddSeconds(double.Parse(e.GetAttribute("seconds"), CultureInfo.InvariantCulture));
                evt.image = e.GetAttribute("image");
                evt.url = e.GetAttribute("url");
                evt.minLevel = (byte)_uint(e, "min_level");
                evt.maxLevel = e.HasAttribute("max_level") ? (byte)_uint(e, "max_level") : byte.MaxValue;
                evt.showTime = e.GetAttribute("show_time") == "true";
                evt.showOnGameStart = e.GetAttribute("on_start") == "true";
                evt.royalShopId = _uint(e, "royal_shop");
                textEvents.Add(evt);
            }
        }
    }
}
