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
    public partial class ColorScaleImpl : IColorScale
    {
        public IList<IColorConditionValue> Criteria { get => throw new NotImplementedException(); }
        public void SetConditionCount(int count) => throw new NotImplementedException();
    }
}
