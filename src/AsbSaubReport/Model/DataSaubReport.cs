namespace AsbSaubReport.Model
{
    /// <summary>
    /// Строка данных бурения САУБ
    /// </summary>
    public class DataSaubReport
    {
        /// <summary>
        /// Глубина забоя, м
        /// </summary>
        public double? WellDepth { get; set; }

        /// <summary>
        /// Глубина долота, м
        /// </summary>
        public double? BitDepth { get; set; }

        /// <summary>
        /// Расход
        /// </summary>
        public double? Flow { get; set; }

        /// <summary>
        /// Давление
        /// </summary>
        public double? Pressure { get; set; }

        /// <summary>
        /// Осевая нагрузка
        /// </summary>
        public double? AxialLoad { get; set; }

        /// <summary>
        /// Положение талевого блока
        /// </summary>
        public double? BlockPosition { get; set; }

        /// <summary>
        /// Скорость талевого блока
        /// </summary>
        public double? BlockSpeed { get; set; }

        /// <summary>
        /// Обороты ротора
        /// </summary>
        public double? RotorSpeed { get; set; }

        /// <summary>
        /// Момент на роторе
        /// </summary>
        public double? RotorTorque { get; set; }

        /// <summary>
        /// Код режима работы
        /// </summary>
        public int? Mode { get; set; }
    }
}
