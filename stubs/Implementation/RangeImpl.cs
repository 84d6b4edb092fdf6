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
    public partial class RangeImpl : IRanges, IMigrantRange
    {
        /// <summary>A range of one area; rows and columns are one-based.</summary>
        public RangeImpl(WorksheetImpl sheet, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            Sheet = sheet;
            Areas.Add(sheet.Sheet.Range(firstRow, firstColumn, lastRow, lastColumn));
        }

        /// <summary>An empty collection of ranges, filled by Add.</summary>
        public RangeImpl(WorksheetImpl sheet)
        {
            Sheet = sheet;
        }

        /// <summary>Gets the sheet of this range.</summary>
        internal WorksheetImpl Sheet { get; }

        /// <summary>Gets the ClosedXML ranges of this range's areas.</summary>
        internal List<IXLRange> Areas { get; } = new List<IXLRange>();

        public static string GetCellName(int column, int row) => throw new NotImplementedException();
        public IComment AddComment() => throw new NotImplementedException();
        public string Address { get => throw new NotImplementedException(); }
        public string AddressGlobal { get => throw new NotImplementedException(); }
        public string AddressLocal { get => throw new NotImplementedException(); }
        public void AutoFill(IRange destination, ExcelAutoFillType fillType) => throw new NotImplementedException();
        public IStyle CellStyle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Clear(ExcelClearOptions option) => throw new NotImplementedException();
        public int Column { get => throw new NotImplementedException(); }
        public IRange[] Columns { get => throw new NotImplementedException(); }
        public IComment Comment { get => throw new NotImplementedException(); }
        public void CopyTo(IRange destination, ExcelCopyRangeOptions options) => throw new NotImplementedException();
        public int Count { get => throw new NotImplementedException(); }
        public string DisplayText { get => throw new NotImplementedException(); }
        public IRange EntireColumn { get => throw new NotImplementedException(); }
        public string Formula { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string FormulaArray { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void FreezePanes() => throw new NotImplementedException();
        public bool HasFormulaArray { get => throw new NotImplementedException(); }
        public bool HasRichText { get => throw new NotImplementedException(); }
        public IHyperLinks Hyperlinks { get => throw new NotImplementedException(); }
        public int LastColumn { get => throw new NotImplementedException(); }
        public int LastRow { get => throw new NotImplementedException(); }
        public void Merge() => throw new NotImplementedException();
        public double Number { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string NumberFormat { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IRichTextString RichText { get => throw new NotImplementedException(); }
        public int Row { get => throw new NotImplementedException(); }
        public IRange[] Rows { get => throw new NotImplementedException(); }
        public string Text { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void UnMerge() => throw new NotImplementedException();
        public string Value { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public object Value2 { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool WrapText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IRange this[int row, int column] { get => throw new NotImplementedException(); }
        public IRange this[int row, int column, int lastRow, int lastColumn] { get => throw new NotImplementedException(); }
        public IRange this[string name] { get => throw new NotImplementedException(); }
        public void Add(IRange range) => throw new NotImplementedException();
        public void ResetRowColumn(int row, int column) => throw new NotImplementedException();
        public void SetValue(double value) => throw new NotImplementedException();
        public void SetValue(string value) => throw new NotImplementedException();
    }
}
