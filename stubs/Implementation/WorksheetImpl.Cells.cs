// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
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
    public partial class WorksheetImpl
    {
        public CellRecordCollection CellRecords { get => throw new NotImplementedException(); }
        public IComments Comments { get => throw new NotImplementedException(); }
        public IStyle GetDefaultColumnStyle(int column) => throw new NotImplementedException();
        public IRange GetRangeByString(string address, bool hasFormula) => throw new NotImplementedException();
        public IHyperLinks HyperLinks { get => throw new NotImplementedException(); }
        public IRange[] MergedCells { get => throw new NotImplementedException(); }
        public IMigrantRange MigrantRange { get => throw new NotImplementedException(); }
        public IRange[] Columns { get => throw new NotImplementedException(); }
        public IRanges CreateRangesCollection() => throw new NotImplementedException();
        public IRange Range { get => throw new NotImplementedException(); }
        public IRange[] Rows { get => throw new NotImplementedException(); }
        public void SetDefaultColumnStyle(int column, IStyle style) => throw new NotImplementedException();
        public IRange this[int row, int column] { get => throw new NotImplementedException(); }
        public IRange this[string name] { get => throw new NotImplementedException(); }
    }
}
