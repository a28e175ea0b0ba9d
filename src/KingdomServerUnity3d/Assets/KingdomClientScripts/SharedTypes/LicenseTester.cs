/*
 * Abstract base for tester licenses: not time-limited, hidden from the buffs bar, and with no
 * per-level values. Subclasses need only supply globalImpactId and a way to create an instance.
 * Init and the per-level callback here are shared by every subclass.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public abstract class LicenseTester : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
    }


    protected LicenseTester()
    {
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
