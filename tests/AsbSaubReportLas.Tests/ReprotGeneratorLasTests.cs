/*
 * Drives ReprotGeneratorLas through a MemoryDataSource and checks the LAS file it writes. Helpers
 * read the file as CRLF lines, cut out the lines under a "~" title, and pull a header value by its
 * mnemonic. The tests cover row ordering, null values and header escaping, an empty source, page
 * counting with one source query, default file names, and number formatting that ignores the
 * current culture.
 */
using AsbSaubReport.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace AsbSaubReportLas.Tests
{
    public class ReprotGeneratorLasTests
    {
        /// <summary>
        /// Each call makes a new uniquely named temp subdirectory, so tests do not share output
        /// files.
        /// </summary>
        private static string TempDir() => Directory.CreateTempSubdirectory("las").FullName;

        /// <summary>
        /// Splitting on "\r\n" exactly means the assertions also require CRLF line endings.
        /// </summary>
        private static string[] Lines(string file) => File.ReadAllText(file).Split("\r\n");

        /// <summary>
        /// Takes the lines after the exact title line up to the next line starting with '~', and
        /// drops '#' comment lines. With no such title the result is empty.
        /// </summary>
        private static string[] Section(string[] lines, string title) =>
            lines.SkipWhile(l => l != title).Skip(1).TakeWhile(l => !l.StartsWith('~')).Where(l => !l.StartsWith('#')).ToArray();

        /// <summary>
        /// Dropping empty lines removes the empty string left after the final CRLF.
        /// </summary>
        private static string[] DataLines(string file) =>
            Section(Lines(file), "~ASCII Log Data").Where(l => l.Length > 0).ToArray();

        /// <summary>
        /// Finds the one line starting with the mnemonic and a space, keeps the part before " : ",
        /// cuts off the mnemonic and trims. "STRT.M   100.00 : ..." gives "100.00". Single throws
        /// when the mnemonic is missing or repeated.
        /// </summary>
        private static string HeaderValue(string[] lines, string mnemonic) =>
            lines.Single(l => l.StartsWith(mnemonic + " ")).Split(" : ")[0][mnemonic.Length..].Trim();

        [Fact]
        public void Make_WritesSortedSpacedRowsAndHeader()
        {
            // Depths are out of order, and every row shares Flow 30 and Mode 3.
            var source = new MemoryDataSource
            {
                Info = new() { Customer = "ООО: Бур", Deposit = "Северное", Cluster = "12", Well = "W-1" },
                Rows = new[] { 100, 102.5, 100.5, 101.2, 104 }
                    .Select(d => new DataSaubReport { WellDepth = d, BitDepth = d - 1, Flow = 30, Pressure = 80, Mode = 3 }).ToList(),
            };
            // The 102.5 m row has no pressure.
            source.Rows[1].Pressure = null;
            var generator = new ReprotGeneratorLas(source);
            var reports = new List<(string, float)>();
            generator.OnProgress += (_, e) => reports.Add((e.Operation, e.Progress));
            var dir = TempDir();
            // Make gets a .txt path in directories that do not exist, and the file is read from
            // the same place with a .las extension.
            var file = Path.Combine(dir, "a", "b", "report.las");

            generator.Make(Path.Combine(dir, "a", "b", "report.txt"));
            // Overwriting the first output with "stale" and clearing the reports makes the second
            // Make prove it replaces an existing file and reports its progress anew.
            File.WriteAllText(file, "stale");
            reports.Clear();
            generator.Make(Path.Combine(dir, "a", "b", "report.txt"));

            var lines = Lines(file);
            Assert.Contains("~Well information", lines);
            Assert.Equal("100.00", HeaderValue(lines, "STRT.M"));
            Assert.Equal("104.00", HeaderValue(lines, "STOP.M"));
            // The expected 0.80 equals the 4 m span from 100 to 104 divided by the 5 rows counted
            // in CNTY.
            Assert.Equal("0.80", HeaderValue(lines, "STEP.M"));
            Assert.Equal("5", HeaderValue(lines, "CNTY."));
            Assert.Equal("-32768", HeaderValue(lines, "NULL."));
            // The colon in the customer becomes '_', since " : " separates value from description
            // in header lines.
            Assert.Equal("ООО_ Бур", HeaderValue(lines, "COMP."));
            Assert.Equal("Северное", HeaderValue(lines, "FLD."));
            Assert.Equal("12", HeaderValue(lines, "LOC."));
            Assert.Equal("W-1", HeaderValue(lines, "WELL."));

            var curves = Section(lines, "~Curve information").Length;
            var rows = DataLines(file).Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToArray();
            // Data lines come out sorted by depth, and the 100.5 m row gets no line of its own.
            Assert.Equal(new[] { "100.0", "101.2", "102.5", "104.0" }, rows.Select(r => r[0]));
            // Every data line has one value for each line of ~Curve information.
            Assert.All(rows, r => Assert.Equal(curves, r.Length));
            // Flow and the integer Mode are both written with one decimal.
            Assert.All(rows, r => Assert.Equal(("30.0", "3.0"), (r[2], r[^1])));
            // rows[2] is the 102.5 m row, whose null Pressure is written as the NULL value.
            Assert.Equal("-32768", rows[2][3]);

            Assert.Contains(("Заголовок", 5f), reports);
            Assert.Contains(("Запись данных", 7f), reports);
            Assert.Equal(("done", 100f), reports[^1]);
        }

        [Fact]
        public void Make_WithNoRows_LeavesHeaderValuesBlankAndNoData()
        {
            // An empty source has blank well strings and no rows.
            var generator = new ReprotGeneratorLas(new MemoryDataSource());
            var file = Path.Combine(TempDir(), "empty.las");

            generator.Make(file);

            var well = Section(Lines(file), "~Well information");
            Assert.Equal(14, well.Length);
            // All 14 well lines keep the mnemonic and " : " layout even with blank values.
            Assert.All(well, l => Assert.Matches(@"^\S+\s+: ", l));
            // The file ends right after the data title, with no data lines.
            Assert.EndsWith("~ASCII Log Data\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void GetPagesCount_CountsWholeMetreDepthsOnceOverTheReportWindow()
        {
            var source = new MemoryDataSource
            {
                Info = new() { TimeZoneOffsetTotalHours = 5 },
                Rows = Enumerable.Range(1, 1000).SelectMany(d => new[] { d, d + 0.2 })
                    .Select(d => new DataSaubReport { WellDepth = d }).ToList(),
            };
            var begin = new DateTime(2026, 11, 5, 6, 0, 0);
            var generator = new ReprotGeneratorLas(source) { Begin = begin, End = begin.AddHours(12) };

            Assert.Equal(22, generator.GetPagesCount());
            // The second call gives the same count, and the source is queried only once.
            Assert.Equal(22, generator.GetPagesCount());
            var query = Assert.Single(source.Queries);
            // The query uses Begin and End as set, without the well's 5-hour offset.
            Assert.Equal((begin, begin.AddHours(12)), query);

            var preset = new ReprotGeneratorLas(source);
            // A TotalPages that is already set is returned without querying the source.
            preset.ProgressEventArgs.TotalPages = 7;
            Assert.Equal(7, preset.GetPagesCount());
            Assert.Single(source.Queries);
        }

        [Fact]
        public void GetReportDefaultFileName_ReplacesUnsafeCharacters()
        {
            var source = new MemoryDataSource { Info = new() { Customer = "ООО \"Бур\"", Cluster = "К/12", Well = "W:1(б)!" } };

            var name = new ReprotGeneratorLas(source).GetReportDefaultFileName();

            // Quotes, '/', ':' and spaces become '_', while parentheses, '!' and Cyrillic stay.
            Assert.Equal($"saub_report_ООО__Бур__К_12_W_1(б)!_{DateTime.Now:dd.MM.yy}.las", name);
        }

        [Fact]
        public void Make_FormatsNumbersByMagnitudeInvariantly()
        {
            var previous = CultureInfo.CurrentCulture;
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            // A comma decimal separator is set only around Make and restored in finally, so other
            // tests keep the old culture.
            culture.NumberFormat.NumberDecimalSeparator = ",";
            var source = new MemoryDataSource
            {
                Rows = new()
                {
                    new() { WellDepth = 5, BitDepth = 1234567, Flow = 12345.678, Pressure = 0.05, AxialLoad = -5.5, BlockPosition = -12345 },
                },
            };
            var file = Path.Combine(TempDir(), "numbers.las");

            try
            {
                CultureInfo.CurrentCulture = culture;
                new ReprotGeneratorLas(source).Make(file);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }

            Assert.Equal("5.00", HeaderValue(Lines(file), "STRT.M"));
            // Fields are right-aligned to 7 characters with point decimals. 1234567 becomes 1.2E+6
            // and -12345 becomes -12E+3, while 12345.678 keeps one decimal as 12345.7 and 0.05
            // keeps two.
            Assert.Equal("    5.0 1.2E+6 12345.7   0.05   -5.5 -12E+3 -32768 -32768 -32768   -5.5 -32768", Assert.Single(DataLines(file)));
        }
    }
}
