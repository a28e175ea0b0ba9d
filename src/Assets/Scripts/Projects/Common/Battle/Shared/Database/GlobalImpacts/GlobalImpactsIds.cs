/*
 * Identifies global impacts as short values. Zero means none, 1 is a buff, and 2 through 14 and
 * 1000 are licenses. The upper-case block adds alternate names for the same numbers rather than
 * new ids.
 */
namespace Shared.GlobalImpacts
{
    public enum GlobalImpactsIds : short
    {
        None = 0,
        GlobalBuffMobilization = 1,
		GlobalLicenseMegaphone = 2,
		GlobalLicenseArmyInspector = 3,
		GlobalLicenseViewHealthInBattle = 4,
		GlobalLicenseAuraCommander = 5,
		GlobalLicenseTradingStamp = 6,
		GlobalLicenseFriendlyNeighbour = 7,
		GlobalLicensePathfinder = 8,
		GlobalLicenseStrategist = 9,
		GlobalLicenseTutorialBattle = 10,
		GlobalLicenseNullExperience = 11,
		GlobalLicensePremiumAccount = 12,
		GlobalLicenseAutoBattle = 13,
		GlobalLicenseClanAura = 14,

		/// <summary>
		/// Set explicitly to 1000, which leaves 15 to 999 unassigned, so a new id in that gap does
		/// not disturb existing values.
		/// </summary>
		GlobalLicenseTesterWanderer = 1000,

		/// <summary>
		/// Each alias equals its counterpart, so GLOBAL_IMPACT_LICENSE_MEGAFONE and
		/// GlobalLicenseMegaphone both hold 2 and compare equal; GlobalBuffMobilization has no
		/// alias.
		/// </summary>
		GLOBAL_IMPACT_LICENSE_MEGAFONE = GlobalLicenseMegaphone,
		GLOBAL_IMPACT_LICENSE_ARMY_INSPECTOR = GlobalLicenseArmyInspector,
		GLOBAL_IMPACT_LICENSE_VIEW_HEALTH_IN_BATTLE = GlobalLicenseViewHealthInBattle,
		GLOBAL_IMPACT_LICENSE_AURA_COMMANDER = GlobalLicenseAuraCommander,
		GLOBAL_IMPACT_LICENSE_TRADING_STAMP = GlobalLicenseTradingStamp,
		GLOBAL_IMPACT_LICENSE_FRIENDLY_NEIGHBOUR = GlobalLicenseFriendlyNeighbour,
		GLOBAL_IMPACT_LICENSE_PATHFINDER = GlobalLicensePathfinder,
		GLOBAL_IMPACT_LICENSE_STRATEGIST = GlobalLicenseStrategist,
		GLOBAL_IMPACT_LICENSE_TUTORIAL_BATTLE = GlobalLicenseTutorialBattle,
		GLOBAL_IMPACT_LICENSE_NULL_EXPERIENCE = GlobalLicenseNullExperience,
		GLOBAL_IMPACT_LICENSE_PREMIUM_ACCOUNT = GlobalLicensePremiumAccount,
		GLOBAL_IMPACT_LICENSE_AUTO_BATTLE = GlobalLicenseAutoBattle,
		GLOBAL_IMPACT_LICENSE_CLAN_AURA = GlobalLicenseClanAura,
		GLOBAL_IMPACT_LICENSE_TESTER_WANDERER = GlobalLicenseTesterWanderer,
    }
}
