// Stand-in for the game's servers: the data of the battles. From the program's own data (data/army_templates,
// army_units, abilities, rpg_params, exp_level, arenas/<grid>), read by the program's own loaders as the client
// reads them, and from battle.xml beside the program: what the real server keeps and the client's data doesn't
// hold (the creatures' combat values, the loot of the enemy armies, the respawn time of a beaten army, the arena).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Experience;
using Logic;
using RPG;
using SharedTypes;

namespace GameServer
{
    /// <summary>The combat values of a creature type (battle.xml): base rpg parameters and damage of one creature.</summary>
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
        /// <summary>The spell that each scroll item casts (data/items: abilityToCast of the Scroll items).</summary>
        public readonly Dictionary<uint, uint> scrollSpells = new Dictionary<uint, uint>();
        public BaseCoefficients coefficients { get; private set; }
        public ExperienceTable experience { get; private set; }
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
            DataStructs.ArmyUnit.init(ResourceLoader.getArmyUnitData());
            AbilityBase.loadData();
            armyTemplates.Deserialize(ResourceLoader.loadData(LogicSession.ARMY_TEMPLATES_FILE_NAME));
            coefficients = new BaseCoefficients();
            coefficients.loadFromStorageFolder(ResourceLoader.loadData("rpg_params"));
            BattleLogic1.BattleLogic.setBaseCoefficients(coefficients);
            experience = new ExperienceTable();
            experience.loadFromStorageFolder(ResourceLoader.loadData("exp_level"));
            Loot.ItemsCollection items = new Loot.ItemsCollection();
            items.loadTemplatesFromStorageFolder(ResourceLoader.loadData("items"));
            foreach (Loot.ItemDesc item in items.itemDefaults)
            {
                if (item.type == Loot.ItemDecl.ItemTypes.Scroll && item.abilityToCast != uint.MaxValue)
                {
                    scrollSpells[item.uid] = item.abilityToCast;
                }
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(battleFile);
            XmlElement root = doc.DocumentElement;
            armyCooldownSeconds = (int)_uint(root, "army_cooldown");
            arenaScene = root.GetAttribute("arena_scene");
            arenaGrid = root.GetAttribute("arena_grid");
            arena = new ArenaLoader(arenaGrid);
            foreach (XmlElement e in root.SelectNodes("creature"))
            {
                CreatureCombat c = new CreatureCombat();
                string[] damage = e.GetAttribute("damage").Split('-');
                c.damageMin = uint.Parse(damage[0], CultureInfo.InvariantCulture);
                c.damageMax = uint.Parse(damage[damage.Length - 1], CultureInfo.InvariantCulture);
                foreach (XmlAttribute a in e.Attributes)
                {
                    RpgParams p;
                    if (Enum.TryParse(a.Name, out p))
                    {
                        c.rpgParams[p] = int.Parse(a.Value, CultureInfo.InvariantCulture);
                    }
                }
                combat[_uint(e, "id")] = c;
            }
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
            }
        }

        /// <summary>The level that this much experience reaches (the exp table), never over the last level.</summary>
        public uint levelOfExp(uint exp)
        {
            return (uint)Math.Max(1, Math.Min(experience.getLvlByExp(exp), Math.Max(1, maxLevel)));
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
