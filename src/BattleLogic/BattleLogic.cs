/*
 * Holds the client's state of one battle and keeps it in step with the server. initByData builds
 * the board and places every owner's stacks and pawns. After that, the player's action methods
 * only check the turn and forward a request to the battle connector. The server's answers come
 * back through the addCmd methods and nextStep as commands in a FIFO queue, which
 * stepForSharedCode drains every frame. Each command calls back into the internal _do methods,
 * which change stacks, turns and cooldowns and raise onChanged. setWorldSnapshot is the path that
 * applies server state at once rather than through the queue.
 */
using System;
using System.Collections.Generic;
using Battle1;
using Battle1.BattleMap;
using Battle1.PlayerCommands;
using BattleClientProtocol;
using Common.Logger;
using Logic;
using Loot;
using Protocol;
using RPG;
using SharedTypes;
using SharedTypes.GlobalImpacts;
using Shared.GlobalImpacts;
using Units;
using ZENRAVIA.Server.Battle;

namespace BattleLogic1
{
    // The model of a battle on the client: the board, the owners and their stacks, rounds and turns. The server
    // decides; this model sends the player's actions to the server and carries out what the server sends
    // (actions of the stacks, turns, world snapshots), in order, through a queue of commands.
    public class BattleLogic
    {
        private static readonly Logger _log = Logger.get(typeof(BattleLogic));

        /// <summary>
        /// While these are null, the static getters fall back to the current session's values.
        /// </summary>
        private static BaseCoefficients _baseCoefficients;
        private static ItemConstuctor _itemConstructor;

        /// <summary>
        /// Filled by the addCmd methods and nextStep, emptied in order by stepForSharedCode, and
        /// dropped by setFinished.
        /// </summary>
        private readonly Queue<PlayerCommandBase> _commands = new Queue<PlayerCommandBase>();

        // A stack to raise when the animations of the turn are over (a rune of resurrection fired on its death).
        private class NeedResurrect
        {
            public uint     stackId;
            public string   effectName;
            /// <summary>
            /// Number of creatures to raise; _doEndAnimation multiplies it by the unit's maxHealth.
            /// </summary>
            public int      count;
        }
        /// <summary>
        /// Holds at most one entry per stack id, since setNeedResurrectStack replaces older ones.
        /// Emptied by _doEndAnimation.
        /// </summary>
        private readonly List<NeedResurrect> _needResurrect = new List<NeedResurrect>();

        public BattleMode           battleMode          { get; private set; }
        public bool                 usePowerRunePve     { get; private set; }
        public bool                 isPveChallenge      { get; private set; }
        public uint                 battleId            { get; private set; }
        public Arena                arena               { get; private set; }
        public ArenaBoardBase       arenaBoardBase      { get; private set; }
        public StackContainer       stackContainer      { get; private set; }
        public ArmyOwnerContainer   armyOwnerContainer  { get; private set; }
        public RoundSystem          roundSystem         { get; private set; }
        public WaveModeData         waveModeData        { get; private set; }
        public bool                 isTutorialBattle    { get; private set; }
        public bool                 isTutorial1Battle   { get; private set; }
        public bool                 isTutorial2Battle   { get; private set; }
        public bool                 isTutorial3Battle   { get; private set; }
        public bool                 bStartAsTutorial    { get; private set; }
        public uint                 maxLevelForPvp      { get; private set; }
        public uint                 maxLeadershipForPvp { get; private set; }
        public bool                 useAdjustLeadership { get; private set; }
        /// <summary>
        /// Overwritten by every turn the server sends in _setTurn. Requests ask for prediction only
        /// while this is on and the arena allows it.
        /// </summary>
        public bool                 predictionOn        { get; set; }
        /// <summary>
        /// started is set by synchroStartBattleTime and finished by setFinished; commonBattleTime
        /// runs only between the two.
        /// </summary>
        public bool                 started             { get; private set; }
        public bool                 finished            { get; private set; }

        // Battle time as the server counts it (seconds from the start of the battle).
        public float                commonBattleTime    { get; private set; }

        // The model changed (stacks moved, fought, died; a new turn); the arena redraws what it shows.
        public event Action<BattleLogic> onChanged;

        // An action of a stack that the arena plays (the model has already been changed).
        public event Action<PlayerCommandBase> onActionExecuted;

        public BattleLogic(BattleMode battleMode, bool usePowerRunePve, bool isPveChallenge)
        {
            this.battleMode = battleMode;
            this.usePowerRunePve = usePowerRunePve;
            this.isPveChallenge = isPveChallenge;

            // The board and containers exist from construction but stay empty until initByData.
            // The wave data made from null stands until initByData replaces it.
            arenaBoardBase = new ArenaBoardBase();
            stackContainer = new StackContainer();
            armyOwnerContainer = new ArmyOwnerContainer();
            roundSystem = new RoundSystem(this);
            waveModeData = new WaveModeData(null);
            // No pvp level cap applies until initByData reads one.
            maxLevelForPvp = uint.MaxValue;
        }

        /* static data *************************************************************************************/

        public static BaseCoefficients getBaseCoefficients()
        {
            // An explicitly set value wins over the session's; with neither, the result is null.
            if (_baseCoefficients != null)
            {
                return _baseCoefficients;
            }
            LogicSession session = GameCore.getSession();
            return (session == null) ? null : session.baseCoefficients;
        }

        public static void setBaseCoefficients(BaseCoefficients coeffs)
        {
            _baseCoefficients = coeffs;
        }

        public static ItemConstuctor getItemConstructor()
        {
            if (_itemConstructor != null)
            {
                return _itemConstructor;
            }
            LogicSession session = GameCore.getSession();
            return (session == null) ? null : session.itemsConstructor;
        }

        public static void setItemConstructor(ItemConstuctor itemConstructor)
        {
            _itemConstructor = itemConstructor;
        }

        /* mode ********************************************************************************************/

        public bool isPve       { get { return battleMode == BattleMode.Pve; } }
        public bool isRatedPvp  { get { return battleMode == BattleMode.MmPvp; } }
        public bool isFriendPvp { get { return battleMode == BattleMode.FriendPvp; } }
        public bool isAsyncPvp  { get { return battleMode == BattleMode.AsyncPvp; } }
        /// <summary>
        /// Every mode other than Pve counts as pvp, including friend and async pvp.
        /// </summary>
        public bool isPvp       { get { return !isPve; } }

        public bool isWaveMode
        {
            get { return waveModeData != null && waveModeData.wavesCount > 0; }
        }

        /* init ********************************************************************************************/

        public bool initByData(InitBattleData data, Arena arena)
        {
            // Without an arena or its loader, the board is given null cells.
            return initByData(data, arena, (arena != null && arena.loader != null) ? arena.loader.cellsInfo : null);
        }

        // The battle on the cells of an arena grid; the server's copy has no arena scene.
        public bool initByData(InitBattleData data, Arena arena, IEnumerable<Battle.CellInfo> cells)
        {
            if (data == null)
            {
                _log.Error("BattleLogic.initByData(): no data");
                return false;
            }

            // These fields are set before the board is built, so they keep the data's values even
            // when init fails later.
            this.arena = arena;
            battleId = data.battleId;
            isTutorial1Battle = data.isTutorial1Battle;
            isTutorial2Battle = data.isTutorial2Battle;
            isTutorial3Battle = data.isTutorial3Battle;
            bStartAsTutorial = data.bStartAsTutorial;
            // A battle counts as tutorial when any of the three tutorial flags or bStartAsTutorial
            // is set.
            isTutorialBattle = isTutorial1Battle || isTutorial2Battle || isTutorial3Battle || bStartAsTutorial;
            maxLevelForPvp = data.maxLevelForPvp;
            maxLeadershipForPvp = data.maxLeadershipForPvp;
            useAdjustLeadership = data.useAdjustLeadership;
            waveModeData = new WaveModeData(data.waveModeInfo);

            // The board must exist before obstacles and stacks, because _placeStack looks each
            // stack's cell up on it.
            if (!arenaBoardBase.init(cells))
            {
                _log.Error("BattleLogic.initByData(): can't init the board of grid '{0}'", data.arenaGridName);
                return false;
            }
            arenaBoardBase.setPawnBattleMode(data.pawnBtlEndCond);

            if (data.obstacles != null)
            {
                data.obstacles.ForEach(o => arenaBoardBase.addObstacle(o));
            }

            // Owners are added in this order: players, then mobs, then pawns. A failing stack of a
            // player or mob ends init with false and leaves the owners and stacks added so far in
            // the containers. Pawns can't fail init.
            foreach (Player p in data.players)
            {
                ArmyOwnerPlayer owner = new ArmyOwnerPlayer(this, p);
                armyOwnerContainer.add(owner);
                if (!_addArmy(owner, p.army))
                {
                    return false;
                }
            }

            foreach (Mob m in data.mobs)
            {
                ArmyOwnerMob owner = new ArmyOwnerMob(this, m);
                armyOwnerContainer.add(owner);
                if (!_addArmy(owner, m.army))
                {
                    return false;
                }
            }

            if (data.pawns != null)
            {
                foreach (PawnOwner po in data.pawns)
                {
                    ArmyOwnerPawn owner = new ArmyOwnerPawn(this, po);
                    armyOwnerContainer.add(owner);
                    _addPawns(owner, owner.army);
                }
            }

            // pawns standing on the arena itself (neutral)
            if (data.pawnsCell != null && data.pawnsCell.Count > 0)
            {
                // Neutral pawns get an owner with an invalid id and the NEUTRAL side.
                ArmyOwnerPawn neutral = new ArmyOwnerPawn(this, ObjectId.invalidId, SideType.NEUTRAL, data.pawnsCell);
                armyOwnerContainer.add(neutral);
                _addPawns(neutral, data.pawnsCell);
            }

            return true;
        }

        private bool _addArmy(ArmyOwnerBase owner, List<StackInitInfo> army)
        {
            // An owner with no army list is accepted with no stacks.
            if (army == null)
            {
                return true;
            }

            foreach (StackInitInfo si in army)
            {
                if (createStack(owner, si) == null)
                {
                    return false;
                }
            }
            return true;
        }

        // Creates a stack of an owner on its cell (also used for the waves of a pve challenge).
        public UnitStackBase createStack(ArmyOwnerBase owner, StackInitInfo si)
        {
            UnitBase ub = UnitBase.create(si.creatureId, si.upgradeLevel);
            if (ub == null)
            {
                _log.Error("BattleLogic.createStack(): can't create creatureId={0}", si.creatureId);
                return null;
            }

            // rpgParams go in first, so a positive maxHealth overrides any MaxHealth among them.
            if (si.rpgParams != null)
            {
                si.rpgParams.ForEach(p => ub.setBaseParam(p.param, p.value));
            }
            if (si.maxHealth > 0)
            {
                ub.setBaseParam(RpgParams.MaxHealth, (int)si.maxHealth);
            }
            ub.damageMin = si.damageMin;
            // damageMax is raised to at least damageMin. Example: damageMin 5 and damageMax 3 give
            // a range of 5 to 5.
            ub.damageMax = Math.Max(si.damageMin, si.damageMax);

            // Regular stacks pass false as the last argument; pawns pass true.
            UnitStackBase us = new UnitStackBase(this, si.stackId, owner.objectId, owner.startSide, ub, si.count, false);
            return _placeStack(us, si.cellId, si.direction) ? us : null;
        }

        private void _addPawns(ArmyOwnerBase owner, List<PawnInfo> pawns)
        {
            if (pawns == null)
            {
                return;
            }

            foreach (PawnInfo pi in pawns)
            {
                // A negative upgradeLevel is clamped to 0.
                UnitBase ub = UnitBase.create(pi.creatureId, (uint)Math.Max(0, pi.upgradeLevel));
                if (ub == null)
                {
                    _log.Error("BattleLogic._addPawns(): can't create pawn creatureId={0}", pi.creatureId);
                    // A pawn that can't be created is logged and skipped, and the rest are still
                    // placed.
                    continue;
                }

                if (pi.changedParamsList != null)
                {
                    foreach (PawnInfo.ChangedParam cp in pi.changedParamsList)
                    {
                        switch (cp.paramType)
                        {
                            case PawnInfo.ChangedParam.ParamType.Health:     ub.setBaseParam(RpgParams.MaxHealth, cp.value); break;
                            case PawnInfo.ChangedParam.ParamType.Attack:     ub.setBaseParam(RpgParams.Attack, cp.value); break;
                            case PawnInfo.ChangedParam.ParamType.Defence:    ub.setBaseParam(RpgParams.Defence, cp.value); break;
                            // Negative damage values are clamped to 0.
                            case PawnInfo.ChangedParam.ParamType.Damage_Min: ub.damageMin = (uint)Math.Max(0, cp.value); break;
                            case PawnInfo.ChangedParam.ParamType.Damage_Max: ub.damageMax = (uint)Math.Max(0, cp.value); break;
                        }
                    }
                }

                // a pawn is a single creature; its id is made from its cell so that both sides agree on it
                uint id = 0x80000000u | (uint)pi.cellId;
                // Example: cellId 5 gives id 0x80000005. The pawn is one creature, and since the
                // result of _placeStack is ignored, a pawn on an unknown cell is logged and
                // dropped.
                UnitStackBase us = new UnitStackBase(this, id, owner.objectId, owner.startSide, ub, 1, true);
                _placeStack(us, pi.cellId, pi.aPvpDir);
            }
        }

        private bool _placeStack(UnitStackBase us, int cellId, Neighbors dir)
        {
            // The cell is checked before the stack joins the container, so a bad cellId leaves
            // nothing behind. A stack the container refuses is logged as a duplicate id.
            CellBase cb = arenaBoardBase.getCellById(cellId);
            if (cb == null)
            {
                _log.Error("BattleLogic._placeStack(): {0} has an unknown cellId={1}", us, cellId);
                return false;
            }
            if (!stackContainer.add(us))
            {
                _log.Error("BattleLogic._placeStack(): duplicate stack id={0}", us.id);
                return false;
            }
            // The stack is placed on its cell first, then turned to its starting direction.
            us.moveToCell(cb);
            us.setDirection(dir);
            return true;
        }

        /* time ********************************************************************************************/

        public void synchroStartBattleTime(float time, float ping)
        {
            // Half the ping is added as the one-way delay. Example: server time 10 s and ping 0.2
            // s give 10.1 s.
            commonBattleTime = time + ping * 0.5f;
            started = true;
        }

        // Called every frame: advances the battle time and carries out the queued commands of the server.
        public void stepForSharedCode(float deltaTime)
        {
            // Time runs only after synchroStartBattleTime and until setFinished.
            if (started && !finished)
            {
                commonBattleTime += deltaTime;
            }

            // The whole queue is drained every frame, in the order the server's messages arrived.
            while (_commands.Count > 0)
            {
                PlayerCommandBase cmd = _commands.Dequeue();
                try
                {
                    cmd.execute(this);
                }
                catch (Exception e)
                {
                    // A failing command is logged and skipped. The rest of the queue still runs,
                    // and onActionExecuted still reports the failed command.
                    _log.Error("BattleLogic.stepForSharedCode(): command {0} failed: {1}", cmd, e);
                }
                if (onActionExecuted != null)
                {
                    onActionExecuted(cmd);
                }
            }
        }

        public void setFinished()
        {
            // Clearing the queue drops any server commands not yet carried out.
            finished = true;
            _commands.Clear();
        }

        /* player's requests *******************************************************************************/

        private RBattleInstance _connector
        {
            get
            {
                // Without a valid connector the error is logged and null is returned, and every
                // request method then sends nothing.
                var nc = GameCore.getNetworkClient();
                if (nc == null || nc.battleClient == null || !RBattleInstance.isValid(nc.battleClient.battleConnector))
                {
                    _log.Error("BattleLogic: no battle connector");
                    return null;
                }
                return nc.battleClient.battleConnector;
            }
        }

        private bool _usePrediction
        {
            get { return predictionOn && arena != null && arena.canUsePrediction(); }
        }

        private bool _isMyTurn(UnitStackBase us)
        {
            // It is this player's turn only for the current mover whose step hasn't ended, owned
            // by the arena's current player and with controllerId still ObjectId.invalidId.
            return us != null && roundSystem.currMover.stack == us && !roundSystem.currMover.endStep
                && arena != null && arena.currPlayer.objectId == us.owner && us.controllerId == ObjectId.invalidId;
        }

        public void actionMove(List<int> path, UnitStackBase us)
        {
            if (!_isMyTurn(us) || path == null || path.Count < 2)
            {
                return;
            }
            // The path includes the starting cell, so its step count is Count - 1. Example: a path
            // of 4 cells is 3 steps and needs maxDist of at least 3.
            if (path[0] != us.cell.id || path.Count - 1 > us.maxDist)
            {
                _log.Error("BattleLogic.actionMove(): bad path for {0}", us);
                return;
            }

            RBattleInstance c = _connector;
            if (c != null)
            {
                // This only sends a request. The stack moves when the server's answer is carried
                // out by _doActionMove.
                c.actionMove(new ActionMove(us.id, path), _usePrediction);
            }
        }

        public void actionMovedAttack(UnitStackBase us, UnitStackBase victim, AbilityBase ability, List<int> path)
        {
            if (!_isMyTurn(us) || victim == null || ability == null || victim.isDead)
            {
                return;
            }

            RBattleInstance c = _connector;
            if (c != null)
            {
                // A null or empty path becomes the single current cell, which means an attack from
                // where the stack stands.
                List<int> p = (path == null || path.Count == 0) ? new List<int> { us.cell.id } : path;
                c.actionMovedAttack(new ActionMovedAttack(us.id, victim.id, ability.id, p), _usePrediction);
            }
        }

        public void actionNotmovedAttack(UnitStackBase us, UnitStackBase victim, AbilityBase ability)
        {
            if (!_isMyTurn(us) || victim == null || ability == null)
            {
                return;
            }

            RBattleInstance c = _connector;
            if (c != null)
            {
                c.actionNotmovedAttack(new ActionNotmovedAttack(us.id, victim.id, ability.id), _usePrediction);
            }
        }

        // Defence: the stack uses its defence ability on itself and ends its turn.
        public void actionDefence(UnitStackBase us)
        {
            if (us == null)
            {
                return;
            }
            // Takes the first ability of class Defence. The turn check is left to
            // actionNotmovedAttack, where the stack is its own target.
            AbilityBase defence = us.unitBase.abilities.Find(a => a.classAbility == ClassAbility.Defence);
            if (defence == null)
            {
                _log.Error("BattleLogic.actionDefence(): {0} has no defence ability", us);
                return;
            }
            actionNotmovedAttack(us, us, defence);
        }

        public void actionUseSpell(UnitStackBase victim, uint itemScrollId)
        {
            if (victim == null || arena == null)
            {
                return;
            }
            RBattleInstance c = _connector;
            if (c != null)
            {
                // The caster is the arena's current player rather than a stack, and no turn check
                // is made here.
                c.actionUseSpell(new ActionUseSpell(arena.currPlayer.objectId, victim.id, itemScrollId), _usePrediction);
            }
        }

        public void actionUseFriendSpell(UnitStackBase victim, ObjectId heroId)
        {
            if (victim == null || arena == null)
            {
                return;
            }
            ArmyOwnerPlayer me = armyOwnerContainer.getPlayer(arena.currPlayer.objectId);
            FriendSpells.SpellData sd = (me == null || me.friendSpells == null) ? null : me.friendSpells.find(heroId);
            // The spell must be found for that hero and usable now; otherwise nothing is sent.
            if (sd == null || !me.friendSpells.canUse(heroId))
            {
                _log.Error("BattleLogic.actionUseFriendSpell(): the spell of hero {0} can't be used now", heroId);
                return;
            }
            RBattleInstance c = _connector;
            if (c != null)
            {
                c.actionUseFriendSpell(new ActionUseFriendSpell(arena.currPlayer.objectId, heroId, victim.id, sd.spellId), _usePrediction);
            }
        }

        // A stack may put its turn off once a round, before it moved.
        public bool isCanPostponementTurn()
        {
            RoundSystem.Mover m = roundSystem.currMover;
            // Besides a live, unmoved current mover that the round system lets postpone, the queue
            // of steps must hold at least two ids. With one id, postponing is refused.
            return started && m.stack != null && !m.endStep && !m.alreadyMoved && roundSystem.canPostpone(m.stack.id)
                && roundSystem.queueSteps.queueIds.Count > 1;
        }

        public void actionPostPonementTurn(uint stackId)
        {
            // The check is repeated and the id must match the current mover, so a request for
            // another stack sends nothing.
            if (!isCanPostponementTurn() || roundSystem.currMover.stack.id != stackId)
            {
                return;
            }
            RBattleInstance c = _connector;
            if (c != null)
            {
                c.postponementStepRequest(stackId, _usePrediction);
            }
        }

        // Auto battle needs the licence, except in the tutorial.
        public bool checkLicenseAutoBattle(ArmyOwnerPlayer player)
        {
            // Tutorial battles never allow it, whatever licence the player holds.
            if (player == null || isTutorialBattle)
            {
                return false;
            }
            GlobalImpactDescription desc;
            if (!GlobalImpactDescription.licenseIsPresent(player.battleHeroDesc.licenses, GlobalImpactsIds.GlobalLicenseAutoBattle, out desc))
            {
                return false;
            }
            // expDateTime 0 means the licence never expires. Otherwise it must lie after the
            // current unix time.
            return desc.expDateTime == 0 || desc.expDateTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime();
        }

        public void resetTutorialFlags()
        {
            isTutorialBattle = false;
            isTutorial1Battle = false;
            isTutorial2Battle = false;
            isTutorial3Battle = false;
            bStartAsTutorial = false;
        }

        public void setNeedResurrectStack(uint stackId, string effectName, int count)
        {
            // A later call for the same stack replaces the earlier entry.
            _needResurrect.RemoveAll(n => n.stackId == stackId);
            _needResurrect.Add(new NeedResurrect { stackId = stackId, effectName = effectName, count = count });
        }

        /* server's commands *******************************************************************************/

        public void addCmdActionMove(ActionMove action)                     { _commands.Enqueue(new CmdActionMove(action)); }
        /// <summary>
        /// Each addCmd method only enqueues. Nothing changes in the model until stepForSharedCode
        /// runs the command.
        /// </summary>
        public void addCmdActionMovedAttack(ActionMovedAttack action)       { _commands.Enqueue(new CmdActionMovedAttack(action)); }
        public void addCmdActionNotmovedAttack(ActionNotmovedAttack action) { _commands.Enqueue(new CmdActionNotmovedAttack(action)); }
        public void addCmdActionUseSpell(ActionUseSpell action)             { _commands.Enqueue(new CmdActionUseSpell(action)); }
        public void addCmdActionUseFriendSpell(ActionUseFriendSpell action) { _commands.Enqueue(new CmdActionUseFriendSpell(action)); }
        public void addCmdActionPostponementTurn(uint stackId)              { _commands.Enqueue(new CmdSimple(CmdSimple.Kind.PostponementTurn, stackId)); }
        public void addCmdOnEndTurnTime()                                   { _commands.Enqueue(new CmdSimple(CmdSimple.Kind.EndTurnTime)); }
        public void addCmdOnEndAnimation()                                  { _commands.Enqueue(new CmdSimple(CmdSimple.Kind.EndAnimation)); }
        public void addCmdSkipTurn(uint stackId)                            { _commands.Enqueue(new CmdSimple(CmdSimple.Kind.SkipTurn, stackId)); }
        public void addCmdSetNewPredictionMode(bool newValue)               { _commands.Enqueue(new CmdSimple(CmdSimple.Kind.SetPredictionMode, 0, newValue)); }
        public void addCmdDeadForRPvpPenalty(List<uint> ids)                { _commands.Enqueue(new CmdSimple(CmdSimple.Kind.DeadForRPvpPenalty, 0, false, ids)); }
        public void addCmdResetTutorialMode(TurnInfo turnInfo)              { _commands.Enqueue(new CmdResetTutorialMode(turnInfo)); }

        public void nextStep(DeltaWorld delta)
        {
            // A turn delta is queued as well, so it applies only after the actions that arrived
            // before it.
            _commands.Enqueue(new CmdNextStep(delta));
        }

        // The whole state from the server (a restored battle, a resynchronisation): applied at once.
        public void setWorldSnapshot(WorldSnapshot ws)
        {
            if (ws == null)
            {
                return;
            }

            foreach (StackSnapshot ss in ws.stacks)
            {
                // A stack the model doesn't know yet is created from the snapshot with its
                // startCount and handed to the arena. An unknown owner or a failed creation skips
                // that stack.
                UnitStackBase us = stackContainer.getStackById(ss.stackId);
                if (us == null)
                {
                    ArmyOwnerBase owner = armyOwnerContainer.get(ss.owner);
                    if (owner == null)
                    {
                        _log.Error("BattleLogic.setWorldSnapshot(): unknown owner {0} of stack {1}", ss.owner, ss.stackId);
                        continue;
                    }
                    us = createStack(owner, new StackInitInfo(ss.stackId, ss.creatureId, ss.startCount, ss.cellId, ss.direction, 0));
                    if (us == null)
                    {
                        continue;
                    }
                    if (arena != null)
                    {
                        arena.createForWaveMode(us, isWaveMode);
                    }
                }

                if (ss.rpgParams != null)
                {
                    ss.rpgParams.ForEach(p => us.unitBase.setBaseParam(p.param, p.value));
                }
                // A dead stack gets count 0 and keeps its cell, since only live stacks are moved
                // below.
                us.setCountAndHealth(ss.isDead ? 0 : ss.count, ss.currHealth);
                us.controllerId = ss.controllerId;
                if (!us.isDead)
                {
                    us.moveToCell(arenaBoardBase.getCellById(ss.cellId));
                }
                us.setDirection(ss.direction);

                if (ss.cooldowns != null)
                {
                    ss.cooldowns.ForEach(cd => us.setCooldown(cd.abilityId, cd.remain));
                }

                // Affected abilities are rebuilt from scratch, so effects absent from the snapshot
                // are dropped. Ability ids that getAbilityById doesn't find are skipped.
                us.affectedAbilities.clear();
                if (ss.affectedAbilities != null)
                {
                    foreach (uint abId in ss.affectedAbilities)
                    {
                        AbilityBase ab = AbilityBase.getAbilityById(abId);
                        if (ab != null)
                        {
                            us.affectedAbilities.add(ab, 0, -1);
                        }
                    }
                }
            }

            armyOwnerContainer.players.ForEach(p =>
            {
                // Runes are synchronised for every player. Friend spells are replaced only when
                // the snapshot carries an entry for that player.
                p.runesInBattle.synchro(ws);
                var fs = (ws.listFriendSpells == null) ? null : ws.listFriendSpells.Find(f => f.playerObjectId == p.objectId);
                if (fs != null && fs.friendSpells != null)
                {
                    p.friendSpells = fs.friendSpells;
                }
            });

            if (isWaveMode)
            {
                waveModeData.synchro(ws.currentWaveNum);
            }

            // One onChanged is raised for the whole snapshot, not one per stack.
            _notifyChanged();
        }

        /* carrying out the commands ***********************************************************************/

        private UnitStackBase _getLiveStack(uint id, string where)
        {
            UnitStackBase us = stackContainer.getStackById(id);
            // A missing or dead stack is logged under the caller's name, and null is returned.
            if (us == null || us.isDead)
            {
                _log.Error("BattleLogic.{0}(): no live stack id={1}", where, id);
                return null;
            }
            return us;
        }

        private void _walk(UnitStackBase us, List<int> path)
        {
            if (path == null || path.Count < 2)
            {
                return;
            }

            // The direction is set step by step, so the stack ends up facing along its last step.
            // An unknown cell stops the walk, and the stack stays on the last known cell.
            CellBase prev = arenaBoardBase.getCellById(path[0]);
            for (int i = 1; i < path.Count; ++i)
            {
                CellBase next = arenaBoardBase.getCellById(path[i]);
                if (next == null)
                {
                    _log.Error("BattleLogic._walk(): unknown cellId={0}", path[i]);
                    break;
                }
                Neighbors dir = ArenaBoardBase.getDirection(prev, next);
                if (dir != Neighbors.MAX_VAL)
                {
                    us.setDirection(dir);
                }
                prev = next;
            }
            us.moveToCell(prev);
            // isCanPostponementTurn reads this flag, so after a walk the current mover can no
            // longer postpone.
            roundSystem.currMover.alreadyMoved = true;
        }

        private void _turnTo(UnitStackBase us, UnitStackBase target)
        {
            if (us == null || target == null || us == target || us.cell == null || target.cell == null)
            {
                return;
            }
            Neighbors dir = ArenaBoardBase.getDirection(us.cell, target.cell);
            if (dir != Neighbors.MAX_VAL)
            {
                us.setDirection(dir);
            }
        }

        // The ability goes on cooldown; its effects on the targets come with the server's ChangedStackParams.
        private void _useAbility(UnitStackBase us, uint abilityId)
        {
            AbilityBase ab = us.unitBase.getAbilityById(abilityId);
            if (ab == null)
            {
                _log.Error("BattleLogic._useAbility(): {0} has no ability {1}", us, abilityId);
                return;
            }
            // An ability with cooldown 0 leaves the stack's cooldowns untouched.
            if (ab.cooldown > 0)
            {
                us.setCooldown(ab.id, (int)ab.cooldown);
            }
        }

        internal void _doActionMove(ActionMove action)
        {
            UnitStackBase us = _getLiveStack(action.stackId, "_doActionMove");
            if (us == null)
            {
                return;
            }
            _walk(us, action.path);
            // A move always ends the current mover's step.
            roundSystem.currMover.endStep = true;
            _notifyChanged();
        }

        internal void _doActionMovedAttack(ActionMovedAttack action)
        {
            UnitStackBase us = _getLiveStack(action.stackId, "_doActionMovedAttack");
            // The target is looked up without the live check, so the attack still plays against a
            // dead target.
            UnitStackBase target = stackContainer.getStackById(action.targetId);
            if (us == null || target == null)
            {
                return;
            }
            _walk(us, action.path);
            _turnTo(us, target);
            // Both stacks turn to face each other before the ability goes on cooldown.
            _turnTo(target, us);
            _useAbility(us, action.abilityId);
            roundSystem.currMover.endStep = true;
            _notifyChanged();
        }

        internal void _doActionNotmovedAttack(ActionNotmovedAttack action)
        {
            UnitStackBase us = _getLiveStack(action.stackId, "_doActionNotmovedAttack");
            UnitStackBase target = stackContainer.getStackById(action.targetId);
            if (us == null || target == null)
            {
                return;
            }
            _turnTo(us, target);
            _useAbility(us, action.abilityId);
            roundSystem.currMover.endStep = true;
            _notifyChanged();
        }

        internal void _doActionUseSpell(ActionUseSpell action)
        {
            ArmyOwnerPlayer caster = armyOwnerContainer.getPlayer(action.casterId);
            if (caster != null && caster.hotSpells != null && caster.hotSpells.scrolls != null)
            {
                // one scroll of this kind is spent
                int i = caster.hotSpells.scrolls.IndexOf(action.itemScrollId);
                // One matching scroll, the first in the list, is removed, and only for a caster
                // other than the arena's current player.
                if (i >= 0 && arena != null && caster.objectId != arena.currPlayer.objectId)
                {
                    caster.hotSpells.scrolls.RemoveAt(i);
                }
            }
            _notifyChanged();
        }

        internal void _doActionUseFriendSpell(ActionUseFriendSpell action)
        {
            ArmyOwnerPlayer caster = armyOwnerContainer.getPlayer(action.casterId);
            if (caster != null && caster.friendSpells != null)
            {
                caster.friendSpells.onUsed(action.heroId);
            }
            _notifyChanged();
        }

        internal void _doPostponementTurn(uint stackId)
        {
            // A postponement for any stack other than the current mover is ignored, but onChanged
            // is still raised.
            if (roundSystem.currMover.stack != null && roundSystem.currMover.stack.id == stackId)
            {
                roundSystem.postpone(stackId);
            }
            _notifyChanged();
        }

        internal void _doEndTurn(uint stackId)
        {
            // stackId 0 ends the step of whoever is the current mover.
            if (roundSystem.currMover.stack != null && (stackId == 0 || roundSystem.currMover.stack.id == stackId))
            {
                roundSystem.currMover.endStep = true;
            }
            _notifyChanged();
        }

        // The animations of the turn are over: stacks that a rune brings back to life rise now.
        internal void _doEndAnimation()
        {
            foreach (NeedResurrect nr in _needResurrect)
            {
                UnitStackBase us = stackContainer.getStackById(nr.stackId);
                if (us == null)
                {
                    continue;
                }
                // A stack is raised only if it is still dead, has a cell and that cell is free.
                // Otherwise its entry is simply dropped with the rest.
                if (us.isDead && us.cell != null && !us.cell.isBusy)
                {
                    // Health is count times maxHealth: count 3 with maxHealth 20 gives 60. The
                    // stack is then placed again on its own cell.
                    us.resurrect((ulong)nr.count * us.unitBase.maxHealth);
                    us.moveToCell(us.cell);
                }
            }
            // The list is cleared so each resurrection runs at most once.
            _needResurrect.Clear();
            _notifyChanged();
        }

        internal void _doKillStacks(List<uint> ids)
        {
            if (ids == null)
            {
                return;
            }
            foreach (uint id in ids)
            {
                UnitStackBase us = stackContainer.getStackById(id);
                // Stacks already dead are skipped, so an id listed twice is handled once. The
                // round system is told of each death.
                if (us != null && !us.isDead)
                {
                    us.setCountAndHealth(0, 0);
                    roundSystem.onStackDead(id);
                }
            }
            _notifyChanged();
        }

        internal void _doNextStep(DeltaWorld delta)
        {
            if (delta == null)
            {
                return;
            }
            // The snapshot goes in before the turn, so the new turn sees the server's state.
            if (delta.worldSnapshot != null)
            {
                setWorldSnapshot(delta.worldSnapshot);
            }
            _setTurn(delta.turnInfo);
        }

        internal void _doResetTutorialMode(TurnInfo turnInfo)
        {
            // The tutorial flags are cleared before the arena resets its tutorial mode and the
            // turn is set.
            resetTutorialFlags();
            if (arena != null)
            {
                arena.resetTutorialMode();
            }
            _setTurn(turnInfo);
        }

        public void _setTurn(TurnInfo turnInfo)
        {
            if (turnInfo == null)
            {
                return;
            }
            // The server's turn decides whether prediction is used from now on.
            predictionOn = turnInfo.predictionOn;
            // setTurn reports whether a new round began. Only then do the players' friend spells
            // get their new-round update.
            bool newRound = roundSystem.setTurn(turnInfo);
            if (newRound)
            {
                armyOwnerContainer.players.ForEach(p => { if (p.friendSpells != null) p.friendSpells.onNewRound(); });
            }
            // the selected unit takes the turn first, the form's buttons then follow whose turn it is
            _notifyChanged();
            if (arena != null && arena.arenaForm != null)
            {
                arena.arenaForm.OnNextTurn(turnInfo);
            }
        }

        private void _notifyChanged()
        {
            if (onChanged != null)
            {
                onChanged(this);
            }
        }
    }
}
