// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Parser.Biff_Records
{
    /// <summary>The stored settings of one column.</summary>
    public partial class ColumnInfoRecord
    {
        private readonly bool isHidden;

        /// <summary>Creates the column settings.</summary>
        internal ColumnInfoRecord(bool isHidden)
        {
            this.isHidden = isHidden;
        }

        /// <summary>Gets whether the column is hidden.</summary>
        public bool IsHidden
        {
            get
            {
                return isHidden;
            }
        }
    }
}
