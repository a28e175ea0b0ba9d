// Stand-in for the game's servers: a battle, the server object that the client calls through
// ZENRAVIA.Server.Battle.RBattleInstance (method ids and parameter keys of that proxy) and that calls the client's
// battle through RIBattleClient. The battle is kept in the client's own battle model (BattleLogic1.BattleLogic on
// the arena's grid, with its stacks, board and turns); the rules are the client's: the paths and reach of the board
// (ArenaBoardBase, AbilityCasting), damage and healing (Battle1.DamageCalc), deaths (UnitStackBase), retaliation
// (RPG.CounterattackAbility), rewards (SharedTypes.BattleReward). The server orders the turns by initiative, checks
// each order of the player against those rules, plays the other side (and the player's in auto battle, and the pawns:
// a raided castle's towers) by the simplest legal action, and ends the battle when a side has no stack left.
using System;
using System.Collections.Generic;
using System.Linq;
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using Network.Core;
using Network.Core.RClasses;
using Protocol;
using RPG;
using SharedTypes;
using Units;
using ZENRAVIA.Server.Battle;
using ZENRAVIAClient.UnityClient;

namespace GameServer
{
    public sealed partial class BattleEntity : ServerEntity
    {
        /// <summary>Seconds between the turns that the server plays (the client shows each).</summary>
        public static float aiTurnSeconds = 0.8f;

        private static uint _lastBattleId;

        public readonly uint battleId;
        public readonly InitBattleData init;
        /// <summary>The battle as the client's model holds it (the server's copy).</summary>
        public readonly BattleLogic bl;
        public readonly ObjectId heroId;
        /// <summary>What the end of this kind of battle does beside the hero's result (a node army's cooldown...).</summary>
        public Action<BattleResult> onFinish;
        public bool finished { get; private set; }

        private readonly Random _random;
        private readonly HashSet<ObjectId> _auto = new HashSet<ObjectId>();
        private readonly List<uint> _queue = new List<uint>();
        private readonly HashSet<uint> _postponed = new HashSet<uint>();
        private readonly HashSet<uint> _counterUsed = new HashSet<uint>();
        /// <summary>The stacks that defend (their Defence ability) until their next turn, with the percent it added.</summary>
        private readonly Dictionary<uint, int> _defending = new Dictionary<uint, int>();
        private readonly Dictionary<uint, uint> _startCounts = new Dictionary<uint, uint>();
        private readonly DateTime _startTime = DateTime.UtcNow;
        private RIBattleClient _client;
        private bool _started;
        private int _round;
        private uint _turnNum;
        private uint _current;
        private bool _spellCast;
        private TurnInfo _turn;

        public BattleEntity(GameConnection connection, InitBattleData init, int seed)
            : base(connection)
        {
            battleId = ++_lastBattleId;
            init.battleId = battleId;
            this.init = init;
            heroId = new ObjectId(connection.player.heroId);
            _random = new Random(seed);
            bl = new BattleLogic(init.battleMode, init.usePowerRunePve, init.isPveChallenge);
            if (!bl.initByData(init, null, world.arena.cellsInfo))
            {
                throw new InvalidOperationException("the battle's model can't take its start data");
            }
            foreach (Mob m in init.mobs)
            {
                _auto.Add(m.objectId);
            }
            foreach (Player p in init.players.Where(p => p.objectId != heroId))
            {
                _auto.Add(p.objectId);
            }
            // the pawns (a castle's towers) are played by the server
            foreach (ArmyOwnerPawn o in bl.armyOwnerContainer.pawns)
            {
                _auto.Add(o.objectId);
            }
            bl.stackContainer.enumStacks(null, us => _startCounts[us.id] = us.currCount, false);
        }

        /// <summary>The game connection of the hero whose battle it is.</summary>
        public GameConnection owner
        {
            get { return connection; }
        }

        public override int typeId
        {
            get { return RBattleInstance._typeId; }
        }

        public override string md5
        {
            get { return RBattleInstance.MD5; }
        }

        protected override string entityName
        {
            get { return "BattleInstance"; }
        }

        // ---- the start data

        /// <summary>
        /// The hero's side: his army (or the one given: his garrison) as stacks on the cells of one edge of the arena, his scrolls, the spells that his
        /// friends lend (each friend the spell of the first scroll in his bag, else the first spell that a scroll casts;
        /// each once a battle, one a round).
        /// </summary>
        public static Player heroSide(World world, Players players, PlayerState p, SideType side, List<StackDescription> army = null)
        {
            Player player = new Player();
            player.objectId = new ObjectId(p.heroId);
            player.side = side;
            player.battleHeroDesc = new BattleHeroDescription(p.toHeroDescription(world));
            player.army = stacks(world, army ?? p.army, side, side == SideType.LEFT ? 1u : 201u);
            foreach (InventoryItemDescription item in p.inventory.items)
            {
                if (world.scrollSpells.ContainsKey(item.itemId) && !player.hotSpells.scrolls.Contains(item.itemId))
                {
                    player.hotSpells.scrolls.Add(item.itemId);
                }
            }
            foreach (ulong friendId in p.friends)
            {
                PlayerState friend = players.byHeroId(friendId);
                uint spell = friend == null ? uint.MaxValue : friend.inventory.items.Where(i => world.scrollSpells.ContainsKey(i.itemId))
                    .Select(i => world.scrollSpells[i.itemId]).DefaultIfEmpty(world.scrollSpells.Values.DefaultIfEmpty(uint.MaxValue).Min()).First();
                if (spell != uint.MaxValue)
                {
                    player.friendSpells.spellsList.Add(new FriendSpells.SpellData { heroId = new ObjectId(friendId), spellId = spell, online = friend.isOnline });
                }
            }
            player.friendSpells.spellsLeft = (uint)player.friendSpells.spellsList.Count;
            return player;
        }

        /// <summary>A monster army of the data (army_templates) on the cells of one edge of the arena.</summary>
        public static Mob mobSide(World world, uint armyId, ObjectId objectId, SideType side)
        {
            Logic.ArmyTemplate template = world.armyTemplates.getArmy(armyId);
            Mob mob = new Mob();
            mob.objectId = objectId;
            mob.side = side;
            mob.armyTemplateId = armyId;
            mob.name = template.name;
            mob.avatar = template.icon;
            mob.level = template.level;
            mob.army = stacks(world, template.stacks, side, 101);
            return mob;
        }

        /// <summary>The start data of a battle of the hero against another side, on the arena of battle.xml.</summary>
        public static InitBattleData initData(World world, Player hero, Mob mob, Player other)
        {
            InitBattleData data = new InitBattleData();
            data.arenaSceneName = world.arenaScene;
            data.arenaGridName = world.arenaGrid;
            data.battleMode = other != null ? Battle1.BattleMode.FriendPvp : Battle1.BattleMode.Pve;
            data.players.Add(hero);
            if (other != null)
            {
                data.players.Add(other);
            }
            if (mob != null)
            {
                data.mobs.Add(mob);
            }
            return data;
        }

        /// <summary>
        /// A raid's castle (the defender's, on the right): its towers stand as neutral pawns on the ends of the right edge
        /// that the guard leaves free, each with the health and damage of battle.xml's tower creature times its level and
        /// the health that the wall adds; the wall is the defender's buff (aPvpInfo).
        /// </summary>
        public static void castle(World world, InitBattleData init, PlayerState defender)
        {
            CastleStructureData wall = defender.castle.getStructure(CastleStructureType.Wall);
            int wallHealth = wall != null && wall.isBuilt ? wall.level * world.castleWallHealth : 0;
            init.aPvpInfo = new ClientAPvpInfo { defenderId = new ObjectId(defender.heroId) };
            if (wallHealth > 0)
            {
                init.aPvpInfo.buffsList.Add(new ClientAPvpInfo.BuffInfo { structureType = CastleStructureType.Wall, value = wallHealth });
            }
            DataStructs.ArmyUnit tower = DataStructs.ArmyUnit.getDescByCreatureId(world.castleTower);
            HashSet<int> taken = new HashSet<int>(init.players.SelectMany(p => p.army).Select(s => s.cellId));
            List<CellBase> free = edgeCells(world, SideType.RIGHT).Where(c => !taken.Contains(c.id)).Reverse().ToList();
            init.pawnsCell = new List<PawnInfo>();
            foreach (CastleStructureData s in defender.castle.structures.Where(s => s.isBuilt
                && (s.structureType == CastleStructureType.Tower_Left || s.structureType == CastleStructureType.Tower_Right)))
            {
                if (tower == null || init.pawnsCell.Count == free.Count)
                {
                    break;
                }
                int health = s.level * tower.rpgParams[(int)RpgParams.MaxHealth] + wallHealth;
                init.pawnsCell.Add(new PawnInfo(free[init.pawnsCell.Count].id, tower.uid, tower.shortcut, health,
                    s.level * (int)tower.damageMin, s.level * (int)tower.damageMax, Neighbors.LEFT, s.structureType, s.level));
            }
        }

        private static List<StackInitInfo> stacks(World world, List<StackDescription> army, SideType side, uint firstId)
        {
            List<CellBase> edge = edgeCells(world, side);
            List<StackInitInfo> res = new List<StackInitInfo>();
            foreach (StackDescription s in army)
            {
                CreatureCombat c;
                if (s.count == 0 || res.Count == edge.Count || !world.combat.TryGetValue(s.creature_id, out c))
                {
                    continue;
                }
                StackInitInfo si = new StackInitInfo(firstId + (uint)res.Count, s.creature_id, s.count, edge[res.Count].id,
                    side == SideType.LEFT ? Neighbors.RIGHT : Neighbors.LEFT, 0);
                foreach (KeyValuePair<RpgParams, int> p in c.rpgParams)
                {
                    si.rpgParams.Add(new RpgParamValue(p.Key, p.Value));
                }
                si.damageMin = c.damageMin;
                si.damageMax = c.damageMax;
                res.Add(si);
            }
            return res;
        }

        /// <summary>The cells of the left (or right) edge of the grid, the middle rows first.</summary>
        private static List<CellBase> edgeCells(World world, SideType side)
        {
            Battle1.BattleMap.ArenaBoardBase board = new Battle1.BattleMap.ArenaBoardBase();
            board.init(world.arena.cellsInfo);
            List<CellBase> edge = new List<CellBase>();
            board.enumCells(c => { if (c.neighborIds[(int)(side == SideType.LEFT ? Neighbors.LEFT : Neighbors.RIGHT)] < 0) edge.Add(c); });
            float middle = edge.Count == 0 ? 0f : (edge.Max(c => c.clientPos.z) + edge.Min(c => c.clientPos.z)) / 2;
            return edge.OrderBy(c => Math.Abs(c.clientPos.z - middle)).ThenBy(c => c.clientPos.z).ToList();
        }

        // ---- the calls of the client

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            switch (methodId)
            {
                case 16:
                    result = encode(_getInitData(_robj<RIBattleClient>(pars, 1)));
                    return true;
                case 7:
                    _ready();
                    return true;
                case 17:
                    _order("actionMove", _struct<ActionMove>(pars, 0), (ActionMove a) => _move(a, true));
                    return true;
                case 8:
                    _order("actionMovedAttack", _struct<ActionMovedAttack>(pars, 0), (ActionMovedAttack a) => _movedAttack(a, true));
                    return true;
                case 18:
                    _order("actionNotmovedAttack", _struct<ActionNotmovedAttack>(pars, 0), (ActionNotmovedAttack a) => _notmovedAttack(a, true));
                    return true;
                case 9:
                    _order("actionUseSpell", _struct<ActionUseSpell>(pars, 0), _useSpell);
                    return true;
                case 21:
                    _order("actionUseFriendSpell", _struct<ActionUseFriendSpell>(pars, 0), _useFriendSpell);
                    return true;
                case 5:
                    _order("postponementStepRequest", u32(pars, 1), _postpone);
                    return true;
                case 10:
                    result = _switchAutoBattle(flag(pars, 0));
                    return true;
                case 11:
                    log("escapeFromBattleRequest", string.Empty, finished ? "=> the battle is over" : "=> the hero escapes");
                    if (!finished)
                    {
                        _finish(BattleEndType.EscapeHero);
                    }
                    return true;
                case 14:
                    _abort();
                    return true;
                case 15:
                    log("setFriendListIds", string.Join(",", _list<ulong>(pars, 1, Network.Core.RClasses.ListDeserializer.fromArray_UInt64) ?? new List<ulong>()), string.Empty);
                    return true;
                case 19:
                    result = (int)init.battleMode;
                    return true;
                case 3:
                    result = true;
                    return true;
                case 0: case 1: case 2: case 4: case 6: case 12: case 13: case 20:
                    log("method" + methodId, ObjToLogText.Get(pars), string.Empty);
                    return true;
                default:
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }

        private BattleInitDataAnswer _getInitData(RIBattleClient client)
        {
            _client = client;
            BattleInitDataAnswer answer = new BattleInitDataAnswer();
            answer.errorCode = finished ? BattleInitDataAnswer.ErrorCode.BattleFinished : BattleInitDataAnswer.ErrorCode.Ok;
            answer.isRestoredBattle = _started;
            answer.initData = finished ? null : init;
            log("getBattleInitData", string.Empty, "=> " + answer.errorCode + " battle " + battleId + " arena '" + init.arenaSceneName
                + "' grid '" + init.arenaGridName + "' " + _armiesText());
            return answer;
        }

        private string _armiesText()
        {
            List<string> sides = new List<string>();
            bl.armyOwnerContainer.enumAll(o => sides.Add(o.getName() + " " + o.startSide + " ["
                + string.Join(",", o.getStacks().Select(s => s.id + ":" + s.unitBase.creatureId + "x" + s.currCount + "@" + s.cell.id)) + "]"));
            return string.Join(" vs ", sides);
        }

        /// <summary>The client has the arena ready: the first round starts (startBattleMode).</summary>
        private void _ready()
        {
            log("clienReadyBattle", string.Empty, _started ? "=> the battle goes on" : "=> the battle starts");
            if (_client == null || finished)
            {
                return;
            }
            if (_started)
            {
                _client.recoveryBattle(_delta(), 0f, (float)(DateTime.UtcNow - _startTime).TotalSeconds);
                _playLater();
                return;
            }
            _started = true;
            _nextTurn();
        }

        /// <summary>An order of the player: refused unless it is his stack's turn and the rules allow it.</summary>
        private void _order<T>(string method, T action, Func<T, string> carryOut)
        {
            string refusal = !_started || finished ? "the battle is not under way" : _auto.Contains(heroId) ? "auto battle is on" : carryOut(action);
            log(method, _text(action), refusal == null ? "=> done" : "=> refused: " + refusal);
            if (refusal != null && _started && !finished)
            {
                // the turn again, so that the client may give another order
                ++_turnNum;
                _sendTurn();
            }
        }

        private static string _text(object action)
        {
            ActionMove move = action as ActionMove;
            ActionMovedAttack moved = action as ActionMovedAttack;
            ActionNotmovedAttack notmoved = action as ActionNotmovedAttack;
            ActionUseSpell spell = action as ActionUseSpell;
            ActionUseFriendSpell friend = action as ActionUseFriendSpell;
            return move != null ? "stack " + move.stackId + " path " + string.Join(">", move.path)
                : moved != null ? "stack " + moved.stackId + " ability " + moved.abilityId + " on stack " + moved.targetId + " path " + string.Join(">", moved.path)
                : notmoved != null ? "stack " + notmoved.stackId + " ability " + notmoved.abilityId + " on stack " + notmoved.targetId
                : spell != null ? "scroll " + spell.itemScrollId + " on stack " + spell.targetId
                : friend != null ? "spell " + friend.spellId + " of hero " + friend.heroId + " on stack " + friend.targetId
                : "stack " + action;
        }

        /// <summary>The stack whose turn it is, when it belongs to owner.</summary>
        private UnitStackBase _mover(uint stackId, ObjectId owner, out string refusal)
        {
            UnitStackBase us = bl.stackContainer.getStackById(stackId);
            refusal = us == null ? "no stack " + stackId
                : us.id != _current ? "it is the turn of stack " + _current
                : us.owner != owner ? "stack " + stackId + " is not the hero's" : null;
            return refusal == null ? us : null;
        }

        private ObjectId _ownerOfTurn
        {
            get
            {
                UnitStackBase us = bl.stackContainer.getStackById(_current);
                return us != null ? us.owner : ObjectId.invalidId;
            }
        }

        /// <summary>
        /// A walk along path: free cells, each beside the one before, no more than the stack's move (one cell more on
        /// the way to an attack, as the arena draws an attack's path).
        /// </summary>
        private string _checkPath(UnitStackBase us, List<int> path, int extra)
        {
            if (path == null || path.Count == 0 || path[0] != us.cell.id)
            {
                return "the path does not start at the stack's cell";
            }
            if (path.Count - 1 > us.maxDist + extra)
            {
                return "the path is " + (path.Count - 1) + " cells, the stack moves " + (us.maxDist + extra);
            }
            for (int i = 1; i < path.Count; ++i)
            {
                CellBase prev = bl.arenaBoardBase.getCellById(path[i - 1]), next = bl.arenaBoardBase.getCellById(path[i]);
                if (next == null || !prev.isNeighbor(next.id) || !bl.arenaBoardBase.isFree(next))
                {
                    return "cell " + path[i] + " can't be walked to";
                }
            }
            return null;
        }

        private string _move(ActionMove a, bool byHero)
        {
            string refusal;
            UnitStackBase us = _mover(a.stackId, byHero ? heroId : _ownerOfTurn, out refusal);
            if (us == null)
            {
                return refusal;
            }
            if (a.path == null || a.path.Count < 2)
            {
                return "the path has no step";
            }
            refusal = _checkPath(us, a.path, 0);
            if (refusal != null)
            {
                return refusal;
            }
            bl.addCmdActionMove(a);
            bl.stepForSharedCode(0f);
            _client.actionMove(a);
            _endTurn();
            return null;
        }

        /// <summary>The stack whose turn it is (for owner), the target of its order and the ability it uses; else why not.</summary>
        private string _attacker(uint stackId, uint targetId, uint abilityId, ObjectId owner, out UnitStackBase us, out UnitStackBase target, out AbilityBase ab)
        {
            string refusal;
            us = _mover(stackId, owner, out refusal);
            target = bl.stackContainer.getStackById(targetId);
            ab = us == null ? null : us.unitBase.getAbilityById(abilityId);
            return refusal;
        }

        private string _movedAttack(ActionMovedAttack a, bool byHero)
        {
            UnitStackBase us, target;
            AbilityBase ab;
            string refusal = _attacker(a.stackId, a.targetId, a.abilityId, byHero ? heroId : _ownerOfTurn, out us, out target, out ab);
            if (us == null)
            {
                return refusal;
            }
            if (ab == null || !ab.movedAttack || target == null)
            {
                return "stack " + us.id + " has no moved attack " + a.abilityId + " on stack " + a.targetId;
            }
            if (!ab.canCast(us, target, bl, null, false))
            {
                return "stack " + a.targetId + " is out of the reach of stack " + us.id;
            }
            List<int> path = a.path == null || a.path.Count == 0 ? new List<int> { us.cell.id } : a.path;
            refusal = path.Count > 1 ? _checkPath(us, path, 1) : path[0] != us.cell.id ? "the path does not start at the stack's cell" : null;
            if (refusal == null && !bl.arenaBoardBase.getCellById(path[path.Count - 1]).isNeighbor(target.cell.id))
            {
                refusal = "the path does not end beside stack " + target.id;
            }
            if (refusal != null)
            {
                return refusal;
            }
            a.path = path;
            bl.addCmdActionMovedAttack(a);
            bl.stepForSharedCode(0f);
            _client.actionMovedAttack(a);
            _hit(us, ab, target);
            _endTurn();
            return null;
        }

        private string _notmovedAttack(ActionNotmovedAttack a, bool byHero)
        {
            UnitStackBase us, target;
            AbilityBase ab;
            string refusal = _attacker(a.stackId, a.targetId, a.abilityId, byHero ? heroId : _ownerOfTurn, out us, out target, out ab);
            if (us == null)
            {
                return refusal;
            }
            if (ab == null || target == null)
            {
                return "stack " + us.id + " has no ability " + a.abilityId + " or there is no stack " + a.targetId;
            }
            if (ab.classAbility == ClassAbility.Defence ? target != us
                : (ab.movedAttack && !us.cell.isNeighbor(target.cell.id)) || !ab.canCast(us, target, bl, null, bl.roundSystem.currMover.alreadyMoved))
            {
                return "stack " + us.id + " can't use ability " + ab.id + " on stack " + target.id;
            }
            bl.addCmdActionNotmovedAttack(a);
            bl.stepForSharedCode(0f);
            _client.actionNotmovedAttack(a);
            _hit(us, ab, target);
            _endTurn();
            return null;
        }

        /// <summary>A scroll of the hero's bag cast by the stack whose turn it is; the turn goes on.</summary>
        private string _useSpell(ActionUseSpell a)
        {
            string refusal;
            UnitStackBase us = _mover(_current, heroId, out refusal);
            UnitStackBase target = bl.stackContainer.getStackById(a.targetId);
            uint spellId;
            if (us == null)
            {
                return refusal;
            }
            if (a.casterId != heroId || !world.scrollSpells.TryGetValue(a.itemScrollId, out spellId))
            {
                return "item " + a.itemScrollId + " is no scroll of the hero";
            }
            if (_spellCast)
            {
                return "a spell was cast in this turn already";
            }
            AbilityBase spell = AbilityBase.getAbilityById(spellId);
            if (spell == null || target == null || !spell.canCast(us, target, bl, null, bl.roundSystem.currMover.alreadyMoved))
            {
                return "spell " + spellId + " can't be cast on stack " + a.targetId;
            }
            ulong left;
            lock (players.sync)
            {
                if (!player.takeItem(a.itemScrollId, 1))
                {
                    return "the hero has no scroll " + a.itemScrollId;
                }
                InventoryItemDescription rest = player.inventory.items.Find(i => i.itemId == a.itemScrollId && !i.wearing);
                left = rest != null ? rest.count : 0;
            }
            _spellCast = true;
            bl.addCmdActionUseSpell(a);
            bl.stepForSharedCode(0f);
            _client.actionUseSpell(a);
            _client.setHotSpellCount(a.itemScrollId, (uint)left);
            _hit(us, spell, target);
            _afterSpell();
            return null;
        }

        /// <summary>The spell that a friend lends, cast by the stack whose turn it is; the turn goes on.</summary>
        private string _useFriendSpell(ActionUseFriendSpell a)
        {
            string refusal;
            UnitStackBase us = _mover(_current, heroId, out refusal);
            UnitStackBase target = bl.stackContainer.getStackById(a.targetId);
            ArmyOwnerPlayer me = bl.armyOwnerContainer.getPlayer(heroId);
            if (us == null)
            {
                return refusal;
            }
            FriendSpells.SpellData sd = me.friendSpells.find(a.heroId);
            if (a.casterId != heroId || sd == null || sd.spellId != a.spellId || !me.friendSpells.canUse(a.heroId))
            {
                return "the spell of hero " + a.heroId + " can't be used now";
            }
            AbilityBase spell = AbilityBase.getAbilityById(a.spellId);
            if (spell == null || target == null || !spell.canCast(us, target, bl, null, bl.roundSystem.currMover.alreadyMoved))
            {
                return "spell " + a.spellId + " can't be cast on stack " + a.targetId;
            }
            bl.addCmdActionUseFriendSpell(a);
            bl.stepForSharedCode(0f);
            _client.actionUseFriendSpell(a);
            _hit(us, spell, target);
            _afterSpell();
            return null;
        }

        private void _afterSpell()
        {
            if (!_endIfOver())
            {
                // the turn again under a new number: the client drops the cast spell and may give the stack its order
                ++_turnNum;
                _sendTurn();
            }
        }

        /// <summary>The stack whose turn it is acts at the end of the round (once a round).</summary>
        private string _postpone(uint stackId)
        {
            string refusal;
            UnitStackBase us = _mover(stackId, heroId, out refusal);
            if (us == null)
            {
                return refusal;
            }
            if (_postponed.Contains(stackId) || _queue.Count < 2 || bl.roundSystem.currMover.alreadyMoved)
            {
                return "stack " + stackId + " can't wait now";
            }
            _postponed.Add(stackId);
            _queue.Remove(stackId);
            _queue.Add(stackId);
            _client.notifyPostponementStep(stackId);
            _nextTurn();
            return null;
        }

        private object _switchAutoBattle(bool on)
        {
            bool allowed = !on || PlayerState.hasLicence(bl.armyOwnerContainer.getPlayer(heroId).battleHeroDesc.licenses,
                Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicenseAutoBattle, GameConnection.unixTime());
            bool state = allowed ? on : _auto.Contains(heroId);
            if (state)
            {
                _auto.Add(heroId);
            }
            else
            {
                _auto.Remove(heroId);
            }
            log("autoBattleSwithRequest", on.ToString(), allowed ? "=> " + state : "=> false: the hero has no auto battle licence");
            if (state && _ownerOfTurn == heroId && _started && !finished)
            {
                _playLater();
            }
            return state;
        }

        /// <summary>The player stops waiting for the battle: it is called off, the hero goes back to the map.</summary>
        private void _abort()
        {
            log("abortedWaitStartBtlRequest", string.Empty, _started || finished ? "=> the battle is under way" : "=> the battle is called off");
            if (_started || finished)
            {
                return;
            }
            finished = true;
            connection.endBattle(this, null, () => { if (_client != null) _client.battleNotStarted(); });
        }

        // ---- the effects of an ability

        /// <summary>The ability of us on target and the stacks around it (AbilityCasting), then the target's retaliation.</summary>
        private void _hit(UnitStackBase us, AbilityBase ab, UnitStackBase target)
        {
            LinkedList<TargetData> targets = new LinkedList<TargetData>();
            AbilityCasting.collectTargets(ab, us, target, bl, targets);
            _client.changedParams(_apply(us, ab, targets));
            CounterattackAbility counter = target.unitBase.abilities.OfType<CounterattackAbility>().FirstOrDefault();
            if (ab.movedAttack && !target.isDead && !us.isDead && target.realSide != us.realSide && counter != null
                && counter.tryActivate(_counterUsed.Contains(target.id), _random.Next(100)))
            {
                _counterUsed.Add(target.id);
                LinkedList<TargetData> back = new LinkedList<TargetData>();
                back.AddLast(new TargetData(us, 1f, true));
                _client.changedParams(_apply(target, counter, back));
            }
        }

        /// <summary>Damage (or healing) of an ability on its targets by the client's own rules; deaths leave the queue.</summary>
        public ChangedStackParams _apply(UnitStackBase source, AbilityBase ab, LinkedList<TargetData> targets)
        {
            ChangedStackParams p = new ChangedStackParams();
            p.sourceStackId = source.id;
            p.abilityId = ab.id;
            List<string> text = new List<string>();
            foreach (TargetData td in targets)
            {
                UnitStackBase us = td.stack;
                ulong before = us.totalHealth;
                uint countBefore = us.currCount;
                if (ab.classAbility == ClassAbility.Defence)
                {
                    _defending[us.id] = (int)(ab.power * 100);
                    us.incParamBaseVal(RpgParams.Defence, 0, _defending[us.id]);
                }
                else if (ab.classAbility == ClassAbility.Healing || ab.classAbility == ClassAbility.Hot)
                {
                    ulong value = DamageCalc.heal(ab, source, us, td.powerCoeff, us.isDead);
                    if (us.isDead)
                    {
                        us.resurrect(value);
                    }
                    else
                    {
                        us.heal((uint)value);
                    }
                }
                else
                {
                    DamageCalc.Result r = DamageCalc.compute(ab, source, us, td.powerCoeff, bl);
                    us.applyDamage(r.damageMin + (ulong)(_random.NextDouble() * (r.damageMax - r.damageMin + 1)));
                }
                ChangedStackParams.StackChange ch = new ChangedStackParams.StackChange();
                ch.stackId = us.id;
                ch.deltaHealth = (int)((long)us.totalHealth - (long)before);
                ch.newCount = us.currCount;
                ch.newCurrHealth = us.currHealth;
                ch.isDead = us.isDead;
                p.changes.Add(ch);
                text.Add(string.Format("stack {0} {1:+#;-#;0} health, {2} -> {3}{4}", us.id, ch.deltaHealth, countBefore, us.currCount, us.isDead ? " dead" : string.Empty));
                if (us.isDead)
                {
                    bl.roundSystem.onStackDead(us.id);
                    _queue.Remove(us.id);
                }
            }
            connection.log("   stack {0} uses {1} '{2}': {3}", source.id, ab.id, ab.tag, string.Join("; ", text));
            return p;
        }

        // ---- turns

        /// <summary>The stacks that act in a round: the living ones, by initiative (the left side first on a tie).</summary>
        private List<uint> _roundQueue()
        {
            return bl.stackContainer.findAll(us => us.canStep)
                .OrderByDescending(us => us.getParam(RpgParams.Initiative)).ThenBy(us => us.startSide).ThenBy(us => us.id)
                .Select(us => us.id).ToList();
        }

        private void _endTurn()
        {
            _queue.Remove(_current);
            if (!_endIfOver())
            {
                _nextTurn();
            }
        }

        /// <summary>The next stack of the round (a new round when none is left) gets the turn.</summary>
        private void _nextTurn()
        {
            if (_queue.Count == 0)
            {
                ++_round;
                _queue.AddRange(_roundQueue());
                _postponed.Clear();
                _counterUsed.Clear();
                if (_round > 1)
                {
                    _client.newRound(_round);
                }
            }
            _current = _queue[0];
            int defence;
            if (_defending.TryGetValue(_current, out defence) && _defending.Remove(_current))
            {
                bl.stackContainer.getStackById(_current).incParamBaseVal(RpgParams.Defence, 0, -defence);
            }
            ++_turnNum;
            _spellCast = false;
            _turn = new TurnInfo();
            _turn.roundNumber = _round;
            _turn.currStackId = _current;
            _turn.playerTurnNum = _turnNum;
            _turn.queueIds = new List<uint>(_queue);
            _turn.commonTurnTime = world.coefficients.basePVEStepTime;
            _turn.remainTurnTime = _turn.commonTurnTime;
            _turn.stratTurnServerTime = (float)(DateTime.UtcNow - _startTime).TotalSeconds;
            bl._setTurn(_turn);
            if (_turnNum == 1)
            {
                connection.log("-> synchroStartBattleTime(0), startBattleMode(round {0}, stack {1}, queue [{2}])", _round, _current, string.Join(",", _queue));
                bl.synchroStartBattleTime(0f, 0f);
                _client.synchroStartBattleTime(0f, 0f);
                _client.startBattleMode(_delta(), 0f);
                // the player's switch of auto battle shows its state (and may be used from now on)
                _client.setAutoBattleState(heroId, _auto.Contains(heroId));
            }
            else
            {
                _sendTurn();
            }
            if (_auto.Contains(_ownerOfTurn))
            {
                _playLater();
            }
            else
            {
                TurnInfo turn = _turn;
                connection.later(_turn.commonTurnTime, () => _timeOut(turn));
            }
        }

        private void _sendTurn()
        {
            _turn.playerTurnNum = _turnNum;
            connection.log("-> nextStep(round {0}, turn {1}, stack {2}, queue [{3}])", _round, _turnNum, _current, string.Join(",", _queue));
            _client.nextStep(_delta());
        }

        private DeltaWorld _delta()
        {
            DeltaWorld delta = new DeltaWorld();
            delta.turnInfo = _turn;
            delta.worldSnapshot = new WorldSnapshot();
            delta.worldSnapshot.roundNumber = _round;
            delta.worldSnapshot.battleTime = (float)(DateTime.UtcNow - _startTime).TotalSeconds;
            bl.stackContainer.enumStacks(null, us =>
            {
                StackSnapshot s = new StackSnapshot();
                s.stackId = us.id;
                s.creatureId = us.unitBase.creatureId;
                s.cellId = us.cell != null ? us.cell.id : -1;
                s.count = us.currCount;
                s.startCount = (uint)us.startCount;
                s.currHealth = us.currHealth;
                s.isDead = us.isDead;
                s.owner = us.owner;
                s.controllerId = us.controllerId;
                s.direction = us.direction;
                for (RpgParams p = 0; p < RpgParams.MAX_VAL; ++p)
                {
                    s.rpgParams.Add(new RpgParamValue(p, us.unitBase.getBaseParam(p)));
                }
                foreach (AbilityBase ab in us.unitBase.abilities.Where(ab => us.getCooldown(ab.id) > 0))
                {
                    s.cooldowns.Add(new CooldownsData.AbilityCooldown(ab.id, us.getCooldown(ab.id)));
                }
                delta.worldSnapshot.stacks.Add(s);
            }, false);
            foreach (ArmyOwnerPlayer p in bl.armyOwnerContainer.players)
            {
                delta.worldSnapshot.listRunes.Add(new WorldSnapshot.PlayerRunesInfo { playerObjectId = p.objectId });
                delta.worldSnapshot.listFriendSpells.Add(new WorldSnapshot.PlayerFriendSpells { playerObjectId = p.objectId, friendSpells = p.friendSpells });
            }
            return delta;
        }

        /// <summary>The turn's time ran out: the stack loses its turn.</summary>
        private void _timeOut(TurnInfo turn)
        {
            if (finished || turn != _turn)
            {
                return;
            }
            connection.log("-> onEndTurnTime(): stack {0} loses its turn", _current);
            _client.onEndTurnTime();
            _endTurn();
        }

        private void _playLater()
        {
            TurnInfo turn = _turn;
            connection.later(aiTurnSeconds, () =>
            {
                if (!finished && turn == _turn && _auto.Contains(_ownerOfTurn))
                {
                    _play();
                }
            });
        }

        /// <summary>
        /// The turn of a stack that the server plays, by the simplest legal action: an attack on a stack within its
        /// reach (shots and spells first, the nearest target first), else a walk towards the nearest enemy, else a skip.
        /// </summary>
        public void _play()
        {
            UnitStackBase us = bl.stackContainer.getStackById(_current);
            // (a castle's tower spares the castle's guard)
            List<UnitStackBase> enemies = bl.stackContainer.findAll(e => !e.isDead && !e.isPawn && e.realSide != us.realSide
                    && !(us.isPawn && init.aPvpInfo != null && e.owner == init.aPvpInfo.defenderId))
                .OrderBy(e => bl.arenaBoardBase.getDistance(us.cell, e.cell)).ToList();
            foreach (AbilityBase ab in us.unitBase.abilities.Where(ab => ab.isActive && !ab.isPositive).OrderBy(ab => ab.movedAttack))
            {
                foreach (UnitStackBase e in enemies.Where(e => ab.canCast(us, e, bl, null, false)))
                {
                    string done = "?";
                    if (!ab.movedAttack)
                    {
                        done = _notmovedAttack(new ActionNotmovedAttack(us.id, e.id, ab.id), false);
                    }
                    else
                    {
                        List<int> path = us.cell.isNeighbor(e.cell.id) ? new List<int> { us.cell.id }
                            : e.cell.neighbors.Where(n => n != null && bl.arenaBoardBase.isFree(n))
                                .Select(n => bl.arenaBoardBase.findPath(us.cell.id, n.id, (int)us.maxDist + 1))
                                .Where(p => p != null).OrderBy(p => p.Count).FirstOrDefault();
                        done = path == null ? "no path" : _movedAttack(new ActionMovedAttack(us.id, e.id, ab.id, path), false);
                    }
                    connection.log("   server's stack {0}: {1} on stack {2} from cell {3}{4}", us.id, ab.tag, e.id, us.cell.id, done == null ? string.Empty : ": " + done);
                    if (done == null)
                    {
                        return;
                    }
                }
            }
            if (enemies.Count > 0)
            {
                CellBase goal = enemies[0].cell;
                uint now = bl.arenaBoardBase.getDistance(us.cell, goal);
                List<int> best = null;
                uint bestDist = now;
                bl.arenaBoardBase.enumCells(c =>
                {
                    uint d = bl.arenaBoardBase.getDistance(c, goal);
                    List<int> path = d < bestDist ? bl.arenaBoardBase.findPath(us.cell.id, c.id, (int)us.maxDist) : null;
                    if (path != null)
                    {
                        best = path;
                        bestDist = d;
                    }
                });
                if (best != null)
                {
                    connection.log("   server's stack {0}: walks to cell {1} towards stack {2}", us.id, best[best.Count - 1], enemies[0].id);
                    _move(new ActionMove(us.id, best), false);
                    return;
                }
            }
            connection.log("-> skipTurn({0}): the server's stack has nothing to do", us.id);
            _client.skipTurn(us.id);
            _endTurn();
        }

        // ---- the end

        /// <summary>Ends the battle when a side has no stack left; true when it ended.</summary>
        private bool _endIfOver()
        {
            ArmyOwnerPlayer hero = bl.armyOwnerContainer.getPlayer(heroId);
            bool heroAlive = bl.stackContainer.findAll(us => !us.isDead && us.realSide == hero.startSide).Count > 0;
            bool enemyAlive = bl.stackContainer.findAll(us => !us.isDead && !us.isPawn && us.realSide != hero.startSide).Count > 0;
            if (heroAlive && enemyAlive)
            {
                return false;
            }
            _finish(heroAlive ? BattleEndType.WinHero : BattleEndType.LooseHero);
            return true;
        }

        private void _finish(BattleEndType end)
        {
            finished = true;
            ArmyOwnerPlayer hero = bl.armyOwnerContainer.getPlayer(heroId);
            ArmyOwnerBase enemy = null;
            bl.armyOwnerContainer.enumAll(o => { if ((o.isMob || o.isPlayer) && o.startSide != hero.startSide && enemy == null) enemy = o; });
            BattleResult r = new BattleResult();
            r.battleId = battleId;
            r.battleMode = init.battleMode;
            r.heroId = heroId.value;
            r.enemyId = enemy != null ? enemy.objectId.value : 0;
            r.heroBattleEndType = end;
            r.enemyBattleEndType = end == BattleEndType.WinHero ? BattleEndType.LooseHero : BattleEndType.WinHero;
            r.battleRoundNum = (uint)Math.Max(1, _round);
            r.startTime = (int)(_startTime - PlayerState.UnixEpoch).TotalSeconds;
            r.endTime = GameConnection.unixTime();
            r.goldReward = new BattleReward.Gold.Reward();
            bl.armyOwnerContainer.enumAll(o =>
            {
                if (!o.isMob && !o.isPlayer)
                {
                    return;
                }
                BattleResult.ArmyState state = new BattleResult.ArmyState(o.objectId, o.getLevel());
                foreach (UnitStackBase us in o.getStacks())
                {
                    BattleResult.ArmyState.CreatureDesc c;
                    if (!state.getCreatureDesk(us.unitBase.creatureId, out c))
                    {
                        c = new BattleResult.ArmyState.CreatureDesc(us.unitBase.creatureId, us.unitBase.tier);
                        state.creatures.Add(c);
                    }
                    uint dead = _startCounts[us.id] - Math.Min(_startCounts[us.id], us.currCount);
                    c.livingCount += us.currCount;
                    c.deadCountForClient += dead;
                    c.deadCountForServer += dead;
                }
                r.armiesState.Add(state);
            });
            connection.endBattle(this, r, () =>
            {
                connection.log("-> battleFinish(battle {0}, {1}, round {2}, exp {3}, gold {4}, items [{5}]) {6}", battleId, end, r.battleRoundNum,
                    r.addExp, r.goldReward.total, string.Join(",", (r.addItems ?? new List<InventoryItemDescription>()).Select(i => i.itemId + "x" + i.count)), _armiesText());
                if (_client != null)
                {
                    _client.battleFinish(r);
                }
            });
        }

        /// <summary>The killed creatures' leadership of a side's army state.</summary>
        public static double killedLeadership(BattleResult.ArmyState state)
        {
            return state.creatures.Sum(c => (double)c.deadCountForServer * StackDescription.getCreatureLeadershipCost(c.creatureId));
        }
    }
}
