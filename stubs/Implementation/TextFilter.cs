// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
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
    /// <summary>A text shown by a column's filter.</summary>
    public partial class TextFilter : IMultipleFilter
    {
        internal TextFilter(string text)
        {
            Text = text;
        }

        /// <summary>Gets or sets the text of this item.</summary>
        public string Text { get; set; }

        /// <summary>Gets the kind of item: a text value.</summary>
        public ExcelCombinationFilterType CombinationFilterType { get => ExcelCombinationFilterType.StringValue; }
    }
}
