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
    public partial class AutoFilterImpl : IAutoFilter
    {
        public void AddDateFilter(int year, int month, int day, int hour, int minute, int second, DateTimeGroupingType groupingType) => throw new NotImplementedException();
        public void AddTextFilter(string filter) => throw new NotImplementedException();
        public ExcelFilterType FilterType { get => throw new NotImplementedException(); }
        public object FilteredItems { get => throw new NotImplementedException(); }
        public IAutoFilterCondition FirstCondition { get => throw new NotImplementedException(); }
        public bool IsAnd { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool IsFiltered { get => throw new NotImplementedException(); }
        public IAutoFilterCondition SecondCondition { get => throw new NotImplementedException(); }
    }
}
