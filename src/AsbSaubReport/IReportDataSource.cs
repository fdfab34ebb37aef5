using AsbSaubReport.Model;
using System;
using System.Collections.Generic;

namespace AsbSaubReport
{
    /// <summary>
    /// Источник данных отчета; передается программой, загружающей генератор
    /// </summary>
    public interface IReportDataSource
    {
        /// <summary>
        /// Информация о скважине
        /// </summary>
        /// <returns>Информация о скважине</returns>
        WellInfoReport GetWellInfo();

        /// <summary>
        /// Строки данных САУБ между началом и концом интервала
        /// </summary>
        /// <param name="begin">Начало интервала</param>
        /// <param name="end">Конец интервала</param>
        /// <returns>Строки данных</returns>
        IEnumerable<DataSaubReport> GetDataSaubItems(DateTime begin, DateTime end);
    }
}
