using System;

namespace Common
{
  /// <summary>Оставшееся время для подсказок и сообщений (кулдауны PvP, штрафы, воздействия).</summary>
  public static class TimeFormat
  {
    /// <summary>
    /// Время в двух старших единицах, округлённое вверх до младшей из них: дни и часы (TimeFormat_DaysHours),
    /// часы и минуты (TimeFormat_HoursMinutes), минуты и секунды (TimeFormat_MinutesSeconds) или секунды
    /// (TimeFormat_Seconds). Отрицательное время - ноль секунд.
    /// </summary>
    public static string round(TimeSpan time)
    {
      long seconds = Math.Max(0L, (long)Math.Ceiling(time.TotalSeconds));
      if (seconds >= 86400)
      {
        long hours = (seconds + 3599) / 3600;
        return TextManager.Singleton.ParseAndFormat("TimeFormat_DaysHours", hours / 24, hours % 24);
      }
      if (seconds >= 3600)
      {
        long minutes = (seconds + 59) / 60;
        return TextManager.Singleton.ParseAndFormat("TimeFormat_HoursMinutes", minutes / 60, minutes % 60);
      }
      if (seconds >= 60)
      {
        return TextManager.Singleton.ParseAndFormat("TimeFormat_MinutesSeconds", seconds / 60, seconds % 60);
      }
      return TextManager.Singleton.ParseAndFormat("TimeFormat_Seconds", seconds);
    }
  }
}
