/*
 * Defines a time-limited global buff with no per-level values of its own. It is identified by its
 * impact id when the collection stores it. Init registers an empty Modifers type, and the callback
 * only runs the base per-level step.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicensePathfinder : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
    }


    public LicensePathfinder()
    {
    }


    public static LicensePathfinder Instance()
    {
      return new LicensePathfinder();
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
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_PATHFINDER; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
