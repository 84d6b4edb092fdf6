// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Charts live in memory on the worksheet; OpenXmlParts writes them to and reads them from the xlsx.
namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>A chart axis: the category axis or the value axis.</summary>
    public partial class ChartAxisImpl : IChartCategoryAxis, IChartValueAxis
    {
        /// <summary>Makes an axis; a value axis shows major grid lines by default.</summary>
        internal ChartAxisImpl(bool isValueAxis)
        {
            HasMajorGridLines = isValueAxis;
        }

        /// <summary>Gets or sets whether the number format comes from the source cells.</summary>
        public bool IsSourceLinked { get; set; } = true;

        /// <summary>Gets or sets whether major grid lines are drawn.</summary>
        public bool HasMajorGridLines { get; set; }

        /// <summary>Gets or sets whether minor grid lines are drawn.</summary>
        public bool HasMinorGridLines { get; set; }

        /// <summary>Gets or sets the major tick marks.</summary>
        public ExcelTickMark MajorTickMark { get; set; } = ExcelTickMark.TickMark_Outside;

        /// <summary>Gets or sets where the tick labels are drawn.</summary>
        public ExcelTickLabelPosition TickLabelPosition { get; set; } = ExcelTickLabelPosition.TickLabelPosition_NextToAxis;

        /// <summary>Gets or sets the axis title; null for none.</summary>
        public string Title { get; set; }

        /// <summary>Gets or sets whether the axis is shown.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Gets or sets the cells that hold the category labels.</summary>
        public IRange CategoryLabels { get; set; }

        /// <summary>Gets or sets the number format of the tick labels.</summary>
        public string NumberFormat { get; set; } = "General";
    }
}
