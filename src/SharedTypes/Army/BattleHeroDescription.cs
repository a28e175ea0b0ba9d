using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using SharedTypes.GlobalImpacts;

namespace SharedTypes
{
    /// <summary>
    /// A hero as an opponent sees him in a battle or a castle raid: name, portrait, level, rating, garrison
    /// army, equipment and the licenses and global buffs that give him bonuses.
    /// </summary>
    public class BattleHeroDescription : IDataStruct
    {
        public ulong heroId = ulong.MaxValue;
        public string name = string.Empty;
        public string avatar = string.Empty;
        public byte sex;
        public uint level;
        public string clanChevron = string.Empty;
        public PvpHeroInfo pvpHeroInfo = new PvpHeroInfo();
        public ArmyDescription activeArmyDescription = new ArmyDescription();
        public ArmyDescription garrisonArmyDescription = new ArmyDescription();
        public HeroEquipment equipment = new HeroEquipment();
        public List<GlobalImpactDescription> licenses = new List<GlobalImpactDescription>();
        public List<GlobalImpactDescription> global_buffs = new List<GlobalImpactDescription>();

        public BattleHeroDescription()
        {
        }

        /// <summary>The battle view of the player's own hero.</summary>
        public BattleHeroDescription(HeroDescription hero)
        {
            heroId = hero.heroId;
            name = hero.name;
            avatar = hero.avatar;
            sex = hero.sex;
            level = hero.level;
            clanChevron = hero.clanChevron;
            pvpHeroInfo = hero.pvpHeroInfo;
            activeArmyDescription = hero.activeArmyDescription;
            garrisonArmyDescription = hero.garrisonArmyDescription;
            equipment = hero.equipment;
            licenses = hero.licenses;
            global_buffs = hero.global_buffs;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref name);
            saver.Add(ref avatar);
            saver.Add(ref sex);
            saver.Add(ref level);
            saver.Add(ref clanChevron);
            saver.Add(ref pvpHeroInfo);
            saver.Add(ref activeArmyDescription);
            saver.Add(ref garrisonArmyDescription);
            saver.Add(ref equipment);
            saver.Add(ref licenses);
            saver.Add(ref global_buffs);
        }
    }
}
