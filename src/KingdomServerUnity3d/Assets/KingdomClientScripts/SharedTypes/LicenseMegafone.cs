/*
 * Defines a time-limited global buff with no per-level values of its own, known to the collection
 * only through its impact id. Init passes its empty Modifers type and a callback that only
 * forwards to the base per-level step.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseMegafone : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
    }


    public LicenseMegafone()
    {
    }


    public static LicenseMegafone Instance()
    {
      return new LicenseMegafone();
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
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_MEGAFONE; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
