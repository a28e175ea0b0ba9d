/*
 * Ability categories; MAX_VAL is 18, one past FakeControlImmune at 17.
 */
namespace RPG
{
    public enum ClassAbility
    {
        Damage,
        /// <summary>
        /// Spell is an alias of Damage with value 0, so Dot stays 1.
        /// </summary>
        Spell = Damage,
        Dot,
        Healing,
        Hot,
        Vampiric,
        Buff,
        Debuff,
        Control,
        Absorb,
        Dispel,
        ControlRemove,
        Hate,
        CounterAttack,
        Defence,
        PassiveAttack,
        PassiveDefence,
        PassivePermanent,
        FakeControlImmune,
        MAX_VAL
    }
}
