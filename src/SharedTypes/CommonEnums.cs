/*
 * Unit class, race and tier enums, each numbered from zero; every trailing MAX_VAL equals its
 * count of real values.
 */
namespace Units
{
	public	enum	UnitClass: int
	{
		Gunner = 0,
		Warrior,
		Defender,
		Mage,
		Support,

		MAX_VAL,
	}

	public	enum	UnitRace: int
	{
		Kingdom = 0,
		Chaos,
		Ancient,
		Animals,

		MAX_VAL,
	}

	public	enum	UnitTir: int
	{
		T1 = 0,
		T2,
		T3,

		MAX_VAL,
	}

}
