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
    public partial class FontImpl : IFont
    {
        public void BeginUpdate() => throw new NotImplementedException();
        public bool Bold { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public void EndUpdate() => throw new NotImplementedException();
        public string FontName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool Italic { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public Color RGBColor { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public double Size { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool Strikethrough { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool Subscript { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool Superscript { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public ExcelUnderline Underline { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }
}
