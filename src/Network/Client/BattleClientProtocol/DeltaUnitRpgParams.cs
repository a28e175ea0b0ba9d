using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // New values of rpg parameters of a stack (a buff, a debuff or a rune changed them).
    public class DeltaUnitRpgParams : IDataStruct
    {
        public uint                 stackId = 0;
        public List<RpgParamValue>  prms    = new List<RpgParamValue>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref prms);
        }
    }
}
