/*
 * Defines a time-limited global buff whose only per-level value is a relative experience modifier.
 * At init, each level's experienceRelModifier is read from the level parameters into a Modifers
 * object. The battle-bonus getter then selects that object by the level half of a uid.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseAuraCommander : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
      public double experienceRelModifier;
    }


    public LicenseAuraCommander()
    {
    }


    public static LicenseAuraCommander Instance()
    {
      return new LicenseAuraCommander();
    }


    public override double getExpBattleBonusRelModifer(uint uid)
    {
      // The low 16 bits of the uid hold the level, so uid 0x00030002 gives level 2 and the impact
      // id in the high bits is ignored here.
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.experienceRelModifier;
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
      // If the value is missing or empty, the field stays 0, because the reader zeroes its output,
      // and the error helper is called with the key name.
      if (!impactParams.getImpactParamAsDouble(strLevel, "experienceRelModifier", out tempModifers.experienceRelModifier))
        _errorCantReadModifer("experienceRelModifier");
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_AURA_COMMANDER; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
