namespace Battle1
{
    // Two bits of a grid cell's property (Battle.Property: data >> 30).
    [System.Flags]
    public enum Passability
    {
        PASS_FOR_NOBODY = 0,
        PASS_FOR_GROUND = 1,
        PASS_FOR_FLY    = 2,
        PASS_FOR_ALL    = PASS_FOR_GROUND | PASS_FOR_FLY
    }
}
