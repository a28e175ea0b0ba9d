using Units;

namespace HelperData
{
    // Image ids of the marks on a stack's bar: its class (by tier) and its upgrade level.
    public static class UnitDataHelper
    {
        public const string ClassImagesPath = "textures/interface/unit_class/";
        public const string UpgradeImagesPath = "textures/interface/upgrade_creatures/";

        public static string getClassImageId(UnitClass unitClass, UnitTir tier)
        {
            if (unitClass >= UnitClass.MAX_VAL || tier >= UnitTir.MAX_VAL)
            {
                return null;
            }
            return string.Format("{0}{1}_t{2}", ClassImagesPath, unitClass.ToString().ToLowerInvariant(), (int)tier + 1);
        }

        // No mark for a creature that was never upgraded.
        public static string getUpgradeImageId(uint upgradeLevel)
        {
            return (upgradeLevel == 0) ? null : string.Format("{0}level_{1}", UpgradeImagesPath, upgradeLevel);
        }
    }
}
