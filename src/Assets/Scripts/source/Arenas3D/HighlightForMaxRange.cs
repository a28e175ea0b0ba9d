using System;

/// <summary>
/// The edges of a hex cell drawn as the border of the largest cast (or move) range (Cell.highlightForMaxRange):
/// one bit for the edge towards each neighbour direction (bit = 1 &lt;&lt; (int)Neighbors), so that the edges
/// of the cells inside the range that face a cell outside it outline the whole range.
/// Cell.Update draws each bit with its own segment material of Arena.cellSegmentsMat.
/// </summary>
[Flags]
public enum HighlightForMaxRange
{
    None       = 0,
    RightUp    = 1,
    Right      = 2,
    RightDown  = 4,
    LeftDown   = 8,
    Left       = 16,
    LeftUp     = 32,
    All        = RightUp | Right | RightDown | LeftDown | Left | LeftUp
}
