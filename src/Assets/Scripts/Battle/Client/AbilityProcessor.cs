/*
 * Keeps track of the ability the player picked for the stack the arena has selected, and decides
 * whether each of that stack's ability buttons is disabled, enabled or active. It works from the
 * stack's abilities, its cooldowns, whether it has already moved and whether it can act now. The
 * caster is read anew from the arena's selection on every call, so each result follows the current
 * selection. Activating, activating a friend spell or resetting replaces activeAbility, sets or
 * clears the friend-spell flag and asks the arena to refresh its cell tooltip. targetIsPresent
 * then checks a target against whichever ability is active.
 */
using System.Collections.Generic;
using Battle1;
using BattleLogic1;
using Common.Logger;
using RPG;
using Units;

namespace Battle
{
    // The ability the player chose for the selected stack (a creature ability, a scroll of the hot spells panel
    // or a friend's spell), the state of each ability button and which stacks the active ability can target.
    public class AbilityProcessor
    {
        private static readonly Logger _log = Logger.get(typeof(AbilityProcessor));

        public class CooldownData
        {
            public int remainStep;      // rounds before the ability can be used again

            public CooldownData(int remainStep)
            {
                this.remainStep = remainStep;
            }
        }

        // The state of one ability of the selected stack.
        public class CurrData
        {
            public AbilityBase      ability;
            public AbilityBtnState  state;
            public CooldownData     cooldownData;
        }

        private readonly Arena _arena;
        /// <summary>
        /// Set only by tryActivateFriendSpell and cleared by tryActivate and resetActiveAbility. It
        /// keeps getState from marking a stack button Active when the active ability came in as a
        /// friend spell.
        /// </summary>
        private bool _isFriendSpell;

        public AbilityBase activeAbility { get; private set; }

        public AbilityProcessor(Arena arena)
        {
            _arena = arena;
        }

        /// <summary>
        /// Null when nothing is selected or the selection has no stack. Then getData returns null,
        /// getState returns Disable, and tryActivateFriendSpell and targetIsPresent return false.
        /// </summary>
        private UnitStackBase _source
        {
            get
            {
                SelectedUnit su = _arena.selectedUnit;
                return (su == null || su.stack == null) ? null : su.stack.unitStackBase;
            }
        }

        // The active ability is the one of a chosen scroll.
        public bool isActivateSpeel
        {
            get
            {
                var scroll = (_arena.hotSpellPanelHelper == null) ? null : _arena.hotSpellPanelHelper.activeScroll;
                return activeAbility != null && scroll != null && scroll.ability == activeAbility;
            }
        }

        public bool isActivateFriendSpeel
        {
            get { return activeAbility != null && _isFriendSpell; }
        }

        /// <summary>
        /// False when the arena has no battle logic. This lets a moved attack stay enabled before
        /// any battle state exists.
        /// </summary>
        private bool _alreadyMoved
        {
            get { return _arena.bl != null && _arena.bl.roundSystem.currMover.alreadyMoved; }
        }

        public CurrData getData(uint abilityId)
        {
            UnitStackBase src = _source;
            if (src == null)
            {
                return null;
            }
            AbilityBase ab = src.unitBase.getAbilityById(abilityId);
            if (ab == null)
            {
                return null;
            }
            // A positive cooldown becomes CooldownData, for example 2 rounds gives remainStep 2. A
            // cooldown of 0 leaves cooldownData null, so a null value means the ability is ready.
            int cd = src.getCooldown(ab.id);
            return new CurrData
            {
                ability = ab,
                state = getState(ab),
                cooldownData = (cd > 0) ? new CooldownData(cd) : null
            };
        }

        public AbilityBtnState getState(AbilityBase ability)
        {
            if (ability == null)
            {
                return AbilityBtnState.Disable;
            }
            // This check runs before the cooldown and interaction checks, so the chosen button
            // stays Active even while the stack cannot interact. It is skipped for a friend spell
            // or a chosen scroll, so a stack ability with the same id is not highlighted.
            if (activeAbility != null && activeAbility.id == ability.id && !_isFriendSpell && !isActivateSpeel)
            {
                return AbilityBtnState.Active;
            }
            UnitStackBase src = _source;
            if (src == null || !ability.isActive || src.getCooldown(ability.id) > 0 || !_arena.selectedUnit.canInteraction)
            {
                return AbilityBtnState.Disable;
            }
            // a moved attack after the stack has walked can only hit a neighbour; a shooter with an enemy beside
            // it still may shoot, with the penalty
            if (ability.movedAttack && _alreadyMoved && !_hasNeighbourTarget(src, ability))
            {
                return AbilityBtnState.Disable;
            }
            return AbilityBtnState.Enable;
        }

        private bool _hasNeighbourTarget(UnitStackBase src, AbilityBase ability)
        {
            if (src.cell == null)
            {
                return false;
            }
            foreach (CellBase n in src.cell.neighbors)
            {
                if (n == null || !n.isBusy)
                {
                    continue;
                }
                // Only a living stack on a side the ability may target counts. Empty cells and
                // missing neighbours are skipped above.
                UnitStackBase t = _arena.bl.stackContainer.getStackById(n.stackId);
                if (t != null && AbilityCasting.isTargetSideOk(ability, src, t) && !t.isDead)
                {
                    return true;
                }
            }
            return false;
        }

        public bool tryActivate(AbilityBase ability)
        {
            if (ability == null)
            {
                return false;
            }
            // Only an ability listed among the selected stack's own abilities must pass getState.
            // Any other ability, such as a scroll's, is made active without that check.
            bool fromStack = _source != null && _source.unitBase.abilities.Exists(a => a.id == ability.id);
            if (fromStack && getState(ability) == AbilityBtnState.Disable)
            {
                return false;
            }
            activeAbility = ability;
            _isFriendSpell = false;
            _arena.isNeedUpdateCellTooltip = true;
            return true;
        }

        public bool tryActivateFriendSpell(AbilityBase spell)
        {
            // A friend spell needs a selected stack that can interact, but its cooldown is not
            // checked.
            if (spell == null || _source == null || !_arena.selectedUnit.canInteraction)
            {
                return false;
            }
            activeAbility = spell;
            _isFriendSpell = true;
            _arena.isNeedUpdateCellTooltip = true;
            return true;
        }

        public void resetActiveAbility()
        {
            activeAbility = null;
            _isFriendSpell = false;
            _arena.isNeedUpdateCellTooltip = true;
        }

        // Whether the active ability can be used on the stack (spells of the hero have no caster stack: side and
        // life of the target only).
        public bool targetIsPresent(UnitStackBase target)
        {
            if (activeAbility == null || target == null || _arena.bl == null)
            {
                return false;
            }
            UnitStackBase src = _source;
            if (src == null)
            {
                return false;
            }
            if (isActivateSpeel || isActivateFriendSpeel)
            {
                return !target.isDead && AbilityCasting.isTargetSideOk(activeAbility, src, target);
            }
            // A new, empty target list is passed on every call. _alreadyMoved is passed so canCast
            // can apply the stack's movement this turn.
            return activeAbility.canCast(src, target, _arena.bl, new LinkedList<TargetData>(), _alreadyMoved);
        }

        public bool targetIsPresent(UnitStack target)
        {
            return target != null && targetIsPresent(target.unitStackBase);
        }
    }
}
