using System;
using Shared.GlobalImpacts;
using ZENRAVIA.Server.Times;
using GlobalImpactDescription = SharedTypes.GlobalImpacts.GlobalImpactDescription;

namespace Common
{
  /// <summary>
  /// Тексты подсказок предметов-лицензий (ItemTooltipHelper: item_impact_duration, item_impact_already_activated).
  /// Value предмета-лицензии - uid воздействия (тип и уровень).
  /// </summary>
  public static class GlobalImpactsHelper
  {
    /// <summary>
    /// "На сколько даёт воздействие" для предмета-лицензии: текст ImpactDuration_Days/_Hours/_Minutes с числом;
    /// пустая строка, если предмет не лицензия или воздействие не ограничено по времени.
    /// </summary>
    public static string addImpactDurationString(Loot.ItemDesc itemDesc)
    {
      GlobalImpactBase impact = _findImpact(itemDesc);
      if (impact == null || !impact.isTimeLimited)
      {
        return string.Empty;
      }
      int duration = impact.getDuration(itemDesc.value);
      if (duration <= 0)
      {
        return string.Empty;
      }
      return formatDuration(duration);
    }

    /// <summary>
    /// "Уже действует до ..." для предмета-лицензии, когда у героя уже есть воздействие этого типа:
    /// текст ImpactAlreadyActivated с датой конца; пустая строка, если такого воздействия нет.
    /// </summary>
    public static string impactAlreadyActivatedString(Loot.ItemDesc itemDesc)
    {
      if (_findImpact(itemDesc) == null)
      {
        return string.Empty;
      }
      Logic.LogicSession session = GameCore.getSession();
      if (session == null || session.playerData == null || session.playerData.description == null)
      {
        return string.Empty;
      }
      GlobalImpactsIds type = GlobalImpactDescription.getImpactType(itemDesc.value);
      GlobalImpactDescription active;
      if (!GlobalImpactDescription.licenseIsPresent(session.playerData.description.licenses, type, out active)
        || active.expDateTime <= TimeManager.getUnixTime())
      {
        return string.Empty;
      }
      DateTime end = TimeManager.getLocalDateTimeFromUnixTime(active.expDateTime);
      return TextManager.Singleton.ParseAndFormat("ImpactAlreadyActivated", TimeManager.getDateTimeString(end));
    }

    /// <summary>Длительность в самых крупных целых единицах: дни, часы или минуты.</summary>
    public static string formatDuration(int seconds)
    {
      const int MINUTE = 60;
      const int HOUR = 60 * MINUTE;
      const int DAY = 24 * HOUR;
      if (seconds >= DAY && seconds % DAY == 0)
      {
        return TextManager.Singleton.ParseAndFormat("ImpactDuration_Days", seconds / DAY);
      }
      if (seconds >= HOUR && seconds % HOUR == 0)
      {
        return TextManager.Singleton.ParseAndFormat("ImpactDuration_Hours", seconds / HOUR);
      }
      return TextManager.Singleton.ParseAndFormat("ImpactDuration_Minutes", Math.Max(1, (seconds + MINUTE - 1) / MINUTE));
    }

    private static GlobalImpactBase _findImpact(Loot.ItemDesc itemDesc)
    {
      if (itemDesc == null || itemDesc.type != Loot.ItemDecl.ItemTypes.License)
      {
        return null;
      }
      GlobalImpactsCollection collection = GlobalImpactsCollection.the;
      return collection != null ? collection.getGlobalImpact(itemDesc.value) : null;
    }
  }
}
