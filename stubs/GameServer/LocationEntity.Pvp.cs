// Stand-in for the game's servers: the battles between heroes on the location object: the rated pool
// (tryJoinPvPPool, leavePvPPool: after its seek time it matches the player with the server's hero of the nearest
// rating and starts a rated battle, whose end moves both Elo ratings), the rating table (getPvpTop) and the raid
// (getApvpOpponent: the castle of the hero of the nearest rating; getRePickApvpOpponentTradeContext: another one, a
// purchase; startApvpBattleRequest: a battle against the castle's guard, whose win takes some of his gold) and the
// PvE challenges' ladders (a won battle against a challenge's army is a wave; getPveLadderRecordsByCharacterIds) and
// the battle invites (tryStartBattleWithPlayer, BATTLE_INVITE_RESPONSE: a friendly battle against the other's army)
// and the patrol (patrolStartRequest: its battles against the map's armies; patrolCloseRequest: its rewards).
// The opponent is a hero that the server keeps; the battle's server plays his stacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Battle1;
using BattleClientProtocol;
using Logic;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using ZENRAVIA.Server.Battle;
using ZENRAVIAClient.UnityClient;
using JoinPoolResult = SharedTypes.TryJoinPvPPoolResult.JoinPoolResult;
using Part = SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber;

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
                case 21:
                    result = encode(_raidOpponent());
                    return;
                case 59:
                    result = encode(_repickContext());
                    return;
                case 1:
                    result = _startRaid(u64(pars, 1), flag(pars, 2));
                    return;
                case 31:
                    _invite(u64(pars, 1));
                    return;
                case 11:
                    _takeBackInvite();
                    return;
                case 16:
                    result = ListSerializer.toArray(_pveRecords(u32(pars, 1), _list<ulong>(pars, 2, ListDeserializer.fromArray_UInt64)));
                    return;
                case 51:
                    result = _patrolStart(_param<byte>(pars, 1));
                    return;
                case 48:
                    result = _patrolClose();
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
            Part part = (Part)subchallenge;
            ClanDescription.ChallengeProgress.Subchallenge progress;
            JoinPoolResult refusal;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                int stacks = player.army.Count(s => s.count > 0 && s.creature_id != uint.MaxValue);
                HeroDescription hero = player.toHeroDescription(world);
                hero.impacts.calcImpacts(hero);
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
                else if (challengeId != uint.MaxValue && !ClanChallengeHelper.checkProgress(challengeId, subchallenge, world.clans.ofHero(player.heroId).challengeProgress, out progress))
                {
                    r.result = JoinPoolResult.CantGetCurrChallengeProgress;
                }
                else if (challengeId != uint.MaxValue && !ClanChallengeHelper.checkConditionStartSubchallenge(world.clans.challenge, part, hero,
                    world.clans.levelOf(world.clans.ofHero(player.heroId)), out refusal))
                {
                    r.result = refusal;
                }
                else if (player.inPool || player.battle != null || player.isMoving)
                {
                    r.result = JoinPoolResult.Error_Unknown;
                }
                else
                {
                    player.inPool = true;
                    player.poolPart = challengeId != uint.MaxValue ? part : Part.Unknown;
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
                    Part part = player.poolPart;
                    battle = _pvpBattle(other, other.army, BattleMode.MmPvp, r =>
                    {
                        _rated(other, r);
                        _challengeWin(part, r);
                    });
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

        /// <summary>A won battle of a part of the clan challenge is a win of the hero's clan in that part; its members online get the clan anew.</summary>
        private void _challengeWin(Part part, BattleResult r)
        {
            ClanDescription clan;
            string state = null;
            lock (players.sync)
            {
                clan = part != Part.Unknown && r.heroBattleEndType == BattleEndType.WinHero ? world.clans.ofHero(player.heroId) : null;
                if (clan != null)
                {
                    world.clans.addWins(clan, player, part, 1);
                    ClanDescription.ChallengeProgress.Subchallenge progress = clan.challengeProgress.getSubchallenge(part);
                    state = progress.countAllWins() + " wins, " + progress.state;
                }
            }
            if (clan != null)
            {
                connection.log("   clan challenge: a win of {0} in the {1} part: {2}", clan.name, part, state);
                _sendClanTo(_heroesOf(clan));
            }
        }

        /// <summary>A battle of the hero (left) against another hero's army (right), of that mode (under players.sync).</summary>
        private BattleEntity _pvpBattle(PlayerState other, List<StackDescription> army, BattleMode mode, Action<BattleResult> onFinish)
        {
            InitBattleData init = BattleEntity.initData(world, BattleEntity.heroSide(world, players, player, SideType.LEFT), null,
                BattleEntity.heroSide(world, players, other, SideType.RIGHT, army));
            init.battleMode = mode;
            if (mode == BattleMode.AsyncPvp)
            {
                BattleEntity.castle(world, init, other);
            }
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

        /// <summary>The heroes whose castle the hero may raid: within apvp_delta_level_bound levels, guarded, the nearest rating first (under players.sync).</summary>
        private List<PlayerState> _raidTargets()
        {
            PlayerState me = player, courier = players.courier;
            return players.findAll(p => p != me && p != courier && Math.Abs((int)p.level - (int)me.level) <= world.coefficients.aPvpDeltaLevelBound
                    && p.defenders.Exists(s => s.count > 0)).OrderBy(p => Math.Abs(p.eloRating - me.eloRating)).ThenBy(p => p.heroId).ToList();
        }

        /// <summary>getApvpOpponent: the castle that the raid shows, the same until it is raided or another is bought.</summary>
        private BattleHeroDescription _raidOpponent()
        {
            BattleHeroDescription d = new BattleHeroDescription();
            PlayerState o = null;
            lock (players.sync)
            {
                List<PlayerState> targets = player.level >= world.coefficients.aPvPStartLevel ? _raidTargets() : new List<PlayerState>();
                o = targets.Find(p => p.heroId == player.raidOpponent) ?? targets.FirstOrDefault();
                player.raidOpponent = o != null ? o.heroId : 0;
                if (o != null)
                {
                    d = new BattleHeroDescription(o.toHeroDescription(world));
                    d.garrisonArmyDescription = new ArmyDescription { stacks = o.defenders };
                }
            }
            log("getApvpOpponent", string.Empty, o != null ? "=> " + o + " level " + o.level + " rating " + o.eloRating + " guarded by ["
                + string.Join(",", d.garrisonArmyDescription.stacks.Select(s => s.creature_id + "x" + s.count)) + "]" : "=> none within reach");
            return d;
        }

        /// <summary>
        /// getRePickApvpOpponentTradeContext: a purchase of the mall's lot of rePickApvpOpponentItemId at the price of the
        /// hero's legion (its feature); paid, the raid shows the next castle and MESSAGE_TYPE_RESET_APVP_OPPONENT follows.
        /// </summary>
        private RePickApvpOpponentContext _repickContext()
        {
            RePickApvpOpponentContext c = new RePickApvpOpponentContext();
            PlayerState p = player;
            int legion;
            TradeOffer offer;
            lock (players.sync)
            {
                legion = world.clans.ratings.getLegion(p.eloRating);
                offer = p.raidOpponent != 0 ? mallOffer(world.coefficients.rePickApvpOpponentItemId, legion) : null;
            }
            if (offer != null)
            {
                offer.what = "another raid opponent";
                offer.apply = count =>
                {
                    List<PlayerState> targets = _raidTargets();
                    int i = targets.FindIndex(t => t.heroId == p.raidOpponent);
                    p.raidOpponent = targets.Count > 0 ? targets[(i + 1) % targets.Count].heroId : 0;
                };
                offer.notify = () => connection.deliver(p, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT, null, false);
                c.tradeContext = openTrade(offer);
            }
            log("getRePickApvpOpponentTradeContext", string.Empty, offer != null
                ? "=> \"" + c.tradeContext + "\" (" + offer.price + " " + offer.currency + ", legion " + legion + ")" : "=> \"\": no raid opponent to change");
            return c;
        }

        /// <summary>startApvpBattleRequest(defender, fromPool): a battle against the guard of that hero's castle (fromPool: the raid's opponent).</summary>
        private bool _startRaid(ulong defender, bool fromPool)
        {
            PlayerState target = players.byHeroId(defender);
            BattleEntity battle = null;
            string why = null;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                if (player.level < world.coefficients.aPvPStartLevel)
                {
                    why = "raids open at level " + world.coefficients.aPvPStartLevel;
                }
                else if (target == null || target == player || !target.defenders.Exists(s => s.count > 0))
                {
                    why = "no castle of hero " + defender + " to raid";
                }
                else if (fromPool && player.raidOpponent != defender)
                {
                    why = "hero " + defender + " is not the raid's opponent";
                }
                else if (player.battle != null || player.isMoving || player.inPool || !player.army.Exists(s => s.count > 0))
                {
                    why = "the hero is in a battle, walking, waiting or without an army";
                }
                else
                {
                    player.raidOpponent = 0;
                    battle = _pvpBattle(target, target.defenders, BattleMode.AsyncPvp, r => _raided(target, r));
                }
            }
            log("startApvpBattleRequest", defender + ", " + fromPool, battle != null ? "=> true" : "=> false: " + why);
            if (battle != null)
            {
                connection.later(0, () => _startPvp(battle, false, "raid on the castle of " + target));
            }
            return battle != null;
        }

        /// <summary>A raid's end moves both ratings; a won raid takes gold from the defender (battleReward_Gold_AsyncPvpCoeff of the reward, by his legion).</summary>
        private void _raided(PlayerState defender, BattleResult r)
        {
            _rated(defender, r);
            if (r.heroBattleEndType != BattleEndType.WinHero)
            {
                return;
            }
            lock (players.sync)
            {
                BaseCoefficients bc = world.coefficients;
                long stolen = Math.Min(defender.gold, (long)(r.goldReward.baseGold * bc.battleReward_Gold_AsyncPvpCoeff
                    * bc.getStolenGoldByLegionCoeff(world.clans.ratings.getLegion(defender.eloRating))));
                defender.gold -= stolen;
                player.gold += stolen;
                r.goldReward.stolenGold = (int)stolen;
            }
            connection.log("   raid {0}: {1} gold taken from {2}", r.battleId, r.goldReward.stolenGold, defender);
            _raidResources(defender, r);
        }

        /// <summary>A won raid's resources: the item of the defender's factory, as many as BattleReward.FactoryResource gives (the raid window shows its least).</summary>
        private void _raidResources(PlayerState defender, BattleResult r)
        {
            CastleStructureData factory = defender.castle.getStructure(CastleStructureType.Factory);
            CastleResource resource = factory != null && factory.isBuilt ? factory.resources.Find(c => c.resourceType == CastleStructureResource.Sphere) : null;
            if (resource == null)
            {
                return;
            }
            BattleReward.FactoryResource.Range range = BattleReward.FactoryResource.getResources_tmp(r.playerLvlBeforeBattle, defender.level);
            uint count = (uint)_chance.Next((int)range.minCount, (int)range.maxCount + 1);
            lock (players.sync)
            {
                player.giveItem(resource.uid, count);
            }
            r.addItems = r.addItems ?? new List<InventoryItemDescription>();
            r.addItems.Add(new InventoryItemDescription(resource.uid, count));
            connection.log("   raid {0}: {1} of item {2} from {3}'s factory ({4} to {5})", r.battleId, count, resource.uid, defender, range.minCount, range.maxCount);
        }

        partial void _messagePvp(MESSAGES message, ulong objectTo, string strData, int data, ref bool done)
        {
            if (message != MESSAGES.BATTLE_INVITE_RESPONSE)
            {
                return;
            }
            done = true;
            PlayerState inviter = null;
            lock (players.sync)
            {
                ulong from;
                if (player.battleInvites.TryGetValue(data, out from))
                {
                    player.battleInvites.Remove(data);
                    inviter = players.byHeroId(from);
                }
            }
            log("sendMessage", message + ", \"" + strData + "\", " + data, inviter == null ? "=> no such invite" : "=> the answer to " + inviter + "'s invite");
            if (inviter == null)
            {
                return;
            }
            GameConnection other = inviter.connection;
            if (strData != "Y")
            {
                if (other != null)
                {
                    other.log("-> onBattleInviteRequestCanceled({0}, {1})", player, strData == "N" ? "OpponentDeclinedBattle" : "OpponentCantJoinBattle");
                    other.client.onBattleInviteRequestCanceled(new ObjectId(player.heroId), (int)(strData == "N" ? BattleStartErrorCodes.OpponentDeclinedBattle : BattleStartErrorCodes.OpponentCantJoinBattle));
                }
                return;
            }
            // the battle's server plays one client: an inviter online plays against this hero's army, else this hero against his
            if (other != null)
            {
                other.friendBattle(player);
            }
            else
            {
                friendBattle(inviter);
            }
        }

        /// <summary>tryStartBattleWithPlayer(hero): the hero's earlier invite is taken back; the invite goes to that player when he can answer it, else the refusal comes back.</summary>
        private void _invite(ulong heroId)
        {
            _dropInvites();
            PlayerState target;
            BattleStartErrorCodes code = BattleStartErrorCodes.NoError;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                target = players.byHeroId(heroId) ?? players.byClientId((int)heroId);
                if (target == player)
                {
                    code = BattleStartErrorCodes.CantStartBattleWithMyself;
                }
                else if (target == null || target.connection == null)
                {
                    code = BattleStartErrorCodes.OpponentIsOffline;
                }
                else if (target.battle != null)
                {
                    code = BattleStartErrorCodes.OpponentIsInBattle;
                }
                else if (player.battle != null || player.isMoving)
                {
                    code = player.battle != null ? BattleStartErrorCodes.PlayerIsInBattle : BattleStartErrorCodes.PlayerIsWalking;
                }
                else if (!player.army.Exists(s => s.count > 0))
                {
                    code = BattleStartErrorCodes.CantStartBattleWithEmptyPlayerArmy;
                }
            }
            log("tryStartBattleWithPlayer", heroId.ToString(), code == BattleStartErrorCodes.NoError ? "=> the invite to " + target
                : "=> onBattleInviteRequestCanceled(" + code + ")");
            if (code != BattleStartErrorCodes.NoError)
            {
                client.onBattleInviteRequestCanceled(new ObjectId(heroId), (int)code);
                return;
            }
            target.connection.battleInvited(player);
        }

        /// <summary>
        /// clientCancelsPvPBattleRequest: the hero takes back his invite: the invited player's question closes
        /// (onBattleInviteRequestCanceled OpponentCanceledHisBattleRequest) and the hero's wait ends (onStartBattleFailed ImCanceledMyBattleRequest).
        /// </summary>
        private void _takeBackInvite()
        {
            List<PlayerState> invited = _dropInvites();
            log("clientCancelsPvPBattleRequest", string.Empty, "=> onStartBattleFailed(ImCanceledMyBattleRequest)"
                + (invited.Count > 0 ? ": the invite to " + string.Join(", ", invited) + " taken back" : ": no invite waits"));
            client.onStartBattleFailed((int)BattleStartErrorCodes.ImCanceledMyBattleRequest);
        }

        /// <summary>The hero's waiting invites are dropped (he waits for one answer at most): each invited player's question closes.</summary>
        private List<PlayerState> _dropInvites()
        {
            List<PlayerState> invited;
            lock (players.sync)
            {
                PlayerState me = player;
                invited = players.findAll(p => p.battleInvites.ContainsValue(me.heroId));
                foreach (PlayerState p in invited)
                {
                    foreach (int request in p.battleInvites.Where(i => i.Value == me.heroId).Select(i => i.Key).ToList())
                    {
                        p.battleInvites.Remove(request);
                    }
                }
            }
            foreach (GameConnection other in invited.Select(p => p.connection).Where(c => c != null))
            {
                other.log("-> onBattleInviteRequestCanceled({0}, OpponentCanceledHisBattleRequest)", player);
                other.client.onBattleInviteRequestCanceled(new ObjectId(player.heroId), (int)BattleStartErrorCodes.OpponentCanceledHisBattleRequest);
            }
            return invited;
        }

        /// <summary>A friendly battle (FriendPvp) of the hero against the other hero's army, which the battle's server plays.</summary>
        public void friendBattle(PlayerState other)
        {
            BattleEntity battle = null;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                if (player.battle == null && !player.isMoving && player.army.Exists(s => s.count > 0) && other.army.Exists(s => s.count > 0))
                {
                    battle = _pvpBattle(other, other.army, BattleMode.FriendPvp, null);
                }
            }
            if (battle == null)
            {
                connection.log("-> onBattleInviteRequestCanceled({0}, CantStartBattleWithEmptyEnemyArmy): a hero is in a battle, walking or without an army", other);
                client.onBattleInviteRequestCanceled(new ObjectId(other.heroId), (int)BattleStartErrorCodes.CantStartBattleWithEmptyEnemyArmy);
                return;
            }
            _startPvp(battle, false, "friendly battle against " + other);
        }

        /// <summary>getPveLadderRecordsByCharacterIds(armyId, heroIds): the lines of those heroes (friends) in the challenge of that army.</summary>
        private List<PveChallengeLadderRecord> _pveRecords(uint armyId, List<ulong> heroIds)
        {
            List<PveChallengeLadderRecord> records;
            lock (players.sync)
            {
                records = heroIds.Select(players.byHeroId).Where(p => p != null).Select(p => p.pveRecord(armyId)).Where(r => r != null).ToList();
            }
            log("getPveLadderRecordsByCharacterIds", armyId + ", [" + string.Join(",", heroIds) + "]", "=> " + records.Count + " records");
            return records;
        }

        /// <summary>
        /// The end of a battle against a node army: when it is a PvE challenge's army, a win is one more wave (in a row:
        /// the best row is the ladder's place), a loss starts the row again; the heroes online get the new ladder.
        /// </summary>
        public void pveWave(PlayerState p, uint armyId, BattleResult r)
        {
            PveChallenge c = world.pveChallengeOfArmy(armyId);
            if (c == null)
            {
                return;
            }
            bool won = r.heroBattleEndType == BattleEndType.WinHero, leader;
            PveChallengeLadder ladder;
            List<PlayerState> online;
            lock (players.sync)
            {
                ulong before = world.pveLadder(players, armyId).top.Select(e => e.heroId).FirstOrDefault();
                PveChallengeStat s;
                if (!p.pveStats.TryGetValue(armyId, out s))
                {
                    p.pveStats[armyId] = s = new PveChallengeStat { armyId = armyId, startPlayerLevel = p.level };
                }
                int run;
                p.pveRun.TryGetValue(armyId, out run);
                p.pveRun[armyId] = run = won ? run + 1 : 0;
                if (won)
                {
                    s.numWinWaves++;
                    s.maxWinWave = Math.Max(s.maxWinWave, run);
                    s.lastWinTime = (int)(DateTime.UtcNow - PlayerState.UnixEpoch).TotalSeconds;
                }
                ladder = world.pveLadder(players, armyId);
                leader = won && ladder.top[0].heroId != before;
                online = players.findAll(o => o.connection != null);
            }
            connection.log("   PvE challenge {0}: {1}, wave {2} in a row; -> updatePveChallengeLadderInfo({0}, [{3}], {4}) to {5} online",
                c._id, won ? "won" : "lost", p.pveRun[armyId], string.Join(", ", ladder.top.Select(e => e.heroName + " " + e.maxWavesDefeated + "/" + e.numWavesDefeated)), leader, online.Count);
            foreach (PlayerState o in online)
            {
                o.connection.client.updatePveChallengeLadderInfo(c._id, ladder, leader);
            }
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

        /// <summary>
        /// patrolStartRequest(length): the army patrols for the length's hours (1 and 3 for all; 6, 12 and 24 with the
        /// pathfinder's or the premium licence), when no patrol is open or cooling down and the army is not empty.
        /// Its battles (patrolModeBtlCont of rpg_params) are against armies of the hero's node, else of his map,
        /// spread over the patrol: won when the army's leadership, by a random coefficient between patrolModeMinRndCoeff
        /// and patrolModeMaxRndCoeff, is at least the enemy's; a win gives gold, experience (BattleReward, at the shares
        /// of patrolModeChanceMoneyReward and patrolModeChanceUnitsReward) or creatures of the beaten army.
        /// </summary>
        private byte _patrolStart(byte length)
        {
            PatrolModeErrorCode code = PatrolModeErrorCode.Ok;
            PatrolModeLength l = (PatrolModeLength)length;
            BaseCoefficients bc = world.coefficients;
            int now = GameConnection.unixTime(), hours = length;
            uint battles = l == PatrolModeLength.OneHour ? bc.patrolModeBtlCont1 : l == PatrolModeLength.ThreeHours ? bc.patrolModeBtlCont3
                : l == PatrolModeLength.SixHours ? bc.patrolModeBtlCont6 : l == PatrolModeLength.TwelveHours ? bc.patrolModeBtlCont12
                : l == PatrolModeLength.Day ? bc.patrolModeBtlCont24 : 0;
            lock (players.sync)
            {
                if (player.patrol != null && !player.patrol.canStart(now))
                {
                    code = PatrolModeErrorCode.PatrolNotClose;
                }
                else if (battles == 0 || l > PatrolModeLength.ThreeHours && !PlayerState.hasLicence(player.licenses, Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePathfinder, now)
                    && !PlayerState.hasLicence(player.licenses, Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount, now))
                {
                    code = PatrolModeErrorCode.IncorrectPatrolLength;
                }
                else if (player.army.TrueForAll(s => s.count == 0 || s.creature_id == uint.MaxValue))
                {
                    code = PatrolModeErrorCode.EmptyArmy;
                }
                else
                {
                    // a shorter patrol (World.patrolSeconds) ends sooner: its start lies that much earlier
                    int seconds = World.patrolSeconds > 0 ? Math.Min(World.patrolSeconds, hours * 3600) : hours * 3600;
                    PatrolModeData patrol = new PatrolModeData { length = l, startTime = now + seconds - hours * 3600, rewardModifier = 1 };
                    List<NodeArmyInfo> armies = (_map.nodes.getNodeInfo(player.nodeId)?.armyInfo ?? new List<NodeArmyInfo>()).ToList();
                    if (armies.Count == 0)
                    {
                        armies = _map.nodes.Nodes.Values.Where(n => n.armyInfo != null).SelectMany(n => n.armyInfo).ToList();
                    }
                    double power = world.leadershipOf(player.army);
                    for (int i = 0; i < battles && armies.Count > 0; i++)
                    {
                        ArmyTemplate enemy = world.armyTemplates.getArmy(armies[_chance.Next(armies.Count)].armyId);
                        double enemyPower = world.leadershipOf(enemy.stacks);
                        PatrolResult r = new PatrolResult { eventTime = now + (int)(seconds * (i + 1L) / (battles + 1)), armyId = enemy.uid, armyLevel = enemy.level };
                        double chance = _chance.NextDouble();
                        r.patrolResultType = power * (bc.patrolModeMinRndCoeff + chance * (bc.patrolModeMaxRndCoeff - bc.patrolModeMinRndCoeff)) >= enemyPower
                            ? PatrolResultType.Victory : PatrolResultType.Defeat;
                        double kind = _chance.NextDouble();
                        StackDescription prisoners = enemy.stacks.FirstOrDefault(s => s.count > 0);
                        if (r.patrolResultType == PatrolResultType.Defeat)
                        {
                            // nothing to win
                        }
                        else if (kind < bc.patrolModeChanceMoneyReward || prisoners == null)
                        {
                            r.item.type = PatrolResultItemType.Money;
                            r.item.param = (uint)(BattleReward.Gold.forKilled(enemyPower) * bc.patrolModeRewardCoeff);
                        }
                        else if (kind < bc.patrolModeChanceMoneyReward + bc.patrolModeChanceExpReward)
                        {
                            r.item.type = PatrolResultItemType.Experience;
                            r.item.param = (uint)(BattleReward.Experience.forWinner(new BattleHeroDescription { level = player.level },
                                new BattleHeroDescription { level = enemy.level }, enemyPower, false, false) * bc.patrolModeRewardCoeff);
                        }
                        else
                        {
                            r.item.type = PatrolResultItemType.Creatures;
                            r.item.param = prisoners.creature_id;
                            r.item.addParam = Math.Max(1u, (uint)(prisoners.count * bc.patrolModeRewardCoeff / 10));
                        }
                        patrol.listRewards.Add(r);
                    }
                    patrol.finishMoney = (uint)_chance.Next((int)bc.patrolModeRewardAddonMoneyMin, (int)bc.patrolModeRewardAddonMoneyMax + 1)
                        + bc.patrolModeRewardAddMoneyPerLvl * player.level;
                    player.patrol = patrol;
                }
            }
            PatrolModeData p = player.patrol;
            log("patrolStartRequest", l.ToString(), "=> " + code + (code != PatrolModeErrorCode.Ok ? string.Empty
                : ": " + string.Join(", ", p.listRewards.Select(r => r.patrolResultType + " " + r.armyId + (r.item.type != PatrolResultItemType.IncorrectValue ? " " + r.item.type + " " + r.item.param : string.Empty)))
                + ", at the end " + p.finishMoney + " gold, ends at " + p.getEstimatedFinishTime()));
            if (code == PatrolModeErrorCode.Ok)
            {
                connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_STARTED, new Int32DataStruct(hours), true);
            }
            return (byte)code;
        }

        /// <summary>
        /// patrolCloseRequest: ends the open patrol (the cooldown patrolModeCooldown starts); the hero gets the rewards of
        /// the battles that are past and, for a patrol that ran to its end, its gold.
        /// </summary>
        private byte _patrolClose()
        {
            int now = GameConnection.unixTime();
            PatrolModeData p = player.patrol;
            if (p == null || p.timeClosePatrol > 0)
            {
                log("patrolCloseRequest", string.Empty, "=> PatrolNotStarted");
                return (byte)PatrolModeErrorCode.PatrolNotStarted;
            }
            bool aborted = p.isProcess(now);
            long gold = aborted ? 0 : p.finishMoney;
            uint exp = 0;
            LevelUpData levelUp;
            lock (players.sync)
            {
                foreach (PatrolResult r in p.listRewards.Where(r => r.eventTime <= now && r.patrolResultType == PatrolResultType.Victory))
                {
                    gold += r.item.type == PatrolResultItemType.Money ? r.item.param : 0;
                    exp += r.item.type == PatrolResultItemType.Experience ? r.item.param : 0;
                    if (r.item.type == PatrolResultItemType.Creatures)
                    {
                        player.giveCreatures(r.item.param, r.item.addParam);
                    }
                }
                p.timeClosePatrol = now;
                player.gold += gold;
                levelUp = player.setExp(player.exp + exp, world);
            }
            log("patrolCloseRequest", string.Empty, "=> Ok: " + (aborted ? "aborted" : "finished") + ", " + gold + " gold, " + exp + " experience");
            connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_FINISHED, new Int32DataStruct(aborted ? 1 : 0), true);
            if (levelUp != null)
            {
                sendLevelUp(levelUp);
            }
            return (byte)PatrolModeErrorCode.Ok;
        }
    }
}
