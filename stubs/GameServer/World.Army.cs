// Stand-in for the game's servers: the static data of the army part (creatures, their upgrades, abilities and spells,
// runes, the balance table rpg_params.xml), loaded by the program's own loaders as the client loads them.
using System.Collections.Generic;
using DataStructs;
using Logic;
using Loot;
using SharedTypes;
using Storage;
using RPG;
using Runes;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The items that are spell scrolls (data/items.xml): the spellbook holds the hero's scrolls.</summary>
        public readonly HashSet<uint> scrollItems = new HashSet<uint>();
        /// <summary>The items that are runes: the rune book holds the hero's runes that no slot holds.</summary>
        public readonly HashSet<uint> runeItems = new HashSet<uint>();
        /// <summary>The spell that each scroll item casts (data/items: abilityToCast of the Scroll items).</summary>
        public readonly Dictionary<uint, uint> scrollSpells = new Dictionary<uint, uint>();
        /// <summary>The booster items (their "booster" folder in data/items.xml): the creatures that opening one draws from.</summary>
        public readonly Dictionary<uint, List<StackDescription>> boosters = new Dictionary<uint, List<StackDescription>>();
        /// <summary>Quick scroll slots and their rows of a new hero (data/player_params.xml).</summary>
        public int hotSpellsSlots { get; private set; }
        public int hotSpellsRows { get; private set; }

        partial void _loadArmy()
        {
            AbilityBase.loadData();
            RuneManager.instance.loadRunesDataForClient();
            foreach (ItemDesc item in items.itemDefaults)
            {
                if (item.type == ItemDecl.ItemTypes.Rune)
                {
                    runeItems.Add(item.uid);
                }
                if (item.type == ItemDecl.ItemTypes.Scroll)
                {
                    scrollItems.Add(item.uid);
                    scrollSpells[item.uid] = item.abilityToCast;
                }
            }
            foreach (CStorageItem i in ResourceLoader.loadData("items").Items)
            {
                CStorageFolder item = i as CStorageFolder;
                CStorageFolder booster = item != null ? item.GetFolder("booster") : null;
                if (booster == null)
                {
                    continue;
                }
                List<StackDescription> creatures = new List<StackDescription>();
                foreach (CStorageItem c in booster.Items)
                {
                    CStorageFolder creature = (CStorageFolder)c;
                    ArmyUnit unit = ArmyUnit.getDescByShortcut(creature.GetItemAsString("tag", string.Empty));
                    if (unit != null)
                    {
                        creatures.Add(new StackDescription(unit.uid, creature.GetItemAsUInt("count", 1)));
                    }
                }
                boosters[item.GetItemAsUInt("id")] = creatures;
            }
            CPlayerParamsContainer pars = new CPlayerParamsContainer();
            pars.loadData();
            hotSpellsSlots = pars.getInt("hotSpellsSlots", 0);
            hotSpellsRows = pars.getInt("hotSpellsRows", 1);
        }
    
        /// <summary>The spell that a scroll item casts (uint.MaxValue: not a scroll).</summary>
        public uint scrollSpell(uint scrollItemId)
        {
            uint spell;
            return scrollSpells.TryGetValue(scrollItemId, out spell) ? spell : uint.MaxValue;
        }
    }
}
