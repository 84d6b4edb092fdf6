// Stand-in for the external spreadsheet library: the readers and writers of the non-xlsx file formats (csv, xls, xlsb, encrypted xlsx), written from the calls that src/ makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ClosedXML.Excel;
using ExcelDataReader;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.POIFS.Crypt;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Reads and writes the file formats other than plain xlsx.</summary>
    internal static class FileFormats
    {
        internal const int XlsMaxRows = 65536;
        internal const int XlsMaxColumns = 256;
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
                    if ((double.TryParse(field, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                        || double.TryParse(field, NumberStyles.Float, CultureInfo.CurrentCulture, out number)) && double.IsFinite(number))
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

        /// <summary>Reads an xls stream through ExcelDataReader into a new workbook (an xlsb file is read by XlsbReader: ExcelDataReader 3.6.0 has none).</summary>
        internal static XLWorkbook ReadWithDataReader(Stream stream)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            XLWorkbook book = new XLWorkbook();
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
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
                            // ExcelDataReader gives only each cell's value and number format, so
                            // in this stub an xls formula comes in as its last value, and fonts,
                            // fills and borders are lost. Syncfusion XlsIO keeps an xls file's
                            // formulas and cell styles when it opens one.
                            object value = reader.GetValue(i);
                            if (value != null)
                            {
                                SetReadValue(sheet.Cell(row, i + 1), value, reader.GetNumberFormatIndex(i), reader.GetNumberFormatString(i));
                            }
                        }
                    }
                    ApplySizes(heights, common => sheet.RowHeight = common, i => sheet.Row(i).Hide(), (i, height) => sheet.Row(i).Height = height);
                    List<double> widths = new List<double>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        widths.Add(reader.GetColumnWidth(i));
                    }
                    ApplySizes(widths, common => sheet.ColumnWidth = common, i => sheet.Column(i).Hide(), (i, width) => sheet.Column(i).Width = width);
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
            ApplyFormat(cell, formatIndex, format);
        }

        /// <summary>Gives a cell its number format: a common built-in one by its number (it then shows as built in), any other by its code.</summary>
        internal static void ApplyFormat(IXLCell cell, int formatId, string code)
        {
            if (formatId <= 22 || (formatId >= 37 && formatId <= 49) || string.IsNullOrEmpty(code))
            {
                cell.Style.NumberFormat.NumberFormatId = formatId;
            }
            else
            {
                cell.Style.NumberFormat.Format = code;
            }
        }

        /// <summary>
        /// Takes the most common row height (or column width) of <paramref name="sizes"/> as the sheet's default, hides
        /// the rows (columns) of size 0 and sets the other sizes; the actions take one-based numbers.
        /// </summary>
        private static void ApplySizes(List<double> sizes, Action<double> setDefault, Action<int> hide, Action<int, double> set)
        {
            List<double> used = sizes.Where(s => s > 0).ToList();
            if (used.Count == 0)
            {
                return;
            }
            double common = used.GroupBy(s => s).OrderByDescending(g => g.Count()).First().Key;
            setDefault(common);
            for (int i = 0; i < sizes.Count; i++)
            {
                if (sizes[i] == 0)
                {
                    hide(i + 1);
                }
                else if (sizes[i] != common)
                {
                    set(i + 1, sizes[i]);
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
            RuntimeHelpers.RunClassConstructor(typeof(NPOI.POIFS.Crypt.Agile.AgileDecryptor).TypeHandle);
            POIFSFileSystem fs = new POIFSFileSystem(CopyFromStart(stream));
            EncryptionInfo info = new EncryptionInfo(fs);
            Decryptor decryptor = Decryptor.GetInstance(info);
            if (!decryptor.VerifyPassword(password))
            {
                throw new Exception("The password is incorrect.");
            }
            // Read to the package's length: the standard (non-agile) decryptor's stream breaks Stream.CopyTo.
            using (Stream plain = decryptor.GetDataStream(fs))
            {
                return new MemoryStream(NPOI.Util.IOUtils.ToByteArray(plain, (int)decryptor.GetLength()));
            }
        }

        /// <summary>Whether the bytes start as an OLE compound file (an xls file, or an encrypted xlsx).</summary>
        internal static bool IsCompoundFile(byte[] bytes)
        {
            return bytes.Length >= OleSignature.Length && bytes.Take(OleSignature.Length).SequenceEqual(OleSignature);
        }

        /// <summary>Whether the compound file holds an EncryptionInfo stream.</summary>
        internal static bool IsEncrypted(Stream stream)
        {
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
            IXLWorksheet sheet = book.Worksheets.FirstOrDefault(w => w.TabActive) ?? book.Worksheets.FirstOrDefault();
            if (sheet == null)
            {
                return;
            }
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
            // In this stub, only cell values and formulas, cell styles, merges, column widths, row
            // heights, sheet visibility and defined names reach the xls file. Syncfusion XlsIO
            // also writes charts, pictures and comments when it saves as xls.
            HSSFWorkbook xls = new HSSFWorkbook();
            Dictionary<(IXLStyle, string), ICellStyle> styles = new Dictionary<(IXLStyle, string), ICellStyle>();
            Dictionary<(byte, byte, byte), short> colors = new Dictionary<(byte, byte, byte), short>();
            List<IXLWorksheet> sheets = workbook.Book.Worksheets.ToList();
            // All sheets and names (the workbook's, then each sheet's) first, so that formulas can refer to any of them.
            foreach (IXLWorksheet sheet in sheets)
            {
                xls.CreateSheet(sheet.Name);
            }
            for (int index = -1; index < sheets.Count; index++)
            {
                foreach (IXLDefinedName source in index < 0 ? workbook.Book.DefinedNames : sheets[index].DefinedNames)
                {
                    NPOI.SS.UserModel.IName name = xls.CreateName();
                    try
                    {
                        name.SheetIndex = index;
                        name.NameName = source.Name;
                        name.RefersToFormula = source.RefersTo;
                    }
                    catch (Exception)
                    {
                        // A name that the xls writer can't parse is left out.
                        xls.RemoveName(name);
                    }
                }
            }
            for (int index = 0; index < sheets.Count; index++)
            {
                IXLWorksheet sheet = sheets[index];
                ISheet target = xls.GetSheetAt(index);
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
                // An xls sheet holds 65536 rows and 256 columns: what lies beyond is not written.
                foreach (IXLCell cell in sheet.CellsUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats))
                {
                    if (cell.Address.RowNumber <= XlsMaxRows && cell.Address.ColumnNumber <= XlsMaxColumns)
                    {
                        IRow row = target.GetRow(cell.Address.RowNumber - 1) ?? target.CreateRow(cell.Address.RowNumber - 1);
                        WriteXlsCell(xls, cell, row.CreateCell(cell.Address.ColumnNumber - 1), styles, colors);
                    }
                }
                foreach (IXLRange merge in sheet.MergedRanges)
                {
                    IXLRangeAddress address = merge.RangeAddress;
                    if (address.LastAddress.RowNumber <= XlsMaxRows && address.LastAddress.ColumnNumber <= XlsMaxColumns)
                    {
                        target.AddMergedRegion(new CellRangeAddress(address.FirstAddress.RowNumber - 1, address.LastAddress.RowNumber - 1,
                            address.FirstAddress.ColumnNumber - 1, address.LastAddress.ColumnNumber - 1));
                    }
                }
                foreach (IXLColumn column in sheet.Columns())
                {
                    int c = column.ColumnNumber();
                    if (c <= XlsMaxColumns && column.Width != sheet.ColumnWidth)
                    {
                        target.SetColumnWidth(c - 1, (int)Math.Min(255 * 256, Math.Round(column.Width * 256)));
                    }
                    if (c <= XlsMaxColumns && column.IsHidden)
                    {
                        target.SetColumnHidden(c - 1, true);
                    }
                }
                foreach (IXLRow source in sheet.Rows())
                {
                    int r = source.RowNumber();
                    if (r <= XlsMaxRows && (source.Height != sheet.RowHeight || source.IsHidden))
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

        /// <summary>Copies one ClosedXML cell (formula or value, and its style with its number format) into an xls cell.</summary>
        private static void WriteXlsCell(HSSFWorkbook xls, IXLCell cell, ICell target, Dictionary<(IXLStyle, string), ICellStyle> styles, Dictionary<(byte, byte, byte), short> colors)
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
            // One xls style for each distinct style and number format: an xls file holds about 4000.
            ICellStyle style;
            if (!styles.TryGetValue((cell.Style, format), out style))
            {
                style = XlsStyle(xls, cell.Style, cell.Worksheet.Workbook, colors);
                if (!string.IsNullOrEmpty(format) && format != "General")
                {
                    style.DataFormat = xls.CreateDataFormat().GetFormat(format);
                }
                styles[(cell.Style, format)] = style;
            }
            target.CellStyle = style;
        }

        /// <summary>Makes the xls style of a ClosedXML style: font, solid fill, the four borders and alignment.</summary>
        private static ICellStyle XlsStyle(HSSFWorkbook xls, IXLStyle source, IXLWorkbook book, Dictionary<(byte, byte, byte), short> colors)
        {
            ICellStyle style = xls.CreateCellStyle();
            IXLFont from = source.Font;
            short color = XlsColor(xls, from.FontColor, book, colors), height = (short)Math.Round(from.FontSize * 20);
            FontUnderlineType underline = Enum.Parse<FontUnderlineType>(from.Underline.ToString());
            NPOI.SS.UserModel.IFont font = xls.FindFont(from.Bold, color, height, from.FontName, from.Italic, from.Strikethrough, FontSuperScript.None, underline);
            if (font == null)
            {
                font = xls.CreateFont();
                font.IsBold = from.Bold;
                font.Color = color;
                font.FontHeight = height;
                font.FontName = from.FontName;
                font.IsItalic = from.Italic;
                font.IsStrikeout = from.Strikethrough;
                font.Underline = underline;
            }
            style.SetFont(font);
            if (source.Fill.PatternType == XLFillPatternValues.Solid)
            {
                style.FillPattern = FillPattern.SolidForeground;
                style.FillForegroundColor = XlsColor(xls, source.Fill.BackgroundColor, book, colors);
            }
            IXLBorder border = source.Border;
            BorderStyle Line(XLBorderStyleValues line) => Enum.Parse<BorderStyle>(line.ToString().Replace("Slant", "Slanted"));
            style.BorderLeft = Line(border.LeftBorder);
            style.BorderRight = Line(border.RightBorder);
            style.BorderTop = Line(border.TopBorder);
            style.BorderBottom = Line(border.BottomBorder);
            style.LeftBorderColor = XlsColor(xls, border.LeftBorderColor, book, colors);
            style.RightBorderColor = XlsColor(xls, border.RightBorderColor, book, colors);
            style.TopBorderColor = XlsColor(xls, border.TopBorderColor, book, colors);
            style.BottomBorderColor = XlsColor(xls, border.BottomBorderColor, book, colors);
            style.Alignment = Enum.Parse<HorizontalAlignment>(source.Alignment.Horizontal.ToString().Replace("CenterContinuous", "CenterSelection"));
            style.VerticalAlignment = Enum.Parse<VerticalAlignment>(source.Alignment.Vertical.ToString());
            style.WrapText = source.Alignment.WrapText;
            style.Indention = (short)source.Alignment.Indent;
            return style;
        }

        /// <summary>
        /// The palette index of a colour: an entry of that colour, else an entry that no written colour uses set to it,
        /// else (the palette's 56 entries all used) the nearest entry.
        /// </summary>
        private static short XlsColor(HSSFWorkbook xls, XLColor source, IXLWorkbook book, Dictionary<(byte, byte, byte), short> colors)
        {
            Syncfusion.Drawing.Color color = XLColorConvert.ToColor(source, book, System.Drawing.Color.Black);
            short index;
            if (!colors.TryGetValue((color.R, color.G, color.B), out index))
            {
                HSSFPalette palette = xls.GetCustomPalette();
                HSSFColor found = palette.FindColor(color.R, color.G, color.B);
                short free = Enumerable.Range(8, 56).Select(i => (short)i).LastOrDefault(i => !colors.ContainsValue(i));
                if (found == null && free > 0)
                {
                    palette.SetColorAtIndex(free, color.R, color.G, color.B);
                }
                index = (found ?? palette.FindSimilarColor(color.R, color.G, color.B)).Indexed;
                colors[(color.R, color.G, color.B)] = index;
            }
            return index;
        }
    }

    /// <summary>A small reader of xlsb (binary records in a zip): sheet names and visibility, cell values (formulas as their last values), number formats, merges, column widths and row heights.</summary>
    internal static class XlsbReader
    {
        private const int RowHeader = 0;
        private const int CellBlank = 1;
        private const int CellRk = 2;
        private const int CellError = 3;
        private const int CellBool = 4;
        private const int CellReal = 5;
        private const int CellString = 6;
        private const int CellSharedString = 7;
        private const int FormulaString = 8;
        private const int FormulaNumber = 9;
        private const int FormulaBool = 10;
        private const int FormulaError = 11;
        private const int CellShortBlank = 12;
        private const int CellShortSharedString = 18;
        private const int SharedStringItem = 19;
        private const int NumberFormat = 44;
        private const int CellFormat = 47;
        private const int ColumnInfo = 60;
        private const int SheetEntry = 156;
        private const int MergeCell = 176;
        private const int SheetFormatInfo = 485;
        private const int BeginCellFormats = 617;
        private const int EndCellFormats = 618;

        /// <summary>Reads the workbook in the zip into a new ClosedXML workbook.</summary>
        internal static XLWorkbook Read(ZipArchive zip)
        {
            List<(string Id, string Type, string Target)> rels = ReadRelationships(zip, "xl/_rels/workbook.bin.rels");
            List<string> strings = new List<string>();
            foreach (byte[] data in Records(zip, Target(rels, "/sharedStrings"), SharedStringItem))
            {
                int offset = 1;
                strings.Add(WideString(data, ref offset));
            }
            Dictionary<int, string> formats = new Dictionary<int, string>();
            List<int> cellFormats = new List<int>();
            bool inCellFormats = false;
            foreach ((int type, byte[] data) in AllRecords(zip, Target(rels, "/styles")))
            {
                if (type == NumberFormat)
                {
                    int offset = 2;
                    formats[BitConverter.ToUInt16(data, 0)] = WideString(data, ref offset);
                }
                inCellFormats = type == BeginCellFormats || (inCellFormats && type != EndCellFormats);
                if (type == CellFormat && inCellFormats)
                {
                    cellFormats.Add(BitConverter.ToUInt16(data, 2));
                }
            }
            XLWorkbook book = new XLWorkbook();
            foreach (byte[] data in Records(zip, "xl/workbook.bin", SheetEntry))
            {
                int offset = 8;
                string id = WideString(data, ref offset);
                string name = WideString(data, ref offset);
                IXLWorksheet sheet = book.AddWorksheet(name);
                uint state = BitConverter.ToUInt32(data, 0);
                sheet.Visibility = state == 1 ? XLWorksheetVisibility.Hidden : state == 2 ? XLWorksheetVisibility.VeryHidden : XLWorksheetVisibility.Visible;
                string path = rels.Where(r => r.Id == id).Select(r => r.Target).FirstOrDefault();
                ReadSheet(zip, path, sheet, strings, formats, cellFormats);
            }
            if (book.Worksheets.Count == 0)
            {
                book.AddWorksheet("Sheet1");
            }
            return book;
        }

        /// <summary>Reads one sheet part's rows, cells, column widths and merges into the sheet.</summary>
        private static void ReadSheet(ZipArchive zip, string path, IXLWorksheet sheet, List<string> strings, Dictionary<int, string> formats, List<int> cellFormats)
        {
            int row = 0;
            int column = 0;
            foreach ((int recordType, byte[] record) in AllRecords(zip, path))
            {
                int type = recordType;
                byte[] data = record;
                if (type >= CellShortBlank && type <= CellShortSharedString)
                {
                    // A short cell record leaves out its column: the one after the previous cell's.
                    type = type - CellShortBlank + CellBlank;
                    data = new byte[record.Length + 4];
                    BitConverter.GetBytes(column).CopyTo(data, 0);
                    record.CopyTo(data, 4);
                }
                if (type >= CellBlank && type <= FormulaError)
                {
                    column = (int)BitConverter.ToUInt32(data, 0) + 1;
                }
                switch (type)
                {
                    case RowHeader:
                        row = (int)BitConverter.ToUInt32(data, 0) + 1;
                        column = 0;
                        if ((data[11] & 0x10) != 0)
                        {
                            sheet.Row(row).Hide();
                        }
                        else if ((data[11] & 0x20) != 0)
                        {
                            sheet.Row(row).Height = BitConverter.ToUInt16(data, 8) / 20.0;
                        }
                        break;
                    case SheetFormatInfo:
                        uint defaultWidth = BitConverter.ToUInt32(data, 0);
                        if (defaultWidth != uint.MaxValue)
                        {
                            sheet.ColumnWidth = defaultWidth / 256.0;
                        }
                        if (BitConverter.ToUInt16(data, 6) > 0)
                        {
                            sheet.RowHeight = BitConverter.ToUInt16(data, 6) / 20.0;
                        }
                        break;
                    case ColumnInfo:
                        int first = (int)BitConverter.ToUInt32(data, 0) + 1;
                        int last = Math.Min((int)BitConverter.ToUInt32(data, 4) + 1, XLHelper.MaxColumnNumber);
                        IXLColumns columns = sheet.Columns(first, last);
                        columns.Width = BitConverter.ToUInt32(data, 8) / 256.0;
                        if ((BitConverter.ToUInt16(data, 16) & 1) != 0)
                        {
                            columns.Hide();
                        }
                        break;
                    case MergeCell:
                        sheet.Range((int)BitConverter.ToUInt32(data, 0) + 1, (int)BitConverter.ToUInt32(data, 8) + 1,
                            (int)BitConverter.ToUInt32(data, 4) + 1, (int)BitConverter.ToUInt32(data, 12) + 1).Merge();
                        break;
                    case CellRk:
                    case CellError:
                    case CellBool:
                    case CellReal:
                    case CellString:
                    case CellSharedString:
                    case FormulaString:
                    case FormulaNumber:
                    case FormulaBool:
                    case FormulaError:
                        IXLCell cell = sheet.Cell(row, (int)BitConverter.ToUInt32(data, 0) + 1);
                        int style = (int)(BitConverter.ToUInt32(data, 4) & 0xFFFFFF);
                        int formatId = style < cellFormats.Count ? cellFormats[style] : 0;
                        string code;
                        formats.TryGetValue(formatId, out code);
                        SetValue(cell, type, data, strings, formatId, code);
                        break;
                }
            }
        }

        /// <summary>Puts one cell record's value into the cell, a number with its format (a date when the format shows a date).</summary>
        private static void SetValue(IXLCell cell, int type, byte[] data, List<string> strings, int formatId, string code)
        {
            int offset = 8;
            switch (type)
            {
                case CellString:
                case FormulaString:
                    cell.Value = WideString(data, ref offset);
                    return;
                case CellSharedString:
                    int index = (int)BitConverter.ToUInt32(data, 8);
                    cell.Value = index < strings.Count ? strings[index] : string.Empty;
                    return;
                case CellBool:
                case FormulaBool:
                    cell.Value = data[8] != 0;
                    return;
                case CellError:
                case FormulaError:
                    cell.Value = ErrorValue(data[8]);
                    return;
            }
            double number = type == CellRk ? RkNumber(BitConverter.ToUInt32(data, 8)) : BitConverter.ToDouble(data, 8);
            bool dateFormat = (formatId >= 14 && formatId <= 22) || (formatId >= 45 && formatId <= 47) || NumberFormatImpl.IsDateTime(code);
            if (formatId > 0 && dateFormat && number >= 0 && number < 2958466)
            {
                cell.Value = DateTime.FromOADate(number);
            }
            else
            {
                cell.Value = number;
            }
            if (formatId > 0)
            {
                FileFormats.ApplyFormat(cell, formatId, code);
            }
        }

        /// <summary>Decodes a packed RK number: an integer or the high 30 bits of a double, maybe times 100.</summary>
        private static double RkNumber(uint rk)
        {
            double value = (rk & 2) != 0 ? (int)rk >> 2 : BitConverter.Int64BitsToDouble((long)(rk & 0xFFFFFFFC) << 32);
            return (rk & 1) != 0 ? value / 100 : value;
        }

        /// <summary>Maps an error code of the binary format to the error value.</summary>
        private static XLError ErrorValue(byte code)
        {
            switch (code)
            {
                case 0x00:
                    return XLError.NullValue;
                case 0x07:
                    return XLError.DivisionByZero;
                case 0x17:
                    return XLError.CellReference;
                case 0x1D:
                    return XLError.NameNotRecognized;
                case 0x24:
                    return XLError.NumberInvalid;
                case 0x2A:
                    return XLError.NoValueAvailable;
                default:
                    return XLError.IncompatibleValue;
            }
        }

        /// <summary>Reads a length-prefixed UTF-16 string (a length of 0xFFFFFFFF is no string).</summary>
        private static string WideString(byte[] data, ref int offset)
        {
            uint length = BitConverter.ToUInt32(data, offset);
            offset += 4;
            if (length == uint.MaxValue)
            {
                return null;
            }
            string text = Encoding.Unicode.GetString(data, offset, (int)length * 2);
            offset += (int)length * 2;
            return text;
        }

        /// <summary>Gets the zip path of the workbook relationship whose type ends with the suffix.</summary>
        private static string Target(List<(string Id, string Type, string Target)> rels, string typeSuffix)
        {
            return rels.Where(r => r.Type.EndsWith(typeSuffix, StringComparison.Ordinal)).Select(r => r.Target).FirstOrDefault();
        }

        /// <summary>Reads the workbook's relationships: id, type and zip path of each.</summary>
        private static List<(string Id, string Type, string Target)> ReadRelationships(ZipArchive zip, string path)
        {
            ZipArchiveEntry entry = zip.GetEntry(path);
            if (entry == null)
            {
                return new List<(string Id, string Type, string Target)>();
            }
            using (Stream stream = entry.Open())
            {
                return System.Xml.Linq.XDocument.Load(stream).Root.Elements()
                    .Select(e => ((string)e.Attribute("Id"), (string)e.Attribute("Type") ?? string.Empty, FullPath((string)e.Attribute("Target"))))
                    .ToList();
            }
        }

        /// <summary>Turns a target relative to xl/ (or absolute from the zip root) into a zip path.</summary>
        private static string FullPath(string target)
        {
            return target == null ? null : target.StartsWith("/", StringComparison.Ordinal) ? target.Substring(1) : "xl/" + target;
        }

        /// <summary>Gets the data of the part's records of one type.</summary>
        private static IEnumerable<byte[]> Records(ZipArchive zip, string path, int recordType)
        {
            return AllRecords(zip, path).Where(r => r.Type == recordType).Select(r => r.Data);
        }

        /// <summary>Reads a part as binary records: a type and a size (each 7 bits a byte, the high bit meaning more), then the data.</summary>
        private static IEnumerable<(int Type, byte[] Data)> AllRecords(ZipArchive zip, string path)
        {
            ZipArchiveEntry entry = path == null ? null : zip.GetEntry(path);
            if (entry == null)
            {
                yield break;
            }
            MemoryStream part = new MemoryStream();
            using (Stream stream = entry.Open())
            {
                stream.CopyTo(part);
            }
            part.Position = 0;
            while (true)
            {
                int type = ReadNumber(part, 2);
                int size = ReadNumber(part, 4);
                if (type < 0 || size < 0)
                {
                    yield break;
                }
                byte[] data = new byte[size];
                part.ReadExactly(data, 0, size);
                yield return (type, data);
            }
        }

        /// <summary>Reads a number stored 7 bits a byte over at most the given bytes; -1 at the end of the part.</summary>
        private static int ReadNumber(Stream stream, int maxBytes)
        {
            int value = 0;
            for (int i = 0; i < maxBytes; i++)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return -1;
                }
                value |= (b & 0x7F) << (7 * i);
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            return value;
        }
    }
}
