namespace Battle1
{
    public static class ArenaPawnInfo
    {
        // What the death of the pawns of a side means for the end of the battle.
        public enum BtlEndCond
        {
            None = 0,           // the pawns don't count
            DeadOneOf,          // the side loses when one of its pawns is dead
            DeadAll             // the side loses when all its pawns are dead
        }
    }
}
