using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // Who moves now: the round, the stack whose turn it is, the order of the next moves and the turn time.
    public class TurnInfo : IDataStruct
    {
        public int          roundNumber         = 0;
        public uint         currStackId         = 0;
        public uint         playerTurnNum       = 0;        // turns of the players counted from the start of the battle
        public List<uint>   queueIds            = new List<uint>();
        public float        commonTurnTime      = 0.0f;     // length of a turn
        public float        stratTurnServerTime = 0.0f;     // battle time when the turn started
        public float        remainTurnTime      = 0.0f;     // turn time left when the server sent it
        public bool         isTutorialMode      = false;
        public bool         predictionOn        = false;

        public TurnInfo()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref roundNumber);
            saver.Add(ref currStackId);
            saver.Add(ref playerTurnNum);
            saver.Add(ref queueIds);
            saver.Add(ref commonTurnTime);
            saver.Add(ref stratTurnServerTime);
            saver.Add(ref remainTurnTime);
            saver.Add(ref isTutorialMode);
            saver.Add(ref predictionOn);
        }
    }
}
