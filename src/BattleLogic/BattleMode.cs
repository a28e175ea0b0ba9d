namespace Battle1
{
    public enum BattleMode
    {
        Pve       = 0,
        MmPvp     = 1,      // rated pvp found by the match making
        FriendPvp = 2,
        AsyncPvp  = 3
    }
}
