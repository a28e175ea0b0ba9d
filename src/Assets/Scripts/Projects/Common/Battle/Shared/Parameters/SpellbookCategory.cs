/*
 * Order, Distortion and Chaos take 0 to 2, then All 3, FreqUsed 4, Hide 5.
 */
namespace RPG
{
	public enum SpellbookCategory
	{
		Order = 0,
		Distortion,
		Chaos,
		All,
		FreqUsed,
		Hide,
	}
}
