using System.Collections.Generic;

namespace Battle
{
    // A chain ability jumps from its target to the next ones; this remembers the stacks hit, in order, so that
    // the arena can draw the jumps.
    public class ChainAbilityHelper
    {
        private readonly UnitStack _stack;
        private readonly List<uint> _chain = new List<uint>();

        public Arena arena { get; private set; }

        public ChainAbilityHelper(UnitStack stack)
        {
            _stack = stack;
        }

        public void setArena(Arena arena)
        {
            this.arena = arena;
        }

        public List<uint> chain
        {
            get { return _chain; }
        }

        public void start(uint firstTargetId)
        {
            _chain.Clear();
            _chain.Add(firstTargetId);
        }

        public void add(uint targetId)
        {
            _chain.Add(targetId);
        }

        public UnitStack getTarget(int index)
        {
            if (arena == null || arena.units == null || index < 0 || index >= _chain.Count)
            {
                return null;
            }
            return arena.units.getUnitStackById(_chain[index]);
        }
    }
}
