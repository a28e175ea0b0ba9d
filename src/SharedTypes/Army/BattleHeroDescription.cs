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
        /// <summary>His runes: the battle applies the power rune (EffectsFromRunes).</summary>
        public RunesData runesData = new RunesData();
        /// <summary>The device he last played from, shown as a platform icon on the arena.</summary>
        public DEVICE_TYPE lastDeviceType = DEVICE_TYPE.UNKNOWN;
        public int lastDeviceSubType = -1;
        /// <summary>Player id in his social network (to publish a won duel with a friend).</summary>
        public string socNetworkId = string.Empty;
        /// <summary>Unix time of his last rewarded battle with a friend (the friends duel reward cooldown).</summary>
        public int recentPvFBattleRewardTime;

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
            runesData = hero.runesData;
            lastDeviceType = hero.lastDeviceType;
            lastDeviceSubType = hero.lastDeviceSubType;
            socNetworkId = hero.socNetworkId;
            recentPvFBattleRewardTime = hero.recentPvFBattleRewardTime;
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
            saver.Add(ref runesData);
            int deviceType = (int)lastDeviceType;
            saver.Add(ref deviceType);
            lastDeviceType = (DEVICE_TYPE)deviceType;
            saver.Add(ref lastDeviceSubType);
            saver.Add(ref socNetworkId);
            saver.Add(ref recentPvFBattleRewardTime);
        }
    }
}
