namespace Shared.GlobalImpacts
{
    public enum GlobalImpactsIds : short
    {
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

		GlobalLicenseTesterWanderer = 1000
    }
}
