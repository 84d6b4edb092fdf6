// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>A data point's settings (here: the default point of a series).</summary>
    internal partial class ChartDataPointImpl : IChartDataPoint
    {
        /// <summary>Gets the point's data labels.</summary>
        public IChartDataLabels DataLabels { get; } = new ChartDataLabelsImpl();
    }
}
