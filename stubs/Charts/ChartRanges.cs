// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Helpers that turn chart references such as Sheet1!$A$2:$A$5 into ranges of the stand-in, and back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>Reads and writes the sheet-qualified references that chart series use.</summary>
    internal static class ChartRanges
    {
        /// <summary>Writes a range as a sheet-qualified absolute reference, e.g. Sheet1!$A$2:$A$5 or (Sheet1!$A$2,Sheet1!$C$2) for several areas.</summary>
        internal static string Format(IRange range)
        {
            RangeImpl impl = range as RangeImpl;
            if (impl == null || impl.Areas.Count == 0)
            {
                return null;
            }
            List<string> parts = impl.Areas.Select(WorksheetHelper.AbsoluteReference).ToList();
            return parts.Count == 1 ? parts[0] : "(" + string.Join(",", parts) + ")";
        }

        /// <summary>
        /// Reads a reference (with or without "=", one area or several in parentheses) into a range of the sheet's workbook.
        /// A reference without a sheet is on the given sheet. Returns null when a sheet is not in the workbook
        /// (for example a reference to another workbook) or the text is not a reference.
        /// </summary>
        internal static RangeImpl Parse(WorksheetImpl sheet, string reference)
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
            try
            {
                return RangeImpl.Parse(sheet, text);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
