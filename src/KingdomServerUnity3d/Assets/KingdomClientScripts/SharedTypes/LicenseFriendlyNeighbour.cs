/*
 * Defines a global buff that is not time-limited and is hidden from the buffs bar. It has no
 * per-level values of its own. Init registers an empty Modifers type, and its per-level callback
 * adds nothing to the base step; the local alias in that callback is never read.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseFriendlyNeighbour : GlobalBuffBase
  {
    public override bool showInBuffsBar
    {
      get { return false; }
    }


    public class Modifers : ModifersBase
    {
    }


    public LicenseFriendlyNeighbour()
    {
    }


    public static LicenseFriendlyNeighbour Instance()
    {
      return new LicenseFriendlyNeighbour();
    }


    protected override bool _init(ImpactParamsStrings impactParams)
    {
      _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
      return true;
    }


    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
    {
      base._modifersInitFunc(modifers, strLevel, impactParams);
      Modifers tempModifers = modifers;
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_FRIENDLY_NEIGHBOUR; }
    }

    public override bool isTimeLimited
    {
      get { return false; }
    }
  }
}
