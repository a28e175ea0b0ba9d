/*
 * Defines a time-limited global buff, hidden from the buffs bar, that carries eight per-level
 * numeric modifiers covering leadership, war points, money, rare-creature loot chance, loot
 * generation count, maximum morale and morale restore time, and experience. At init the per-level
 * callback reads all eight values from the level parameters. Each getter masks a uid down to its
 * level, fetches that level's Modifers, and returns one field. Four of the keys are kept as
 * constants so that reading a value and reporting its failure use the same string.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicensePremiumAccount : GlobalBuffBase
  {
    public class Modifers : ModifersBase
    {
      /// <summary>
      /// These parameter key strings are shared between the lookup and the error report, so
      /// renaming one keeps both in step.
      /// </summary>
      public static class Consts
      {
        public const string RARE_CREATURES_LOOT_CHANCE_REL_MODIFIER = "rareCreaturesLootChanceRelModifier";
        public const string COUNT_OF_CREATURES_LOOT_GENERATION = "countOfCreaturesLootGeneration";
        public const string MAX_MORAL_ABS_MODIFIER = "maxMoralAbsModifier";
        public const string RESTORE_MORAL_TIME_MODIFIER = "restoreMoralTimeModifier";
      }


      public double leadershipRelModifier;
      public double warPointsRelModifier;
      public double moneyRelModifier;
      public double rareCreaturesLootChanceRelModifier;
      public double countOfCreaturesLootGeneration;
      public double maxMoralAbsModifier;
      public double restoreMoralTimeModifier;
      public double experienceRelModifier;
    }


    public LicensePremiumAccount()
    {
    }


    public static LicensePremiumAccount Instance()
    {
      return new LicensePremiumAccount();
    }


    // Методы-оверрайды для базового класса

    public override double getLeadershipRelModifer(uint uid)
    {
      // Only the low 16 bits (the level) are passed on. The as cast yields null if the stored
      // object is not this Modifers type, and the field read would then throw.
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.leadershipRelModifier;
    }


    public override double getMoneyBattleBonusRelModifer(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.moneyRelModifier;
    }


    public override double getWarPointsBattleBonusRelModifer(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.warPointsRelModifier;
    }


    /// <summary>
    /// Not an override, so callers must hold a LicensePremiumAccount reference to use it. It reads
    /// the rare-creature loot chance modifier for the level in the uid.
    /// </summary>
    public double getRareCreaturesLootCnahceRelModifier(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.rareCreaturesLootChanceRelModifier;
    }


    public uint getCountOfCreaturesLootGeneration(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      // The value is stored as a double and truncated to uint here, so a configured 2.7 yields 2.
      return (uint) mod.countOfCreaturesLootGeneration;
    }


    public override double getMaxMoralAbsModifier(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.maxMoralAbsModifier;
    }


    public override double getRestoreMoralTimeModifier(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.restoreMoralTimeModifier;
    }


    public override double getExpBattleBonusRelModifer(uint uid)
    {
      var uLevel = uid & 0xffff;
      var mod = _getModifierByUid(uLevel) as Modifers;
      return mod.experienceRelModifier;
    }


    protected override bool _init(ImpactParamsStrings impactParams)
    {
      // Returns true whatever the helper produced; per-level read problems surface only through
      // _errorCantReadModifer.
      _initLevelModifers<Modifers>(impactParams, out _modifersByLevel, _modifersInitFunc);
      return true;
    }


    protected void _modifersInitFunc(Modifers modifers, string strLevel, ImpactParamsStrings impactParams)
    {
      // The base per-level step runs first, before the eight license-specific values are read into
      // the same object.
      base._modifersInitFunc(modifers, strLevel, impactParams);

      {
        var tempModifers = modifers;

        // The leadership key is spelled leadershipRelModifer, unlike the field name. Each failed
        // read leaves its field at 0 and reports the key, and later reads still proceed.
        if (!impactParams.getImpactParamAsDouble(strLevel, "leadershipRelModifer", out tempModifers.leadershipRelModifier))
          _errorCantReadModifer("leadershipRelModifer");

        if (!impactParams.getImpactParamAsDouble(strLevel, "warPointsRelModifier", out tempModifers.warPointsRelModifier))
          _errorCantReadModifer("warPointsRelModifier");

        if (!impactParams.getImpactParamAsDouble(strLevel, "moneyRelModifier", out tempModifers.moneyRelModifier))
          _errorCantReadModifer("moneyRelModifier");

        if (!impactParams.getImpactParamAsDouble(strLevel, Modifers.Consts.RARE_CREATURES_LOOT_CHANCE_REL_MODIFIER, out tempModifers.rareCreaturesLootChanceRelModifier))
          _errorCantReadModifer(Modifers.Consts.RARE_CREATURES_LOOT_CHANCE_REL_MODIFIER);

        if (!impactParams.getImpactParamAsDouble(strLevel, Modifers.Consts.COUNT_OF_CREATURES_LOOT_GENERATION, out tempModifers.countOfCreaturesLootGeneration))
          _errorCantReadModifer(Modifers.Consts.COUNT_OF_CREATURES_LOOT_GENERATION);

        if (!impactParams.getImpactParamAsDouble(strLevel, Modifers.Consts.MAX_MORAL_ABS_MODIFIER, out tempModifers.maxMoralAbsModifier))
          _errorCantReadModifer(Modifers.Consts.MAX_MORAL_ABS_MODIFIER);

        if (!impactParams.getImpactParamAsDouble(strLevel, Modifers.Consts.RESTORE_MORAL_TIME_MODIFIER, out tempModifers.restoreMoralTimeModifier))
          _errorCantReadModifer(Modifers.Consts.RESTORE_MORAL_TIME_MODIFIER);

        // Experience is read under the same key that the aura commander license uses.
        if (!impactParams.getImpactParamAsDouble(strLevel, "experienceRelModifier", out tempModifers.experienceRelModifier))
          _errorCantReadModifer("experienceRelModifier");
      }
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_PREMIUM_ACCOUNT; }
    }

    public override bool isTimeLimited
    {
      get { return true; }
    }

    public override bool showInBuffsBar
    {
      get { return false; }
    }
  }
}
