/*
 * Writes drilling data for the Begin–End interval as a LAS 2.0 text file: a fixed header block
 * with well details, then one space-separated row per kept depth step. Make drives the sequence:
 * it computes and caches the page count, prepares the target path, writes the header from
 * MakeParams through HeaderLineFormat, then writes rows through WriteData, WriteDataRecord and
 * FitNumber. Begin and End must be set before GetPagesCount or Make, since every data query uses
 * them. Progress goes out through OnProgress using one shared ProgressEventArgs instance, and
 * page-based updates are throttled. TitleParams carries the header values.
 */
using AsbSaubReport;
using AsbSaubReport.Model;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace AsbSaubReportLas
{
    /// <summary>
    /// Produces the LAS report; the data source is queried separately by CalcPagesCount, MakeParams
    /// and WriteData, each with the same Begin and End.
    /// </summary>
    public class ReprotGeneratorLas : IReportGenerator
    {
        /// <summary>
        /// Assumed header size in lines, added to the data row count only when estimating pages in
        /// CalcPagesCount.
        /// </summary>
        private const int headerLinesCount = 42;
        /// <summary>
        /// Rows per page, used both for the page estimate and for the current page number reported
        /// while writing.
        /// </summary>
        private const int linesPerPage = 50;
        /// <summary>
        /// Handlers receive the same ProgressEventArgs object on every call, so its fields change
        /// between invocations.
        /// </summary>
        public event EventHandler<ProgressEventArgs>? OnProgress;

        /// <inheritdoc/>
        public ProgressEventArgs ProgressEventArgs { get; set; } = new ProgressEventArgs();

        /// <summary>
        /// Источник данных. CoreASB, БД Firebird
        /// </summary>
        private readonly IReportDataSource dataSource;

        /// <inheritdoc/>
        public DateTime Begin { get; set; }

        /// <inheritdoc/>
        public DateTime End { get; set; }

        /// <inheritdoc/>
        public TimeSpan Step { get; set; }

        /// <inheritdoc/>
        public bool WithCharts { get; set; }

        /// <inheritdoc/>
        public bool WithEvents { get; set; }

        /// <summary>
        /// Информация о скважине
        /// </summary>
        private readonly WellInfoReport info;

        /// <summary>
        /// Индикатор последнего обновления за количество страниц
        /// </summary>
        private DateTime lastPagesCountNotify;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dataSource">Источник данных</param>
        public ReprotGeneratorLas(IReportDataSource dataSource)
        {
            this.dataSource = dataSource;
            // Well details are read once here and reused for the file name and the header.
            info = dataSource.GetWellInfo();
        }

        /// <inheritdoc/>
        public int GetPagesCount()
        {
            // Zero means not computed yet; the result is cached, so later changes to Begin or End
            // are not reflected unless TotalPages is reset to 0.
            if (ProgressEventArgs.TotalPages == 0)
            {
                ProgressEventArgs.TotalPages = CalcPagesCount();
            }

            return ProgressEventArgs.TotalPages;
        }

        /// <summary>
        /// Рассчитывает количество страниц
        /// </summary>
        /// <returns></returns>
        private int CalcPagesCount()
        {
            // количество строк данных, за тот же интервал, что у MakeParams и WriteData
            var rowSource = dataSource.GetDataSaubItems(Begin, End);
            // Rows are counted by depth rounded to whole metres, with null depths counted as 0;
            // for example depths 100.2, 100.4 and 101.6 round to 100, 100 and 102, giving 2
            // groups. Math.Round without a mode rounds midpoints to even.
            var rowsCount = rowSource.GroupBy(e => Math.Round(e.WellDepth ?? 0)).Count();

            // One extra page is always added, so the result is at least 2; for example 158 groups
            // give 1 + ceil((158 + 42) / 50) = 1 + 4 = 5.
            return 1 + (int)Math.Ceiling((1.0 * rowsCount + headerLinesCount) / linesPerPage);
        }

        /// <inheritdoc/>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Предотвращение неконтролируемого вывода исключений в переменную ответа")]
        public string GetReportDefaultFileName()
        {
            // Any character other than dot, hyphen, parentheses, exclamation mark, underscore,
            // Latin or Cyrillic letters and digits becomes "_", so spaces in customer or well
            // names are replaced. The date comes from the current local clock, and its dots are
            // kept.
            return new Regex(@"[^\.\-()!_A-Za-zА-ЯЁа-яё0-9]")
                .Replace($"saub_report_{info.Customer}_{info.Cluster}_{info.Well}_{DateTime.Now:dd.MM.yy}.las", "_");
        }

        /// <inheritdoc/>
        public void Make(string fileName)
        {
            // TotalPages must be set before writing, because PagesCountUpdated divides by it.
            GetPagesCount();

            // An empty directory means a bare file name; only a non-empty directory is created.
            var dir = Path.GetDirectoryName(fileName);

            if (!string.IsNullOrEmpty(dir))
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }

            // Any extension given by the caller is replaced with ".las".
            fileName = Path.GetFileNameWithoutExtension(fileName) + ".las";
            fileName = Path.Combine(dir, fileName);
            // The existing file is removed first because FileMode.CreateNew throws when the file
            // already exists.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            using StreamWriter writer = new(File.Open(fileName, FileMode.CreateNew), Encoding.Default);

            // 1. Вывод заголовка
            OnProgressInvoke("Заголовок", 5);
            // The header ends with the "~ASCII Log Data" line, so data rows must be written right
            // after it.
            WriteHeader(writer);

            // 2. Вывод данных
            OnProgressInvoke("Запись данных", 7);
            // The writer is disposed when Make returns, after the "done" event below has been
            // raised.
            WriteData(writer);

            OnProgressInvoke("done", 100);
        }


        /// <summary>
        /// Вывод заголовка документа
        /// </summary>
        /// <param name="stream"></param>
        private void WriteHeader(StreamWriter stream)
        {
            // This runs its own query on the data source, separate from the ones in CalcPagesCount
            // and WriteData.
            var parm = MakeParams();

            // The curve lines must match WriteDataRecord column by column: eleven curves for
            // eleven values. Depths use the invariant culture so the decimal separator is always a
            // dot. Fields never set in MakeParams, such as apiNumber and state, print as blank
            // padded values.
            stream.Write("~Version information\r\n" +
                "VERS.                               2.0 : CWLS LAS  -  VERSION 2.0\r\n" +
                "WRAP.                               NO  : ONE LINE PER DEPTH STEP\r\n" +
                "~Well information\r\n# MNEM.UNIT         DATA TYPE  INFORMATION\r\n" +
                "# ====.================================: ===================\r\n" +
                HeaderLineFormat("STRT.M", parm.startDepth?.ToString("#0.00", CultureInfo.InvariantCulture), "Start depth in file") +
                HeaderLineFormat("STOP.M ", parm.stopDepth?.ToString("#0.00", CultureInfo.InvariantCulture), "Stop depth in file") +
                HeaderLineFormat("STEP.M", parm.depthIncrement?.ToString("#0.00", CultureInfo.InvariantCulture), "Depth increment") +
                HeaderLineFormat("NULL.", parm.nullValues, "Null values") +
                HeaderLineFormat("API.", parm.apiNumber, "API NUMBER") +
                HeaderLineFormat("CNTY.", parm.county, "COUNTY") +
                HeaderLineFormat("COMP.", parm.company, "COMPANY") +
                HeaderLineFormat("CTRY.", parm.country, "COUNTRY") +
                HeaderLineFormat("DATE.", parm.logDate?.ToString("dd.MM.yyyy"), "LOG DATE") +
                HeaderLineFormat("FLD.", parm.field, "FIELD") +
                HeaderLineFormat("LOC.", parm.location, "LOCATION") +
                HeaderLineFormat("SRVC.", parm.serviceCompany, "SERVICE COMPANY") +
                HeaderLineFormat("STAT.", parm.state, "STATE") +
                HeaderLineFormat("WELL.", parm.well, "WELL") +
                "~Curve information\r\n" +
                "# MNEM.UNIT                   API CODE   CURVE DESCRIPTION\r\n" +
                "# ====.================================:====================\r\n" +
                "DEPT.M                                 : DEPTH CURVE\r\n" +
                "DEPT_DOL.M                             : DEPTH BIT CURVE\r\n" +
                "Q.                                     : FLOW CURVE\r\n" +
                "Pp.                                    : PRESSURE OPERATING CURVE\r\n" +
                "G.                                     : BIT LOAD CURVE\r\n" +
                "h.                                     : TALBLOCK POSITION CURVE\r\n" +
                "V.                                     : DRILLING SPEED CURVE\r\n" +
                "n.                                     : ROTOR FREQUENCY CURVE\r\n" +
                "M.                                     : ROTOR TORQUE CURVE\r\n" +
                "g.                                     : BIT AXIAL LOAD CURVE\r\n" +
                "state.                                 : OPERATION MODE\r\n" +
                "~Parameter information block\r\n" +
                "#\r\n" +
                "~Other information block\r\n" +
                "# ------------------- REMARKS AREA ------------------------\r\n" +
                "# ==========================================================\r\n" +
                "~ASCII Log Data\r\n");
        }

        /// <summary>
        /// Формирует параметры для вывода в заголовок
        /// </summary>
        /// <returns></returns>
        private TitleParams MakeParams()
        {
            // A default struct leaves every field null; when there are no rows, the header still
            // prints, with blank values.
            TitleParams titleParams = new();

            // количество строк данных
            var data = dataSource.GetDataSaubItems(Begin, End);
            // The data is enumerated here and again by the Take and Skip calls below.
            int totalRows = data.Count();
            if (totalRows == 0)
            {
                return titleParams;
            }

            // The first and last items follow the order the source returns them in; no sorting is
            // applied here.
            titleParams.startDepth = data.Take(1).ToList().FirstOrDefault()?.WellDepth;
            titleParams.stopDepth = data.Skip(totalRows - 1).ToList().LastOrDefault()?.WellDepth;
            // The row count as text is what fills the CNTY header line.
            titleParams.county = totalRows.ToString();
            // Example: start 1000, stop 1500 and 250 rows give 500 / 250 = 2.0; the result is null
            // if either depth is null.
            titleParams.depthIncrement = (titleParams.stopDepth - titleParams.startDepth) / totalRows;
            // The same marker FitNumber writes for a missing value, so the two must stay equal.
            titleParams.nullValues = "-32768";

            titleParams.company = info.Customer;
            titleParams.country = "Россия";
            // The date the file is produced, not the Begin of the interval.
            titleParams.logDate = DateTime.Now;
            titleParams.field = info.Deposit;
            titleParams.location = info.Cluster;
            titleParams.serviceCompany = "";
            titleParams.well = info.Well;

            return titleParams;
        }

        /// <summary>
        /// Формирует строку атрибута в формате LAS
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="value"></param>
        /// <param name="suffix"></param>
        /// <param name="dataStringLength"></param>
        /// <returns></returns>
        private static string HeaderLineFormat(string prefix, string? value, string suffix, int dataStringLength = 38)
        {
            // Width left for the value so that prefix, space and value fill dataStringLength; for
            // "STRT.M" (6 chars) and the default 38, the value is padded to 31 chars. Longer
            // values are not cut.
            var len = dataStringLength - prefix.Length - 1;
            // A colon separates data from description in a LAS line, so colons in the value become
            // "_"; trimming happens before left padding.
            var val = value == null ? "".PadLeft(len, ' ') : value.Replace(":", "_").Trim().PadLeft(len, ' ');
            return prefix + " " + val + " : " + suffix + "\r\n";
        }

        /// <summary>
        /// вывод данных
        /// </summary>
        /// <param name="stream"></param>
        private void WriteData(StreamWriter stream)
        {
            // The first query takes only 10 rows; later queries take 18 × 1024.
            var pageCount = 10; // зарезервировано для заголовка
            var rowSource = dataSource.GetDataSaubItems(Begin, End);
            // Starting at 0 means the first row written must be deeper than 1 m; rows with null
            // depth never pass the filter because the lifted comparison is false.
            double lastWellDepth = 0;
            var totalRows = 0;

            // The loop ends only when a query returns no rows.
            while (true)
            {
                // слитность данных
                var pageContent = rowSource.OrderBy(d => d.WellDepth).Where(d => d.WellDepth > lastWellDepth + 1).Take(pageCount).ToArray();
                // No rows deeper than the last written depth plus 1 m remain, so writing is
                // complete.
                if (!pageContent.Any())
                {
                    return;
                }

                // Every query after the first returns a larger batch.
                pageCount = 18 * 1024;
                for (int i = 0; i < pageContent.Length; i++)
                {
                    // A row is written only if it is more than 1 m deeper than the last written
                    // row; for example depths 1.5, 2.0, 2.6 and 3.7 write 1.5, skip 2.0 (0.5 m),
                    // then write 2.6 and 3.7 (1.1 m each). Skipped rows are not revisited, because
                    // the next query starts after the last written depth plus 1 m.
                    var dif = pageContent[i].WellDepth - lastWellDepth;
                    if (dif > 1)
                    {
                        // Moving this mark is what both the check above and the next query's
                        // filter depend on.
                        lastWellDepth = pageContent[i]?.WellDepth ?? 0;
                        WriteDataRecord(stream, pageContent[i]);
                        totalRows++;
                    }
                }

                // сброс данных на диск
                stream.Flush();

                // оповещаем о прогрессе
                PagesCountUpdated(1 + totalRows / linesPerPage);
            }
        }

        /// <summary>
        /// Вывод строки данных
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="data"></param>
        private static void WriteDataRecord(StreamWriter stream, DataSaubReport data)
        {
            // Each row starts with a space and ends with CRLF; AxialLoad fills both the fifth (G)
            // and the tenth (g) columns.
            stream.Write($" {FitNumber(data.WellDepth)} {FitNumber(data.BitDepth)} {FitNumber(data.Flow)} {FitNumber(data.Pressure)} {FitNumber(data.AxialLoad)} {FitNumber(data.BlockPosition)} {FitNumber(data.BlockSpeed)} {FitNumber(data.RotorSpeed)} {FitNumber(data.RotorTorque)} {FitNumber(data.AxialLoad)} {FitNumber(data.Mode)}\r\n");
        }

        /// <summary>
        /// Текстовое представление числа в LAS
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private static string FitNumber(double? number)
        {
            // A missing value is written as the NULL marker declared in the header.
            if (!number.HasValue)
            {
                return "-32768";
            }

            double value = number.Value;
            string format;
            // The format is chosen by magnitude band; for example 1234567 gives "1.2E+6", 150000
            // gives "150000", 123.4567 gives "123.457" and 5 gives "5.0".
            if (value > 999999)
            {
                format = "0.0E+0";
            }
            else if (value > 99999)
            {
                format = "#0";
            }
            else if (value > 9999)
            {
                format = "#0.0";
            }
            else if (value > 999)
            {
                format = "#0.0";
            }
            else if (value > 99)
            {
                format = "#0.0##";
            }
            else if (value > 9)
            {
                format = "0.0###";
            }
            else if (value > 0.1)
            {
                format = "0.0###";
            }
            else if (value > 0)
            {
                format = "0.0###";
            }
            else if (value > -0.1)
            {
                // Small and moderate negatives keep up to three decimals, so -5.25 prints as
                // "-5.25".
                format = "0.0##";
            }
            else if (value > -10)
            {
                format = "0.0##";
            }
            else if (value > -100)
            {
                format = "#0.0#";
            }
            else if (value > -1000)
            {
                format = "#0.0";
            }
            else if (value > -10000)
            {
                format = "#0";
            }
            else
            {
                format = "00E+0";
            }


            // The invariant culture keeps a dot as the decimal separator; padding sets a minimum
            // width of 6, for example "   5.0", and longer text is not cut.
            return value.ToString(
                format,
                CultureInfo.InvariantCulture).PadLeft(6, ' ');
        }

        /// <summary>
        /// Внешнее уведомление о прогрессе, сообщение о новой операции
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="progress"></param>
        private void OnProgressInvoke(string? operation = null, float progress = float.NaN)
        {
            // An empty operation or a NaN progress keeps the current value; the event is raised
            // either way.
            if (!string.IsNullOrEmpty(operation))
            {
                ProgressEventArgs.Operation = operation;
            }

            if (float.IsFinite(progress))
            {
                ProgressEventArgs.Progress = progress;
            }

            OnProgress?.Invoke(this, ProgressEventArgs);
        }

        /// <summary>
        /// Внешнее уведомление о прогрессе, обновлен счетчик страниц
        /// </summary>
        /// <param name="currentPage"></param>
        private void PagesCountUpdated(int currentPage)
        {
            // The page number comes from rows written so far: 1 + rows / 50.
            ProgressEventArgs.CurrentPage = currentPage;

            // от 5% до 95%
            var newProgress = 5f + 90f * currentPage / ProgressEventArgs.TotalPages;
            // Progress maps pages onto 5–95% and is then clamped; for example page 2 of 5 gives 5
            // + 180 / 5 = 41.
            newProgress = newProgress > 5f ? newProgress : 5f;
            newProgress = newProgress < 95f ? newProgress : 95f;

            // A rise of under 0.51 points is dropped if the last notice was under 500 ms ago;
            // larger rises always fire. The first call always fires, because the default timestamp
            // is far in the past.
            if (newProgress - ProgressEventArgs.Progress < .51f)
            {
                if ((DateTime.Now - lastPagesCountNotify).TotalMilliseconds < 500)
                {
                    return;
                }
            }
            ProgressEventArgs.Progress = newProgress;
            OnProgress?.Invoke(this, ProgressEventArgs);

            // Updated only when an event is actually raised, so the 500 ms window counts from the
            // last delivered notice.
            lastPagesCountNotify = DateTime.Now;
        }
    }

    /// <summary>
    /// Параметры для вывода в заголовок
    /// </summary>
    public struct TitleParams
    {
        /// <summary>
        /// Начальная глубина(STRT)
        /// </summary>
        public double? startDepth;
        /// <summary>
        /// Конечная глубина (STOP)
        /// </summary>
        public double? stopDepth;
        /// <summary>
        /// Шаг по глубине (STEP)
        /// </summary>
        public double? depthIncrement;
        /// <summary>
        /// Значение пропуска (NULL)
        /// </summary>
        public string nullValues;
        /// <summary>
        /// АПИ номер (API)
        /// </summary>
        public string apiNumber;
        /// <summary>
        /// Область (CNTY)
        /// </summary>
        public string county;
        /// <summary>
        /// Компания (COMP)
        /// </summary>
        public string company;
        /// <summary>
        /// Страна (CTRY)
        /// </summary>
        public string country;
        /// <summary>
        /// Дата (DATE)
        /// </summary>
        public DateTime? logDate;
        /// <summary>
        /// Месторождение (FLD)
        /// </summary>
        public string field;
        /// <summary>
        /// Куст (LOC)
        /// </summary>
        public string location;
        /// <summary>
        /// Компания проводившая замеры (SRVC)
        /// </summary>
        public string serviceCompany;
        /// <summary>
        /// Регион (STAT)
        /// </summary>
        public string? state;
        /// <summary>
        /// Имя скважины (WELL)
        /// </summary>
        public string well;
    }
}
