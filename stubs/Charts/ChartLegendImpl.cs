// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>A chart's legend.</summary>
    internal partial class ChartLegendImpl : IChartLegend
    {
        /// <summary>Gets or sets where the legend is placed.</summary>
        public ExcelLegendPosition Position { get; set; } = ExcelLegendPosition.Bottom;
    }
}
