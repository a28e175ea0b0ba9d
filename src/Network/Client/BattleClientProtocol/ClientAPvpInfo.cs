using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // Asynchronous pvp: the defender is away, its castle buffs apply to its army.
    public class ClientAPvpInfo : IDataStruct
    {
        // A buff of the defender's castle: a structure (a wall, a tower...) strengthens its army.
        public class BuffInfo : IDataStruct
        {
            private int     _structureType  = (int)SharedTypes.CastleStructureType.Unknown;
            public int      value           = 0;

            public SharedTypes.CastleStructureType structureType
            {
                get { return (SharedTypes.CastleStructureType)_structureType; }
                set { _structureType = (int)value; }
            }

            public void serialize(ISaver saver)
            {
                saver.Add(ref _structureType);
                saver.Add(ref value);
            }
        }

        public Protocol.ObjectId    defenderId  = Protocol.ObjectId.invalidId;
        public List<BuffInfo>       buffsList   = new List<BuffInfo>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref defenderId.value);
            saver.Add(ref buffsList);
        }
    }
}
