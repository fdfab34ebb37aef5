using AsbSaubReport;
using AsbSaubReport.Model;
using System;
using System.Collections.Generic;

namespace AsbSaubReportLas.Tests
{
    /// <summary>
    /// Источник данных в памяти: часть программы, загружающей генератор
    /// </summary>
    public class MemoryDataSource : IReportDataSource
    {
        /// <summary>
        /// Информация о скважине
        /// </summary>
        public WellInfoReport Info { get; set; } = new();

        /// <summary>
        /// Строки данных
        /// </summary>
        public List<DataSaubReport> Rows { get; set; } = new();

        /// <summary>
        /// Интервалы, запрошенные у источника
        /// </summary>
        public List<(DateTime Begin, DateTime End)> Queries { get; } = new();

        /// <inheritdoc/>
        public WellInfoReport GetWellInfo() => Info;

        /// <inheritdoc/>
        public IEnumerable<DataSaubReport> GetDataSaubItems(DateTime begin, DateTime end)
        {
            Queries.Add((begin, end));
            return Rows;
        }
    }
}
