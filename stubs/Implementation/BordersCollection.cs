// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The four edge borders of a style's cells.</summary>
    internal partial class BordersCollection : IBorders
    {
        private readonly XLWorkbook book;
        private readonly Func<IXLStyle> read;
        private readonly Action<Action<IXLStyle>> write;

        /// <summary>The borders of the style read through <paramref name="read"/> and changed through <paramref name="write"/>.</summary>
        internal BordersCollection(XLWorkbook book, Func<IXLStyle> read, Action<Action<IXLStyle>> write)
        {
            this.book = book;
            this.read = read;
            this.write = write;
        }

        /// <summary>Gets one edge's border.</summary>
        public IBorder this[ExcelBordersIndex index]
        {
            get { return new BorderImpl(book, read, write, index); }
        }
    }
}
