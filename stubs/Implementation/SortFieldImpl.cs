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
    /// <summary>One key of a sort: a column and an order.</summary>
    public partial class SortFieldImpl : ISortField
    {
        internal SortFieldImpl(int key, SortOn sortOn, OrderBy order)
        {
            Key = key;
            SortOn = sortOn;
            Order = order;
        }

        /// <summary>Gets the sorted column, counted from 0 (see DataSorter for where counting starts).</summary>
        public int Key { get; }

        /// <summary>Gets the order.</summary>
        public OrderBy Order { get; }

        /// <summary>Gets what the column is sorted on.</summary>
        internal SortOn SortOn { get; }
    }
}
