/*
 * Describes the outcome of one battle, which goes both to the ISaver binary stream and, through
 * the Bson attributes, to MongoDB. The nested types hold per-hero scroll usage, per-army creature
 * counts and a stolen-creature record, and each one serializes itself when the outer serialize
 * reaches its list or field. serialize fixes a wire order that differs from the declaration order,
 * so reading and writing must run the same sequence. Enum values live in byte or int backing
 * fields so they can be passed by ref. The isRatedPvp-style flags are computed from the stored
 * battle mode rather than kept separately.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Protocol;
using MongoDB.Bson.Serialization.IdGenerators;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

namespace SharedTypes
{
    /// <summary>
    /// BsonIgnoreExtraElements lets MongoDB load stored documents that carry elements with no
    /// matching member here, instead of failing deserialization.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class BattleResult : IDataStruct
    {
        /// <summary>
        /// Links a hero id to the scroll usage entries recorded for that hero in this battle;
        /// serialize sends the id before the list.
        /// </summary>
        public class BattleScrollUsageInfo : IDataStruct
        {
            public ulong heroId;
            public List<SpellbookDescription.ScrollUsageInfo> scrollsUsageInfo;

            public BattleScrollUsageInfo()
            {
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref heroId);
                saver.Add(ref scrollsUsageInfo);
            }
        }

        public class ArmyState : IDataStruct
        {
            /// <summary>
            /// One creature entry of an army. serialize sends the id and the four counts first and
            /// the tier last, after lostCount, even though the tier is declared second, so reading
            /// and writing must agree on that position.
            /// </summary>
            public class CreatureDesc : IDataStruct
            {
                public CreatureDesc()
                {
                }

                public CreatureDesc(uint creatureId, Units.UnitTir tier)
                {
                    this.creatureId = creatureId;
                    this.tier = tier;
                }

                /// <summary>
                /// Id существа
                /// </summary>
                public uint creatureId = uint.MaxValue;

                /// <summary>
                /// тир существа
                /// </summary>
                private int _tier = 3;

                /// <summary>
                /// Backed by _tier, which starts at 3, so an entry built by the parameterless
                /// constructor reports (Units.UnitTir)3 until tier is set or read from the stream.
                /// </summary>
                public Units.UnitTir tier
                {
                    get
                    {
                        return (Units.UnitTir)_tier;
                    }
                    set
                    {
                        _tier = (int)value;
                    }
                }

                /// <summary>
                /// Оставшееся кол-во юнитов
                /// </summary>
                public uint livingCount;

                /// <summary>
                /// Количество павших юнитов для сервера.
                /// </summary>
                public uint deadCountForServer;
                
                /// <summary>
                /// Количество павших юнитов для клиента.
                /// </summary>
                public uint deadCountForClient;
                
                /// <summary>
                /// кол-во юнитов, испоротченных магическими эффектами (ВЫГОРАНИЕ).
                /// </summary>
                public uint lostCount;

                public void serialize(ISaver saver)
                {
                    saver.Add(ref creatureId);
                    saver.Add(ref livingCount);
                    saver.Add(ref deadCountForServer);
                    saver.Add(ref deadCountForClient);
                    saver.Add(ref lostCount);
                    saver.Add(ref _tier);
                }
            }
            
            /// <summary>
            /// Both constructors start this as an empty list, and getCreatureDesk still tolerates
            /// null.
            /// </summary>
            public List<CreatureDesc> creatures;
            public uint level;

            /// <summary>
            /// Identifies the army this state belongs to. getArmyState matches on it, and only its
            /// value field goes through serialize.
            /// </summary>
            public ObjectId ownerId = ObjectId.invalidId;

            public ArmyState()
            {
                ownerId = ObjectId.invalidId;
                creatures = new List<CreatureDesc>();
                level = 0;
            }

            public ArmyState(ObjectId ownerId, uint level)
            {
                this.ownerId = ownerId;
                this.creatures = new List<CreatureDesc>();
                this.level = level;
            }

            // найти описание существа. Если не найдено возвращает false.
            public bool getCreatureDesk(uint creatureId, out CreatureDesc desk)
            {
                // Uses List.Find, so with duplicate ids the first entry wins, and a null or empty
                // list returns false with desk null. Example: with ids 5, 7, 5 and creatureId 5,
                // the result is the first entry and true; with creatureId 9 it is null and false.
                desk = null;
                if (creatures != null && creatures.Count > 0)
                {
                    desk = creatures.Find((sd) => { return creatureId == sd.creatureId; });
                    return (null != desk);
                }
                return false;
            }


            public void serialize(ISaver saver)
            {
                // Only the raw value of ownerId is written or read, before the creature list and
                // the level.
                saver.Add(ref ownerId.value);
                saver.Add(ref creatures);
                saver.Add(ref level);
            }
        }

        /// <summary>
        /// Records a theft by a rogue unit. The two-argument constructor sets the rogue and
        /// fromDead, and resets creatureId to uint.MaxValue and count to 0.
        /// </summary>
        public class StolenCreature : IDataStruct
        {
            // id юнита
            public uint creatureId = uint.MaxValue;
            // количество украденых юнитов
            public uint count;
            // какой юнит будет воровать
            public ObjectId rogue = ObjectId.invalidId;
            // только для не мгновенного ограбления -- true если кража из павших юнитов, false если из оставшихся
            public bool fromDead = false;

            public StolenCreature()
            {
            }

            public StolenCreature(ObjectId rogue, bool fromDead)
            {
                this.rogue = rogue;
                this.fromDead = fromDead;
                this.count = 0;
                this.creatureId = uint.MaxValue;
            }

            public void serialize(ISaver saver)
            {
                // The wire order is rogue, creatureId, count, fromDead, which differs from the
                // declaration order.
                saver.Add(ref rogue.value);
                saver.Add(ref creatureId);
                saver.Add(ref count);
                saver.Add(ref fromDead);
            }
        }

        public List<ArmyStoreDescription> rewardArmyes;
        public BattleReward.Gold.Reward goldReward;
        public uint battleRoundNum;

        public int addExp;

        /// <summary>
        /// Each end type is kept in a single byte, so it round-trips only for values from 0 to 255.
        /// </summary>
        private byte _heroBattleEndType;
        public BattleEndType heroBattleEndType
        {
            get
            {
                return (BattleEndType)_heroBattleEndType;
            }
            set
            {
                _heroBattleEndType = (byte)value;
            }
        }

        private byte _enemyBattleEndType;
        public BattleEndType enemyBattleEndType
        {
            get
            {
                return (BattleEndType)_enemyBattleEndType;
            }
            set
            {
                _enemyBattleEndType = (byte)value;
            }
        }
        
        public long armyCooldownTime;
        public uint battleId;
        public uint playerLvlBeforeBattle;
        public ulong heroId;
        public List<BattleScrollUsageInfo> battleScrollsUsageInfo;
        public List<FractionInfo> fractionReps;
        /// <summary>
        /// clanId defaults to ulong.MaxValue rather than 0 and is serialized next to heroId and
        /// clanShortName. clanCount and clanPoints come much later in the stream.
        /// </summary>
        public ulong clanId = ulong.MaxValue;
        public string clanShortName;
        public int clanCount = 0;
        public long clanPoints = 0;
        /// <summary>
        /// tournamentName and clanTournamentName are not included in serialize, so they do not
        /// travel over the ISaver stream.
        /// </summary>
        public string tournamentName = string.Empty;
        public string clanTournamentName = string.Empty;
        public int startTime;
        public int endTime;
        public ulong enemyId;
        public List<InventoryItemDescription> addItems;
        //
        // состояния отрядов в бою, необходимо для счета отхилов на клиенте и на сервере для конкретного отряда, не для типа юнита
        public List<ArmyState> armiesState = new List<ArmyState>();
        
        // для использованных рун
        public List<uint> usageRunes = new List<uint>();
        public int logId = int.MinValue;
        public HeroDungeonSimpleInfo dungeonInfo = null;
        
        public StolenCreature stolenCreature = null;

        // Необходимо ли на клиенте запросить позволение о посте на стене
        public bool showWallPostRequest = false;
        
        public bool isOnline = false;
        public bool isTutorial1Battle = false;
        public bool isTutorial2Battle = false;
        public bool isTutorial3Battle = false;

        public int winWarpoints = 0;

        public int lootWarpoints = 0;
        public bool isLootedRuby = false;

        /// <summary>
        /// _battleMode is the only stored mode. isRatedPvp, isFriendPvp, isAsyncPvp and isPve each
        /// compare the cast value with one BattleMode member, so they follow battleMode as soon as
        /// it is set or read.
        /// </summary>
        private int _battleMode;
        public Battle1.BattleMode battleMode
        {
            get
            {
                return (Battle1.BattleMode)_battleMode;
            }
            set
            {
                _battleMode = (int)value;
            }
        }

        public bool isRatedPvp
        {
            get { return Battle1.BattleMode.MmPvp == battleMode; }
        }

        public bool isFriendPvp
        {
            get { return Battle1.BattleMode.FriendPvp == battleMode; }
        }

        public bool isAsyncPvp
        {
            get { return Battle1.BattleMode.AsyncPvp == battleMode; }
        }

        public bool isPve
        {
            get { return Battle1.BattleMode.Pve == battleMode; }
        }

        /// <summary>
        /// Unlike the mode flags, this depends only on pveChallengeStat being non-null, not on
        /// battleMode.
        /// </summary>
        public bool isPveChallenge
        {
            get { return (null != pveChallengeStat); }
        }

        // новый рейтинг после пвп боя
        public uint newEloRating = 0;
        // изменения рейтинга после пвп боя
        public int deltaEloRating= 0;

        // общие квестовые статистики после каждого боя с квестовым монстром
        public PveChallengeStat pveChallengeStat = null;

        // MongoDB
    #region MongoDB
        [BsonId]
        public MongoDB.Bson.ObjectId _id { get; set;}
        // True if army is quest-army.
        public bool isQuestArmy = false;
        // True if army is clan challenge
        public bool isClanChallenge = false;
    #endregion

        public BattleResult()
        {
        }
        
        /// <summary>
        /// Keeps an existing goldReward instance and calls reset on it, so every other holder of
        /// that reference sees the reset. Only a null reward is replaced by a new object.
        /// </summary>
        public void resetGoldReward() 
        {
            if (null == goldReward) 
            {
                goldReward = new BattleReward.Gold.Reward();
            } 
            else 
            {
                goldReward.reset();
            }
        }

        /// <summary>
        /// Used for both writing and reading, because each Add takes its field by ref. The sequence
        /// below is therefore the wire format, and any new field must be added at the same position
        /// for both directions. Enum properties go through their backing fields.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref addExp);

            saver.Add(ref rewardArmyes);
            saver.Add(ref goldReward);
            
            saver.Add(ref _heroBattleEndType);
            saver.Add(ref _enemyBattleEndType);

            saver.Add(ref addItems);
            
            saver.Add(ref heroId);
            saver.Add(ref clanId);
            saver.Add(ref clanShortName);

            saver.Add(ref _battleMode);
            saver.Add(ref enemyId);
            
            saver.Add(ref armyCooldownTime);
            
            saver.Add(ref startTime);
            saver.Add(ref endTime);
            
            saver.Add(ref battleRoundNum);
            
            saver.Add(ref battleId);
            
            saver.Add(ref battleScrollsUsageInfo);

            saver.Add(ref fractionReps);
            saver.Add(ref isOnline);
            saver.Add(ref playerLvlBeforeBattle);

            saver.Add(ref dungeonInfo);
            saver.Add(ref armiesState);
            saver.Add(ref stolenCreature);
            
            saver.Add(ref showWallPostRequest);

            saver.Add(ref isTutorial1Battle);
            saver.Add(ref isTutorial2Battle);
            saver.Add(ref isTutorial3Battle);

            saver.Add(ref lootWarpoints);
            saver.Add(ref winWarpoints);

            saver.Add(ref usageRunes);
            saver.Add(ref isLootedRuby);

            saver.Add(ref logId);

            saver.Add(ref newEloRating);
            saver.Add(ref deltaEloRating);

            saver.Add(ref clanCount);
            saver.Add(ref clanPoints);

            saver.Add(ref pveChallengeStat);

            // isQuestArmy and isClanChallenge, although declared in the MongoDB region, are also
            // sent in the stream, as the last two values.
            saver.Add(ref isQuestArmy);

            saver.Add(ref isClanChallenge);
        }

        /// <summary>
        /// Prints a short summary; a null rewardArmyes shows as 0 stacks instead of throwing.
        /// </summary>
        override public string ToString()
        {
            return (
                      this.GetType().Name + Environment.NewLine + 
                      "heroId=" + heroId + ", battleId=" + battleId + ", isRatedPvP=" + isRatedPvp + Environment.NewLine +
                      "addExp=" + addExp + Environment.NewLine + 
                      "rewardArmyes (" + ((null == rewardArmyes) ? 0 : rewardArmyes.Count) + " stacks)");
        }

        // возвращает true, если состояние найдено в армиях. false -- не найдено.
        public bool getArmyState(ObjectId objectId, out ArmyState armyState)
        {
            // Matches ownerId with the == operator of ObjectId and returns the first match from
            // List.Find. A null or empty armiesState yields false with armyState null. Example:
            // with states owned by A and B, looking up B returns B's state and true.
            armyState = null;
            if (null != armiesState && armiesState.Count > 0)
            {
                armyState = armiesState.Find((st) => { return objectId == st.ownerId; });
                return (null != armyState);
            }
            return false;
        }       
    }
}
