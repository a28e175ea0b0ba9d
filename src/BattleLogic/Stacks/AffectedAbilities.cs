/*
 * Holds the list of effects on a stack, at most one per ability id when they come through add: add
 * renews an existing effect instead of adding a second, onEndRound counts every effect down and
 * drops the expired ones, and the lookups match by ability id or ability class, skipping effects
 * with no ability.
 */
using System;
using System.Collections.Generic;
using Battle1;
using RPG;

namespace Units
{
    // The effects that lie on a stack.
    public class AffectedAbilities
    {
        private readonly List<BaseEffect> _effects = new List<BaseEffect>();

        public int getCountAffected()
        {
            return _effects.Count;
        }

        public void enumAll_readonly(Action<BaseEffect> action)
        {
            // Iterating a copy lets the action add or remove effects on this stack without
            // breaking the loop.
            List<BaseEffect> copy = new List<BaseEffect>(_effects);
            copy.ForEach(action);
        }

        public BaseEffect find(uint abilityId)
        {
            return _effects.Find(e => e.ability != null && e.ability.id == abilityId);
        }

        public bool isAffected(uint abilityId)
        {
            return find(abilityId) != null;
        }

        public bool isAffectedByClass(ClassAbility classAbility)
        {
            return _effects.Exists(e => e.ability != null && e.ability.classAbility == classAbility);
        }

        // A stack under a control effect (stun, fear, sleep...) skips its turns.
        public bool isControlled
        {
            get { return isAffectedByClass(ClassAbility.Control); }
        }

        // The same ability laid again renews its duration.
        public void add(AbilityBase ability, uint sourceStackId, int rounds)
        {
            if (ability == null)
            {
                return;
            }

            BaseEffect got = find(ability.id);
            if (got != null)
            {
                // A permanent side wins: if either the old or the new duration is negative the
                // effect becomes permanent (-1), otherwise the longer one stays, e.g. remain 2
                // with rounds 5 gives 5, remain 5 with rounds 2 keeps 5.
                got.remain = (got.remain < 0 || rounds < 0) ? -1 : Math.Max(got.remain, rounds);
                return;
            }
            _effects.Add(new BaseEffect(ability, sourceStackId, rounds));
        }

        public bool remove(uint abilityId)
        {
            return _effects.RemoveAll(e => e.ability != null && e.ability.id == abilityId) > 0;
        }

        // Dispel removes the negative effects, ControlRemove the controls.
        public int removeAll(Predicate<BaseEffect> match)
        {
            return _effects.RemoveAll(match);
        }

        public void onEndRound()
        {
            _effects.RemoveAll(e => !e.onEndRound());
        }

        public void clear()
        {
            _effects.Clear();
        }
    }
}
