using System;

namespace AsbSaubReport
{
    /// <summary>
    /// Расширения для работы с датой
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Переводит время на скважине в UTC
        /// </summary>
        /// <param name="date">Время на скважине</param>
        /// <param name="offsetHours">Смещение часового пояса скважины от UTC, ч</param>
        /// <returns>Тот же момент в UTC</returns>
        public static DateTime FromTimeZoneOffsetHours(this DateTime date, double offsetHours)
        {
            return DateTime.SpecifyKind(date.AddHours(-offsetHours), DateTimeKind.Utc);
        }
    }
}
