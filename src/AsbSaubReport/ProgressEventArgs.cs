using System;

namespace AsbSaubReport
{
    /// <summary>
    /// Состояние формирования отчета
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Текущая операция
        /// </summary>
        public string Operation { get; set; } = string.Empty;

        /// <summary>
        /// Прогресс, %
        /// </summary>
        public float Progress { get; set; }

        /// <summary>
        /// Текущая страница
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// Всего страниц
        /// </summary>
        public int TotalPages { get; set; }
    }
}
