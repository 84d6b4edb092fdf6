// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Syncfusion.XlsIO.Implementation.Collections;
using Syncfusion.XlsIO.Parser.Biff_Records;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A workbook, held by a ClosedXML workbook; protection hashes and external links are read from and written to the xlsx package.</summary>
    public partial class WorkbookImpl : IWorkbook
    {
        private WorksheetsCollection worksheetList;
        private NamesCollection workbookNames;
        private ExternWorkbooksCollection externWorkbooks = new ExternWorkbooksCollection(0);
        private readonly PasswordRecord password = new PasswordRecord();

        /// <summary>Wraps a ClosedXML workbook.</summary>
        internal WorkbookImpl(ApplicationImpl application, XLWorkbook book)
        {
            App = application;
            Book = book;
            Version = application.DefaultVersion;
        }

        /// <summary>Gets the ClosedXML workbook that holds this workbook.</summary>
        internal XLWorkbook Book { get; }

        /// <summary>Gets the application that opened or created this workbook.</summary>
        internal ApplicationImpl App { get; }

        /// <summary>Gets the sheets collection as its concrete type.</summary>
        internal WorksheetsCollection WorksheetList
        {
            get
            {
                return worksheetList ?? (worksheetList = new WorksheetsCollection(this));
            }
        }

        /// <summary>Gets or sets the hash algorithm name of the workbook protection password, such as SHA-512.</summary>
        public string AlgorithmName { get; set; }

        /// <summary>Gets the external workbooks that the opened file links to.</summary>
        public ExternWorkbooksCollection ExternWorkbooks
        {
            get
            {
                return externWorkbooks;
            }
        }

        /// <summary>Gets or sets the hash of the workbook protection password.</summary>
        public byte[] HashValue { get; set; }

        /// <summary>Gets the workbook's legacy protection password value.</summary>
        public PasswordRecord Password
        {
            get
            {
                return password;
            }
        }

        /// <summary>Gets or sets the salt of the workbook protection password hash.</summary>
        public byte[] SaltValue { get; set; }

        /// <summary>Gets or sets the number of hashing rounds of the workbook protection password hash.</summary>
        public uint SpinCount { get; set; }

        /// <summary>Gets the active sheet.</summary>
        public IWorksheet ActiveSheet
        {
            get
            {
                return WorksheetList[ActiveSheetIndex];
            }
        }

        /// <summary>Gets the zero-based index of the active sheet.</summary>
        public int ActiveSheetIndex
        {
            get
            {
                for (int i = 1; i <= Book.Worksheets.Count; i++)
                {
                    if (Book.Worksheets.Worksheet(i).TabActive)
                    {
                        return i - 1;
                    }
                }

                return 0;
            }
        }

        /// <summary>Ends the caller's use of the workbook. The ClosedXML workbook is kept, because src may read the workbook again afterwards (a sheet password check).</summary>
        public void Close()
        {
            workbookNames = null;
        }

        /// <summary>Gets the defined names: the workbook's own and those of each sheet.</summary>
        public INames Names
        {
            get
            {
                return workbookNames ?? (workbookNames = new NamesCollection(this, null));
            }
        }

        /// <summary>Protects the workbook's structure (content) and windows with a password.</summary>
        public void Protect(bool isProtectWindow, bool isProtectContent, string password)
        {
            // ClosedXML takes the elements that stay allowed.
            var allowed = XLWorkbookProtectionElements.Everything;
            if (isProtectContent)
            {
                allowed &= ~XLWorkbookProtectionElements.Structure;
            }

            if (isProtectWindow)
            {
                allowed &= ~XLWorkbookProtectionElements.Windows;
            }

            if (Book.IsProtected)
            {
                ((IXLProtectable<IXLWorkbookProtection, XLWorkbookProtectionElements>)Book).Protection = WorksheetHelper.NewWorkbookProtection();
            }

            Book.Protect(password ?? string.Empty, XLProtectionAlgorithm.Algorithm.SHA512, allowed);
            this.password.IsPassword = 0;
            if (string.IsNullOrEmpty(password))
            {
                HashValue = null;
                SaltValue = null;
            }
            else
            {
                AlgorithmName = "SHA-512";
                SpinCount = 100000;
                SaltValue = WorksheetHelper.NewSalt();
                HashValue = WorksheetHelper.ComputeHash(password, SaltValue, SpinCount, AlgorithmName);
            }
        }

        /// <summary>Saves the active sheet as csv with the separator.</summary>
        public void SaveAs(Stream stream, string separator)
        {
            FileFormats.WriteCsv(this, stream, separator);
        }

        /// <summary>Saves the whole workbook (SaveAsXLS is the only save type): as xls when its version is Excel97to2003, otherwise as xlsx.</summary>
        public void SaveAs(Stream stream, ExcelSaveType saveType)
        {
            if (Version == ExcelVersion.Excel97to2003)
            {
                FileFormats.WriteXls(this, stream);
                return;
            }

            // ClosedXML keeps the stream it last saved to as the base of its next save, so this
            // stream is left open for a later SaveAs.
            var saved = new MemoryStream();
            Book.SaveAs(saved);
            byte[] bytes = WritePackage(saved.ToArray());

            bytes = OpenXmlParts.Write(this, bytes);

            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Gets or sets whether unknown names in formulas throw.</summary>
        public bool ThrowOnUnknownNames { get; set; } = true;

        /// <summary>Removes the workbook protection; a wrong password throws.</summary>
        public void Unprotect(string password)
        {
            if (!Book.IsProtected)
            {
                return;
            }

            if (HashValue != null && SaltValue != null)
            {
                if (!WorksheetHelper.ComputeHash(password, SaltValue, SpinCount, AlgorithmName).SequenceEqual(HashValue))
                {
                    throw new ArgumentException("Invalid password");
                }

                ((IXLProtectable<IXLWorkbookProtection, XLWorkbookProtectionElements>)Book).Protection = WorksheetHelper.NewWorkbookProtection();
            }
            else
            {
                Book.Unprotect(password ?? string.Empty);
            }

            HashValue = null;
            SaltValue = null;
            this.password.IsPassword = 0;
        }

        /// <summary>Gets the file version: Excel97to2003 for xls.</summary>
        public ExcelVersion Version { get; internal set; }

        /// <summary>Gets the number of columns a sheet can hold: 256 for xls, otherwise 16384.</summary>
        public int MaxColumnCount
        {
            get { return Version == ExcelVersion.Excel97to2003 ? FileFormats.XlsMaxColumns : XLHelper.MaxColumnNumber; }
        }

        /// <summary>Gets the number of rows a sheet can hold: 65536 for xls, otherwise 1048576.</summary>
        public int MaxRowCount
        {
            get { return Version == ExcelVersion.Excel97to2003 ? FileFormats.XlsMaxRows : XLHelper.MaxRowNumber; }
        }

        /// <summary>Gets the sheets.</summary>
        public IWorksheets Worksheets
        {
            get
            {
                return WorksheetList;
            }
        }

        /// <summary>Reads what ClosedXML does not hold from the opened xlsx package: protection hashes, sheet views and external links.</summary>
        internal void ReadPackage(byte[] xlsx)
        {
            using (var document = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                WorkbookPart part = document.WorkbookPart;
                externWorkbooks = new ExternWorkbooksCollection(part.ExternalWorkbookParts.Count());
                WorkbookProtection protection = part.Workbook.WorkbookProtection;
                if (protection != null)
                {
                    if (protection.WorkbookHashValue?.Value != null && protection.WorkbookSaltValue?.Value != null)
                    {
                        HashValue = Convert.FromBase64String(protection.WorkbookHashValue.Value);
                        SaltValue = Convert.FromBase64String(protection.WorkbookSaltValue.Value);
                        SpinCount = protection.WorkbookSpinCount?.Value ?? 0;
                        AlgorithmName = protection.WorkbookAlgorithmName?.Value;
                    }

                    if (protection.WorkbookPassword?.Value != null && ushort.TryParse(protection.WorkbookPassword.Value, System.Globalization.NumberStyles.HexNumber, null, out ushort legacy))
                    {
                        password.IsPassword = legacy;
                    }
                }

                foreach (Sheet sheet in part.Workbook.Sheets?.Elements<Sheet>() ?? Enumerable.Empty<Sheet>())
                {
                    if (sheet.Id?.Value != null && part.GetPartById(sheet.Id.Value) is WorksheetPart sheetPart && Book.Worksheets.TryGetWorksheet(sheet.Name?.Value ?? string.Empty, out IXLWorksheet xlSheet))
                    {
                        WorksheetList.Wrap(xlSheet).ReadPackage(sheetPart.Worksheet);
                    }
                }
            }
        }

        /// <summary>Writes what ClosedXML does not hold into the xlsx bytes that it saved, and returns the new bytes.</summary>
        private byte[] WritePackage(byte[] xlsx)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(xlsx, 0, xlsx.Length);
                using (var document = SpreadsheetDocument.Open(stream, true))
                {
                    WorkbookPart part = document.WorkbookPart;
                    WriteWorkbookProtection(part.Workbook);
                    foreach (Sheet sheet in part.Workbook.Sheets?.Elements<Sheet>() ?? Enumerable.Empty<Sheet>())
                    {
                        if (sheet.Id?.Value != null && part.GetPartById(sheet.Id.Value) is WorksheetPart sheetPart && Book.Worksheets.TryGetWorksheet(sheet.Name?.Value ?? string.Empty, out IXLWorksheet xlSheet))
                        {
                            WorksheetList.Wrap(xlSheet).WritePackage(sheetPart.Worksheet);
                        }
                    }
                }

                return stream.ToArray();
            }
        }

        private void WriteWorkbookProtection(Workbook workbook)
        {
            if (!Book.IsProtected || (password.IsPassword == 0 && (HashValue == null || SaltValue == null)))
            {
                return;
            }

            WorkbookProtection protection = workbook.WorkbookProtection;
            if (protection == null)
            {
                protection = new WorkbookProtection { LockStructure = true };
                if (workbook.BookViews != null)
                {
                    workbook.InsertBefore(protection, workbook.BookViews);
                }
                else
                {
                    workbook.InsertAt(protection, 0);
                }
            }

            if (password.IsPassword != 0)
            {
                protection.WorkbookAlgorithmName = null;
                protection.WorkbookHashValue = null;
                protection.WorkbookSaltValue = null;
                protection.WorkbookSpinCount = null;
                protection.WorkbookPassword = password.IsPassword.ToString("X4");
            }
            else
            {
                protection.WorkbookPassword = null;
                protection.WorkbookAlgorithmName = AlgorithmName ?? "SHA-512";
                protection.WorkbookHashValue = Convert.ToBase64String(HashValue);
                protection.WorkbookSaltValue = Convert.ToBase64String(SaltValue);
                protection.WorkbookSpinCount = SpinCount;
            }
        }
    }
}
