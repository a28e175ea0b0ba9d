/*
 * Keeps at most one path at a time. createPath clears the previous path, asks the battle board for
 * a route, and on success stores the cell ids. It then marks each client cell with a link to the
 * cell before it and places a prefab instance on every cell's position. removePath undoes both the
 * cell marks and the spawned objects, so every new path starts from an unmarked board.
 */
using System.Collections.Generic;
using UnityEngine;
using Battle1;
using Common.Logger;

namespace Battle
{
    // The path the selected stack would walk to the cell under the mouse: found on the battle board, marked on
    // the cells (Cell.pfMark, pfParentCell) and shown with the path prefab until removed.
    public class PathFinding
    {
        private static readonly Logger _log = Logger.get(typeof(PathFinding));

        private readonly Arena _arena;
        private List<int> _currPath;
        private readonly List<GameObject> _marks = new List<GameObject>();

        public PathFinding(Arena arena)
        {
            _arena = arena;
        }

        // The current path (start cell first), or null when there is none.
        public List<int> getCurrPath()
        {
            return _currPath;
        }

        /// <summary>
        /// Returns false, with the old path already removed, when there is no battle logic, when
        /// findPath gives no route, or when the route has fewer than two cells; a one-cell result,
        /// the start alone, counts as no path.
        /// </summary>
        public bool createPath(int from, int to, int maxDist)
        {
            removePath();
            if (_arena.bl == null)
            {
                return false;
            }

            List<int> path = _arena.bl.arenaBoardBase.findPath(from, to, maxDist);
            if (path == null || path.Count < 2)
            {
                return false;
            }

            _currPath = path;
            _showPath();
            return true;
        }

        public void removePath()
        {
            // Cell marks are reset only while the battle logic exists, but the prefab instances
            // below are destroyed either way, and _currPath is cleared in both cases.
            if (_currPath != null && _arena.bl != null)
            {
                foreach (int id in _currPath)
                {
                    CellBase cb = _arena.bl.arenaBoardBase.getCellById(id);
                    if (cb != null && cb.cellClient != null)
                    {
                        cb.cellClient.pfReset();
                    }
                }
            }
            _currPath = null;

            foreach (GameObject go in _marks)
            {
                if (go != null)
                {
                    Object.Destroy(go);
                }
            }
            _marks.Clear();
        }

        private void _showPath()
        {
            // prev is the last client cell seen, so each cell's pfParentCell points back toward
            // the start and the first cell gets null. A cell without a client object is left out
            // of this chain but still gets a prefab mark.
            Cell prev = null;
            foreach (int id in _currPath)
            {
                CellBase cb = _arena.bl.arenaBoardBase.getCellById(id);
                if (cb == null)
                {
                    _log.Error("PathFinding._showPath(): unknown cellId={0}", id);
                    continue;
                }
                Cell c = cb.cellClient;
                if (c != null)
                {
                    c.pfMark = true;
                    c.pfParentCell = prev;
                    prev = c;
                }
                if (_arena.cellPathPrefab != null)
                {
                    GameObject mark = Object.Instantiate(_arena.cellPathPrefab, cb.clientPos, Quaternion.identity) as GameObject;
                    if (mark != null)
                    {
                        _marks.Add(mark);
                    }
                }
            }
        }
    }
}
