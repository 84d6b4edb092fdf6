// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    public partial class WorkbookImpl
    {
        /// <summary>Makes a sorter that is not tied to an auto filter; the caller sets its SortRange.</summary>
        public IDataSort CreateDataSorter()
        {
            return new DataSorter(null);
        }
    }
}
