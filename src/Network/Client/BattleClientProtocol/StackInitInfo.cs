/*
 * Describes one stack at battle start: its id, creature, count, cell, upgrade level, facing and
 * stat values. The constructor sets only the placement fields. rpgParams, maxHealth and the damage
 * range keep their defaults unless they are assigned afterwards.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using Battle1;

namespace BattleClientProtocol
{
    // One stack of an army as the server places it on the arena at the start of a battle.
    public class StackInitInfo : IDataStruct
    {
        public uint     stackId      = 0;
        public uint     creatureId   = uint.MaxValue;
        public uint     count        = 0;
        public int      cellId       = -1;
        public uint     upgradeLevel = 0;
        public List<RpgParamValue> rpgParams = new List<RpgParamValue>();   // base values of the creature's rpg parameters
        public uint     maxHealth    = 0;
        public uint     damageMin    = 0;
        public uint     damageMax    = 0;
        /// <summary>
        /// The direction is stored as an int for the saver and starts at Neighbors.MAX_VAL. The
        /// direction property casts it to and from Neighbors.
        /// </summary>
        private int     _direction   = (int)Neighbors.MAX_VAL;

        public Neighbors direction
        {
            get { return (Neighbors)_direction; }
            set { _direction = (int)value; }
        }

        public StackInitInfo()
        {
        }

        public StackInitInfo(uint stackId, uint creatureId, uint count, int cellId, Neighbors direction, uint upgradeLevel)
        {
            this.stackId      = stackId;
            this.creatureId   = creatureId;
            this.count        = count;
            this.cellId       = cellId;
            this.direction    = direction;
            this.upgradeLevel = upgradeLevel;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref creatureId);
            saver.Add(ref count);
            saver.Add(ref cellId);
            // _direction is written after upgradeLevel and before rpgParams, which is not the
            // declaration order. The reading side must match this order exactly.
            saver.Add(ref upgradeLevel);
            saver.Add(ref _direction);
            saver.Add(ref rpgParams);
            saver.Add(ref maxHealth);
            saver.Add(ref damageMin);
            saver.Add(ref damageMax);
        }
    }
}
