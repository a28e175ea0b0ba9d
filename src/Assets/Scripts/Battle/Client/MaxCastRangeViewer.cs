using System.Collections.Generic;

using Battle1;
using RPG;

/// <summary>
/// Outlines on the arena how far the selected unit reaches with an ability (Arena.maxCastRangeViewer), e.g. while
/// the mouse is over an ability button: the edges of the cells within reach that face a cell out of reach (or the
/// edge of the arena) are lit (Cell.highlightForMaxRange), and each cell keeps its distance (Cell.distForMaxRange).
/// A melee ability reaches the cells next to those the unit can walk to; any other reaches maxRange cells.
/// </summary>
public class MaxCastRangeViewer
{
    private readonly Arena _arena;
    private readonly List<Cell> _lit = new List<Cell>();

    public MaxCastRangeViewer(Arena theArena)
    {
        _arena = theArena;
    }

    /// <summary>Shows the reach of theAbility from the selected unit's cell.</summary>
    public void show(AbilityBase theAbility)
    {
        hide();
        Cell from = _arena.selectedUnit != null ? _arena.selectedUnit.cell : null;
        if (theAbility == null || from == null)
        {
            return;
        }
        uint range = theAbility.movedAttack ? _arena.selectedUnit.maxDist + 1 : theAbility.maxRange;
        show(from, range);
    }

    /// <summary>Shows the cells within theRange cells of theFrom.</summary>
    public void show(Cell theFrom, uint theRange)
    {
        hide();
        if (theFrom == null || _arena.bl == null || theRange == 0)
        {
            return;
        }

        Dictionary<int, uint> dist = new Dictionary<int, uint>();
        _arena.bl.arenaBoardBase.enumCells(delegate(CellBase cb)
        {
            if (cb.cellClient != null)
            {
                uint d = _arena.arenaHelper.getDistanceBetweenCells(theFrom, cb.cellClient);
                cb.cellClient.distForMaxRange = d;
                dist[cb.id] = d;
            }
        });

        _arena.bl.arenaBoardBase.enumCells(delegate(CellBase cb)
        {
            uint d;
            if (cb.cellClient == null || !dist.TryGetValue(cb.id, out d) || d > theRange)
            {
                return;
            }
            HighlightForMaxRange edges = HighlightForMaxRange.None;
            for (int i = 0; i < (int)Neighbors.MAX_VAL; ++i)
            {
                CellBase n = cb.neighbors[i];
                uint nd;
                if (n == null || !dist.TryGetValue(n.id, out nd) || nd > theRange)
                {
                    edges |= (HighlightForMaxRange)(1 << i);
                }
            }
            if (edges != HighlightForMaxRange.None)
            {
                cb.cellClient.highlightForMaxRange = edges;
                _lit.Add(cb.cellClient);
            }
        });
    }

    /// <summary>Removes the outline.</summary>
    public void hide()
    {
        foreach (Cell cell in _lit)
        {
            if (cell != null)
            {
                cell.highlightForMaxRange = HighlightForMaxRange.None;
            }
        }
        _lit.Clear();
        if (_arena.bl != null)
        {
            _arena.bl.arenaBoardBase.enumCells(delegate(CellBase cb)
            {
                if (cb.cellClient != null)
                {
                    cb.cellClient.distForMaxRange = uint.MaxValue;
                }
            });
        }
    }
}
