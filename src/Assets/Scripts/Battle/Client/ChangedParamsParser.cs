/*
 * Each change in the server's result is applied to its stack in turn: the count and health are set
 * first, then abilities are added or removed, then a death or a return to life is handled, and
 * last the stack's model plays its reaction. Loot widgets and the refresh of the unit bars come
 * once, after every change is applied. The turn queue and the dead stack's owner's runes are
 * reached only through _onDead, and only when a stack goes from alive to dead.
 */
using Battle1;
using BattleClientProtocol;
using BattleLogic1;
using Common.Logger;
using Units;

namespace Battle
{
    // Carries out the result of an action that the server sends (ChangedStackParams): new counts and health of
    // the stacks hit, deaths (the turn queue forgets them, the killer's runes fire), abilities gained or lost,
    // and the loot that flies from a killed stack; then the stacks play their reaction and the bars are redrawn.
    public class ChangedParamsParser
    {
        private static readonly Logger _log = Logger.get(typeof(ChangedParamsParser));

        /// <summary>
        /// The time given to every reaction built in parse, whether it is a death, a hit or any
        /// other reaction.
        /// </summary>
        public const float InteractionTime = 0.8f;

        private readonly Arena _arena;

        public ChangedParamsParser(Arena arena)
        {
            _arena = arena;
        }

        public void parse(ChangedStackParams prms)
        {
            BattleLogic bl = _arena.bl;
            if (bl == null || prms == null || prms.changes == null)
            {
                return;
            }

            // The source may be null; the changes are still applied, and _onDead then skips the
            // runes.
            UnitStackBase source = bl.stackContainer.getStackById(prms.sourceStackId);

            foreach (ChangedStackParams.StackChange ch in prms.changes)
            {
                UnitStackBase us = bl.stackContainer.getStackById(ch.stackId);
                // An unknown id is logged and skipped, and the remaining changes are still
                // applied.
                if (us == null)
                {
                    _log.Error("ChangedParamsParser.parse(): unknown stack id={0}", ch.stackId);
                    continue;
                }

                // Both values are read before setCountAndHealth, so that the change from alive to
                // dead (or back) can be detected and the raised stack gets the cell it held before
                // this change.
                bool wasDead = us.isDead;
                CellBase cell = us.cell;
                // A change marked dead forces the count to 0, whatever newCount says.
                us.setCountAndHealth(ch.isDead ? 0 : ch.newCount, ch.newCurrHealth);

                _applyAbilities(us, ch, prms.sourceStackId);

                if (!wasDead && us.isDead)
                {
                    _onDead(bl, source, us);
                }
                else if (wasDead && !us.isDead && cell != null)
                {
                    us.moveToCell(cell);        // raised: takes its cell again
                }

                UnitStack model = us.unitModel;
                if (model != null)
                {
                    // The reaction is "death" for a dead stack, "hit" when health fell
                    // (deltaHealth -12), and "interaction" otherwise (+5 or 0, as for heals and
                    // buffs).
                    model.manager.interactionData = new UnitAnimationManager.InteractionData(
                        us.isDead ? "death" : (ch.deltaHealth < 0 ? "hit" : "interaction"),
                        InteractionTime, prms.sourceStackId, prms.abilityId);
                    model.player.interaction(model.manager.interactionData);
                    if (us.isDead && cell != null && cell.cellClient != null)
                    {
                        cell.cellClient.setDeadUnit(model);
                    }
                }
            }

            if (prms.loot != null && prms.loot.items != null && _arena.arenaForm != null)
            {
                foreach (BattleLootInfo.Item it in prms.loot.items)
                {
                    Gui.ArenaFlyLootWidget.create(it, _arena.arenaForm);
                }
            }

            if (_arena.arenaForm != null)
            {
                // Redrawn once, after all changes, rather than once per stack.
                _arena.arenaForm.UpdateAllUnitInfo();
            }
        }

        private void _applyAbilities(UnitStackBase us, ChangedStackParams.StackChange ch, uint sourceStackId)
        {
            if (ch.removedAbilities != null)
            {
                ch.removedAbilities.ForEach(id => us.affectedAbilities.remove(id));
            }
            if (ch.addedAbilities != null)
            {
                foreach (uint id in ch.addedAbilities)
                {
                    RPG.AbilityBase ab = RPG.AbilityBase.getAbilityById(id);
                    if (ab != null)
                    {
                        // A cooldown of 3 keeps the ability for 3 rounds; a cooldown of 0 or less
                        // still keeps it for 1 round.
                        int rounds = (ab.cooldown > 0) ? (int)ab.cooldown : 1;
                        us.affectedAbilities.add(ab, sourceStackId, rounds);
                    }
                }
            }
        }

        private void _onDead(BattleLogic bl, UnitStackBase killer, UnitStackBase dead)
        {
            // The turn queue is updated even when there is no killer.
            bl.roundSystem.onStackDead(dead.id);
            if (killer == null)
            {
                return;
            }
            // the runes of the dead stack's owner may bring it back (RuneAction.tryActivateAfterKill)
            ArmyOwnerPlayer deadOwner = bl.armyOwnerContainer.getPlayer(dead.owner);
            if (deadOwner != null && deadOwner.runesInBattle != null)
            {
                deadOwner.runesInBattle.onAfterKill(killer, dead);
            }
        }
    }
}
