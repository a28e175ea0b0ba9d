/*
 * Gathers item-related enums inside the static class ItemDecl: categories, quality, subtypes,
 * detailed types, modifier, content and binding kinds, and equipment parameters and targets. Other
 * code imports them with using static Loot.ItemDecl, so the nested enum names can be written
 * without the ItemDecl prefix.
 */
using AI;
using Logic;
using Network.Core;
using Network.Core.BinSaver;
using Protocol;
using System.Text;

namespace Loot
{
#region Logic Items
    public static class ItemDecl
    {
        // declarate interface of items

        #region enums
        public enum ItemCategories
        {
            /// <summary>
            /// Undefined is 0, so an unset category reads as Undefined; Weapon is 1 and Armor is 2,
            /// values unrelated to ItemTypes.Weapon (19) and ItemTypes.Armor (20).
            /// </summary>
            Undefined,

            // For items
            Weapon,
            Armor,
            Jevelry,
            Consumable,
            Container,
            Info,
            Misc,
            Creature,
            Money,
            Crystal,
            Feature,
            Equipment,
            Collection,
            Special // this item is can be shown in characters special inventory [WarPoints]
        }

        /// <summary>
        /// None is 0, then quality rises from Normal at 1 to Relic at 5; ItemQuality.Epic is 4,
        /// while ItemTypes.Epic is 34.
        /// </summary>
        public enum ItemQuality
        {
            None,
            Normal,
            Good,
            Very_Good,
            Epic,
            Relic
        }

        /// <summary>
        /// Weapon subtypes take 1 and 2 and armor subtypes 3 to 6, all after Undefined at 0.
        /// </summary>
        public enum ItemSubtypes
        {
            Undefined,
            
            // For weapon
            Onehand,
            Twohand,
            
            // For armor
            Cloth,
            Leather,
            Chain,
            Plate,
        }

        /// <summary>
        /// Values run by position from Undefined at 0 to CustomLotteryBox at 49, so each group sits
        /// in a contiguous range; for example, the equip slots span Any (17) to Rife (28) and the
        /// blacksmith grades span Common (29) to Epic (34).
        /// </summary>
        public enum ItemTypes
        {
            Undefined,

            // For Consumable
            Scroll,
            Rune,
            Food,
            Potion,

            // For Misc -> Herbs
            Herb,
            Powder,

            // For Misc -> Info
            License,

            // For Container
            Licensepack,

            // Tactic Book
            Battle,
            TacticBook,
            TacticPack,
            LotteryBox,

            // special for boosters
            Booster,

            // NodeKey (adventure)
            NodeKey,
            
            // UnitS Pack
            DungeonMercenary,           // Dungeon store unit item
            UpgradeCreature,            // Upgrade creature item

            // Equip slots
            Any,
            Helmet,
            Weapon,
            Armor,
            Clothes,
            Boots,
            Regalia,
            Shield,
            Gloves,
            Belt,
            Artifact,
            Rife,
            
            // Equip black_smith
            Common,
            Uncommon,
            Rare,
            Exceptional,
            Legendary,
            Epic,

            // Loot Types
            LootEmpty,
            /// <summary>
            /// Loot types run from LootEmpty at 35 to LootRuby at 38, which puts LootMoney at 36.
            /// </summary>
            LootMoney,
            LootWarpoints,
            LootRuby,

            // Special Items
            ResetArmyCooldown,
            /// <summary>
            /// ResetArmyCooldown, just above, is 39, so this member is 40 and FullBooster is 41.
            /// </summary>
            CooldownBooster,
            FullBooster,

            // Special Clan Items
            CreateClan,
            RenameClan,

            // Event Items
            EventRife,
            EventCommon,
            EventUncommon,

            // Special [DC] Items
            BuyClanPoints,
            BuyPowerRune,
            CustomLotteryBox
        }

        public enum ModiferType
        {
            Prefix,
            Suffix,
        }

        /// <summary>
        /// Item is 0 and so the default content type.
        /// </summary>
        public enum ContentType
        {
            Item,
            Unit,
            Loot,
            LootP
        }

        /// <summary>
        /// NoBind is 0 and so the default binding.
        /// </summary>
        public enum ItemBinding
        {
            NoBind,
            BindOnEquip
        }

        /// <summary>
        /// With Unknown at -1, the first real member is 0, so default(EquipmentHeroParam) is
        /// Leadership rather than Unknown; the same holds for the two enums below.
        /// </summary>
        public enum EquipmentHeroParam
        {
            Unknown = -1,
            Leadership,
            Experience,
            Money,
        }

        public enum EquipmentUnitParam
        {
            Unknown = -1,
            Leadership,
            Health,
            Attack,
            Defence,
            Initiative,
            Distance,
            CriticalChance,
            ResistPhysical,
            ResistAlchemical,
            /// <summary>
            /// ResistMagical is 9, the last of the unit parameters.
            /// </summary>
            ResistMagical,
        }
        
        public enum EquipmentType
        {
            Unknown = -1,
            Hero,
            SingleUnit,
            GroupOfUnits,
            /// <summary>
            /// Targets run from Hero at 0 to AllUnits at 3.
            /// </summary>
            AllUnits,
        }
        #endregion
        

    }
        
#endregion
}
