// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ClosedXML.Excel;
using Syncfusion.XlsIO.Implementation.Collections;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Row look-up for sheets, and small helpers shared by the workbook and sheet classes.</summary>
    public static partial class WorksheetHelper
    {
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

        /// <summary>Writes a sheet name for a reference, quoted when it holds characters other than letters, digits, dots and underscores.</summary>
        internal static string SheetReference(string name)
        {
            bool plain = name.Length > 0 && !char.IsDigit(name[0]) && name.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.');
            return plain ? name : "'" + name.Replace("'", "''") + "'";
        }

        /// <summary>Writes a range as an absolute reference with its sheet, such as Sheet1!$A$1:$B$2.</summary>
        internal static string AbsoluteReference(IXLRange range)
        {
            IXLRangeAddress address = range.RangeAddress;
            string first = address.FirstAddress.ToStringFixed(XLReferenceStyle.A1);
            string last = address.LastAddress.ToStringFixed(XLReferenceStyle.A1);
            return SheetReference(range.Worksheet.Name) + "!" + (first == last ? first : first + ":" + last);
        }

        /// <summary>Parses a cell reference such as "B3" into its one-based row and column; false when it is not one.</summary>
        internal static bool TryParseCell(string reference, out int row, out int column)
        {
            row = 0;
            column = 0;
            if (string.IsNullOrEmpty(reference))
            {
                return false;
            }

            int i = 0;
            string text = reference.Replace("$", string.Empty).ToUpperInvariant();
            while (i < text.Length && text[i] >= 'A' && text[i] <= 'Z')
            {
                column = column * 26 + (text[i] - 'A' + 1);
                i++;
            }

            return i > 0 && i < text.Length && int.TryParse(text.Substring(i), out row) && row > 0;
        }

        /// <summary>Writes the A1 name of a cell from its one-based row and column.</summary>
        internal static string CellName(int row, int column)
        {
            string letters = string.Empty;
            for (int n = Math.Max(1, column); n > 0; n = (n - 1) / 26)
            {
                letters = (char)('A' + (n - 1) % 26) + letters;
            }

            return letters + Math.Max(1, row);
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
