// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Syncfusion.XlsIO.Implementation.Collections;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Row look-up for sheets, and small helpers shared by the workbook and sheet classes.</summary>
    public static partial class WorksheetHelper
    {
        private static readonly Regex CellReference = new Regex(@"^([A-Z]{1,3})([0-9]+)$", RegexOptions.Compiled);

        /// <summary>Gets the stored settings of a row; when create is false, a row without cells, height or hidden state gives null.</summary>
        public static RowStorage GetOrCreateRow(WorksheetImpl sheet, int rowIndex, bool create)
        {
            IXLRow row = sheet.Sheet.Row(rowIndex);
            bool customHeight = Math.Abs(row.Height - sheet.Sheet.RowHeight) > 0.0001;
            if (!create && !customHeight && !row.IsHidden && row.IsEmpty(XLCellsUsedOptions.All))
            {
                return null;
            }

            return new RowStorage(customHeight);
        }

        /// <summary>Converts a ClosedXML column width (characters of the default font, 7 px each plus 5 px padding) to pixels.</summary>
        internal static int WidthToPixels(double width)
        {
            if (width <= 0)
            {
                return 0;
            }

            return width < 1 ? (int)Math.Round(width * 12) : (int)Math.Round(width * 7 + 5);
        }

        /// <summary>Converts pixels to a ClosedXML column width (the inverse of WidthToPixels).</summary>
        internal static double PixelsToWidth(int pixels)
        {
            if (pixels <= 0)
            {
                return 0;
            }

            return pixels < 12 ? pixels / 12.0 : (pixels - 5) / 7.0;
        }

        /// <summary>Converts points to pixels at 96 dpi (1 pixel = 0.75 point).</summary>
        internal static double PointsToPixels(double points)
        {
            return points / 0.75;
        }

        /// <summary>Converts pixels to points at 96 dpi (1 pixel = 0.75 point).</summary>
        internal static double PixelsToPoints(double pixels)
        {
            return pixels * 0.75;
        }

        /// <summary>Computes the iterated protection hash of a password: hash(salt + UTF-16 password), then spinCount rounds of hash(previous + round number).</summary>
        internal static byte[] ComputeHash(string password, byte[] salt, uint spinCount, string algorithmName)
        {
            using (HashAlgorithm algorithm = CreateAlgorithm(algorithmName))
            {
                byte[] hash = algorithm.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(password ?? string.Empty)).ToArray());
                var buffer = new byte[hash.Length + 4];
                for (uint i = 0; i < spinCount; i++)
                {
                    Buffer.BlockCopy(hash, 0, buffer, 0, hash.Length);
                    BitConverter.GetBytes(i).CopyTo(buffer, hash.Length);
                    hash = algorithm.ComputeHash(buffer);
                }

                return hash;
            }
        }

        /// <summary>Makes a random salt of 16 bytes.</summary>
        internal static byte[] NewSalt()
        {
            return RandomNumberGenerator.GetBytes(16);
        }

        /// <summary>Gets an unprotected sheet protection object, to replace a sheet's protection after its password was checked.</summary>
        internal static IXLSheetProtection NewSheetProtection()
        {
            using (var book = new XLWorkbook())
            {
                return (IXLSheetProtection)book.AddWorksheet("Sheet1").Protection.Clone();
            }
        }

        /// <summary>Gets an unprotected workbook protection object, to replace a workbook's protection after its password was checked.</summary>
        internal static IXLWorkbookProtection NewWorkbookProtection()
        {
            using (var book = new XLWorkbook())
            {
                return (IXLWorkbookProtection)((IXLProtectable<IXLWorkbookProtection, XLWorkbookProtectionElements>)book).Protection.Clone();
            }
        }

        /// <summary>Writes a sheet name as written before "!": quoted (with quotes doubled) unless it is a plain word that can't be read as a cell reference.</summary>
        internal static string SheetReference(string name)
        {
            bool plain = Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") && !CellReference.IsMatch(name.ToUpperInvariant())
                && !Regex.IsMatch(name, @"^[Rr][0-9]*[Cc][0-9]*$");
            return plain ? name : "'" + name.Replace("'", "''") + "'";
        }

        /// <summary>Writes a range as an absolute reference with its sheet, such as Sheet1!$A$1:$B$2 (one cell: Sheet1!$A$1).</summary>
        internal static string AbsoluteReference(IXLRange range)
        {
            return SheetReference(range.Worksheet.Name) + "!" + AreaReference(range, true);
        }

        /// <summary>Writes a range's address without its sheet or "$", such as A1:B3 (one cell: A1).</summary>
        internal static string LocalReference(IXLRange range)
        {
            return AreaReference(range, false);
        }

        /// <summary>Finds a sheet of the workbook by name, ignoring case; null when there is none.</summary>
        internal static WorksheetImpl FindSheet(WorkbookImpl workbook, string name)
        {
            IWorksheets sheets = workbook.Worksheets;
            for (int i = 0; i < sheets.Count; i++)
            {
                if (sheets[i] is WorksheetImpl sheet && string.Equals(sheet.Sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return sheet;
                }
            }

            return null;
        }

        /// <summary>Parses a cell reference such as "B3" or "$b$3" into its one-based row and column; false when it is not one or lies outside the sheet.</summary>
        internal static bool TryParseCell(string reference, out int row, out int column)
        {
            row = 0;
            column = 0;
            Match match = CellReference.Match((reference ?? string.Empty).Replace("$", string.Empty).ToUpperInvariant());
            if (!match.Success || !int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out row))
            {
                return false;
            }

            column = ColumnNumber(match.Groups[1].Value);
            return row >= 1 && row <= XLHelper.MaxRowNumber && column <= XLHelper.MaxColumnNumber;
        }

        /// <summary>Gives the number of a column from its upper-case letters, such as 28 for "AB".</summary>
        internal static int ColumnNumber(string letters)
        {
            int column = 0;
            foreach (char c in letters)
            {
                column = column * 26 + (c - 'A' + 1);
            }

            return column;
        }

        /// <summary>Gives the letters of a column, such as "AB" for 28.</summary>
        internal static string ColumnName(int column)
        {
            var name = new StringBuilder();
            while (column > 0)
            {
                int rest = (column - 1) % 26;
                name.Insert(0, (char)('A' + rest));
                column = (column - 1) / 26;
            }

            return name.ToString();
        }

        /// <summary>Writes the A1 name of a cell from its one-based row and column.</summary>
        internal static string CellName(int row, int column)
        {
            return ColumnName(Math.Max(1, column)) + Math.Max(1, row).ToString(CultureInfo.InvariantCulture);
        }

        private static string AreaReference(IXLRange range, bool absolute)
        {
            IXLRangeAddress address = range.RangeAddress;
            string first = absolute ? address.FirstAddress.ToStringFixed(XLReferenceStyle.A1) : address.FirstAddress.ToStringRelative();
            string last = absolute ? address.LastAddress.ToStringFixed(XLReferenceStyle.A1) : address.LastAddress.ToStringRelative();
            return first == last ? first : first + ":" + last;
        }

        private static HashAlgorithm CreateAlgorithm(string name)
        {
            switch ((name ?? "SHA-512").ToUpperInvariant())
            {
                case "SHA-1":
                    return SHA1.Create();
                case "SHA-256":
                    return SHA256.Create();
                case "SHA-384":
                    return SHA384.Create();
                case "MD5":
                    return MD5.Create();
                default:
                    return SHA512.Create();
            }
        }
    }
}
