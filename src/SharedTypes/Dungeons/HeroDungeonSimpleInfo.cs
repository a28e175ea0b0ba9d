/*
 * Holds just the node and army ids of a dungeon request, as built by
 * HeroDungeonInfo.getSimpleInfo.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroDungeonSimpleInfo : IDataStruct
    {
        public uint nodeId;
        public uint armyId;

        public void serialize(ISaver saver)
        {
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
        }
    }
}
