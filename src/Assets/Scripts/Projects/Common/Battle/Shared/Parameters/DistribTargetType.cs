/*
 * Shapes for spreading an ability over targets; MAX_VAL is 5, the shape count.
 */
namespace RPG
{
	public enum DistribTargetType
	{
		Point,
		FixedRarius,
		DynamicRadius,
		Conical,
		Chain,
        MAX_VAL
	}
}
