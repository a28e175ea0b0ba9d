// Stand-in for the game's servers: what the server keeps of a player for the battles between heroes: his rated
// standing (Elo rating, rated wins and losses), whether he waits in the rated pool, the castle his raid shows, his own
// castle (its structures that a raid meets) and his waves of the PvE challenges and his patrol.
using System;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        public double eloRating = World.START_ELO;
        public uint winsRPvp;
        public uint losesRPvp;
        /// <summary>Counts the joinings of the rated pool (0: not in it), so that a match of an earlier one does nothing.</summary>
        public int poolEntry;
        public bool inPool;
        /// <summary>The part of the clan challenge whose battle he waits for in the pool (Unknown: a plain rated duel).</summary>
        public ClanPvPChallenge.Subchallenge.IndexNumber poolPart;
        /// <summary>The hero whose castle the raid shows (0: none picked yet).</summary>
        public ulong raidOpponent;

        /// <summary>The battle invites that wait for his answer: request id, the inviter's hero id.</summary>
        public readonly Dictionary<int, ulong> battleInvites = new Dictionary<int, ulong>();
        /// <summary>His waves of each PvE challenge, by its army.</summary>
        public readonly Dictionary<uint, PveChallengeStat> pveStats = new Dictionary<uint, PveChallengeStat>();
        /// <summary>The waves he won in a row of each PvE challenge (a lost wave starts it again).</summary>
        public readonly Dictionary<uint, int> pveRun = new Dictionary<uint, int>();
        /// <summary>His last patrol (null: none yet).</summary>
        public PatrolModeData patrol;
        /// <summary>His castle: the wall and towers that defend it in a raid, its factory.</summary>
        public CastleData castle;

        /// <summary>The army that guards his castle: his garrison, or a server's hero's army when he left none.</summary>
        public List<StackDescription> defenders
        {
            get { return slots(isNpc && !garrison.Exists(s => s.count > 0) ? army : garrison); }
        }

        partial void _seedPvp(World world)
        {
            castle = world.newCastle();
        }

        partial void _describePvp(HeroDescription d, World world)
        {
            d.pvpHeroInfo = new PvpHeroInfo { eloRating = eloRating, winsRPvp = winsRPvp, losesRPvp = losesRPvp };
            d.listPveChallengesStat.list = pveStats.Values.ToList();
            d.patrolModeData = patrol;
        }

        /// <summary>His line of a PvE challenge's ladder (no waves: null).</summary>
        public PveChallengeLadderRecord pveRecord(uint armyId)
        {
            PveChallengeStat s;
            return pveStats.TryGetValue(armyId, out s) ? new PveChallengeLadderRecord { heroId = heroId, heroLevel = level, heroName = name,
                maxWavesDefeated = s.maxWinWave, numWavesDefeated = (int)s.numWinWaves, time = s.lastWinTime } : null;
        }

        /// <summary>The Elo change of this hero's rated battle against other (score 1: won, 0: lost); other takes the opposite.</summary>
        public int rate(PlayerState other, bool won)
        {
            double expected = 1 / (1 + Math.Pow(10, (other.eloRating - eloRating) / 400));
            int delta = (int)Math.Round(World.ELO_K * ((won ? 1 : 0) - expected));
            eloRating += delta;
            other.eloRating -= delta;
            winsRPvp += won ? 1u : 0u;
            losesRPvp += won ? 0u : 1u;
            other.winsRPvp += won ? 0u : 1u;
            other.losesRPvp += won ? 1u : 0u;
            return delta;
        }
    }
}
