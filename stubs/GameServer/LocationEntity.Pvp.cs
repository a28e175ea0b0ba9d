// Stand-in for the game's servers: the battles between heroes on the location object: the rated pool
// (tryJoinPvPPool, leavePvPPool: after its seek time it matches the player with the server's hero of the nearest
// rating and starts a rated battle, whose end moves both Elo ratings) and the rating table (getPvpTop).
// The opponent is a hero that the server keeps; the battle's server plays his stacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Battle1;
using BattleClientProtocol;
using SharedTypes;
using ZENRAVIA.Server.Battle;
using ZENRAVIAClient.UnityClient;
using JoinPoolResult = SharedTypes.TryJoinPvPPoolResult.JoinPoolResult;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callPvp(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            done = true;
            switch (methodId)
            {
                case 64:
                    result = encode(_joinPool(u32(pars, 1), _param<byte>(pars, 2)));
                    return;
                case 54:
                    _leavePool();
                    return;
                case 8:
                    result = encode(_pvpTop());
                    return;
                default:
                    done = false;
                    return;
            }
        }

        /// <summary>
        /// tryJoinPvPPool(challengeId, subchallenge): the hero waits for a rated battle, when he is of minPvPLevel, his
        /// army has minimumArmyStacksForRatedPvPBattle stacks (rpg_params) and, for a clan challenge's battle, his clan
        /// takes part in that challenge.
        /// </summary>
        private TryJoinPvPPoolResult _joinPool(uint challengeId, byte subchallenge)
        {
            TryJoinPvPPoolResult r = new TryJoinPvPPoolResult(JoinPoolResult.Ok);
            int entry = 0;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                int stacks = player.army.Count(s => s.count > 0 && s.creature_id != uint.MaxValue);
                if (player.level < world.coefficients.minPvPLevel)
                {
                    r.result = JoinPoolResult.PlayerLevelTooSmallForBattle;
                }
                else if (stacks < world.coefficients.minimumArmyStacksForRatedPvPBattle)
                {
                    r.result = JoinPoolResult.Error_ArmyTooSmall;
                }
                else if (challengeId != uint.MaxValue && world.clans.ofHero(player.heroId) == null)
                {
                    r.result = JoinPoolResult.ClanNotFound;
                }
                else if (challengeId != uint.MaxValue && (world.clans.challenge == null || world.clans.challenge._id != challengeId))
                {
                    r.result = JoinPoolResult.ReqChallengeIdNotEqualActive;
                }
                else if (player.inPool || player.battle != null || player.isMoving)
                {
                    r.result = JoinPoolResult.Error_Unknown;
                }
                else
                {
                    player.inPool = true;
                    entry = ++player.poolEntry;
                }
                r.avrSeekTime = (float)World.poolSeekSeconds;
                r.playersOnServer = players.findAll(p => p.connection != null).Count;
            }
            log("tryJoinPvPPool", challengeId + ", " + subchallenge, "=> " + r.result + (entry != 0 ? ": in the pool, seeking for " + World.poolSeekSeconds + " s" : string.Empty));
            if (entry != 0)
            {
                connection.later(World.poolSeekSeconds, () => _match(entry));
            }
            return r;
        }

        /// <summary>leavePvPPool: the hero stops waiting (onStartBattleFailed PlayerLeftPvPPool closes the client's seeking).</summary>
        private void _leavePool()
        {
            bool left;
            lock (players.sync)
            {
                left = player.inPool;
                player.inPool = false;
            }
            log("leavePvPPool", string.Empty, left ? "=> onStartBattleFailed(PlayerLeftPvPPool): the hero left the pool" : "=> the hero was not in the pool");
            if (left)
            {
                client.onStartBattleFailed((int)BattleStartErrorCodes.PlayerLeftPvPPool);
            }
        }

        /// <summary>The seek is over: the server's hero of the nearest rating (within apvp_delta_level_bound levels) is the opponent.</summary>
        private void _match(int entry)
        {
            PlayerState opponent = null;
            BattleEntity battle = null;
            lock (players.sync)
            {
                if (!player.inPool || player.poolEntry != entry)
                {
                    return;
                }
                player.inPool = false;
                PlayerState me = player, courier = players.courier;
                opponent = players.findAll(p => p.isNpc && p != courier && Math.Abs((int)p.level - (int)me.level) <= world.coefficients.aPvpDeltaLevelBound
                        && p.army.Exists(s => s.count > 0)).OrderBy(p => Math.Abs(p.eloRating - me.eloRating)).FirstOrDefault();
                if (opponent != null)
                {
                    PlayerState other = opponent;
                    battle = _pvpBattle(other, other.army, BattleMode.MmPvp, r => _rated(other, r));
                }
            }
            if (battle == null)
            {
                connection.log("-> onStartBattleFailed(CantStartBattleWithEmptyEnemyArmy): no hero of the server to match");
                client.onStartBattleFailed((int)BattleStartErrorCodes.CantStartBattleWithEmptyEnemyArmy);
                return;
            }
            _startPvp(battle, true, "rated battle against " + opponent + " (rating " + opponent.eloRating + ")");
        }

        /// <summary>A rated battle's end: both Elo ratings and the wins and losses (escaping loses).</summary>
        private void _rated(PlayerState opponent, BattleResult r)
        {
            lock (players.sync)
            {
                r.deltaEloRating = player.rate(opponent, r.heroBattleEndType == BattleEndType.WinHero);
                r.newEloRating = (uint)Math.Round(Math.Max(0, player.eloRating));
            }
            connection.log("   rated battle {0}: rating {1:+#;-#;0} to {2}, {3}'s to {4}", r.battleId, r.deltaEloRating, r.newEloRating, opponent, opponent.eloRating);
        }

        /// <summary>A battle of the hero (left) against another hero's army (right), of that mode (under players.sync).</summary>
        private BattleEntity _pvpBattle(PlayerState other, List<StackDescription> army, BattleMode mode, Action<BattleResult> onFinish)
        {
            InitBattleData init = BattleEntity.initData(world, BattleEntity.heroSide(world, players, player, SideType.LEFT), null,
                BattleEntity.heroSide(world, players, other, SideType.RIGHT, army));
            init.battleMode = mode;
            BattleEntity battle = new BattleEntity(connection, init, player.clientId + other.clientId + (int)player.nodeArmySessions);
            battle.onFinish = onFinish;
            return battle;
        }

        private void _startPvp(BattleEntity battle, bool countdown, string what)
        {
            RBattleInstance proxy = connection.publishBattle(battle);
            connection.log("-> onStartBattle(battle {0}, countdown {1}): {2}", battle.battleId, countdown, what);
            client.onStartBattle(proxy, countdown);
        }

        /// <summary>getPvpTop: the heroes (players and the server's heroes) by Elo rating, PVP_TOP_SIZE of them.</summary>
        private PvpTopHeroes _pvpTop()
        {
            PvpTopHeroes top = new PvpTopHeroes();
            lock (players.sync)
            {
                PlayerState courier = players.courier;
                foreach (PlayerState p in players.findAll(p => p != courier).OrderByDescending(p => p.eloRating).Take(World.PVP_TOP_SIZE))
                {
                    ClanDescription clan = world.clans.ofHero(p.heroId);
                    top.topHeroes.Add(new PvpTopHeroEntry(p.heroId, p.name, clan != null ? clan.chevron : string.Empty, p.eloRating));
                }
            }
            log("getPvpTop", string.Empty, "=> " + string.Join(", ", top.topHeroes.Select(e => e.name + " " + e.rating)));
            return top;
        }
    }
}
