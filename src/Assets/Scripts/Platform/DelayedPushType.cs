/// <summary>The kinds of local push notification that the game schedules on mobile devices.</summary>
public enum DelayedPushType
{
    DPT_PATROL
}
