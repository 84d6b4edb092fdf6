// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Helpers that turn chart references such as Sheet1!$A$2:$A$5 into ranges of the stand-in, and back.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>Reads and writes the sheet-qualified references that chart series use.</summary>
    internal static class ChartRanges
    {
        private static readonly Regex CellPattern = new Regex(@"^([A-Za-z]{1,3})(\d+)(?::([A-Za-z]{1,3})(\d+))?$");

        /// <summary>Writes a range as a sheet-qualified absolute reference, e.g. Sheet1!$A$2:$A$5 or (Sheet1!$A$2,Sheet1!$C$2) for several areas.</summary>
        internal static string Format(IRange range)
        {
            RangeImpl impl = range as RangeImpl;
            if (impl == null || impl.Areas.Count == 0)
            {
                return null;
            }
            List<string> parts = new List<string>();
            foreach (IXLRange area in impl.Areas)
            {
                IXLAddress first = area.RangeAddress.FirstAddress;
                IXLAddress last = area.RangeAddress.LastAddress;
                string address = Cell(first.RowNumber, first.ColumnNumber);
                if (first.RowNumber != last.RowNumber || first.ColumnNumber != last.ColumnNumber)
                {
                    address += ":" + Cell(last.RowNumber, last.ColumnNumber);
                }
                parts.Add(SheetName(area.Worksheet.Name) + "!" + address);
            }
            return parts.Count == 1 ? parts[0] : "(" + string.Join(",", parts) + ")";
        }

        /// <summary>
        /// Reads a reference (with or without "=", one area or several in parentheses) into a range of the workbook.
        /// A reference without a sheet is on the default sheet. Returns null when a sheet is not in the workbook
        /// (for example a reference to another workbook) or the text is not a cell reference.
        /// </summary>
        internal static RangeImpl Parse(WorkbookImpl workbook, WorksheetImpl defaultSheet, string reference)
        {
            if (string.IsNullOrWhiteSpace(reference))
            {
                return null;
            }
            string text = reference.Trim();
            if (text.StartsWith("="))
            {
                text = text.Substring(1).Trim();
            }
            if (text.StartsWith("(") && text.EndsWith(")"))
            {
                text = text.Substring(1, text.Length - 2);
            }
            RangeImpl result = null;
            foreach (string part in SplitOutsideQuotes(text))
            {
                WorksheetImpl sheet = defaultSheet;
                string address = part.Trim();
                int bang = address.LastIndexOf('!');
                if (bang >= 0)
                {
                    string name = address.Substring(0, bang).Trim();
                    if (name.StartsWith("'") && name.EndsWith("'") && name.Length >= 2)
                    {
                        name = name.Substring(1, name.Length - 2).Replace("''", "'");
                    }
                    sheet = FindSheet(workbook, name);
                    address = address.Substring(bang + 1);
                }
                Match match = CellPattern.Match(address.Replace("$", "").Trim());
                if (sheet == null || !match.Success)
                {
                    return null;
                }
                int row1 = int.Parse(match.Groups[2].Value);
                int column1 = XLHelper.GetColumnNumberFromLetter(match.Groups[1].Value.ToUpperInvariant());
                int row2 = match.Groups[3].Success ? int.Parse(match.Groups[4].Value) : row1;
                int column2 = match.Groups[3].Success ? XLHelper.GetColumnNumberFromLetter(match.Groups[3].Value.ToUpperInvariant()) : column1;
                if (result == null)
                {
                    result = new RangeImpl(sheet);
                }
                result.Areas.Add(sheet.Sheet.Range(Math.Min(row1, row2), Math.Min(column1, column2), Math.Max(row1, row2), Math.Max(column1, column2)));
            }
            return result;
        }

        /// <summary>Finds the workbook's sheet by name, ignoring case.</summary>
        internal static WorksheetImpl FindSheet(WorkbookImpl workbook, string name)
        {
            if (workbook == null)
            {
                return null;
            }
            IWorksheets sheets = workbook.Worksheets;
            for (int i = 0; i < sheets.Count; i++)
            {
                WorksheetImpl sheet = sheets[i] as WorksheetImpl;
                if (sheet != null && string.Equals(sheet.Sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return sheet;
                }
            }
            return null;
        }

        /// <summary>Writes a sheet name for a reference, quoted when it needs quotes.</summary>
        internal static string SheetName(string name)
        {
            bool plain = Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") && !Regex.IsMatch(name, @"^[A-Za-z]{1,3}\d+$") && !Regex.IsMatch(name, @"^[Rr]\d*[Cc]\d*$");
            return plain ? name : "'" + name.Replace("'", "''") + "'";
        }

        /// <summary>Writes an absolute cell address such as $B$3.</summary>
        internal static string Cell(int row, int column)
        {
            return "$" + XLHelper.GetColumnLetterFromNumber(column) + "$" + row;
        }

        private static IEnumerable<string> SplitOutsideQuotes(string text)
        {
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '\'')
                {
                    quoted = !quoted;
                }
                if (c == ',' && !quoted)
                {
                    yield return current.ToString();
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            yield return current.ToString();
        }
    }
}
