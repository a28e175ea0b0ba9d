/*
 * Defines a time-limited global buff whose only per-level value is a relative money modifier for
 * battle bonus. The value is read per level at init, and the getter returns it for the level held
 * in the low 16 bits of a uid.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseTradingStamp : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
      public double moneyRelModifier;
    }


    public LicenseTradingStamp()
    {
    }


    public static LicenseTradingStamp Instance()
    {
      return new LicenseTradingStamp();
    }


    public override double getMoneyBattleBonusRelModifer(uint uid)
    {
      // For uid 0x00070001 this takes level 1; the high half that names the impact is ignored.
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.moneyRelModifier;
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
      // A missing or empty value keeps moneyRelModifier at 0 and reports the key through the error
      // helper.
      if (!impactParams.getImpactParamAsDouble(strLevel, "moneyRelModifier", out tempModifers.moneyRelModifier))
        _errorCantReadModifer("moneyRelModifier");
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_TRADING_STAMP; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
