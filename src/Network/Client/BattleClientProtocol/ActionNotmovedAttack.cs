using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // A stack uses an ability on a target without moving (a shot, a spell of the creature, a melee hit on a neighbour).
    public class ActionNotmovedAttack : IDataStruct
    {
        public uint stackId     = 0;
        public uint targetId    = 0;
        public uint abilityId   = uint.MaxValue;

        public ActionNotmovedAttack()
        {
        }

        public ActionNotmovedAttack(uint stackId, uint targetId, uint abilityId)
        {
            this.stackId = stackId;
            this.targetId = targetId;
            this.abilityId = abilityId;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref targetId);
            saver.Add(ref abilityId);
        }
    }
}
