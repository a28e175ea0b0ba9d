namespace Battle1
{
    // The aggressor stands on the left side of the arena and the defender on the right one; pawns are neutral.
    public enum SideType
    {
        LEFT      = 0,
        AGGRESSOR = LEFT,
        RIGHT     = 1,
        DEFENDER  = RIGHT,
        NEUTRAL   = 2,
        MAX_VAL   = 3
    }
}
