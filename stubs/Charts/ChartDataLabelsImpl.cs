// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>The data labels of a series' points.</summary>
    internal partial class ChartDataLabelsImpl : IChartDataLabels
    {
        /// <summary>Gets or sets whether the labels show the values.</summary>
        public bool IsValue { get; set; }

        /// <summary>Gets or sets where the labels are placed.</summary>
        public ExcelDataLabelPosition Position { get; set; } = ExcelDataLabelPosition.Automatic;
    }
}
