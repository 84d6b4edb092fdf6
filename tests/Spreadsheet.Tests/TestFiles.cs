using System.IO;
using System.Text.Json;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Http;
using Syncfusion.EJ2.Spreadsheet;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// Files made for the tests, and the library's public calls on them.
    /// </summary>
    internal static class TestFiles
    {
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
        /// The bytes opened by the stand-in's engine, as a host does for collaborative editing.
        /// </summary>
        internal static Syncfusion.XlsIO.IWorkbook OpenWithEngine(byte[] bytes)
        {
            var engine = new Syncfusion.XlsIO.ExcelEngine();
            return engine.Excel.Workbooks.Open(new MemoryStream(bytes), Syncfusion.XlsIO.ExcelOpenType.Automatic);
        }

        /// <summary>
        /// The workbook saved (xlsx) and opened again with ClosedXML.
        /// </summary>
        internal static XLWorkbook Reopen(Syncfusion.XlsIO.IWorkbook workbook)
        {
            var stream = new MemoryStream();
            workbook.SaveAs(stream, Syncfusion.XlsIO.ExcelSaveType.SaveAsXLS);
            stream.Position = 0;
            return new XLWorkbook(stream);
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
    }
}
