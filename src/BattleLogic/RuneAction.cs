/*
 * Represents one rune in one battle. It holds the rune definition, its item description, the
 * owning RunesInBattle, and a one-shot alreadyActivate flag. Instances are built through create,
 * which sets these properties after the constructor has filled the action table. Before-battle
 * effects are dispatched through a delegate array indexed by effect type, where each handler adds
 * a parameter bonus to the shared Buffs. After-kill and after-battle effects are handled by
 * explicit type checks. Each activation method returns at once when the flag is set, so a rune
 * fires at most once unless synchroActivateFlag resets it.
 */
using System;
using Runes;
using SharedTypes;
using RPG;
using Units;
using Common.Logger;
using Protocol;
using Loot;

namespace BattleLogic1
{
    public class RuneAction
    {
        /// <summary>
        /// Shared signature of the buff handlers, so one table can serve every buff type.
        /// </summary>
        private delegate void OnActivateRune(int absVal, int relVal, RunesInBattle.Buffs buffs);

        /// <summary>
        /// Slots are indexed by (int)Rune.ActionType. Only the five buff types registered in
        /// _initDelegates get a handler, and empty slots are skipped.
        /// </summary>
        private OnActivateRune[] _actions = new OnActivateRune[8];

        private static readonly Logger _log = Logger.get(typeof(RuneAction));

        public bool alreadyActivate { get; private set; }
        public Rune rune            { get; private set; }
        public ItemDesc itemDesc    { get; private set; }
        public RunesInBattle parent { get; private set; }
        /// <summary>
        /// parent, rune and itemDesc stay null until create's object initializer sets them, so an
        /// instance built with only this constructor cannot activate.
        /// </summary>
        public RuneAction()
        {
            _initDelegates();
        }

        /*
         * Выполнить то, что надо до начала боя (обычно это бафф чего-нибудь).
         */
        public void activateBeforeBattle(RunesInBattle.Buffs buffs)
        {
            if (alreadyActivate)
                return;

            rune.effectsList.ForEach((eff) =>
            {
                // The range and null checks drop negative, too-large or unregistered effect types
                // without logging, unlike the two event handlers below.
                if (eff.actionType >= 0 && (int)eff.actionType < _actions.Length && _actions[(int)eff.actionType] != null)
                    _actions[(int)eff.actionType](eff.absValue, eff.relValue, buffs);
            });
            // Set even if no effect matched, so the rune is spent by this call.
            alreadyActivate = true;
        }

        /*
         * Попытаться активировать руну после смерти существа. Обычно это воскрешение.
         */
        public void tryActivateAfterKill(UnitStackBase killer, UnitStackBase dead)
        {
            if (alreadyActivate)
                return;

            rune.effectsList.ForEach((eff)=>
            {
                // Only ResurrectFirstDeadStack is valid for a kill event; any other type is
                // logged. The flag is set on the first qualifying death, so later deaths are
                // ignored.
                if (eff.actionType == Rune.ActionType.ResurrectFirstDeadStack)
                {
                    // если мертв и отряд принадлежит этому игроку
                    if (dead != null
                        && dead.owner == parent.player.objectId
                        && dead.startCount > 0)
                    {
                        // relValue is a percent of the starting count and absValue is added on
                        // top, then the total is clamped to 1..startCount. Example: relValue 50,
                        // absValue 2, startCount 10 gives 5 + 2 = 7. With relValue 0 and absValue
                        // 0, the result is raised to 1.
                        float dCount = (float)(eff.relValue/100.0f);
                        int resCount = System.Convert.ToInt32(dead.startCount*dCount) + eff.absValue; 

                        if (resCount < 1)
                            resCount = 1;

                        if (resCount > dead.startCount)
                            resCount = dead.startCount;

                        // Воскрешение не в unitStack из-за их необратимости.
                        parent.player.bl.setNeedResurrectStack(dead.id, rune.activationVisibleEffectName, resCount);
                        alreadyActivate = true;
                    }
                }
                else
                    _log.Error("RuneAction.tryActivateAfterKill(): Unknown action (type={0}) for 'AfterKill' event, runeId={1}", eff.actionType, rune.uid);
            });
        }


        /*
         * Попытаться активировать руну после окончания боя. Обычно это воскрешение.
         */
        public void tryActivateAfterBattle(BattleResult battleResult)
        {
            if (alreadyActivate)
                return;

            rune.effectsList.ForEach((eff) =>
            {
                // Both effect types can be present. The OR keeps the flag set if any effect
                // succeeded. If none did (no army state, zero warpoints), the flag stays false and
                // a later onAfterBattle can try again.
                if (eff.actionType == Rune.ActionType.ResurrectAllCreatures)
                    alreadyActivate |= _actionResurrectAllCreatures(battleResult, eff);
                else if (eff.actionType == Rune.ActionType.WarpointBuffForWin)
                    alreadyActivate |= _actionWarpointBuffForWin(battleResult, eff);
                else
                    _log.Error("RuneAction.activateAfterBattle(): Unknown action (type={0}) for 'AfterBattle' event, runeId={1}", eff.actionType, rune.uid);
            });
        }

        public void synchroActivateFlag(bool flag)
        {
            // A mismatch is only logged; the snapshot value always replaces the local one.
            if (alreadyActivate != flag)
                _log.Error("RuneAction.synchroActivateFlag(): not equal 'alreadyActivate' flag, current value={0}, synchro value={1}", alreadyActivate, flag);

            alreadyActivate = flag;
        }


        public static RuneAction create(Rune rune, RunesInBattle parent, ItemDesc itemDesc)
        {
            // The object initializer runs after the constructor, so the delegate table is already
            // filled when the properties are set.
            return new RuneAction()
            {
                alreadyActivate = false,
                parent = parent,
                rune = rune, 
                itemDesc = itemDesc
            };
        }

        private void _initDelegates()
        {
            _actions[(int)Rune.ActionType.AttackBuff]  = _actionAttackBuff;
            _actions[(int)Rune.ActionType.DefenceBuff] = _actionDefenceBuff;
            _actions[(int)Rune.ActionType.HealthBuff]  = _actionHealthBuff;
            _actions[(int)Rune.ActionType.InitiativeBuff]  = _actionInitiativeBuff;
            _actions[(int)Rune.ActionType.SpeedBuff]       = _actionSpeedBuff;
        }

        private void _actionAttackBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
        {
            buffs.add(RpgParams.Attack, absVal, relVal);
        }

        private void _actionDefenceBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
        {
            buffs.add(RpgParams.Defence, absVal, relVal);
        }

        private void _actionHealthBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
        {
            buffs.add(RpgParams.MaxHealth, absVal, relVal);
        }

        private void _actionInitiativeBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
        {
            buffs.add(RpgParams.Initiative, absVal, relVal);
        }

        private void _actionSpeedBuff(int absVal, int relVal, RunesInBattle.Buffs buffs)
        {
            // The speed buff raises DistMove; there is no separate speed parameter here.
            buffs.add(RpgParams.DistMove, absVal, relVal);
        }

        private bool _actionResurrectAllCreatures(BattleResult battleResult, Rune.Effect eff)
        {
            bool ret = false;

            if (battleResult != null && battleResult.armiesState != null)
            {
                // Finds the army state belonging to this rune's player. It returns true once that
                // army and its creature list exist, even if nothing in it was dead.
                BattleResult.ArmyState armyDesc = battleResult.armiesState.Find((arm) => {  return arm.ownerId == parent.player.objectId; });

                if (armyDesc != null && armyDesc.creatures != null)
                {
                    // A zero absValue means a percentage of each creature entry's dead count, with
                    // a minimum of 1. Example: relValue 30 with 7 dead gives Round(2.1) = 2; with
                    // 1 dead, Round(0.3) = 0, which is raised to 1.
                    if (eff.absValue == 0)
                    {
                        // calc relValue as percents
                        float coeff = (float)eff.relValue/100.0f;

                        armyDesc.creatures.ForEach((desc) => 
                        {
                            UInt32 count = (UInt32)System.Math.Round(coeff*desc.deadCountForServer);
                            
                            if (count < 1)
                                count = 1;

                            _actionResurrectAllCreaturesHelper(desc, count);
                        });
                    }
                    else
                    {
                        // use absValue as absolute count
                        armyDesc.creatures.ForEach((desc) => 
                        {
                            // Otherwise the same absolute count is offered to every creature
                            // entry, regardless of its dead count.
                            _actionResurrectAllCreaturesHelper(desc, (UInt32)eff.absValue);
                        });
                    }

                    ret = true;
                }
            }

            return ret;
        }

        private void _actionResurrectAllCreaturesHelper(BattleResult.ArmyState.CreatureDesc description, UInt32 count)
        {
            // Moves up to count creatures from dead to living, then caps lostCount at the
            // remaining dead. Example: 5 dead, count 3, lostCount 4 gives 2 dead, living + 3, and
            // lostCount 2. Entries with no dead are untouched.
            if (description.deadCountForServer > 0)
            {
                if (description.deadCountForServer >= count)
                {
                    // воскрешение count существ
                    description.deadCountForServer -= count;
                    description.livingCount += count;
                }
                else
                {
                    // конечно воскрешение всех убитых
                    description.livingCount += description.deadCountForServer;
                    description.deadCountForServer = 0;
                }

                // Корректируем значения потерянных, чтобы не было потерь после воскрешения
                if (description.lostCount > description.deadCountForServer) 
                    description.lostCount = description.deadCountForServer;
            }
        }

        private bool _actionWarpointBuffForWin(BattleResult battleResult, Rune.Effect eff)
        {
            bool ret = false;

            if (battleResult != null && eff != null)
            {
                // Applies only when the result belongs to this player's hero and there is a
                // positive win reward.
                if (battleResult.heroId == parent.player.objectId.value && battleResult.winWarpoints > 0)
                {
                    float warp = (float)battleResult.winWarpoints;
                    float rel = (float)(eff.relValue/100.0f + 1.0f);

                    // The absolute bonus is added before the percentage. Example: 100 warpoints,
                    // absValue 10, relValue 20 gives (100 + 10) × 1.2 = 132.
                    battleResult.winWarpoints = System.Convert.ToInt32((warp + eff.absValue)*rel);
                    ret = true;
                }
            }
            return ret;
        }
    }
}
