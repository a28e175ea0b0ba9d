using System.Collections.Generic;
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // A stack walks along a path of cells (the first cell is the one it stands on).
    public class ActionMove : IDataStruct
    {
        public uint         stackId = 0;
        public List<int>    path    = new List<int>();

        public ActionMove()
        {
        }

        public ActionMove(uint stackId, List<int> path)
        {
            this.stackId = stackId;
            this.path = (path == null) ? new List<int>() : new List<int>(path);
        }

        public int destCellId
        {
            get { return (path == null || path.Count == 0) ? -1 : path[path.Count - 1]; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref path);
        }
    }
}
