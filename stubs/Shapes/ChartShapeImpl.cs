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

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    public partial class ChartShapeImpl : ShapeImpl, IChartShape
    {
        public ChartImpl ChartObject { get => throw new NotImplementedException(); }
        public string ChartTitle { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelChartType ChartType { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IRange DataRange { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool HasLegend { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Height { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool IsSeriesInRows { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Left { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IChartLegend Legend { get => throw new NotImplementedException(); }
        public IChartCategoryAxis PrimaryCategoryAxis { get => throw new NotImplementedException(); }
        public IChartValueAxis PrimaryValueAxis { get => throw new NotImplementedException(); }
        public IChartSeries Series { get => throw new NotImplementedException(); }
        public int Top { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int Width { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string AlternativeText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Name { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void Remove() => throw new NotImplementedException();
        public int LeftColumn { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public int TopRow { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
