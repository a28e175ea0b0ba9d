/*
 * Defines a time-limited global buff with no per-level values of its own. Its behaviour comes from
 * its impact id and from the time-limited flag. Init registers an empty Modifers type per level,
 * and the callback only runs the base per-level step.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseAutoBattle : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
    }


    public LicenseAutoBattle()
    {
    }


    public static LicenseAutoBattle Instance()
    {
      return new LicenseAutoBattle();
    }


    protected override bool _init(ImpactParamsStrings impactParams)
    {
      _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
      return true;
    }


    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
    {
      base._modifersInitFunc(modifers, strLevel, impactParams);
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_AUTO_BATTLE; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
