// Stand-in for the external spreadsheet library: the readers and writers of the non-xlsx file formats (csv, xls, xlsb, encrypted xlsx), written from the calls that src/ makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using ExcelDataReader;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Reads and writes the file formats other than plain xlsx.</summary>
    internal static class FileFormats
    {
        private static readonly byte[] OleSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        /// <summary>Reads a csv stream split by the separator into a new workbook with one sheet.</summary>
        internal static XLWorkbook ReadCsv(Stream stream, string separator)
        {
            if (string.IsNullOrEmpty(separator))
            {
                separator = ",";
            }
            string text;
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                text = reader.ReadToEnd();
            }
            XLWorkbook book = new XLWorkbook();
            IXLWorksheet sheet = book.AddWorksheet("Sheet1");
            int row = 1;
            foreach (List<string> fields in ParseCsv(text, separator))
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    string field = fields[i];
                    if (field.Length == 0)
                    {
                        continue;
                    }
                    IXLCell cell = sheet.Cell(row, i + 1);
                    double number;
                    if (double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                        || double.TryParse(field, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                    {
                        cell.Value = number;
                    }
                    else
                    {
                        cell.Value = field;
                    }
                }
                row++;
            }
            return book;
        }

        /// <summary>Splits csv text into records of fields: quoted fields, doubled quotes and line breaks inside quotes.</summary>
        private static List<List<string>> ParseCsv(string text, string separator)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool fieldStarted = false;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                    i++;
                }
                else if (c == '"' && field.Length == 0)
                {
                    quoted = true;
                    fieldStarted = true;
                    i++;
                }
                else if (string.CompareOrdinal(text, i, separator, 0, separator.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    fieldStarted = true;
                    i += separator.Length;
                }
                else if (c == '\r' || c == '\n')
                {
                    fields.Add(field.ToString());
                    records.Add(fields);
                    fields = new List<string>();
                    field.Clear();
                    fieldStarted = false;
                    i += c == '\r' && i + 1 < text.Length && text[i + 1] == '\n' ? 2 : 1;
                }
                else
                {
                    field.Append(c);
                    fieldStarted = true;
                    i++;
                }
            }
            if (fieldStarted || field.Length > 0 || fields.Count > 0)
            {
                fields.Add(field.ToString());
                records.Add(fields);
            }
            return records;
        }

        /// <summary>Reads an xls or xlsb stream into a new workbook.</summary>
        internal static XLWorkbook ReadWithDataReader(Stream stream)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            MemoryStream data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            XLWorkbook book = new XLWorkbook();
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(data))
            {
                do
                {
                    IXLWorksheet sheet = book.AddWorksheet(reader.Name);
                    if (reader.VisibleState == "hidden")
                    {
                        sheet.Visibility = XLWorksheetVisibility.Hidden;
                    }
                    else if (reader.VisibleState == "veryhidden")
                    {
                        sheet.Visibility = XLWorksheetVisibility.VeryHidden;
                    }
                    List<double> heights = new List<double>();
                    int row = 0;
                    while (reader.Read())
                    {
                        row++;
                        heights.Add(reader.RowHeight);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            SetReadValue(sheet.Cell(row, i + 1), reader.GetValue(i), reader.GetNumberFormatIndex(i), reader.GetNumberFormatString(i));
                        }
                    }
                    ApplyRowHeights(sheet, heights);
                    List<double> widths = new List<double>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        widths.Add(reader.GetColumnWidth(i));
                    }
                    ApplyColumnWidths(sheet, widths);
                    if (reader.MergeCells != null)
                    {
                        foreach (CellRange merge in reader.MergeCells)
                        {
                            sheet.Range(merge.FromRow + 1, merge.FromColumn + 1, merge.ToRow + 1, merge.ToColumn + 1).Merge();
                        }
                    }
                }
                while (reader.NextResult());
            }
            if (book.Worksheets.Count == 0)
            {
                book.AddWorksheet("Sheet1");
            }
            return book;
        }

        /// <summary>Puts a value read by ExcelDataReader into a cell, with its number format.</summary>
        private static void SetReadValue(IXLCell cell, object value, int formatIndex, string format)
        {
            if (value == null)
            {
                return;
            }
            switch (value)
            {
                case double d:
                    cell.Value = d;
                    break;
                case int n:
                    cell.Value = n;
                    break;
                case bool b:
                    cell.Value = b;
                    break;
                case DateTime date:
                    cell.Value = date;
                    break;
                case TimeSpan time:
                    cell.Value = time;
                    break;
                default:
                    cell.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }
            if (value is string || formatIndex <= 0)
            {
                return;
            }
            if (formatIndex < 164)
            {
                // A built-in format keeps its number, so it shows as the built-in format does.
                cell.Style.NumberFormat.NumberFormatId = formatIndex;
            }
            else if (!string.IsNullOrEmpty(format))
            {
                cell.Style.NumberFormat.Format = format;
            }
        }

        /// <summary>Takes the most common row height as the sheet's default and sets the other rows' heights.</summary>
        private static void ApplyRowHeights(IXLWorksheet sheet, List<double> heights)
        {
            List<double> used = heights.Where(h => h > 0).ToList();
            if (used.Count == 0)
            {
                return;
            }
            double common = used.GroupBy(h => h).OrderByDescending(g => g.Count()).First().Key;
            sheet.RowHeight = common;
            for (int i = 0; i < heights.Count; i++)
            {
                if (heights[i] == 0)
                {
                    sheet.Row(i + 1).Hide();
                }
                else if (heights[i] != common)
                {
                    sheet.Row(i + 1).Height = heights[i];
                }
            }
        }

        /// <summary>Takes the most common column width as the sheet's default and sets the other columns' widths.</summary>
        private static void ApplyColumnWidths(IXLWorksheet sheet, List<double> widths)
        {
            List<double> used = widths.Where(w => w > 0).ToList();
            if (used.Count == 0)
            {
                return;
            }
            double common = used.GroupBy(w => w).OrderByDescending(g => g.Count()).First().Key;
            sheet.ColumnWidth = common;
            for (int i = 0; i < widths.Count; i++)
            {
                if (widths[i] == 0)
                {
                    sheet.Column(i + 1).Hide();
                }
                else if (widths[i] != common)
                {
                    sheet.Column(i + 1).Width = widths[i];
                }
            }
        }

        /// <summary>Decrypts an encrypted xlsx stream with the password and returns the plain xlsx bytes.</summary>
        internal static MemoryStream Decrypt(Stream stream, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("Workbook is protected and password wasn't specified.");
            }
            // NPOI looks the agile (and standard xlsx) crypto types up among the loaded assemblies: load NPOI.OOXML first.
            if (typeof(NPOI.POIFS.Crypt.Agile.AgileDecryptor).Assembly == null)
            {
                throw new InvalidOperationException("NPOI.OOXML is not loaded.");
            }
            POIFSFileSystem fs = new POIFSFileSystem(CopyFromStart(stream));
            EncryptionInfo info = new EncryptionInfo(fs);
            Decryptor decryptor = Decryptor.GetInstance(info);
            if (!decryptor.VerifyPassword(password))
            {
                throw new Exception("The password is incorrect.");
            }
            MemoryStream result = new MemoryStream();
            using (Stream plain = decryptor.GetDataStream(fs))
            {
                plain.CopyTo(result);
            }
            result.Position = 0;
            return result;
        }

        /// <summary>Whether the stream is an OLE compound file holding an EncryptionInfo stream.</summary>
        internal static bool IsEncrypted(Stream stream)
        {
            stream.Position = 0;
            byte[] head = new byte[OleSignature.Length];
            int read = stream.Read(head, 0, head.Length);
            stream.Position = 0;
            if (read < head.Length || !head.SequenceEqual(OleSignature))
            {
                return false;
            }
            POIFSFileSystem fs = new POIFSFileSystem(CopyFromStart(stream));
            return fs.Root.HasEntry("EncryptionInfo");
        }

        /// <summary>Copies the whole stream into a new memory stream and puts the source back at 0.</summary>
        private static MemoryStream CopyFromStart(Stream stream)
        {
            stream.Position = 0;
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            stream.Position = 0;
            copy.Position = 0;
            return copy;
        }

        /// <summary>Writes the workbook's active sheet as csv with the separator.</summary>
        internal static void WriteCsv(WorkbookImpl workbook, Stream stream, string separator)
        {
            if (string.IsNullOrEmpty(separator))
            {
                separator = ",";
            }
            XLWorkbook book = workbook.Book;
            IXLWorksheet sheet = book.Worksheets.FirstOrDefault(w => w.TabActive) ?? book.Worksheets.First();
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                IXLCell last = sheet.LastCellUsed(XLCellsUsedOptions.Contents);
                if (last == null)
                {
                    return;
                }
                int lastRow = last.Address.RowNumber;
                int lastColumn = sheet.LastColumnUsed(XLCellsUsedOptions.Contents).ColumnNumber();
                for (int r = 1; r <= lastRow; r++)
                {
                    for (int c = 1; c <= lastColumn; c++)
                    {
                        if (c > 1)
                        {
                            writer.Write(separator);
                        }
                        string text = sheet.Cell(r, c).GetFormattedString();
                        if (text.Contains(separator) || text.Contains('"') || text.Contains('\n') || text.Contains('\r'))
                        {
                            text = "\"" + text.Replace("\"", "\"\"") + "\"";
                        }
                        writer.Write(text);
                    }
                    writer.Write("\r\n");
                }
            }
        }

        /// <summary>Writes the workbook as an xls file.</summary>
        internal static void WriteXls(WorkbookImpl workbook, Stream stream)
        {
            HSSFWorkbook xls = new HSSFWorkbook();
            Dictionary<string, ICellStyle> formatStyles = new Dictionary<string, ICellStyle>();
            foreach (IXLWorksheet sheet in workbook.Book.Worksheets)
            {
                ISheet target = xls.CreateSheet(sheet.Name);
                int index = xls.GetSheetIndex(target);
                if (sheet.Visibility == XLWorksheetVisibility.Hidden)
                {
                    xls.SetSheetHidden(index, SheetState.Hidden);
                }
                else if (sheet.Visibility == XLWorksheetVisibility.VeryHidden)
                {
                    xls.SetSheetHidden(index, SheetState.VeryHidden);
                }
                if (sheet.TabActive)
                {
                    xls.SetActiveSheet(index);
                }
                target.DefaultColumnWidth = (int)Math.Round(sheet.ColumnWidth);
                target.DefaultRowHeightInPoints = (float)sheet.RowHeight;
                foreach (IXLCell cell in sheet.CellsUsed(XLCellsUsedOptions.Contents))
                {
                    IRow row = target.GetRow(cell.Address.RowNumber - 1) ?? target.CreateRow(cell.Address.RowNumber - 1);
                    ICell xlsCell = row.CreateCell(cell.Address.ColumnNumber - 1);
                    WriteXlsCell(xls, cell, xlsCell, formatStyles);
                }
                foreach (IXLRange merge in sheet.MergedRanges)
                {
                    target.AddMergedRegion(new CellRangeAddress(merge.RangeAddress.FirstAddress.RowNumber - 1, merge.RangeAddress.LastAddress.RowNumber - 1,
                        merge.RangeAddress.FirstAddress.ColumnNumber - 1, merge.RangeAddress.LastAddress.ColumnNumber - 1));
                }
                IXLColumn lastColumn = sheet.LastColumnUsed(XLCellsUsedOptions.All);
                int columns = lastColumn == null ? 0 : lastColumn.ColumnNumber();
                for (int c = 1; c <= columns; c++)
                {
                    IXLColumn column = sheet.Column(c);
                    if (column.Width != sheet.ColumnWidth)
                    {
                        target.SetColumnWidth(c - 1, (int)Math.Min(255 * 256, Math.Round(column.Width * 256)));
                    }
                    if (column.IsHidden)
                    {
                        target.SetColumnHidden(c - 1, true);
                    }
                }
                IXLRow lastRow = sheet.LastRowUsed(XLCellsUsedOptions.All);
                int rows = lastRow == null ? 0 : lastRow.RowNumber();
                for (int r = 1; r <= rows; r++)
                {
                    IXLRow source = sheet.Row(r);
                    if (source.Height != sheet.RowHeight || source.IsHidden)
                    {
                        IRow row = target.GetRow(r - 1) ?? target.CreateRow(r - 1);
                        row.HeightInPoints = (float)source.Height;
                        row.ZeroHeight = source.IsHidden;
                    }
                }
            }
            if (xls.NumberOfSheets == 0)
            {
                xls.CreateSheet("Sheet1");
            }
            xls.Write(stream, true);
        }

        /// <summary>Copies one ClosedXML cell (formula or value, and its number format) into an xls cell.</summary>
        private static void WriteXlsCell(HSSFWorkbook xls, IXLCell cell, ICell target, Dictionary<string, ICellStyle> formatStyles)
        {
            XLCellValue value = cell.Value;
            if (cell.HasFormula)
            {
                try
                {
                    target.SetCellFormula(cell.FormulaA1);
                }
                catch (Exception)
                {
                    // A formula that the xls writer can't parse is written as its last value.
                    target.SetCellType(CellType.Blank);
                }
            }
            if (value.IsNumber)
            {
                target.SetCellValue(value.GetNumber());
            }
            else if (value.IsDateTime)
            {
                target.SetCellValue(value.GetDateTime().ToOADate());
            }
            else if (value.IsTimeSpan)
            {
                target.SetCellValue(value.GetTimeSpan().TotalDays);
            }
            else if (value.IsBoolean)
            {
                target.SetCellValue(value.GetBoolean());
            }
            else if (value.IsText)
            {
                target.SetCellValue(value.GetText());
            }
            else if (value.IsError && target.CellType != CellType.Formula)
            {
                target.SetCellErrorValue(FormulaError.ForString(value.GetError() switch
                {
                    XLError.DivisionByZero => "#DIV/0!",
                    XLError.NameNotRecognized => "#NAME?",
                    XLError.NoValueAvailable => "#N/A",
                    XLError.NullValue => "#NULL!",
                    XLError.NumberInvalid => "#NUM!",
                    XLError.CellReference => "#REF!",
                    _ => "#VALUE!"
                }).Code);
            }
            string format = cell.Style.NumberFormat.Format;
            if (string.IsNullOrEmpty(format) && cell.Style.NumberFormat.NumberFormatId > 0)
            {
                format = BuiltinFormats.GetBuiltinFormat(cell.Style.NumberFormat.NumberFormatId);
            }
            if ((string.IsNullOrEmpty(format) || format == "General") && value.IsDateTime)
            {
                format = BuiltinFormats.GetBuiltinFormat(14);
            }
            else if ((string.IsNullOrEmpty(format) || format == "General") && value.IsTimeSpan)
            {
                format = "[h]:mm:ss";
            }
            if (!string.IsNullOrEmpty(format) && format != "General")
            {
                ICellStyle style;
                if (!formatStyles.TryGetValue(format, out style))
                {
                    style = xls.CreateCellStyle();
                    style.DataFormat = xls.CreateDataFormat().GetFormat(format);
                    formatStyles[format] = style;
                }
                target.CellStyle = style;
            }
        }
    }
}
