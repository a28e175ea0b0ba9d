/*
 * Holds interface rules and texts shared by many screens. Army strength is the ratio of two army
 * weights, mapped onto ArmyPower bands whose enum names build text ids. Text trimming first cuts
 * by character count, then by measured font width. The context-parameter methods share one
 * protocol: they do nothing when theResult is already true. They set theValue and theResult only
 * for names they know, and otherwise leave both untouched for the next resolver.
 * GetGlobalImpactContextParam passes names it does not know on to the item tooltip parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DataStructs;
using Gui;
using Logic;
using RPG;
using SharedTypes;
using Shared.GlobalImpacts;
using ZENRAVIAClient.UnityClient;
using ZENRAVIA.Server.Times;
using GlobalImpactDescription = SharedTypes.GlobalImpacts.GlobalImpactDescription;

namespace Common
{
  /// <summary>
  /// Общие правила и тексты интерфейса: сила армий, обрезка имён, деньги, ошибки начала боя, время до PvP и
  /// параметры контекста подсказок (%unit_*%, %ability_*%, %impact_*%).
  /// </summary>
  public static class Helper
  {
    /// <summary>Итог воскрешения существ за деньги (RAILocation.resurrectCreaturesFitCurrentLeadership).</summary>
    public enum ResurrectStatus
    {
      /// <summary>
      /// The values equal the protocol's result codes, so such a code can be cast straight to this
      /// enum.
      /// </summary>
      Ok = Protocol.ResurrectCreaturesFitCurrentLeadership.RES_OK,
      InsufficientFunds = Protocol.ResurrectCreaturesFitCurrentLeadership.RES_INSUFFICIENT_FUNDS,
      UnspecifiedError = Protocol.ResurrectCreaturesFitCurrentLeadership.RES_UNSPECIFIED_ERROR,
    }

    /// <summary>
    /// Сила чужой армии относительно своей (отношение весов армий); BaseCoefficients.powerRune_minArmyPower
    /// сравнивается с числом.
    /// </summary>
    public enum ArmyPower
    {
      /// <summary>
      /// Each member's number is also its index in _powerBounds: member n is chosen when the ratio
      /// falls below bound n. Invincible has no bound and catches the rest.
      /// </summary>
      VeryWeak = 0,      // меньше 0.5 своей
      Weak,              // меньше 0.75
      SlightlyWeaker,    // меньше 0.9
      Equal,             // до 1.1
      SlightlyStronger,  // меньше 1.25
      Stronger,          // меньше 1.5
      Strong,            // меньше 2
      VeryStrong,        // меньше 3
      Invincible,        // 3 и больше
    }

    /// <summary>
    /// One ascending bound per ArmyPower member except Invincible; the order must match the enum or
    /// the bands shift.
    /// </summary>
    private static readonly double[] _powerBounds = { 0.5, 0.75, 0.9, 1.1, 1.25, 1.5, 2.0, 3.0 };

    public const string ELLIPSIS = "...";

    #region armies

    /// <summary>Вес армии: суммарное лидерство её отрядов.</summary>
    public static ulong getArmyWeight(ArmyDescription army)
    {
      // A null army weighs 0, which getArmyRelativePower treats as a special case.
      if (army == null || army.stacks == null)
      {
        return 0;
      }
      return ArmyDescription.getArmyMonsterLeadership(army.stacks);
    }

    /// <summary>Вес активной армии другого героя (как его присылает сервер).</summary>
    public static ulong getArmyWeight(Protocol.SimpleHeroDescription hero)
    {
      return hero == null ? 0 : hero.armyWeight;
    }

    /// <summary>Уровень армии: высший тир её существ, начиная с 1 (0 - пустая армия).</summary>
    public static int getArmyLevel(ArmyDescription army)
    {
      int level = 0;
      if (army == null || army.stacks == null)
      {
        return level;
      }
      foreach (StackDescription stack in army.stacks)
      {
        // Stacks whose creature_id is uint.MaxValue or whose count is 0 do not raise the level.
        if (stack == null || stack.creature_id == uint.MaxValue || stack.count == 0)
        {
          continue;
        }
        ArmyUnit unit = ArmyUnit.getDescByCreatureId(stack.creature_id);
        if (unit != null)
        {
          // Tiers count from 0, hence the +1: an army with tier-0 and tier-2 creatures has level
          // 3.
          level = Math.Max(level, (int)unit.tier + 1);
        }
      }
      return level;
    }

    /// <summary>Сила армии весом armyWeight против своей армии весом playerArmyWeight.</summary>
    public static ArmyPower getArmyRelativePower(ulong armyWeight, ulong playerArmyWeight)
    {
      // Avoids dividing by zero: two empty armies are Equal, and any army against an empty own
      // army is Invincible.
      if (playerArmyWeight == 0)
      {
        return armyWeight == 0 ? ArmyPower.Equal : ArmyPower.Invincible;
      }
      double ratio = (double)armyWeight / playerArmyWeight;
      for (int power = 0; power < _powerBounds.Length; ++power)
      {
        // Only the Equal band includes its upper bound. For example, 110 against 100 gives 1.1,
        // which is Equal. 150 against 100 gives 1.5, which fails Stronger's strict bound and lands
        // in Strong.
        bool below = power == (int)ArmyPower.Equal ? ratio <= _powerBounds[power] : ratio < _powerBounds[power];
        if (below)
        {
          return (ArmyPower)power;
        }
      }
      // A ratio of 3 or more.
      return ArmyPower.Invincible;
    }

    /// <summary>Название относительной силы армии: текст ArmyPower_&lt;сила&gt;.</summary>
    public static string getArmyWeightTextLabel(ulong armyWeight, ulong playerArmyWeight)
    {
      // The text id uses the enum member's name, e.g. ArmyPower_SlightlyWeaker, so renaming a
      // member changes which text is looked up.
      return TextManager.Singleton.GetText("ArmyPower_" + getArmyRelativePower(armyWeight, playerArmyWeight));
    }

    /// <summary>Уровень армии, оформленный по её относительной силе: текст ArmyPowerLevel_&lt;сила&gt; с уровнем.</summary>
    public static string getArmyWeightLevelLabel(ulong armyWeight, ulong playerArmyWeight, int armyLevel)
    {
      return TextManager.Singleton.ParseAndFormat("ArmyPowerLevel_" + getArmyRelativePower(armyWeight, playerArmyWeight), armyLevel);
    }

    #endregion

    #region texts

    /// <summary>
    /// Текст (при isTextId - текст с этим id), обрезанный до maxLength знаков с "..." на конце.
    /// </summary>
    public static string getEllipsisWidgetText(int maxLength, string text, bool isTextId)
    {
      string value = _getText(text, isTextId);
      // A maxLength of 0 or less means no character limit.
      if (maxLength <= 0 || value.Length <= maxLength)
      {
        return value;
      }
      // Leaves room for the ellipsis: with maxLength 10, a 15-character text keeps 7 characters
      // plus "...". TrimEnd drops any space that would sit before the dots.
      int keep = Math.Max(0, maxLength - ELLIPSIS.Length);
      return value.Substring(0, keep).TrimEnd() + ELLIPSIS;
    }

    /// <summary>
    /// Текст, обрезанный с "..." так, чтобы он уместился в ширину виджета в maxLines строк
    /// и был не длиннее maxLength знаков (0 - без ограничения).
    /// </summary>
    public static string getEllipsisWidgetText(RichTextWidget widget, string text, bool isTextId, int maxLines, int maxLength)
    {
      // The character cut is applied only when maxLength is positive; 0 means the width limit
      // alone decides.
      string value = maxLength > 0 ? getEllipsisWidgetText(maxLength, text, isTextId) : _getText(text, isTextId);
      // Without a font or width nothing can be measured, so the character-cut text is returned as
      // is.
      if (widget == null || widget.Font == null || widget.Width <= 0)
      {
        return value;
      }
      // Several lines are measured as one line of their summed width; maxLines of 0 or less counts
      // as one line.
      int maxWidth = widget.Width * Math.Max(1, maxLines);
      if (widget.Font.GetTextWidth(value) <= maxWidth)
      {
        return value;
      }
      // Strips the ellipsis added by the character cut so that it is not doubled below.
      string full = value.EndsWith(ELLIPSIS) ? value.Substring(0, value.Length - ELLIPSIS.Length) : value;
      // Shortens one character at a time from the end and returns the longest candidate that fits;
      // each step measures the text once.
      for (int length = full.Length - 1; length > 0; --length)
      {
        string candidate = full.Substring(0, length).TrimEnd() + ELLIPSIS;
        if (widget.Font.GetTextWidth(candidate) <= maxWidth)
        {
          return candidate;
        }
      }
      // Not even one character plus the ellipsis fits.
      return ELLIPSIS;
    }

    /// <summary>Ставит виджету текст, обрезанный под его ширину (getEllipsisWidgetText).</summary>
    public static void setEllipsisWidgetText(RichTextWidget widget, string text, bool isTextId, int maxLines)
    {
      if (widget == null)
      {
        return;
      }
      // Passing 0 for maxLength leaves only the width limit.
      widget.Text = getEllipsisWidgetText(widget, text, isTextId, maxLines, 0);
    }

    /// <summary>Сумма денег с разбивкой на тройки цифр пробелами ("1 234 567").</summary>
    public static string GetFormattedMoneyString(uint money)
    {
      string digits = money.ToString();
      StringBuilder result = new StringBuilder(digits.Length + digits.Length / 3);
      for (int i = 0; i < digits.Length; ++i)
      {
        // A space goes before each digit whose remaining digit count is a multiple of 3. For
        // "1234567", this happens at i = 1 (6 left) and i = 4 (3 left), giving "1 234 567".
        if (i > 0 && (digits.Length - i) % 3 == 0)
        {
          result.Append(' ');
        }
        result.Append(digits[i]);
      }
      return result.ToString();
    }

    /// <summary>Текст ошибки начала боя: BattleStartError_&lt;код&gt;.</summary>
    public static string getStartBattleError(BattleStartErrorCodes errorCode)
    {
      // The text id is built from the enum member's name.
      return TextManager.Singleton.GetText("BattleStartError_" + errorCode);
    }

    private static string _getText(string text, bool isTextId)
    {
      // Null or empty text gives an empty string without a text lookup.
      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }
      return isTextId ? TextManager.Singleton.GetText(text) : text;
    }

    #endregion

    #region pvp

    /// <summary>
    /// Сколько ещё ждать до рейтингового асинхронного PvP (HeroDescription.timeAccessNextAsyncPvp);
    /// с withMatchmakingPenalty - и до конца штрафа матчмейкинга (timeAccessNextMMPvp). Не меньше нуля.
    /// </summary>
    public static TimeSpan getTimeRemainToAccessRaitingAsyncPvp(LogicSession session, bool withMatchmakingPenalty = true)
    {
      // Missing session data reads as no wait.
      if (session == null || session.playerData == null || session.playerData.description == null)
      {
        return TimeSpan.Zero;
      }
      HeroDescription hero = session.playerData.description;
      DateTime now = session.serverTime;
      // The hero stores the moment as DateTime binary and compares it with the session's server
      // time, not the local clock.
      TimeSpan remain = DateTime.FromBinary(hero.timeAccessNextAsyncPvp) - now;
      if (withMatchmakingPenalty)
      {
        TimeSpan penalty = DateTime.FromBinary(hero.timeAccessNextMMPvp) - now;
        // The longer of the two waits wins: 5 minutes of cooldown and a 12-minute penalty give 12
        // minutes.
        if (penalty > remain)
        {
          remain = penalty;
        }
      }
      // A moment already passed gives zero, never a negative span.
      return remain > TimeSpan.Zero ? remain : TimeSpan.Zero;
    }

    #endregion

    #region context params

    /// <summary>
    /// Параметры подсказок существа: unit_name, unit_description, unit_tier, unit_leadership, unit_resurrect_cost,
    /// unit_upgrade_level, unit_attack, unit_defence, unit_max_health, unit_initiative, unit_speed, unit_damage; с отрядом боя - unit_count и unit_health; с showBase - ещё unit_base_leadership
    /// (лидерство шаблона без улучшений); с fullInfo - unit_abilities (названия способностей через запятую).
    /// </summary>
    public static void GetUnitContextParam(ArmyUnit unit, string theName, ref string theValue, ref bool theResult,
      bool showBase = false, Battle.UnitStack unitStack = null, bool fullInfo = false)
    {
      // The shared guard: a null unit, an already answered parameter or an empty name changes
      // nothing.
      if (unit == null || theResult || string.IsNullOrEmpty(theName))
      {
        return;
      }
      switch (theName)
      {
      case "unit_name":
        theValue = TextManager.Singleton.GetText(unit.name);
        break;
      case "unit_description":
        theValue = TextManager.Singleton.ParseAndFormat(unit.description);
        break;
      case "unit_tier":
        // Tiers count from 0 and are shown from 1.
        theValue = ((int)unit.tier + 1).ToString();
        break;
      case "unit_leadership":
        theValue = unit.leaderShipCost.ToString();
        break;
      case "unit_resurrect_cost":
        theValue = GetFormattedMoneyString(unit.resurrectCost);
        break;
      case "unit_upgrade_level":
        theValue = unit.upgradeLevel.ToString();
        break;
      case "unit_attack":
        theValue = unit.rpgParams[(int)RpgParams.Attack].ToString();
        break;
      case "unit_defence":
        theValue = unit.rpgParams[(int)RpgParams.Defence].ToString();
        break;
      case "unit_max_health":
        theValue = unit.rpgParams[(int)RpgParams.MaxHealth].ToString();
        break;
      case "unit_initiative":
        theValue = unit.rpgParams[(int)RpgParams.Initiative].ToString();
        break;
      case "unit_speed":
        theValue = unit.rpgParams[(int)RpgParams.DistMove].ToString();
        break;
      case "unit_damage":
        // Equal bounds show one number ("4"); otherwise a range ("3-5").
        theValue = unit.damageMin == unit.damageMax ? unit.damageMin.ToString() : unit.damageMin + "-" + unit.damageMax;
        break;
      case "unit_base_leadership":
        if (!showBase)
        {
          return;
        }
        // Shows the template's leadership when the uid is found; otherwise the unit's own value
        // stands in.
        ArmyUnit baseUnit = ArmyUnit.getDescByCreatureId(unit.uid);
        theValue = (baseUnit ?? unit).leaderShipCost.ToString();
        break;
      case "unit_count":
        // The live count and health exist only for a battle stack, so without one these names stay
        // unresolved.
        if (unitStack == null || unitStack.unitStackBase == null)
        {
          return;
        }
        theValue = unitStack.unitStackBase.currCount.ToString();
        break;
      case "unit_health":
        if (unitStack == null || unitStack.unitStackBase == null)
        {
          return;
        }
        theValue = unitStack.unitStackBase.currHealth.ToString();
        break;
      case "unit_abilities":
        if (!fullInfo)
        {
          return;
        }
        List<string> names = new List<string>();
        // Ability ids with no known ability are skipped rather than shown.
        foreach (uint abilityId in unit.abilities)
        {
          AbilityBase ability = AbilityBase.getAbilityById(abilityId);
          if (ability != null)
          {
            names.Add(TextManager.Singleton.GetText(ability.getNameTag()));
          }
        }
        // A unit without abilities resolves to an empty string.
        theValue = string.Join(", ", names.ToArray());
        break;
      default:
        return;
      }
      theResult = true;
    }

    /// <summary>
    /// Параметры подсказок способности: ability_name, ability_text_description, ability_cooldown,
    /// ability_start_cooldown, ability_range, ability_power, ability_shots, ability_upgrade_level.
    /// </summary>
    public static void GetAbilityContextParam(AbilityBase ability, string theName, ref string theValue, ref bool theResult)
    {
      if (ability == null || theResult || string.IsNullOrEmpty(theName))
      {
        return;
      }
      switch (theName)
      {
      case "ability_name":
        theValue = TextManager.Singleton.GetText(ability.getNameTag());
        break;
      case "ability_text_description":
        theValue = TextManager.Singleton.ParseAndFormat(ability.getDescriptionTag());
        break;
      case "ability_cooldown":
        theValue = ability.cooldown.ToString();
        break;
      case "ability_start_cooldown":
        theValue = ability.startCooldown.ToString();
        break;
      case "ability_range":
        theValue = ability.maxRange.ToString();
        break;
      case "ability_power":
        // Uses the invariant culture with up to two decimals: 2.0 shows "2" and 1.25 shows "1.25".
        theValue = ability.power.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        break;
      case "ability_shots":
        theValue = ability.isUnlimitedShotCount ? TextManager.Singleton.GetText("AbilityUnlimitedShots") : ability.shotCount.ToString();
        break;
      case "ability_upgrade_level":
        theValue = ability.currentUpgradeLevel.ToString();
        break;
      default:
        return;
      }
      theResult = true;
    }

    /// <summary>
    /// Параметры подсказки значка воздействия: impact_name (текст impact_name_&lt;uid&gt;), impact_end_date,
    /// impact_time_left (для ограниченных по времени), остальное - как у предмета-лицензии (ItemTooltipHelper).
    /// </summary>
    public static void GetGlobalImpactContextParam(GlobalImpactDescription impactDesc, GlobalImpactBase impactBase, Loot.ItemDesc impactItem,
      string theName, ref string theValue, ref bool theResult)
    {
      if (impactDesc == null || theResult || string.IsNullOrEmpty(theName))
      {
        return;
      }
      // Impact rules that are missing are treated as time-limited, so the end date and time left
      // are shown.
      bool isTimeLimited = impactBase == null || impactBase.isTimeLimited;
      switch (theName)
      {
      case "impact_name":
        // The name text is keyed by the impact id.
        theValue = TextManager.Singleton.GetText("impact_name_" + impactDesc.impactId);
        theResult = true;
        return;
      case "impact_end_date":
        theValue = isTimeLimited
          ? TimeManager.getDateTimeString(TimeManager.getLocalDateTimeFromUnixTime(impactDesc.expDateTime))
          : TextManager.Singleton.GetText("ImpactUnlimited");
        theResult = true;
        return;
      case "impact_time_left":
        if (isTimeLimited)
        {
          // Both times are Unix seconds; an expired impact shows zero rather than a negative span,
          // and one ending 90 seconds from now gives a 90-second span.
          int left = Math.Max(0, impactDesc.expDateTime - TimeManager.getUnixTime());
          theValue = TimeFormat.round(TimeSpan.FromSeconds(left));
        }
        else
        {
          theValue = TextManager.Singleton.GetText("ImpactUnlimited");
        }
        theResult = true;
        return;
      }
      // Names not handled above go to the license item's tooltip parameters; without the item they
      // stay unresolved.
      if (impactItem != null)
      {
        ItemTooltipHelper.OnContextParam(impactItem, null, null, null, theName, ref theValue, ref theResult);
      }
    }

    #endregion
  }
}
