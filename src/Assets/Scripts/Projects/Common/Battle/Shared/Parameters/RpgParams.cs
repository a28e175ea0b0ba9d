/*
 * Unit parameters numbered from Attack at 0; MAX_VAL is 13, one past LeadershipCost.
 */
namespace RPG
{
	public enum RpgParams
	{
		Attack,
		Defence,
		CriticalChance,
		HealSize,
		DamageSize,
		MaxHealth,
		Initiative,
		MissChance,
		PhysicResist,
		MagicResist,
		AlchmicResist,
		DistMove,
		LeadershipCost,
		MAX_VAL
	}
}
