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

namespace Syncfusion.XlsIO.Implementation.Charts
{
    public partial class ChartAxisImpl : IChartCategoryAxis, IChartValueAxis
    {
        public bool IsSourceLinked { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool HasMajorGridLines { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool HasMinorGridLines { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelTickMark MajorTickMark { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelTickLabelPosition TickLabelPosition { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Title { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool Visible { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IRange CategoryLabels { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string NumberFormat { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
