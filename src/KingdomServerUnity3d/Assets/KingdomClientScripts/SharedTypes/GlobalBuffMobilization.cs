/*
 * A time-limited global buff that raises the hero's leadership, both relatively and absolutely, by
 * buff level. _init loads the modifiers for each level from the impact parameters through
 * _modifersInitFunc. It succeeds only if at least one level was read. Both getters take the level
 * from the uid and return 0 when that level has no modifiers.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  /// <summary>
  /// Бафф "Мобилизация" (HeroDescription.global_buffs): на время прибавляет герою лидерство,
  /// относительно (leadershipRelModifer) и абсолютно (leadershipAbsModifer).
  /// </summary>
  public class GlobalBuffMobilization : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
      public double leadershipRelModifier;
      public double leadershipAbsModifier;
    }


    public GlobalBuffMobilization()
    {
    }


    public static GlobalBuffMobilization Instance()
    {
      return new GlobalBuffMobilization();
    }


    public override double getLeadershipRelModifer(uint uid)
    {
      // Only the low 16 bits of the uid give the level: for example, 0x00030002 becomes level 2.
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod != null ? mod.leadershipRelModifier : 0.0;
    }


    public override double getLeadershipAbsModifer(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod != null ? mod.leadershipAbsModifier : 0.0;
    }


    protected override bool _init(ImpactParamsStrings impactParams)
    {
      _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
      // An empty level table makes initialisation fail.
      return _modifersByLevel.Count > 0;
    }


    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
    {
      // The base class fills the common fields before the two leadership values are read.
      base._modifersInitFunc(modifers, strLevel, impactParams);

      // The parameter keys are spelled "Modifer". A missing or unreadable value is reported
      // through _errorCantReadModifer, and reading goes on.
      if (!impactParams.getImpactParamAsDouble(strLevel, "leadershipRelModifer", out modifers.leadershipRelModifier))
        _errorCantReadModifer("leadershipRelModifer");

      if (!impactParams.getImpactParamAsDouble(strLevel, "leadershipAbsModifer", out modifers.leadershipAbsModifier))
        _errorCantReadModifer("leadershipAbsModifer");
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GlobalBuffMobilization; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }
  }
}
