/// <summary>
/// How a hex cell of the arena is lit (Cell.highlight): not at all, as a target of the active ability,
/// as a cell the selected unit can move to, or as a cell that an area ability would hit.
/// </summary>
public enum CellHighlightType
{
    None,
    AvailableTarget,
    ForMove,
    ForAOE
}
