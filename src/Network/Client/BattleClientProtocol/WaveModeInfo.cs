using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // Wave mode (pve challenge): the mob comes in waves, each wave entering when the previous one is dead.
    public class WaveModeInfo : IDataStruct
    {
        public class Wave : IDataStruct
        {
            public List<StackInitInfo> stacks = new List<StackInitInfo>();

            public void serialize(ISaver saver)
            {
                saver.Add(ref stacks);
            }
        }

        public bool         isWaveMode      = false;
        public int          currentWaveNum  = 0;
        public List<Wave>   waves           = new List<Wave>();

        public int wavesCount
        {
            get { return (waves == null) ? 0 : waves.Count; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref isWaveMode);
            saver.Add(ref currentWaveNum);
            saver.Add(ref waves);
        }
    }
}
