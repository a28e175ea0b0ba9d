using System;
using UnityEngine;

using Battle;

namespace Battle1
{
    /// <summary>
    /// A hex cell of the battle map (BattleLogic.arenaBoardBase): its id, its six neighbours (indexed by Neighbors),
    /// its centre in the scene, its passability and obstacle property, the stack standing on it,
    /// and the scene object (Cell) that shows it on the client.
    /// </summary>
    public class CellBase
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CellBase));

        public const int NEIGHBOR_COUNT = (int)Neighbors.MAX_VAL;

        public readonly int id;

        /// <summary>Ids of the neighbours by direction (Neighbors); -1 where the cell is on the edge of the map.</summary>
        public readonly int[] neighborIds = new int[NEIGHBOR_COUNT];

        /// <summary>The neighbours by direction (Neighbors); null where there is none (see linkNeighbors).</summary>
        public readonly CellBase[] neighbors = new CellBase[NEIGHBOR_COUNT];

        /// <summary>The centre of the cell in the arena scene.</summary>
        public readonly Vector3 clientPos;

        /// <summary>Passability and obstacle data of the grid.</summary>
        public readonly Property property;

        private uint _stackId;

        /// <summary>The id of the stack standing on the cell, 0 when it is free (the scene's cell shows the same).</summary>
        public uint stackId
        {
            get { return _stackId; }
            set
            {
                _stackId = value;
                if (cellClient != null)
                {
                    cellClient.stackId = value;
                }
            }
        }

        /// <summary>The scene object of the cell (set by Arena when it creates the visual cells).</summary>
        public Cell cellClient { get; private set; }

        public CellBase(CellInfo info)
        {
            id = info.cellId;
            Array.Copy(info.neighborIds, neighborIds, NEIGHBOR_COUNT);
            clientPos = new Vector3(info.pos.x, info.pos.y, info.pos.z);
            property = info.property;
        }

        public bool isBusy
        {
            get { return stackId != 0; }
        }

        public Passability passability
        {
            get { return property != null ? property.passability : Passability.PASS_FOR_ALL; }
        }

        /// <summary>Both walkers and flyers can enter the cell.</summary>
        public bool isPassabilityAll
        {
            get { return passability == Passability.PASS_FOR_ALL; }
        }

        private Neighbors _dirToNeighbor = Neighbors.MAX_VAL;
        private bool _dirToNeighborSet;

        /// <summary>
        /// The direction to the neighbour that an obstacle on this cell also covers (and that the obstacle's model
        /// faces): the one the battle sets for a placed obstacle, else the grid's (MAX_VAL if none).
        /// </summary>
        public Neighbors dirToNeighbor
        {
            get
            {
                if (_dirToNeighborSet)
                {
                    return _dirToNeighbor;
                }
                return property != null ? property.dirToObstacleNeighbor : Neighbors.MAX_VAL;
            }
            set
            {
                _dirToNeighbor = value;
                _dirToNeighborSet = true;
            }
        }

        public void setPassability(Passability value)
        {
            if (property != null)
            {
                property.setPassability(value);
            }
        }

        /// <summary>Fills neighbors from neighborIds through theGetCell (the board's lookup by id).</summary>
        public void linkNeighbors(Func<int, CellBase> theGetCell)
        {
            for (int i = 0; i < NEIGHBOR_COUNT; ++i)
            {
                neighbors[i] = (neighborIds[i] >= 0) ? theGetCell(neighborIds[i]) : null;
            }
        }

        public void setCellClient(Cell cell)
        {
            cellClient = cell;
            stackId = _stackId;
        }

        public bool isNeighbor(int cellId)
        {
            for (int i = 0; i < NEIGHBOR_COUNT; ++i)
            {
                if (neighborIds[i] >= 0 && neighborIds[i] == cellId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The direction from this cell to its neighbour cellId; false (dir MAX_VAL) when it is no neighbour.</summary>
        public bool getDirectionToNeighbor(int cellId, out Neighbors dir, bool logError)
        {
            for (int i = 0; i < NEIGHBOR_COUNT; ++i)
            {
                if (neighborIds[i] >= 0 && neighborIds[i] == cellId)
                {
                    dir = (Neighbors)i;
                    return true;
                }
            }
            dir = Neighbors.MAX_VAL;
            if (logError)
            {
                _log.Error("CellBase.getDirectionToNeighbor(): cell {0} is not a neighbour of cell {1}", cellId, id);
            }
            return false;
        }

        public override string ToString()
        {
            return "cell " + id;
        }
    }
}
