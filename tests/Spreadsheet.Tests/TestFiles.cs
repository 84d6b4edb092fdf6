using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Syncfusion.EJ2.Spreadsheet;
using Xunit;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// The test classes that call Workbook.Open, Workbook.Save or SpreadsheetRenderer.Open: they share the library's one
    /// Workbook instance (its workbook field and its cache), so they run one at a time.
    /// </summary>
    [CollectionDefinition(nameof(WorkbookInstanceCollection))]
    public class WorkbookInstanceCollection
    {
    }

    /// <summary>
    /// Files made for the tests, and the library's public calls on them.
    /// </summary>
    internal static class TestFiles
    {
        /// <summary>A one-pixel PNG picture.</summary>
        internal static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");

        /// <summary>The picture as a data URI, as the client sends pictures.</summary>
        internal static readonly string PngDataUri = "data:image/png;base64," + Convert.ToBase64String(Png);

        /// <summary>
        /// The library reads and writes numbers, dates and list separators in the current culture: every test thread
        /// uses the invariant culture unless a test sets another, whatever the machine's culture.
        /// </summary>
        [ModuleInitializer]
        internal static void UseInvariantCulture()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Two sheets with numbers, text, a formula, a bold cell and a merged range.
        /// </summary>
        internal static byte[] SmallWorkbook()
        {
            using var book = new XLWorkbook();
            var first = book.AddWorksheet("Data");
            first.Cell("A1").Value = "Item";
            first.Cell("B1").Value = "Price";
            first.Cell("A2").Value = "Pen";
            first.Cell("B2").Value = 12.5;
            first.Cell("A3").Value = "Book";
            first.Cell("B3").Value = 30;
            first.Cell("B4").FormulaA1 = "SUM(B2:B3)";
            first.Cell("A1").Style.Font.Bold = true;
            first.Range("D1:E2").Merge();
            book.AddWorksheet("Notes").Cell("A1").Value = "second";
            return Save(book);
        }

        internal static byte[] Save(XLWorkbook book)
        {
            using var stream = new MemoryStream();
            book.SaveAs(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// A listener on a free loopback port that answers its first request with the body; the task ends once it has.
        /// </summary>
        internal static (HttpListener Listener, string Url, Task Served) Serve(byte[] body)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return (listener, url, Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }));
        }

        /// <summary>
        /// The bytes opened by the stand-in's engine, as a host does for collaborative editing.
        /// </summary>
        internal static Syncfusion.XlsIO.IWorkbook OpenWithEngine(byte[] bytes)
        {
            var engine = new Syncfusion.XlsIO.ExcelEngine();
            return engine.Excel.Workbooks.Open(new MemoryStream(bytes), Syncfusion.XlsIO.ExcelOpenType.Automatic);
        }

        /// <summary>
        /// The workbook saved in its own format (xlsx), as a host saves it after collaborative editing.
        /// </summary>
        internal static byte[] Save(Syncfusion.XlsIO.IWorkbook workbook)
        {
            var stream = new MemoryStream();
            workbook.SaveAs(stream, Syncfusion.XlsIO.ExcelSaveType.SaveAsXLS);
            return stream.ToArray();
        }

        /// <summary>
        /// The workbook saved (xlsx) and opened again with ClosedXML.
        /// </summary>
        internal static XLWorkbook Reopen(Syncfusion.XlsIO.IWorkbook workbook)
        {
            return new XLWorkbook(new MemoryStream(Save(workbook)));
        }

        /// <summary>
        /// The object of a JSON text written as in the tests, with ' for " (so the text needs no escapes).
        /// </summary>
        internal static T FromQuotedJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json.Replace('\'', '"'));
        }

        /// <summary>
        /// UpdateAction on the workbook with one batch of operations, as a client sends them (each written with ' for ").
        /// </summary>
        internal static void Apply(Syncfusion.XlsIO.IWorkbook workbook, params string[] operations)
        {
            var action = FromQuotedJson<ActionInfo>("{'operations':[" + string.Join(",", operations) + "]}");
            new CollaborativeEditingHandler(workbook).UpdateAction(action);
        }

        /// <summary>
        /// The file that Workbook.Save gives for the settings, as bytes.
        /// </summary>
        internal static byte[] SaveBytes(SaveSettings settings)
        {
            var bytes = new MemoryStream();
            Workbook.Save(settings).FileStream.CopyTo(bytes);
            return bytes.ToArray();
        }

        internal static IFormFile FormFile(byte[] bytes, string fileName, string contentType = "application/octet-stream")
        {
            return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", fileName) { Headers = new HeaderDictionary(), ContentType = contentType };
        }

        /// <summary>
        /// Workbook.Open on the bytes, as the host does with a posted file; returns the JSON's Workbook object.
        /// </summary>
        internal static JsonElement Open(byte[] bytes, string fileName, OpenRequest request = null)
        {
            request ??= new OpenRequest();
            request.File = FormFile(bytes, fileName);
            return JsonDocument.Parse(Workbook.Open(request)).RootElement.GetProperty("Workbook");
        }

        /// <summary>
        /// The cell at the given zero-based row and column of an opened sheet, or an empty element.
        /// </summary>
        internal static JsonElement Cell(JsonElement sheet, int row, int column)
        {
            var rows = sheet.GetProperty("rows");
            int r = 0;
            foreach (var rowElement in rows.EnumerateArray())
            {
                if (rowElement.TryGetProperty("index", out var index)) r = index.GetInt32();
                if (r == row && rowElement.TryGetProperty("cells", out var cells))
                {
                    int c = 0;
                    foreach (var cell in cells.EnumerateArray())
                    {
                        if (cell.TryGetProperty("index", out var cellIndex)) c = cellIndex.GetInt32();
                        if (c == column) return cell;
                        c++;
                    }
                }

                r++;
            }

            return default;
        }

        /// <summary>
        /// The element at a path of property names and array positions: a string's text, any other element's raw JSON,
        /// or null where the path ends early.
        /// </summary>
        internal static string Text(JsonElement element, params object[] path)
        {
            foreach (object step in path)
            {
                if (step is int index ? element.ValueKind != JsonValueKind.Array || index >= element.GetArrayLength() : element.ValueKind != JsonValueKind.Object || !element.TryGetProperty((string)step, out _)) return null;
                element = step is int i ? element[i] : element.GetProperty((string)step);
            }

            return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Undefined ? null : element.GetRawText();
        }
    }
}
