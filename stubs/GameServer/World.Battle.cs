// Stand-in for the game's servers: the data of the battles. From the program's own data (data/army_templates,
// army_units, abilities, rpg_params, exp_level, arenas/<grid>), read by the program's own loaders as the client
// reads them, and from battle.xml beside the program: what the real server keeps and the client's data doesn't
// hold (the loot of the enemy armies, the respawn time of a beaten army, the arena).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Logic;
using RPG;
using SharedTypes;

namespace GameServer
{
    /// <summary>The combat values of a creature type (data/army_units.xml): base rpg parameters and damage of one creature.</summary>
    public sealed class CreatureCombat
    {
        public readonly Dictionary<RpgParams, int> rpgParams = new Dictionary<RpgParams, int>();
        public uint damageMin;
        public uint damageMax;
    }

    public sealed partial class World
    {
        public readonly CArmiesContainer armyTemplates = new CArmiesContainer();
        public readonly Dictionary<uint, CreatureCombat> combat = new Dictionary<uint, CreatureCombat>();
        /// <summary>The loot of each army template: one entry of its table drops, by weight (battle.xml).</summary>
        public readonly Dictionary<uint, LootTableSimple> armyLoot = new Dictionary<uint, LootTableSimple>();
        /// <summary>Seconds before a beaten node army stands again.</summary>
        public int armyCooldownSeconds { get; private set; }
        public string arenaScene { get; private set; }
        public string arenaGrid { get; private set; }
        /// <summary>The arena's hex grid, as the client loads it.</summary>
        public ArenaLoader arena { get; private set; }

        /// <summary>battle.xml, beside the program.</summary>
        public static string battleFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "battle.xml"); }
        }

        partial void _loadBattle()
        {
            armyTemplates.Deserialize(ResourceLoader.loadData(LogicSession.ARMY_TEMPLATES_FILE_NAME));
            // the creatures' combat values: data/army_units.xml, as the client reads them
            foreach (KeyValuePair<uint, uint> creature in creatures)
            {
                DataStructs.ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(creature.Key);
                CreatureCombat c = new CreatureCombat();
                for (int i = 0; i < unit.rpgParams.Length; i++)
                {
                    if (unit.rpgParams[i] != 0)
                    {
                        c.rpgParams[(RpgParams)i] = unit.rpgParams[i];
                    }
                }
                c.damageMin = unit.damageMin;
                c.damageMax = unit.damageMax;
                combat[creature.Key] = c;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(battleFile);
            XmlElement root = doc.DocumentElement;
            armyCooldownSeconds = (int)_uint(root, "army_cooldown");
            arenaScene = root.GetAttribute("arena_scene");
            arenaGrid = root.GetAttribute("arena_grid");
            arena = new ArenaLoader(arenaGrid);
            foreach (XmlElement e in root.SelectNodes("army"))
            {
                LootTableSimple table = new LootTableSimple();
                foreach (XmlElement l in e.SelectNodes("loot"))
                {
                    LootTableItemsSimple entry = new LootTableItemsSimple();
                    entry.chance = (int)_uint(l, "chance");
                    int count = (int)Math.Max(1, _uint(l, "count"));
                    entry.items.Add(new LootTableRecSimple { id = _uint(l, "item"), minCount = count, maxCount = count });
                    table.chances.Add(entry);
                }
                armyLoot[_uint(e, "id")] = table;
                dungeonFriends[_uint(e, "id")] = (int)_uint(e, "dungeon_friends");
            }
        }

        /// <summary>The army of a template as a node shows it: its stacks and its loot table.</summary>
        public ArmyDescription armyOfTemplate(uint armyId, uint sessionId)
        {
            ArmyTemplate template = armyTemplates.getArmy(armyId);
            if (template == null)
            {
                return null;
            }
            ArmyDescription army = new ArmyDescription();
            army.armyId = armyId;
            army.armySessionId = sessionId;
            foreach (StackDescription s in template.stacks)
            {
                army.stacks.Add(new StackDescription(s.creature_id, s.count));
            }
            LootTableSimple loot;
            if (armyLoot.TryGetValue(armyId, out loot) && loot.chances.Count > 0)
            {
                army.loot.Add(loot);
            }
            return army;
        }
    }
}
