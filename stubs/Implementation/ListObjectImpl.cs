// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One table of a sheet, held by ClosedXML.</summary>
    internal partial class ListObjectImpl : IListObject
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
                return new RangeImpl(sheet, table.RangeAddress);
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
