// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using Syncfusion.XlsIO;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One table of a sheet, held by ClosedXML.</summary>
    public partial class ListObjectImpl : IListObject
    {
        private readonly WorksheetImpl sheet;
        private readonly IXLTable table;

        /// <summary>Wraps a ClosedXML table of a sheet.</summary>
        internal ListObjectImpl(WorksheetImpl sheet, IXLTable table)
        {
            this.sheet = sheet;
            this.table = table;
        }

        /// <summary>Gets the table's range, header row included.</summary>
        public IRange Location
        {
            get
            {
                IXLRangeAddress address = table.RangeAddress;
                return new RangeImpl(sheet, address.FirstAddress.RowNumber, address.FirstAddress.ColumnNumber, address.LastAddress.RowNumber, address.LastAddress.ColumnNumber);
            }
        }

        /// <summary>Gets the table's name.</summary>
        public string Name
        {
            get
            {
                return table.Name;
            }
        }
    }
}
