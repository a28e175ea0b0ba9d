/*
 * Holds the experience level limits, 1 to 40, and two constants for a special calculation.
 */
namespace Experience
{
	public struct Consts
	{
		public const int 	MaxLevel				= 40;
		public const int 	MinLevel				= 1;
		public const int 	MaxLvlSpecialCalc		= 9;
		public const double LvlSpecialCalcCoeff 	= 0.1;
	}
}  // namespace Experience
