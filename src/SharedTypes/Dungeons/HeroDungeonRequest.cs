/*
 * Carries one dungeon request update between endpoints: node and army ids, the required count, one
 * accepted client and a client refresh flag, written in that order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroDungeonRequest : IDataStruct
    {
        public uint nodeId;
        public uint armyId;
        public int limitCount;
        public int acceptedClient;
        public bool needClientUpdate;
        
        public  void serialize(ISaver saver)
        {
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
            saver.Add(ref limitCount);
            saver.Add(ref acceptedClient);
            saver.Add(ref needClientUpdate);
        }
    }
}
