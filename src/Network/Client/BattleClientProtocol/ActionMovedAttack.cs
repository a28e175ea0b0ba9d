using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // A stack walks to a cell beside its target and hits it (the path may hold only the start cell).
    public class ActionMovedAttack : IDataStruct
    {
        public uint         stackId     = 0;
        public uint         targetId    = 0;
        public uint         abilityId   = uint.MaxValue;
        public List<int>    path        = new List<int>();

        public ActionMovedAttack()
        {
        }

        public ActionMovedAttack(uint stackId, uint targetId, uint abilityId, List<int> path)
        {
            this.stackId = stackId;
            this.targetId = targetId;
            this.abilityId = abilityId;
            this.path = (path == null) ? new List<int>() : new List<int>(path);
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref targetId);
            saver.Add(ref abilityId);
            saver.Add(ref path);
        }
    }
}
