using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Замок героя и журнал нападений на него (сервер присылает при входе в игру).</summary>
    public class HeroCastleData : IDataStruct
    {
        public ulong heroId;
        public CastleData castle;
        public HeroCastleAttackLog attackLog;

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref castle);
            saver.Add(ref attackLog);
        }
    }
}
