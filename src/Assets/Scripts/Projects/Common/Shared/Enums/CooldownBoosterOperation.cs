/*
 * Operations a cooldown booster can force; MAX is 5, one past the last valid code 4.
 */
namespace SharedTypes
{
	public enum CooldownBoosterOperation
	{
		Unknown                 = -1,

		ForceUpgradeCastle      = 0,
		ForceBuildStructure     = 1,
		ForceUpgradeStructure   = 2,
		ForceCompleteProduction = 3,
		ForceUnlockStructure    = 4,

		MAX                     = 5
	}
}
