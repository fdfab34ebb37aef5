using System;

namespace AsbSaubReport
{
    /// <summary>
    /// Генератор отчета
    /// </summary>
    public interface IReportGenerator
    {
        /// <summary>
        /// Уведомление о ходе формирования отчета
        /// </summary>
        event EventHandler<ProgressEventArgs>? OnProgress;

        /// <summary>
        /// Текущее состояние формирования отчета
        /// </summary>
        ProgressEventArgs ProgressEventArgs { get; set; }

        /// <summary>
        /// Начало интервала отчета
        /// </summary>
        DateTime Begin { get; set; }

        /// <summary>
        /// Конец интервала отчета
        /// </summary>
        DateTime End { get; set; }

        /// <summary>
        /// Шаг данных
        /// </summary>
        TimeSpan Step { get; set; }

        /// <summary>
        /// Выводить графики
        /// </summary>
        bool WithCharts { get; set; }

        /// <summary>
        /// Выводить события
        /// </summary>
        bool WithEvents { get; set; }

        /// <summary>
        /// Оценивает количество страниц отчета
        /// </summary>
        /// <returns>Количество страниц</returns>
        int GetPagesCount();

        /// <summary>
        /// Предлагает имя файла отчета
        /// </summary>
        /// <returns>Имя файла</returns>
        string GetReportDefaultFileName();

        /// <summary>
        /// Формирует отчет в файл
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        void Make(string fileName);
    }
}
