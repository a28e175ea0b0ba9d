/*
 * Defines a global buff that is neither time-limited nor shown in the buffs bar, with no per-level
 * values of its own. Init uses the base helper with an empty Modifers type and a callback that
 * only runs the base per-level step.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseTutorialBattle : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
    }


    public LicenseTutorialBattle()
    {
    }


    public static LicenseTutorialBattle Instance()
    {
      return new LicenseTutorialBattle();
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
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_TUTORIAL_BATTLE; }
    }

    public override bool isTimeLimited
    {
      get { return false; }
    }

    public override bool showInBuffsBar
    {
      get { return false; }
    }
  }
}
