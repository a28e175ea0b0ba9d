using System.Collections.Generic;
using UnityEngine;

using Battle;
using Storage;

/// <summary>
/// Loads the hex grid of the arena that a battle is played on (Resources data/arenas/&lt;grid name&gt;, a storage
/// folder with a subfolder per cell: id, ids of the six neighbours, centre, property; see Battle.CellInfo):
/// the cells and the distance between the centres of neighbour cells (the size of the cell mesh).
/// </summary>
public class ArenaLoader
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArenaLoader));

    /// <summary>The folder of the arenas' grids inside the game data.</summary>
    public const string GRIDS_FOLDER = "arenas/";

    private readonly List<CellInfo> _cells = new List<CellInfo>();
    private readonly Dictionary<int, CellInfo> _cellsById = new Dictionary<int, CellInfo>();

    public string gridName { get; private set; }

    /// <summary>The grid is loaded and has cells.</summary>
    public bool isOk { get; private set; }

    /// <summary>The distance between the centres of neighbour cells.</summary>
    public float distance { get; private set; }

    public List<CellInfo> cellsInfo
    {
        get { return _cells; }
    }

    public ArenaLoader(string theGridName)
    {
        gridName = theGridName;
        if (string.IsNullOrEmpty(theGridName))
        {
            _log.Error("ArenaLoader: no arena grid name");
            return;
        }

        CStorageFolder grid = ResourceLoader.loadData(GRIDS_FOLDER + theGridName);
        if (grid == null)
        {
            _log.Error("ArenaLoader: can't load the arena grid '{0}'", theGridName);
            return;
        }

        for (int i = 0; i < grid.Count; ++i)
        {
            CStorageFolder cellData = grid.GetItem(i) as CStorageFolder;
            if (cellData == null)
            {
                continue;
            }
            CellInfo cell = new CellInfo(cellData);
            if (_cellsById.ContainsKey(cell.cellId))
            {
                _log.Error("ArenaLoader: the grid '{0}' has the cell {1} twice", theGridName, cell.cellId);
                continue;
            }
            _cells.Add(cell);
            _cellsById.Add(cell.cellId, cell);
        }

        distance = _calcDistance();
        isOk = _cells.Count > 0 && distance > 0.0f;
        if (!isOk)
        {
            _log.Error("ArenaLoader: the grid '{0}' has no cells with neighbours ({1} cells)", theGridName, _cells.Count);
        }
    }

    public CellInfo getCellInfo(int theCellId)
    {
        CellInfo cell;
        return _cellsById.TryGetValue(theCellId, out cell) ? cell : null;
    }

    /// <summary>The shortest distance between the centres of a cell and its neighbour over the grid.</summary>
    private float _calcDistance()
    {
        float best = float.MaxValue;
        foreach (CellInfo cell in _cells)
        {
            foreach (int neighborId in cell.neighborIds)
            {
                CellInfo neighbor = getCellInfo(neighborId);
                if (neighbor == null)
                {
                    continue;
                }
                Vector3 a = new Vector3(cell.pos.x, cell.pos.y, cell.pos.z);
                Vector3 b = new Vector3(neighbor.pos.x, neighbor.pos.y, neighbor.pos.z);
                float d = Vector3.Distance(a, b);
                if (d > 0.0f && d < best)
                {
                    best = d;
                }
            }
        }
        return best == float.MaxValue ? 0.0f : best;
    }
}
