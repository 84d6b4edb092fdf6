// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Parser.Biff_Records
{
    /// <summary>The top-left corner (zero-based) of an array formula's range.</summary>
    public partial class ArrayRecord
    {
        private readonly int firstRow;
        private readonly int firstColumn;

        /// <summary>Creates the record from the zero-based first row and column of the array range.</summary>
        internal ArrayRecord(int firstRow, int firstColumn)
        {
            this.firstRow = firstRow;
            this.firstColumn = firstColumn;
        }

        /// <summary>Gets the zero-based first column of the array range.</summary>
        public int FirstColumn
        {
            get
            {
                return firstColumn;
            }
        }

        /// <summary>Gets the zero-based first row of the array range.</summary>
        public int FirstRow
        {
            get
            {
                return firstRow;
            }
        }
    }
}
