namespace AsbSaubReport.Model
{
    /// <summary>
    /// Информация о скважине
    /// </summary>
    public class WellInfoReport
    {
        /// <summary>
        /// Заказчик
        /// </summary>
        public string Customer { get; set; } = string.Empty;

        /// <summary>
        /// Месторождение
        /// </summary>
        public string Deposit { get; set; } = string.Empty;

        /// <summary>
        /// Куст
        /// </summary>
        public string Cluster { get; set; } = string.Empty;

        /// <summary>
        /// Скважина
        /// </summary>
        public string Well { get; set; } = string.Empty;

        /// <summary>
        /// Смещение часового пояса скважины от UTC, ч
        /// </summary>
        public double TimeZoneOffsetTotalHours { get; set; }
    }
}
