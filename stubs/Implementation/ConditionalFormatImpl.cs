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
    public partial class ConditionalFormatImpl : IConditionalFormat
    {
        public IAboveBelowAverage AboveBelowAverage { get => throw new NotImplementedException(); }
        public Color BackColorRGB { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IColorScale ColorScale { get => throw new NotImplementedException(); }
        public IDataBar DataBar { get => throw new NotImplementedException(); }
        public string FirstFormula { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Color FontColorRGB { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelCFType FormatType { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public IIconSet IconSet { get => throw new NotImplementedException(); }
        public bool IsBackgroundColorPresent { get => throw new NotImplementedException(); }
        public bool IsBold { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool IsFontColorPresent { get => throw new NotImplementedException(); }
        public bool IsItalic { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelComparisonOperator Operator { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string SecondFormula { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Text { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ITopBottom TopBottom { get => throw new NotImplementedException(); }
        public ExcelUnderline Underline { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Color ColorRGB { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
