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
        public IChartShapes Charts { get => throw new NotImplementedException(); }
        public ICheckBoxes CheckBoxes { get => throw new NotImplementedException(); }
        public IComboBoxes ComboBoxes { get => throw new NotImplementedException(); }
        public IOptionButtons OptionButtons { get => throw new NotImplementedException(); }
        public IPictures Pictures { get => throw new NotImplementedException(); }
        public IShapes Shapes { get => throw new NotImplementedException(); }
        public IThreadedComments ThreadedComments { get => throw new NotImplementedException(); }
    }
}
