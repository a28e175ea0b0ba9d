/*
 * Holds one stack's state inside a snapshot: its position, counts, health, owner and controller
 * ids, stat values, cooldowns, affecting abilities and facing. The list entries reuse
 * RpgParamValue and CooldownsData.AbilityCooldown, and serialize writes every field with
 * _direction last.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;
using Battle1;

namespace BattleClientProtocol
{
    // The state of one stack in a WorldSnapshot.
    public class StackSnapshot : IDataStruct
    {
        public uint                 stackId         = 0;
        public uint                 creatureId      = uint.MaxValue;
        public int                  cellId          = -1;
        public uint                 count           = 0;
        public uint                 startCount      = 0;
        public uint                 currHealth      = 0;        // health of the top creature of the stack
        public bool                 isDead          = false;
        /// <summary>
        /// Both ObjectIds are written through their value field, owner before controllerId, so a
        /// reader needs the same order.
        /// </summary>
        public Protocol.ObjectId    owner           = Protocol.ObjectId.invalidId;
        public Protocol.ObjectId    controllerId    = Protocol.ObjectId.invalidId;    // set while another hero controls the stack
        public List<RpgParamValue>  rpgParams       = new List<RpgParamValue>();
        public List<CooldownsData.AbilityCooldown> cooldowns = new List<CooldownsData.AbilityCooldown>();
        public List<uint>           affectedAbilities = new List<uint>();
        /// <summary>
        /// Defaults to Neighbors.MAX_VAL and is read through the direction property. It is
        /// serialized last, after the three lists.
        /// </summary>
        private int                 _direction      = (int)Neighbors.MAX_VAL;

        public Neighbors direction
        {
            get { return (Neighbors)_direction; }
            set { _direction = (int)value; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref creatureId);
            saver.Add(ref cellId);
            saver.Add(ref count);
            saver.Add(ref startCount);
            saver.Add(ref currHealth);
            saver.Add(ref isDead);
            saver.Add(ref owner.value);
            saver.Add(ref controllerId.value);
            saver.Add(ref rpgParams);
            saver.Add(ref cooldowns);
            saver.Add(ref affectedAbilities);
            saver.Add(ref _direction);
        }
    }
}
