// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using System.Text;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A cell's number format: its format code and whether it shows a date or time.</summary>
    internal partial class NumberFormatImpl : INumberFormat
    {
        // The built-in formats a file may name by number only (as Excel shows them in en-US).
        private static readonly Dictionary<int, string> BuiltIn = new Dictionary<int, string>
        {
            { 0, "General" }, { 1, "0" }, { 2, "0.00" }, { 3, "#,##0" }, { 4, "#,##0.00" },
            { 5, "\"$\"#,##0_);(\"$\"#,##0)" }, { 6, "\"$\"#,##0_);[Red](\"$\"#,##0)" },
            { 7, "\"$\"#,##0.00_);(\"$\"#,##0.00)" }, { 8, "\"$\"#,##0.00_);[Red](\"$\"#,##0.00)" },
            { 9, "0%" }, { 10, "0.00%" }, { 11, "0.00E+00" }, { 12, "# ?/?" }, { 13, "# ??/??" },
            { 14, "m/d/yyyy" }, { 15, "d-mmm-yy" }, { 16, "d-mmm" }, { 17, "mmm-yy" }, { 18, "h:mm AM/PM" },
            { 19, "h:mm:ss AM/PM" }, { 20, "h:mm" }, { 21, "h:mm:ss" }, { 22, "m/d/yyyy h:mm" },
            { 37, "#,##0 ;(#,##0)" }, { 38, "#,##0 ;[Red](#,##0)" }, { 39, "#,##0.00;(#,##0.00)" },
            { 40, "#,##0.00;[Red](#,##0.00)" }, { 45, "mm:ss" }, { 46, "[h]:mm:ss" }, { 47, "mmss.0" },
            { 48, "##0.0E+0" }, { 49, "@" }
        };

        private readonly string code;

        /// <summary>The number format with format code <paramref name="code"/>.</summary>
        internal NumberFormatImpl(string code)
        {
            this.code = code;
        }

        /// <summary>Gets the format code.</summary>
        public string FormatString
        {
            get { return code; }
        }

        /// <summary>Gets DateTime when the format shows a date or a time.</summary>
        public ExcelFormatType FormatType
        {
            get { return IsDateTime(code) ? ExcelFormatType.DateTime : ExcelFormatType.Number; }
        }

        /// <summary>Gets the format code of a ClosedXML number format, looking up built-in formats by number.</summary>
        internal static string CodeOf(IXLNumberFormatBase format)
        {
            if (!string.IsNullOrEmpty(format.Format))
            {
                return format.Format;
            }
            return BuiltIn.TryGetValue(format.NumberFormatId, out string builtIn) ? builtIn : "General";
        }

        /// <summary>Tells whether a format code shows a date or a time: it has a date or time part outside quotes and brackets.</summary>
        internal static bool IsDateTime(string format)
        {
            if (string.IsNullOrEmpty(format) || format.Equals("General", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // Only the first section (positive numbers) decides.
            var plain = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (quoted)
                {
                    continue;
                }
                else if (c == '\\' || c == '_' || c == '*')
                {
                    i++;
                }
                else if (c == '[')
                {
                    int close = format.IndexOf(']', i);
                    string inside = close < 0 ? string.Empty : format.Substring(i + 1, close - i - 1).ToLowerInvariant();
                    // Elapsed time such as [h] or [mm] is a time part; colours and locales are not.
                    if (inside.Length > 0 && inside.Trim('h', 'm', 's').Length == 0)
                    {
                        plain.Append(inside);
                    }
                    i = close < 0 ? format.Length : close;
                }
                else if (c == ';')
                {
                    break;
                }
                else
                {
                    plain.Append(char.ToLowerInvariant(c));
                }
            }
            string text = plain.ToString();
            if (text.Contains("am/pm") || text.Contains("a/p"))
            {
                return true;
            }
            return text.IndexOfAny(new[] { 'd', 'm', 'y', 'h', 's' }) >= 0 && !text.Contains("e+") && !text.Contains("e-");
        }
    }
}
