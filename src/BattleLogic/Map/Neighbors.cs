namespace Battle1
{
    // Directions from a hex cell to its six neighbours, clockwise from the upper right one
    // (the order of the "ids" item of a grid cell, see Battle.CellInfo).
    public enum Neighbors
    {
        RIGHT_UP = 0,
        RIGHT,
        RIGHT_DOWN,
        LEFT_DOWN,
        LEFT,
        LEFT_UP,
        MAX_VAL
    }
}
