// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Collections
{
    /// <summary>The external workbooks that a workbook's formulas link to.</summary>
    public partial class ExternWorkbooksCollection
    {
        private readonly int count;

        /// <summary>Creates the collection with the number of external links found in the file.</summary>
        internal ExternWorkbooksCollection(int count)
        {
            this.count = count;
        }

        /// <summary>Gets the number of external workbooks.</summary>
        public int Count
        {
            get
            {
                return count;
            }
        }
    }
}
