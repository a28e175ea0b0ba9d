/*
 * Indexes the battle's stacks by id for lookup and keeps them in insertion order for enumeration.
 * add rejects null and repeated ids and is the only way in, so the dictionary and the ordered list
 * always hold the same stacks.
 */
using System;
using System.Collections.Generic;
using Units;

namespace BattleLogic1
{
    public class StackContainer
    {
        private readonly Dictionary<uint, UnitStackBase> _stacks = new Dictionary<uint, UnitStackBase>();
        private readonly List<UnitStackBase> _ordered = new List<UnitStackBase>();

        public int count
        {
            get { return _ordered.Count; }
        }

        public bool add(UnitStackBase us)
        {
            if (us == null || _stacks.ContainsKey(us.id))
            {
                return false;
            }
            _stacks.Add(us.id, us);
            _ordered.Add(us);
            return true;
        }

        public UnitStackBase getStackById(uint id)
        {
            UnitStackBase res;
            return _stacks.TryGetValue(id, out res) ? res : null;
        }

        // Calls action for each stack that filter accepts (all of them when filter is null),
        // or only for the first one when onlyFirst is set.
        public void enumStacks(Predicate<UnitStackBase> filter, Action<UnitStackBase> action, bool onlyFirst)
        {
            // Iterating a copy lets action add stacks without breaking the loop; stacks added
            // during the call are not visited.
            List<UnitStackBase> copy = new List<UnitStackBase>(_ordered);
            foreach (UnitStackBase us in copy)
            {
                if (filter == null || filter(us))
                {
                    action(us);
                    if (onlyFirst)
                    {
                        return;
                    }
                }
            }
        }

        public List<UnitStackBase> findAll(Predicate<UnitStackBase> filter)
        {
            // Searches the live list in insertion order, returning a new list; filter must not be
            // null here, unlike in enumStacks.
            return _ordered.FindAll(filter);
        }
    }
}
