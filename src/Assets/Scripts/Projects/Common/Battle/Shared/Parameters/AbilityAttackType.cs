/*
 * Kinds of ability attack; MAX_VAL is 3, the count of kinds before it.
 */
namespace RPG
{
    public enum AbilityAttackType
    {
        Physical,
        Magical,
        Alchemical,
        MAX_VAL
    }
}
