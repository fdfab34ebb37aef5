// Пример: выполняет роль программы, загружающей генератор отчетов. Читает скважину и строки
// САУБ из JSON, передает их генератору ReprotGeneratorLas и пишет отчет LAS.
using AsbSaubReport.Model;
using AsbSaubReportLas;
using AsbSaubReportLas.Example;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

// With no arguments it prints usage and exits with code 1. The optional report file, begin and end
// follow the JSON path in that order.
if (args.Length == 0)
{
    Console.WriteLine("usage: dotnet run --project example -- <data.json> [report file] [begin] [end]");
    return 1;
}

using var json = JsonDocument.Parse(File.ReadAllText(args[0]));
var well = json.RootElement.GetProperty("Well").Deserialize<WellInfoReport>()!;
// Each element of Rows gives both its Date and the row fields from the same JSON object, and the
// list keeps file order.
var rows = json.RootElement.GetProperty("Rows").EnumerateArray()
    .Select(r => (Date: r.GetProperty("Date").GetDateTime(), Row: r.Deserialize<DataSaubReport>()!))
    .ToList();

// When begin or end are not given, the first and last rows' dates are used, which needs at least
// one row. Command-line dates are parsed with the invariant culture.
var generator = new ReprotGeneratorLas(new JsonDataSource(well, rows))
{
    Begin = args.Length > 2 ? DateTime.Parse(args[2], CultureInfo.InvariantCulture) : rows[0].Date,
    End = args.Length > 3 ? DateTime.Parse(args[3], CultureInfo.InvariantCulture) : rows[^1].Date,
};
generator.OnProgress += (_, e) => Console.WriteLine($"{e.Progress,5:0.#}% {e.Operation} {e.CurrentPage}/{e.TotalPages}");

Console.WriteLine($"pages: {generator.GetPagesCount()}");
// Without a second argument the generator's suggested file name is used.
generator.Make(args.Length > 1 ? args[1] : generator.GetReportDefaultFileName());
return 0;
