using System;
using System.Globalization;

namespace ZENRAVIA.Server.Times
{
    /// <summary>
    /// Время в unix-секундах (UTC) и преобразования между unix-временем и DateTime.
    /// </summary>
    public static class TimeManager
    {
        /// <summary>Начало отсчёта unix-времени.</summary>
        public static readonly DateTime originTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public const string DATE_TIME_FORMAT = "dd.MM.yyyy HH:mm";

        public static DateTime utcNow()
        {
            return DateTime.UtcNow;
        }

        /// <summary>Текущее время в секундах от originTime.</summary>
        public static int getUnixTime()
        {
            return convertDateTimeToUnixTime(utcNow());
        }

        /// <summary>Момент через seconds секунд от текущего (в прошлом при отрицательном), в unix-секундах.</summary>
        public static int getFutureTimeFromSeconds(int seconds)
        {
            return getUnixTime() + seconds;
        }

        public static int convertDateTimeToUnixTime(DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (int)Math.Floor((utc - originTime).TotalSeconds);
        }

        /// <summary>UTC-время по unix-секундам.</summary>
        public static DateTime getDateTimeFromUnixTime(int unixTime)
        {
            return originTime.AddSeconds(unixTime);
        }

        /// <summary>Местное время по unix-секундам.</summary>
        public static DateTime getLocalDateTimeFromUnixTime(int unixTime)
        {
            return getDateTimeFromUnixTime(unixTime).ToLocalTime();
        }

        /// <summary>Дата и время для показа игроку ("дд.мм.гггг чч:мм").</summary>
        public static string getDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }
    }
}
