/*
 * Passive ability kinds; MAX_VAL is 3, counting Attack, Defence and Permanent.
 */
namespace RPG
{
    public enum PassiveAbilityType
    {
        Attack,
        Defence,
        Permanent,
        MAX_VAL
    }
}
