/*
 * Who an ability may target; MAX_VAL is 4, the number of choices above it.
 */
namespace RPG
{
    public enum AvailableTarget
    {
        Enemy,
        Ally,
        All,
        SelfOnly,
        MAX_VAL
    }
}
