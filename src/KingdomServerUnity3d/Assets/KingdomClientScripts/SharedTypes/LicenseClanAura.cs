/*
 * Defines a time-limited global buff whose only per-level value is a relative leadership modifier.
 * The value is read per level at init and returned by getLeadershipRelModifer for the level
 * encoded in the low 16 bits of a uid.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseClanAura : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
      public double leadershipRelModifier;
    }


    public LicenseClanAura()
    {
    }


    public static LicenseClanAura Instance()
    {
      return new LicenseClanAura();
    }


    protected override bool _init(ImpactParamsStrings impactParams)
    {
      _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
      return true;
    }


    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
    {
      base._modifersInitFunc(modifers, strLevel, impactParams);
      var tempModifers = modifers;
      // The key looked up is spelled leadershipRelModifer, without the i, so level data must use
      // that exact spelling. A missing or empty value leaves the field at 0 and calls the error
      // helper.
      if (!impactParams.getImpactParamAsDouble(strLevel, "leadershipRelModifer", out tempModifers.leadershipRelModifier))
        _errorCantReadModifer("leadershipRelModifer");
    }


    // Методы-оверрайды для базового класса

    public override double getLeadershipRelModifer(uint uid)
    {
      // Masks off the impact id, so uid 0x00050003 selects the level-3 modifiers.
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.leadershipRelModifier;
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_CLAN_AURA; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
