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
    public partial class WorksheetImpl : WorksheetBaseImpl, IWorksheet
    {
        /// <summary>Wraps a ClosedXML worksheet.</summary>
        public WorksheetImpl(WorkbookImpl workbook, IXLWorksheet sheet)
        {
            ParentWorkbook = workbook;
            Sheet = sheet;
        }

        /// <summary>Gets the ClosedXML worksheet that holds this sheet.</summary>
        internal IXLWorksheet Sheet { get; }

        /// <summary>Gets the workbook of this sheet.</summary>
        internal WorkbookImpl ParentWorkbook { get; }

        public IApplication Application { get => throw new NotImplementedException(); }
        public ColumnInfoRecord[] ColumnInformation { get => throw new NotImplementedException(); }
        public int GetColumnWidthInPixels(int column) => throw new NotImplementedException();
        public int GetHiddenColumnWidthInPixels(int column) => throw new NotImplementedException();
        public int GetHiddenRowHeightInPixels(int row) => throw new NotImplementedException();
        public double GetRowHeight(int row) => throw new NotImplementedException();
        public bool IsPasswordProtected { get => throw new NotImplementedException(); }
        public int LastColumnWithoutEmptyCell { get => throw new NotImplementedException(); }
        public int LastRowWithoutEmptyCell { get => throw new NotImplementedException(); }
        public List<SelectionRecord> Selections { get => throw new NotImplementedException(); }
        public double StandardHeight { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public WorksheetVisibility Visibility { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Activate() => throw new NotImplementedException();
        public void AutofitColumn(int column) => throw new NotImplementedException();
        public void AutofitRow(int row) => throw new NotImplementedException();
        public void Calculate() => throw new NotImplementedException();
        public void DeleteColumn(int index, int count) => throw new NotImplementedException();
        public void DeleteRow(int index, int count) => throw new NotImplementedException();
        public void EnableSheetCalculations() => throw new NotImplementedException();
        public IRange[] FindAll(string findValue, ExcelFindType flags, ExcelFindOptions findOptions) => throw new NotImplementedException();
        public int FirstVisibleColumn { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int FirstVisibleRow { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int HorizontalSplit { get => throw new NotImplementedException(); }
        public int Index { get => throw new NotImplementedException(); }
        public void InsertColumn(int index, int count, ExcelInsertOptions options) => throw new NotImplementedException();
        public void InsertRow(int index, int count, ExcelInsertOptions options) => throw new NotImplementedException();
        public bool IsFreezePanes { get => throw new NotImplementedException(); }
        public bool IsGridLinesVisible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool IsRowColumnHeadersVisible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int LeftVisibleColumn { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IListObjects ListObjects { get => throw new NotImplementedException(); }
        public void Move(int targetIndex) => throw new NotImplementedException();
        public string Name { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public INames Names { get => throw new NotImplementedException(); }
        public IPageSetup PageSetup { get => throw new NotImplementedException(); }
        public void Protect(string password, ExcelSheetProtection options) => throw new NotImplementedException();
        public ExcelSheetProtection Protection { get => throw new NotImplementedException(); }
        public void RemovePanes() => throw new NotImplementedException();
        public void SetColumnWidthInPixels(int column, int width) => throw new NotImplementedException();
        public void SetRowHeightInPixels(int row, double height) => throw new NotImplementedException();
        public void ShowColumn(int column, bool isVisible) => throw new NotImplementedException();
        public void ShowRow(int row, bool isVisible) => throw new NotImplementedException();
        public int TopVisibleRow { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Unprotect(string password) => throw new NotImplementedException();
        public IRange UsedRange { get => throw new NotImplementedException(); }
        public int VerticalSplit { get => throw new NotImplementedException(); }
    }
}
