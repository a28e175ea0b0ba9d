/*
 * Ability values that an upgrade can change. General values come first, then groups by prefix:
 * Dmg_, Buf_, Debuf_, Control_, Heal_, Hot_, Dot_ and Vampire_.
 */
namespace RPG
{
	public enum UpgradedParams
	{
		Cooldown,		
		MaxRange,
		MinRange,

		HateMod,
		RadiusArea,
		
		Dmg_MaxWithoutPenalty,
		Dmg_DamageMin,
		Dmg_DamageMax,
		
		Buf_Duration,
		Buf_Attack,
		Buf_Defence,
		Buf_Crit,
		Buf_ResistPhysic,
		Buf_ResistMagic,
		Buf_ResistAlchemic,
		
		Debuf_Duration,
		Debuf_Attack,
		Debuf_Defence,
		Debuf_Crit,
		Debuf_ResistPhysic,
		Debuf_ResistMagic,
		Debuf_ResistAlchemic,

		Control_DistanceMove,
		Control_Duration,

		Heal_Heal,

		Hot_Heal,
		Hot_HealAdd,

		Dot_DmgMin,
		Dot_DmgMax,
		Dot_DmgAdd,

		Vampire_Value,
		Vampire_ValueAdd,
		Vampire_ConvertCoeff,

		ShotCount,

		/// <summary>
		/// Equals 34, one past ShotCount at 33; values are implicit, so inserting a member mid-list
		/// shifts every later number.
		/// </summary>
		MAX_VAL
	}
}
