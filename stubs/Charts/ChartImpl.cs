// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>The chart object behind a chart shape.</summary>
    public partial class ChartImpl
    {
        /// <summary>Makes the chart object of a new chart shape.</summary>
        internal ChartImpl()
        {
        }

        /// <summary>Gets the name of the pivot table a pivot chart is made from; null for other charts.</summary>
        public string PreservedPivotSource { get; internal set; }
    }
}
