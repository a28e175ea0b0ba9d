using System;
using System.Collections.Generic;
using Battle1;
using BattleLogic1;
using Common.Logger;
using Protocol;
using RPG;

namespace Units
{
    // A stack of creatures on the arena: how many are alive, the health of the top one, where it stands and
    // which way it looks, the effects on it and the cooldowns of its abilities.
    public class UnitStackBase
    {
        private static readonly Logger _log = Logger.get(typeof(UnitStackBase));

        private uint _currHealth;
        private readonly Dictionary<uint, int> _cooldowns = new Dictionary<uint, int>();

        public uint                 id              { get; private set; }
        public BattleLogic          bl              { get; private set; }
        public UnitBase             unitBase        { get; private set; }
        public ObjectId             owner           { get; private set; }
        public ObjectId             controllerId    { get; set; }
        public SideType             startSide       { get; private set; }
        public SideType             realSide        { get; set; }
        public bool                 isPawn          { get; private set; }
        public int                  startCount      { get; private set; }
        public uint                 currCount       { get; private set; }
        public AffectedAbilities    affectedAbilities { get; private set; }
        public CellBase             cell            { get; private set; }
        public Neighbors            direction       { get; private set; }
        public Battle.UnitStack     unitModel       { get; set; }

        public UnitStackBase(BattleLogic bl, uint id, ObjectId owner, SideType side, UnitBase unitBase, uint count, bool isPawn)
        {
            this.bl = bl;
            this.id = id;
            this.owner = owner;
            this.controllerId = ObjectId.invalidId;
            this.startSide = side;
            this.realSide = side;
            this.unitBase = unitBase;
            this.isPawn = isPawn;
            this.startCount = (int)count;
            this.currCount = count;
            this.affectedAbilities = new AffectedAbilities();
            // Each side starts facing the other: the right side looks left.
            this.direction = (side == SideType.RIGHT) ? Neighbors.LEFT : Neighbors.RIGHT;
            _currHealth = unitBase.maxHealth;
        }

        public uint currHealth
        {
            get { return _currHealth; }
        }

        public bool isDead
        {
            get { return currCount == 0; }
        }

        public bool isPlayer
        {
            // A mob's owner id carries MOB_ID_FLAG, so a pawn, an invalid owner or a flagged id is
            // not a player.
            get { return !isPawn && owner != ObjectId.invalidId && (owner.value & ObjectId.MOB_ID_FLAG) == 0; }
        }

        // Health of the whole stack: the full creatures and the top one.
        public ulong totalHealth
        {
            // Example: count 3, maxHealth 10 and top creature at 7 give 27.
            get { return (currCount == 0) ? 0 : (ulong)(currCount - 1) * unitBase.maxHealth + _currHealth; }
        }

        // A stack may act when it is alive, under no control effect, and not a pawn without active abilities.
        public bool canStep
        {
            get { return !isDead && !affectedAbilities.isControlled && (!isPawn || unitBase.abilities.Exists(a => a.isActive)); }
        }

        public uint maxDist
        {
            // A negative DistMove gives 0.
            get { return (uint)Math.Max(0, unitBase.getParam(RpgParams.DistMove)); }
        }

        public int getParam(RpgParams prm)
        {
            return unitBase.getParam(prm);
        }

        // Adds modifiers to a parameter; returns its new value.
        public int incParamBaseVal(RpgParams prm, int absVal, int relVal)
        {
            return unitBase.incParam(prm, absVal, relVal);
        }

        public void _internalSetCurrHealth(uint health)
        {
            // The value is clamped to 1..maxHealth, so this never kills and never changes the
            // count.
            _currHealth = Math.Min(Math.Max(1u, health), unitBase.maxHealth);
        }

        public void setCountAndHealth(uint count, uint health)
        {
            currCount = count;
            // A count of 0 forces health to 0; otherwise health stays in 1..maxHealth.
            _currHealth = (count == 0) ? 0 : Math.Min(Math.Max(1u, health), unitBase.maxHealth);
            if (isDead)
            {
                affectedAbilities.clear();
                // The cell is freed only while it still points at this stack, so a stack that has
                // since moved in keeps its claim.
                if (cell != null && cell.stackId == id)
                {
                    cell.stackId = 0;
                }
            }
        }

        // Takes damage from the top creature down; returns how many creatures died.
        public uint applyDamage(ulong damage)
        {
            ulong total = totalHealth;
            // Damage past the total leaves 0 instead of wrapping around the ulong.
            ulong left = (damage >= total) ? 0 : total - damage;
            return setTotalHealth(left);
        }

        // Heals the top creature only (healing never raises the dead); returns the health restored.
        public uint heal(uint value)
        {
            if (isDead)
            {
                return 0;
            }
            // Returns the health actually added: 0 at full health.
            uint before = _currHealth;
            _currHealth = Math.Min(unitBase.maxHealth, _currHealth + value);
            return _currHealth - before;
        }

        // Raises dead creatures, never over the count the stack had at the start of the battle; returns how many.
        public uint resurrect(ulong health)
        {
            // Example: start count 5, maxHealth 10, total 27, health 30. min(50, 57) = 50 gives 5
            // creatures, so 2 come back.
            ulong max = (ulong)startCount * unitBase.maxHealth;
            ulong total = Math.Min(max, totalHealth + health);
            uint before = currCount;
            setTotalHealth(total);
            return currCount - before;
        }

        private uint setTotalHealth(ulong total)
        {
            uint before = currCount;
            uint maxHp = unitBase.maxHealth;
            // This is a ceiling division. Example: total 27 with maxHealth 10 gives count 3 and
            // top 27 - 20 = 7. A total of 0 gives count 0 and top 0.
            uint count = (uint)((total + maxHp - 1) / maxHp);
            uint top = (uint)(total - (ulong)Math.Max(0, (long)count - 1) * maxHp);
            setCountAndHealth(count, top);
            // Only deaths are counted; a growing count returns 0.
            return (before > currCount) ? before - currCount : 0;
        }

        public void setDirection(Neighbors dir)
        {
            // Values at or beyond MAX_VAL are ignored.
            if (dir < Neighbors.MAX_VAL)
            {
                direction = dir;
            }
        }

        // Puts the stack on a cell without touching the board (used to compute forecasts from another cell).
        public void moveToCellForLife(CellBase newCell)
        {
            // cell.stackId is left alone, so the board still shows the stack on its old cell.
            cell = newCell;
        }

        // Moves the stack on the board: frees the old cell and takes the new one.
        public void moveToCell(CellBase newCell)
        {
            // The old cell is freed only if it still holds this stack. A dead stack does not take
            // the new cell.
            if (cell != null && cell.stackId == id)
            {
                cell.stackId = 0;
            }
            cell = newCell;
            if (cell != null && !isDead)
            {
                cell.stackId = id;
            }
        }

        public int getCooldown(uint abilityId)
        {
            int res;
            return _cooldowns.TryGetValue(abilityId, out res) ? res : 0;
        }

        public void setCooldown(uint abilityId, int rounds)
        {
            // No entry means no cooldown, so a count of zero or less removes it and getCooldown
            // gives 0.
            if (rounds <= 0)
            {
                _cooldowns.Remove(abilityId);
            }
            else
            {
                _cooldowns[abilityId] = rounds;
            }
        }

        public void onEndRound()
        {
            // The keys are copied first because setCooldown changes the dictionary, and changing
            // it while iterating it throws. A cooldown of 1 is removed here.
            List<uint> keys = new List<uint>(_cooldowns.Keys);
            foreach (uint k in keys)
            {
                setCooldown(k, _cooldowns[k] - 1);
            }
            affectedAbilities.onEndRound();
        }

        public override string ToString()
        {
            return string.Format("stack(id={0}, creature={1}, count={2}, hp={3})", id, unitBase.creatureId, currCount, _currHealth);
        }
    }
}
