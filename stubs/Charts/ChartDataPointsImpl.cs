// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>The data points of a series.</summary>
    internal partial class ChartDataPointsImpl : IChartDataPoints
    {
        /// <summary>Gets the settings that apply to every point of the series.</summary>
        public IChartDataPoint DefaultDataPoint { get; } = new ChartDataPointImpl();
    }
}
