// Stand-in for the game's servers: the rules of the battles between heroes (rated duels, raids, battle invites) that
// the client's data doesn't hold: the Elo rating a hero starts with and its step, how long the rated pool seeks, the
// PvE challenges (battle.xml: pve_challenge, an army of the map whose waves the heroes' ladder counts) and the heroes'
// castles that the raids meet (battle.xml: castle).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SharedTypes;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The Elo rating of a new hero.</summary>
        public const double START_ELO = 1200;
        /// <summary>The Elo step: a win against an equal opponent gives half of it.</summary>
        public const double ELO_K = 32;
        /// <summary>Seconds the rated pool seeks an opponent before it matches the player.</summary>
        public static double poolSeekSeconds = 3;
        /// <summary>Heroes in the rating table (getPvpTop).</summary>
        public const int PVP_TOP_SIZE = 100;
        /// <summary>The last battle invite's request id.</summary>
        public static int battleInvites;
        /// <summary>Heroes in a PvE challenge's ladder (updatePveChallengeLadderInfo).</summary>
        public const int PVE_TOP_SIZE = 100;
        /// <summary>GAME_SERVER_PATROL_SECONDS: a patrol lasts at most that many seconds (0: its hours).</summary>
        public static int patrolSeconds = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PATROL_SECONDS"), out patrolSeconds) ? patrolSeconds : 0;

        /// <summary>The PvE challenges: &lt;pve_challenge id= army= min_level= max_level=&gt; with &lt;award type=bronze|silver|gold item= count=/&gt;.</summary>
        public readonly List<PveChallenge> pveChallenges = new List<PveChallenge>();
        /// <summary>battle.xml's castle: the level of its structures, the towers' creature, a tower's health that the wall adds by its level, the factory's item.</summary>
        public int castleLevel { get; private set; }
        public uint castleTower { get; private set; }
        public int castleWallHealth { get; private set; }
        public uint castleResource { get; private set; }

        partial void _loadPvp()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(battleFile);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("pve_challenge"))
            {
                PveChallenge c = new PveChallenge { _id = _uint(e, "id"), armyId = _uint(e, "army"), minPlayerLevel = _uint(e, "min_level"), maxPlayerLevel = _uint(e, "max_level") };
                foreach (XmlElement a in e.SelectNodes("award"))
                {
                    string type = a.GetAttribute("type");
                    (type == "gold" ? c.goldAward : type == "silver" ? c.silverAward : c.bronzeAward).Add(
                        new ClanPvPChallenge.Subchallenge.AwardDescription { itemId = _uint(a, "item"), count = _uint(a, "count") });
                }
                pveChallenges.Add(c);
            }
            XmlElement castle = (XmlElement)doc.DocumentElement.SelectSingleNode("castle");
            castleLevel = (int)_uint(castle, "level");
            castleTower = _uint(castle, "tower");
            castleWallHealth = (int)_uint(castle, "wall_health");
            castleResource = _uint(castle, "resource");
        }

        /// <summary>A hero's castle: its wall, towers and factory (whose resource is battle.xml's item) at battle.xml's level.</summary>
        public CastleData newCastle()
        {
            CastleData castle = new CastleData();
            foreach (CastleStructureType type in new[] { CastleStructureType.Wall, CastleStructureType.Tower_Left, CastleStructureType.Tower_Right, CastleStructureType.Factory })
            {
                castle.structures.Add(new CastleStructureData { structureType = type, level = castleLevel });
            }
            castle.getStructure(CastleStructureType.Factory).resources.Add(new CastleResource(CastleStructureResource.Sphere, castleResource, 0));
            return castle;
        }

        /// <summary>A PvE challenge's ladder: the heroes with waves of its army, the best row first (under players.sync).</summary>
        public PveChallengeLadder pveLadder(Players players, uint armyId)
        {
            PveChallengeLadder ladder = new PveChallengeLadder();
            ladder.top = players.findAll(p => p.pveStats.ContainsKey(armyId)).Select(p => p.pveRecord(armyId))
                .OrderByDescending(e => e.maxWavesDefeated).ThenByDescending(e => e.numWavesDefeated).ThenBy(e => e.time).Take(PVE_TOP_SIZE).ToList();
            return ladder;
        }

        /// <summary>The PvE challenge whose army this is (null: a plain army).</summary>
        public PveChallenge pveChallengeOfArmy(uint armyId)
        {
            return pveChallenges.FirstOrDefault(c => c.armyId == armyId);
        }
    }
}
