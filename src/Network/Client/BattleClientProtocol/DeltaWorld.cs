/*
 * Holds one turn's update for the client: turn info followed by the world snapshot, written by
 * serialize in that fixed order.
 */
namespace BattleClientProtocol
{
    public class DeltaWorld : Network.Core.BinSaver.IDataStruct
    {
        // delta of world - one turn actions
        public WorldSnapshot    worldSnapshot;

        // turn information
        public TurnInfo         turnInfo = new TurnInfo();

        public DeltaWorld()
        {
        }

        public void serialize(Network.Core.BinSaver.ISaver saver)
        {
            saver.Add(ref turnInfo);
            saver.Add(ref worldSnapshot);
        }
    }
}
