// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// Cells of one sheet: one or more rectangular areas, each a ClosedXML range. It is also the
    /// collection of ranges that IRanges.Add fills, and the reusable one-cell range of a sheet.
    /// Rows and columns are one-based; indexers take sheet positions.
    /// </summary>
    public partial class RangeImpl : IRanges, IMigrantRange
    {
        private const int MaxRow = 1048576;
        private const int MaxColumn = 16384;
        private static readonly Regex ColumnRef = new Regex(@"^[A-Z]{1,3}$", RegexOptions.Compiled);
        private static readonly Regex RowRef = new Regex(@"^[0-9]+$", RegexOptions.Compiled);
        private static readonly Regex TrailingNumber = new Regex(@"^(.*?)([0-9]+)$", RegexOptions.Compiled);

        /// <summary>A range of one area; rows and columns are one-based.</summary>
        internal RangeImpl(WorksheetImpl sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            Sheet = sheet;
            Areas.Add(sheet.Sheet.Range(firstRow, firstColumn, lastRow, lastColumn));
        }

        /// <summary>A range of one area, given by its address on the sheet.</summary>
        internal RangeImpl(WorksheetImpl sheet, IXLRangeAddress address)
            : this(sheet, address.FirstAddress.RowNumber, address.FirstAddress.ColumnNumber, address.LastAddress.RowNumber, address.LastAddress.ColumnNumber)
        {
        }

        /// <summary>An empty collection of ranges, filled by Add.</summary>
        internal RangeImpl(WorksheetImpl sheet)
        {
            Sheet = sheet;
        }

        /// <summary>Gets the sheet of this range.</summary>
        internal WorksheetImpl Sheet { get; }

        /// <summary>Gets the ClosedXML ranges of this range's areas.</summary>
        internal List<IXLRange> Areas { get; } = new List<IXLRange>();

        /// <summary>Gives the A1 name of a cell, such as "C5" for column 3, row 5.</summary>
        public static string GetCellName(int column, int row)
        {
            return WorksheetHelper.ColumnName(column) + row.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Gives the note of the first cell, making an empty one if it has none.</summary>
        public IComment AddComment()
        {
            IXLCell cell = FirstCell();
            if (!cell.HasComment)
            {
                cell.CreateComment();
            }
            return new CommentShapeImpl(cell);
        }

        /// <summary>Gets the address with the sheet name and absolute references, such as "Sheet1!$A$1:$B$2"; areas are joined by commas.</summary>
        public string Address
        {
            get { return string.Join(",", Areas.Select(WorksheetHelper.AbsoluteReference)); }
        }

        /// <summary>Gets the address with the sheet name (quoted where needed) and absolute references, such as "'Sheet 1'!$A$1:$B$2".</summary>
        public string AddressGlobal
        {
            get { return Address; }
        }

        /// <summary>Gets the address without the sheet name or "$", such as "A1:B2"; areas are joined by commas.</summary>
        public string AddressLocal
        {
            get { return string.Join(",", Areas.Select(WorksheetHelper.LocalReference)); }
        }

        /// <summary>
        /// Fills <paramref name="destination"/> from this range along the rows or the columns: a series
        /// continues numbers (with the source's step) and text that ends in a number, a copy repeats the
        /// source, and formulas are moved with their relative references.
        /// </summary>
        public void AutoFill(IRange destination, ExcelAutoFillType fillType)
        {
            if (Areas.Count == 0)
            {
                return;
            }
            IXLWorksheet ws = Sheet.Sheet;
            int sr1 = Row, sc1 = Column, sr2 = LastRow, sc2 = LastColumn;
            int dr1 = destination.Row, dc1 = destination.Column, dr2 = destination.LastRow, dc2 = destination.LastColumn;
            bool vertical = dr1 < sr1 || dr2 > sr2;
            int length = vertical ? sr2 - sr1 + 1 : sc2 - sc1 + 1;
            int start = vertical ? sr1 : sc1;
            int lineFrom = vertical ? dc1 : dr1, lineTo = vertical ? dc2 : dr2;
            int lineBase = vertical ? sc1 : sr1, lineCount = vertical ? sc2 - sc1 + 1 : sr2 - sr1 + 1;
            for (int line = lineFrom; line <= lineTo; line++)
            {
                int sourceLine = lineBase + (line - lineFrom) % lineCount;
                var source = new IXLCell[length];
                for (int k = 0; k < length; k++)
                {
                    source[k] = vertical ? ws.Cell(start + k, sourceLine) : ws.Cell(sourceLine, start + k);
                }
                var fill = new FillLine(source, fillType);
                int from = vertical ? dr1 : dc1, to = vertical ? dr2 : dc2;
                for (int position = from; position <= to; position++)
                {
                    int index = position - start;
                    if (index >= 0 && index < length)
                    {
                        continue;
                    }
                    fill.Write(index, vertical ? ws.Cell(position, line) : ws.Cell(line, position));
                }
            }
        }

        /// <summary>Gets the format of the cells (reading the first cell), or gives them every setting of another style.</summary>
        public IStyle CellStyle
        {
            get
            {
                IXLRange[] areas = Areas.ToArray();
                IXLCell first = FirstCell();
                return new StyleImpl(Sheet.ParentWorkbook.Book, () => first.Style, apply =>
                {
                    foreach (IXLRange area in areas)
                    {
                        apply(area.Style);
                    }
                }, style =>
                {
                    foreach (IXLRange area in areas)
                    {
                        area.Style = style;
                    }
                });
            }
            set
            {
                ((StyleImpl)CellStyle).CopyFrom(value);
            }
        }

        /// <summary>Clears the contents, the formats, everything, the conditional formats or the data validations of the cells.</summary>
        public void Clear(ExcelClearOptions option)
        {
            XLClearOptions clear;
            switch (option)
            {
                case ExcelClearOptions.ClearContent:
                    clear = XLClearOptions.Contents;
                    break;
                case ExcelClearOptions.ClearFormat:
                    clear = XLClearOptions.NormalFormats;
                    break;
                case ExcelClearOptions.ClearConditionalFormats:
                    clear = XLClearOptions.ConditionalFormats;
                    break;
                case ExcelClearOptions.ClearDataValidations:
                    clear = XLClearOptions.DataValidation;
                    break;
                default:
                    clear = XLClearOptions.All;
                    break;
            }
            foreach (IXLRange area in Areas)
            {
                area.Clear(clear);
            }
            // ClosedXML keeps a rule whose cells are all cleared, which would be saved with an empty sqref.
            Sheet.Sheet.DataValidations.Delete(v => !v.Ranges.Any());
            if (option == ExcelClearOptions.ClearAll)
            {
                IHyperLinks links = Hyperlinks;
                for (int i = links.Count - 1; i >= 0; i--)
                {
                    links.RemoveAt(i);
                }
            }
        }

        /// <summary>Gets the first column (one-based).</summary>
        public int Column
        {
            get { return Areas.Count == 0 ? 0 : Areas.Min(a => a.RangeAddress.FirstAddress.ColumnNumber); }
        }

        /// <summary>Gets one range per column of the first area.</summary>
        public IRange[] Columns
        {
            get
            {
                if (Areas.Count == 0)
                {
                    return new IRange[0];
                }
                IXLRangeAddress a = Areas[0].RangeAddress;
                var columns = new IRange[a.LastAddress.ColumnNumber - a.FirstAddress.ColumnNumber + 1];
                for (int i = 0; i < columns.Length; i++)
                {
                    int column = a.FirstAddress.ColumnNumber + i;
                    columns[i] = new RangeImpl(Sheet, a.FirstAddress.RowNumber, column, a.LastAddress.RowNumber, column);
                }
                return columns;
            }
        }

        /// <summary>Gets the note of the first cell, or null when it has none.</summary>
        public IComment Comment
        {
            get
            {
                IXLCell cell = FirstCell();
                return cell.HasComment ? new CommentShapeImpl(cell) : null;
            }
        }

        /// <summary>
        /// Copies the first area to the place of <paramref name="destination"/> (repeated when the
        /// destination is a whole multiple of it): None copies the shown values, CopyStyles the formats,
        /// UpdateFormulas values and formulas (moved with their relative references), and All everything.
        /// </summary>
        public void CopyTo(IRange destination, ExcelCopyRangeOptions options)
        {
            if (Areas.Count == 0)
            {
                return;
            }
            IXLRange source = Areas[0];
            IXLWorksheet target = destination is RangeImpl known ? known.Sheet.Sheet : Sheet.Sheet;
            int rows = source.RowCount(), columns = source.ColumnCount();
            int destinationRows = destination.LastRow - destination.Row + 1, destinationColumns = destination.LastColumn - destination.Column + 1;
            int timesDown = destinationRows % rows == 0 ? destinationRows / rows : 1;
            int timesAcross = destinationColumns % columns == 0 ? destinationColumns / columns : 1;
            for (int down = 0; down < timesDown; down++)
            {
                for (int across = 0; across < timesAcross; across++)
                {
                    int row = destination.Row + down * rows, column = destination.Column + across * columns;
                    if ((options & ExcelCopyRangeOptions.All) != 0)
                    {
                        CopyEverything(source, target, row, column);
                    }
                    else
                    {
                        CopyParts(source, target, row, column, options);
                    }
                }
            }
        }

        /// <summary>Gets the number of cells in all areas.</summary>
        public int Count
        {
            get
            {
                long count = Areas.Sum(a => (long)a.RowCount() * a.ColumnCount());
                return (int)Math.Min(count, int.MaxValue);
            }
        }

        /// <summary>Gets the first cell's text as shown with its number format.</summary>
        public string DisplayText
        {
            get
            {
                IXLCell cell = FirstCell();
                try
                {
                    return cell.GetFormattedString();
                }
                catch (Exception)
                {
                    return ToText(cell.CachedValue);
                }
            }
        }

        /// <summary>Gets the whole columns of this range.</summary>
        public IRange EntireColumn
        {
            get { return new RangeImpl(Sheet, 1, Column, MaxRow, LastColumn); }
        }

        /// <summary>Gets the first cell's formula with "=" (null when it has none), or sets a formula on every cell (one that can't be parsed, or calls an unknown function while the workbook throws on unknown names, throws).</summary>
        public string Formula
        {
            get
            {
                IXLCell cell = FirstCell();
                return cell.HasFormula ? "=" + FormulaText(cell) : null;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value[0] != '=')
                {
                    Value = value;
                    return;
                }
                FormulaCheck.Check(value.Substring(1), Sheet.ParentWorkbook.ThrowOnUnknownNames);
                foreach (IXLRange area in Areas)
                {
                    area.FormulaA1 = value.Substring(1);
                }
            }
        }

        /// <summary>Gets the first cell's array formula with "=" (null when it has none), or sets one array formula over each area.</summary>
        public string FormulaArray
        {
            get
            {
                IXLCell cell = FirstCell();
                return cell.HasArrayFormula ? "=" + FormulaText(cell) : null;
            }
            set
            {
                string formula = value != null && value.StartsWith("=") ? value.Substring(1) : value;
                foreach (IXLRange area in Areas)
                {
                    area.FormulaArrayA1 = formula;
                }
            }
        }

        /// <summary>Freezes the rows above and the columns left of the first cell.</summary>
        public void FreezePanes()
        {
            Sheet.FreezeAt(Row, Column);
        }

        /// <summary>Gets whether the first cell is part of an array formula.</summary>
        public bool HasFormulaArray
        {
            get { return FirstCell().HasArrayFormula; }
        }

        /// <summary>Gets whether the first cell holds rich text.</summary>
        public bool HasRichText
        {
            get { return FirstCell().HasRichText; }
        }

        /// <summary>Gets the hyperlinks on the cells of this range.</summary>
        public IHyperLinks Hyperlinks
        {
            get { return new HyperLinksCollection(Sheet, this); }
        }

        /// <summary>Gets the last column (one-based).</summary>
        public int LastColumn
        {
            get { return Areas.Count == 0 ? 0 : Areas.Max(a => a.RangeAddress.LastAddress.ColumnNumber); }
        }

        /// <summary>Gets the last row (one-based).</summary>
        public int LastRow
        {
            get { return Areas.Count == 0 ? 0 : Areas.Max(a => a.RangeAddress.LastAddress.RowNumber); }
        }

        /// <summary>Merges each area of more than one cell.</summary>
        public void Merge()
        {
            foreach (IXLRange area in Areas)
            {
                if (area.RowCount() > 1 || area.ColumnCount() > 1)
                {
                    area.Merge();
                }
            }
        }

        /// <summary>Gets the first cell's number (NaN when it holds no number, date or time), or sets a number on every cell.</summary>
        public double Number
        {
            get
            {
                XLCellValue value = ReadValue(FirstCell());
                return value.IsUnifiedNumber ? value.GetUnifiedNumber() : double.NaN;
            }
            set
            {
                SetAll(value);
            }
        }

        /// <summary>Gets the first cell's number format code ("General" by default), or sets it on every cell.</summary>
        public string NumberFormat
        {
            get { return NumberFormatImpl.CodeOf(FirstCell().Style.NumberFormat); }
            set
            {
                foreach (IXLRange area in Areas)
                {
                    area.Style.NumberFormat.Format = value;
                }
            }
        }

        /// <summary>Gets the rich text of the first cell.</summary>
        public IRichTextString RichText
        {
            get { return new RangeRichTextString(FirstCell()); }
        }

        /// <summary>Gets the first row (one-based).</summary>
        public int Row
        {
            get { return Areas.Count == 0 ? 0 : Areas.Min(a => a.RangeAddress.FirstAddress.RowNumber); }
        }

        /// <summary>Gets one range per row of the first area.</summary>
        public IRange[] Rows
        {
            get
            {
                if (Areas.Count == 0)
                {
                    return new IRange[0];
                }
                IXLRangeAddress a = Areas[0].RangeAddress;
                var rows = new IRange[a.LastAddress.RowNumber - a.FirstAddress.RowNumber + 1];
                for (int i = 0; i < rows.Length; i++)
                {
                    int row = a.FirstAddress.RowNumber + i;
                    rows[i] = new RangeImpl(Sheet, row, a.FirstAddress.ColumnNumber, row, a.LastAddress.ColumnNumber);
                }
                return rows;
            }
        }

        /// <summary>Gets the first cell's shown text, or puts text on every cell (as text, never as a number or formula).</summary>
        public string Text
        {
            get { return DisplayText; }
            set { SetAll(value ?? string.Empty); }
        }

        /// <summary>Unmerges every merged range that overlaps this range.</summary>
        public void UnMerge()
        {
            foreach (IXLRange merged in Sheet.Sheet.MergedRanges.ToList())
            {
                if (Areas.Any(a => a.Intersects(merged)))
                {
                    merged.Unmerge();
                }
            }
        }

        /// <summary>
        /// Gets the first cell's formula ("=...") or its value as text (numbers with a "." decimal
        /// point, TRUE/FALSE, "" when empty); setting works as typing: numbers, TRUE/FALSE, dates and
        /// "=" formulas are recognised, anything else is text, and null empties the cells.
        /// </summary>
        public string Value
        {
            get
            {
                IXLCell cell = FirstCell();
                return cell.HasFormula ? "=" + FormulaText(cell) : ToText(cell.Value);
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value.Length > 1 && value[0] == '=')
                {
                    Formula = value;
                    return;
                }
                SetAll(Typed(value));
            }
        }

        /// <summary>Gets the first cell's value as an object (its result for a formula; null when empty), or sets a value on every cell (text is read as typing).</summary>
        public object Value2
        {
            get
            {
                XLCellValue value = ReadValue(FirstCell());
                switch (value.Type)
                {
                    case XLDataType.Blank:
                        return null;
                    case XLDataType.Boolean:
                        return value.GetBoolean();
                    case XLDataType.Number:
                        return value.GetNumber();
                    case XLDataType.DateTime:
                        return value.GetDateTime();
                    case XLDataType.TimeSpan:
                        return value.GetTimeSpan();
                    default:
                        return ToText(value);
                }
            }
            set
            {
                if (value == null || value is string)
                {
                    SetAll(Typed((string)value));
                }
                else
                {
                    SetAll(XLCellValue.FromObject(value, CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>Gets whether the first cell wraps its text, or sets wrapping on every cell.</summary>
        public bool WrapText
        {
            get { return FirstCell().Style.Alignment.WrapText; }
            set
            {
                foreach (IXLRange area in Areas)
                {
                    area.Style.Alignment.WrapText = value;
                }
            }
        }

        /// <summary>Gets one cell of the sheet.</summary>
        public IRange this[int row, int column]
        {
            get { return new RangeImpl(Sheet, row, column, row, column); }
        }

        /// <summary>Gets a rectangle of the sheet (corners in any order).</summary>
        public IRange this[int row, int column, int lastRow, int lastColumn]
        {
            get { return new RangeImpl(Sheet, Math.Min(row, lastRow), Math.Min(column, lastColumn), Math.Max(row, lastRow), Math.Max(column, lastColumn)); }
        }

        /// <summary>Gets the range named by an address ("A1", "$A$1:C3", "Sheet1!A1:B2", "A:A", "1:1", several joined by commas) or a defined name.</summary>
        public IRange this[string name]
        {
            get { return Parse(Sheet, name); }
        }

        /// <summary>Adds the areas of another range to this collection.</summary>
        public void Add(IRange range)
        {
            if (range is RangeImpl known)
            {
                Areas.AddRange(known.Areas);
            }
            else
            {
                Areas.Add(Sheet.Sheet.Range(range.Row, range.Column, range.LastRow, range.LastColumn));
            }
        }

        /// <summary>Points this range at one cell, so one object can be reused for every cell.</summary>
        public void ResetRowColumn(int row, int column)
        {
            Areas.Clear();
            Areas.Add(Sheet.Sheet.Range(row, column, row, column));
        }

        /// <summary>Puts a number in the cells.</summary>
        public void SetValue(double value)
        {
            SetAll(value);
        }

        /// <summary>
        /// Puts a value the caller could not read as a number into the cells: TRUE and FALSE become
        /// booleans, anything else (a number-like string included) stays text.
        /// </summary>
        public void SetValue(string value)
        {
            if (string.Equals(value, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "FALSE", StringComparison.OrdinalIgnoreCase))
            {
                SetAll(value.Length == 4);
            }
            else
            {
                SetAll(value ?? string.Empty);
            }
        }

        /// <summary>Tells whether a cell lies in one of the areas.</summary>
        internal bool Contains(int row, int column)
        {
            return Areas.Any(a => row >= a.RangeAddress.FirstAddress.RowNumber && row <= a.RangeAddress.LastAddress.RowNumber
                && column >= a.RangeAddress.FirstAddress.ColumnNumber && column <= a.RangeAddress.LastAddress.ColumnNumber);
        }

        /// <summary>Reads an address, several addresses joined by commas, or a defined name, on <paramref name="sheet"/> unless a sheet is named.</summary>
        internal static RangeImpl Parse(WorksheetImpl sheet, string address)
        {
            RangeImpl result = null;
            foreach (string part in SplitAreas(address ?? string.Empty))
            {
                string reference = part.Trim();
                WorksheetImpl target = sheet;
                int bang = reference.LastIndexOf('!');
                if (bang >= 0)
                {
                    target = FindSheet(sheet, reference.Substring(0, bang));
                    reference = reference.Substring(bang + 1);
                }
                if (result == null)
                {
                    result = new RangeImpl(target);
                }
                if (TryParseArea(reference, out int r1, out int c1, out int r2, out int c2))
                {
                    result.Areas.Add(target.Sheet.Range(r1, c1, r2, c2));
                }
                else
                {
                    IXLDefinedName defined;
                    if (!target.Sheet.DefinedNames.TryGetValue(reference, out defined) && !sheet.ParentWorkbook.Book.DefinedNames.TryGetValue(reference, out defined))
                    {
                        throw new ArgumentException("'" + address + "' is not a range address or a defined name.");
                    }
                    foreach (IXLRange range in defined.Ranges)
                    {
                        result.Areas.Add(range);
                    }
                }
            }
            if (result == null)
            {
                throw new ArgumentException("The range address is empty.");
            }
            return result;
        }

        private IXLCell FirstCell()
        {
            return Areas[0].FirstCell();
        }

        private void SetAll(XLCellValue value)
        {
            foreach (IXLRange area in Areas)
            {
                foreach (IXLCell cell in area.Cells())
                {
                    cell.SetValue(value);
                }
            }
        }

        private static XLCellValue ReadValue(IXLCell cell)
        {
            try
            {
                return cell.Value;
            }
            catch (Exception)
            {
                return cell.CachedValue;
            }
        }

        /// <summary>Gets a cell's formula without the prefixes that files store before newer functions (_xlfn._xlws.SORT is SORT).</summary>
        private static string FormulaText(IXLCell cell)
        {
            return cell.FormulaA1.Replace("_xlfn._xlws.", string.Empty).Replace("_xlfn.", string.Empty);
        }

        private static string ToText(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Blank:
                    return string.Empty;
                case XLDataType.Boolean:
                    return value.GetBoolean() ? "TRUE" : "FALSE";
                case XLDataType.Text:
                    return value.GetText();
                case XLDataType.Number:
                case XLDataType.DateTime:
                case XLDataType.TimeSpan:
                    return value.GetUnifiedNumber().ToString(CultureInfo.InvariantCulture);
                default:
                    return value.ToString(CultureInfo.InvariantCulture);
            }
        }

        // Reads text as a user's typing: a number, TRUE/FALSE, a date, or text.
        private static XLCellValue Typed(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Blank.Value;
            }
            if ((double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double number)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) && double.IsFinite(number))
            {
                return number;
            }
            if (string.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "FALSE", StringComparison.OrdinalIgnoreCase))
            {
                return text.Length == 4;
            }
            if (text.IndexOfAny(new[] { '/', '-', ':' }) >= 0 && text.Any(char.IsDigit)
                && DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date))
            {
                return date;
            }
            return text;
        }

        private static IEnumerable<string> SplitAreas(string address)
        {
            var part = new StringBuilder();
            bool quoted = false;
            foreach (char c in address)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == ',' && !quoted)
                {
                    yield return part.ToString();
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            yield return part.ToString();
        }

        private static WorksheetImpl FindSheet(WorksheetImpl sheet, string prefix)
        {
            string name = prefix.Trim();
            if (name.Length > 1 && name[0] == '\'' && name[name.Length - 1] == '\'')
            {
                name = name.Substring(1, name.Length - 2).Replace("''", "'");
            }
            return WorksheetHelper.FindSheet(sheet.ParentWorkbook, name)
                ?? throw new ArgumentException("The workbook has no sheet named '" + name + "'.");
        }

        private static bool TryParseArea(string reference, out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = r2 = c2 = 0;
            string text = reference.Replace("$", string.Empty).ToUpperInvariant();
            string[] ends = text.Split(':');
            if (ends.Length == 1)
            {
                if (!WorksheetHelper.TryParseCell(ends[0], out r1, out c1))
                {
                    return false;
                }
                r2 = r1;
                c2 = c1;
                return true;
            }
            if (ends.Length != 2)
            {
                return false;
            }
            if (WorksheetHelper.TryParseCell(ends[0], out r1, out c1) && WorksheetHelper.TryParseCell(ends[1], out r2, out c2))
            {
            }
            else if (ColumnRef.IsMatch(ends[0]) && ColumnRef.IsMatch(ends[1]))
            {
                c1 = WorksheetHelper.ColumnNumber(ends[0]);
                c2 = WorksheetHelper.ColumnNumber(ends[1]);
                r1 = 1;
                r2 = MaxRow;
            }
            else if (RowRef.IsMatch(ends[0]) && RowRef.IsMatch(ends[1]))
            {
                r1 = int.Parse(ends[0], CultureInfo.InvariantCulture);
                r2 = int.Parse(ends[1], CultureInfo.InvariantCulture);
                c1 = 1;
                c2 = MaxColumn;
            }
            else
            {
                return false;
            }
            Order(ref r1, ref r2);
            Order(ref c1, ref c2);
            return r1 >= 1 && c1 >= 1 && r2 <= MaxRow && c2 <= MaxColumn;
        }

        private static void Order(ref int low, ref int high)
        {
            if (low > high)
            {
                int swap = low;
                low = high;
                high = swap;
            }
        }

        // Copies everything (values, formulas, formats, merges, notes, hyperlinks, rules) through a
        // scratch workbook, so that a destination overlapping the source reads the source as it was.
        private static void CopyEverything(IXLRange source, IXLWorksheet target, int row, int column)
        {
            using (var scratch = new XLWorkbook())
            {
                IXLWorksheet staging = scratch.AddWorksheet("Copy");
                IXLRange staged = source.CopyTo(staging.Cell(row, column));
                staged.CopyTo(target.Cell(row, column));
            }
        }

        // Copies the shown values (None), the formats (CopyStyles) and/or values with formulas
        // (UpdateFormulas) cell by cell, reading the whole source before writing.
        private static void CopyParts(IXLRange source, IXLWorksheet target, int row, int column, ExcelCopyRangeOptions options)
        {
            bool styles = (options & ExcelCopyRangeOptions.CopyStyles) != 0;
            bool formulas = (options & ExcelCopyRangeOptions.UpdateFormulas) != 0;
            bool values = options == ExcelCopyRangeOptions.None || formulas;
            IXLWorksheet from = source.Worksheet;
            int sr = source.RangeAddress.FirstAddress.RowNumber, sc = source.RangeAddress.FirstAddress.ColumnNumber;
            // Rows and columns past the last used cell of both sheets are empty on both sides.
            int rows = Math.Min(source.RowCount(), Math.Max(LastUsed(from, true) - sr, LastUsed(target, true) - row) + 1);
            int columns = Math.Min(source.ColumnCount(), Math.Max(LastUsed(from, false) - sc, LastUsed(target, false) - column) + 1);
            if (rows <= 0 || columns <= 0)
            {
                return;
            }
            var formulaOf = new string[rows, columns];
            var valueOf = new XLCellValue[rows, columns];
            var styleOf = new IXLStyle[rows, columns];
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    IXLCell cell = from.Cell(sr + r, sc + c);
                    formulaOf[r, c] = formulas && cell.HasFormula ? cell.FormulaR1C1 : null;
                    valueOf[r, c] = ReadValue(cell);
                    styleOf[r, c] = cell.Style;
                }
            }
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    IXLCell cell = target.Cell(row + r, column + c);
                    if (formulaOf[r, c] != null)
                    {
                        cell.FormulaR1C1 = formulaOf[r, c];
                    }
                    else if (values)
                    {
                        cell.SetValue(valueOf[r, c]);
                    }
                    if (styles)
                    {
                        cell.Style = styleOf[r, c];
                    }
                }
            }
        }

        private static int LastUsed(IXLWorksheet sheet, bool row)
        {
            IXLCell last = sheet.LastCellUsed(XLCellsUsedOptions.All);
            if (last == null)
            {
                return 0;
            }
            return row ? sheet.LastRowUsed(XLCellsUsedOptions.All).RowNumber() : sheet.LastColumnUsed(XLCellsUsedOptions.All).ColumnNumber();
        }

        // One line (a column or a row) of an auto fill: the source cells and how they continue.
        private sealed class FillLine
        {
            private readonly IXLCell[] source;
            private readonly ExcelAutoFillType type;
            private readonly bool series;
            private readonly double intercept;
            private readonly double slope;

            internal FillLine(IXLCell[] source, ExcelAutoFillType type)
            {
                this.source = source;
                this.type = type;
                series = type != ExcelAutoFillType.FillCopy && type != ExcelAutoFillType.FillFormats
                    && source.All(c => !c.HasFormula && c.Value.IsUnifiedNumber);
                if (!series)
                {
                    return;
                }
                int n = source.Length;
                if (n == 1)
                {
                    intercept = source[0].Value.GetUnifiedNumber();
                    slope = 1;
                    return;
                }
                // Least-squares line through the source values, as a trend continues them.
                double meanX = (n - 1) / 2.0, meanY = source.Average(c => c.Value.GetUnifiedNumber());
                double sxy = 0, sxx = 0;
                for (int i = 0; i < n; i++)
                {
                    sxy += (i - meanX) * (source[i].Value.GetUnifiedNumber() - meanY);
                    sxx += (i - meanX) * (i - meanX);
                }
                slope = sxy / sxx;
                intercept = meanY - slope * meanX;
            }

            // Writes the cell at signed position index (0 is the first source cell).
            internal void Write(int index, IXLCell target)
            {
                int n = source.Length;
                int j = ((index % n) + n) % n;
                int cycle = (int)Math.Floor((double)index / n);
                IXLCell from = source[j];
                if (type != ExcelAutoFillType.FillFormats)
                {
                    if (from.HasFormula)
                    {
                        target.FormulaR1C1 = from.FormulaR1C1;
                    }
                    else if (series)
                    {
                        double number = double.Parse((intercept + slope * index).ToString("G15", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        target.SetValue(from.Value.IsDateTime ? (XLCellValue)DateTime.FromOADate(number) : number);
                    }
                    else if (type != ExcelAutoFillType.FillCopy && from.Value.IsText && TrailingNumber.IsMatch(from.Value.GetText()))
                    {
                        target.SetValue(NextText(from.Value.GetText(), cycle));
                    }
                    else
                    {
                        target.SetValue(from.Value);
                    }
                }
                if (type != ExcelAutoFillType.FillValues)
                {
                    target.Style = from.Style;
                }
            }

            // Text ending in a number counts on by the number of source cells with the same start.
            private string NextText(string text, int cycle)
            {
                Match match = TrailingNumber.Match(text);
                string prefix = match.Groups[1].Value, digits = match.Groups[2].Value;
                int step = source.Count(c => c.Value.IsText && TrailingNumber.Match(c.Value.GetText()) is Match m && m.Success && m.Groups[1].Value == prefix);
                long next = Math.Abs(long.Parse(digits, CultureInfo.InvariantCulture) + (long)cycle * step);
                return prefix + next.ToString(CultureInfo.InvariantCulture).PadLeft(digits.Length, '0');
            }
        }
    }
}
