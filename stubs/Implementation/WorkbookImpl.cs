// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using Syncfusion.XlsIO.Implementation.Charts;
using Syncfusion.XlsIO.Implementation.Collections;
using Syncfusion.XlsIO.Implementation.Shapes;
using Syncfusion.XlsIO.Interfaces;
using Syncfusion.XlsIO.Parser.Biff_Records;
using Syncfusion.XlsIO.Parser.Biff_Records.Formula;
using Syncfusion.Pdf;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class WorkbookImpl : IWorkbook
    {
        /// <summary>Wraps a ClosedXML workbook.</summary>
        public WorkbookImpl(ApplicationImpl application, XLWorkbook book)
        {
            App = application;
            Book = book;
        }

        /// <summary>Gets the ClosedXML workbook that holds this workbook.</summary>
        internal XLWorkbook Book { get; }

        /// <summary>Gets the application that opened or created this workbook.</summary>
        internal ApplicationImpl App { get; }

        public string AlgorithmName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExternWorkbooksCollection ExternWorkbooks { get => throw new NotImplementedException(); }
        public byte[] HashValue { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public PasswordRecord Password { get => throw new NotImplementedException(); }
        public byte[] SaltValue { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public uint SpinCount { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IWorksheet ActiveSheet { get => throw new NotImplementedException(); }
        public int ActiveSheetIndex { get => throw new NotImplementedException(); }
        public void Close() => throw new NotImplementedException();
        public INames Names { get => throw new NotImplementedException(); }
        public void Protect(bool isProtectWindow, bool isProtectContent, string password) => throw new NotImplementedException();
        public void SaveAs(Stream stream, string separator) => throw new NotImplementedException();
        public void SaveAs(Stream stream, ExcelSaveType saveType) => throw new NotImplementedException();
        public bool ThrowOnUnknownNames { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Unprotect(string password) => throw new NotImplementedException();
        public ExcelVersion Version { get => throw new NotImplementedException(); }
        public IWorksheets Worksheets { get => throw new NotImplementedException(); }
    }
}
