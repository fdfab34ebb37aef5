using AsbSaubReport;
using AsbSaubReport.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AsbSaubReportLas.Example
{
    /// <summary>
    /// Источник данных примера: скважина и строки, прочитанные из JSON
    /// </summary>
    public class JsonDataSource : IReportDataSource
    {
        private readonly WellInfoReport well;
        private readonly List<(DateTime Date, DataSaubReport Row)> rows;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="well">Информация о скважине</param>
        /// <param name="rows">Строки данных с датами</param>
        public JsonDataSource(WellInfoReport well, List<(DateTime Date, DataSaubReport Row)> rows)
        {
            this.well = well;
            this.rows = rows;
        }

        /// <inheritdoc/>
        public WellInfoReport GetWellInfo() => well;

        /// <inheritdoc/>
        public IEnumerable<DataSaubReport> GetDataSaubItems(DateTime begin, DateTime end) =>
            rows.Where(r => r.Date >= begin && r.Date <= end).Select(r => r.Row);
    }
}
