/*
 * Defines a time-limited global buff that has no per-level values of its own. It reports only its
 * impact id, which the collection uses as the key when it stores and later finds the buff. At init
 * it hands the base helper its empty Modifers type and a per-level callback that does nothing
 * beyond the base callback.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseArmyInspector : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
    }


    public LicenseArmyInspector()
    {
    }


    public static LicenseArmyInspector Instance()
    {
      return new LicenseArmyInspector();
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
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_ARMY_INSPECTOR; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
