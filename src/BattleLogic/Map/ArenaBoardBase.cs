using System;
using System.Collections.Generic;
using Battle;
using BattleClientProtocol;
using Common.Logger;

namespace Battle1.BattleMap
{
    // The hex board of a battle: the cells of the arena grid, linked to their neighbours, the obstacles put on
    // them for this battle and the rules of the pawns.
    public class ArenaBoardBase
    {
        private static readonly Logger _log = Logger.get(typeof(ArenaBoardBase));

        private readonly Dictionary<int, CellBase> _cells = new Dictionary<int, CellBase>();
        private readonly List<CellBase> _ordered = new List<CellBase>();
        private readonly List<DynamicObstacles> _obstacles = new List<DynamicObstacles>();
        private readonly HashSet<int> _blocked = new HashSet<int>();

        // What the death of the pawns of each side (left, right, neutral) means for the end of the battle.
        public ArenaPawnInfo.BtlEndCond[] pawnBattleMode { get; private set; }

        public ArenaBoardBase()
        {
            pawnBattleMode = new ArenaPawnInfo.BtlEndCond[(int)SideType.MAX_VAL];
        }

        public int cellsCount
        {
            get { return _ordered.Count; }
        }

        // Builds the cells from the grid of the arena and links each to its neighbours.
        public bool init(IEnumerable<CellInfo> cellsInfo)
        {
            _cells.Clear();
            _ordered.Clear();
            _blocked.Clear();
            _obstacles.Clear();

            if (cellsInfo == null)
            {
                _log.Error("ArenaBoardBase.init(): no cells");
                return false;
            }

            foreach (CellInfo ci in cellsInfo)
            {
                if (_cells.ContainsKey(ci.cellId))
                {
                    _log.Error("ArenaBoardBase.init(): duplicate cellId={0}", ci.cellId);
                    continue;
                }
                CellBase cb = new CellBase(ci);
                _cells.Add(ci.cellId, cb);
                _ordered.Add(cb);
            }

            foreach (CellBase cb in _ordered)
            {
                cb.linkNeighbors(getCellById);
            }

            return _ordered.Count > 0;
        }

        public void setPawnBattleMode(ArenaPawnInfo.BtlEndCond[] conds)
        {
            for (int i = 0; i < pawnBattleMode.Length; ++i)
            {
                pawnBattleMode[i] = (conds != null && i < conds.Length) ? conds[i] : ArenaPawnInfo.BtlEndCond.None;
            }
        }

        public CellBase getCellById(int id)
        {
            CellBase res;
            return _cells.TryGetValue(id, out res) ? res : null;
        }

        public CellBase getCellById(uint id)
        {
            return (id > int.MaxValue) ? null : getCellById((int)id);
        }

        public void enumCells(Action<CellBase> action)
        {
            _ordered.ForEach(action);
        }

        // An obstacle makes its cell (and the neighbour cell of a two-cell obstacle) impassable.
        public bool addObstacle(DynamicObstacles obstacle)
        {
            CellBase c1 = getCellById(obstacle.cellId);
            if (c1 == null)
            {
                _log.Error("ArenaBoardBase.addObstacle(): unknown cellId={0}", obstacle.cellId);
                return false;
            }
            _blocked.Add(c1.id);
            c1.setPassability(Passability.PASS_FOR_NOBODY);

            if (obstacle.neghborCellId >= 0)
            {
                CellBase c2 = getCellById(obstacle.neghborCellId);
                if (c2 == null)
                {
                    _log.Error("ArenaBoardBase.addObstacle(): unknown neighbor cellId={0}", obstacle.neghborCellId);
                    return false;
                }
                _blocked.Add(c2.id);
                c2.setPassability(Passability.PASS_FOR_NOBODY);
            }

            _obstacles.Add(obstacle);
            return true;
        }

        public bool isObstacle(int cellId)
        {
            return _blocked.Contains(cellId);
        }

        // A stack can stand on a cell that is passable for all, has no obstacle and no living stack.
        public bool isFree(CellBase cb)
        {
            return cb != null && cb.isPassabilityAll && !_blocked.Contains(cb.id) && !cb.isBusy;
        }

        // Two-cell obstacles go to the first action, one-cell obstacles to the second.
        public void enumObstacles(Action<CellBase, CellBase, string> twoCells, Action<CellBase, string> oneCell)
        {
            foreach (DynamicObstacles o in _obstacles)
            {
                CellBase c1 = getCellById(o.cellId);
                CellBase c2 = (o.neghborCellId >= 0) ? getCellById(o.neghborCellId) : null;
                if (c1 == null)
                {
                    continue;
                }
                if (c2 != null)
                {
                    if (twoCells != null)
                    {
                        twoCells(c1, c2, o.obstaclePrefabName);
                    }
                }
                else if (oneCell != null)
                {
                    oneCell(c1, o.obstaclePrefabName);
                }
            }
        }

        // Distance in steps between two cells over the hex grid, ignoring what stands on it.
        public uint getDistance(CellBase from, CellBase to)
        {
            if (from == null || to == null)
            {
                return uint.MaxValue;
            }
            if (from == to)
            {
                return 0;
            }

            Dictionary<int, uint> dist = new Dictionary<int, uint>();
            Queue<CellBase> queue = new Queue<CellBase>();
            dist[from.id] = 0;
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                CellBase c = queue.Dequeue();
                uint d = dist[c.id];
                for (int i = 0; i < (int)Neighbors.MAX_VAL; ++i)
                {
                    CellBase n = c.neighbors[i];
                    if (n == null || dist.ContainsKey(n.id))
                    {
                        continue;
                    }
                    if (n == to)
                    {
                        return d + 1;
                    }
                    dist[n.id] = d + 1;
                    queue.Enqueue(n);
                }
            }
            return uint.MaxValue;
        }

        // Shortest walk from one cell to another over free cells (the target cell must be free too), at most
        // maxDist steps. The path holds the start cell first. Returns null when there is none.
        public List<int> findPath(int fromId, int toId, int maxDist)
        {
            CellBase from = getCellById(fromId);
            CellBase to = getCellById(toId);
            if (from == null || to == null || maxDist <= 0 || !isFree(to))
            {
                return null;
            }

            Dictionary<int, int> parent = new Dictionary<int, int>();
            Dictionary<int, int> dist = new Dictionary<int, int>();
            Queue<CellBase> queue = new Queue<CellBase>();
            parent[from.id] = -1;
            dist[from.id] = 0;
            queue.Enqueue(from);

            while (queue.Count > 0)
            {
                CellBase c = queue.Dequeue();
                int d = dist[c.id];
                if (c == to)
                {
                    break;
                }
                if (d >= maxDist)
                {
                    continue;
                }
                for (int i = 0; i < (int)Neighbors.MAX_VAL; ++i)
                {
                    CellBase n = c.neighbors[i];
                    if (n == null || parent.ContainsKey(n.id) || !isFree(n))
                    {
                        continue;
                    }
                    parent[n.id] = c.id;
                    dist[n.id] = d + 1;
                    queue.Enqueue(n);
                }
            }

            if (!parent.ContainsKey(to.id))
            {
                return null;
            }

            List<int> path = new List<int>();
            for (int id = to.id; id != -1; id = parent[id])
            {
                path.Add(id);
            }
            path.Reverse();
            return path;
        }

        // Direction from a cell to one of its neighbours, MAX_VAL when they are not neighbours.
        public static Neighbors getDirection(CellBase from, CellBase to)
        {
            if (from != null && to != null)
            {
                for (int i = 0; i < (int)Neighbors.MAX_VAL; ++i)
                {
                    if (from.neighborIds[i] == to.id)
                    {
                        return (Neighbors)i;
                    }
                }
            }
            return Neighbors.MAX_VAL;
        }
    }
}
