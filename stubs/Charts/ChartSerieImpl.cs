// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using Syncfusion.XlsIO.Implementation.Shapes;

namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>A series of a chart: its name (text or a cell) and its value cells.</summary>
    internal partial class ChartSerieImpl : IChartSerie
    {
        private readonly ChartShapeImpl chart;
        private string name;

        /// <summary>Makes an empty series of the chart.</summary>
        internal ChartSerieImpl(ChartShapeImpl chart)
        {
            this.chart = chart;
        }

        /// <summary>Gets the series' data points.</summary>
        public IChartDataPoints DataPoints { get; } = new ChartDataPointsImpl();

        /// <summary>
        /// Gets or sets the name. A name that starts with "=" is a reference to the cell that holds it
        /// (for example =Sheet1!$B$1), which then becomes the name range.
        /// </summary>
        public string Name
        {
            get
            {
                RangeImpl cell = NameRange as RangeImpl;
                if (cell != null && cell.Areas.Count > 0)
                {
                    return cell.Areas[0].FirstCell().GetFormattedString();
                }
                return name;
            }
            set
            {
                NameRange = null;
                name = value;
                if (value != null && value.StartsWith("="))
                {
                    NameRange = ChartRanges.Parse(chart.Worksheet, value);
                }
            }
        }

        /// <summary>Gets the cell that holds the name, or null for a typed name.</summary>
        public IRange NameRange { get; internal set; }

        /// <summary>Gets the series' marker format.</summary>
        public IChartSerieDataFormat SerieFormat { get; } = new ChartSerieDataFormatImpl();

        /// <summary>Gets or sets the cells that hold the values.</summary>
        public IRange Values { get; set; }

        /// <summary>Copies the data label and marker settings of another series.</summary>
        internal void CopyFormat(ChartSerieImpl other)
        {
            IChartDataLabels labels = DataPoints.DefaultDataPoint.DataLabels;
            IChartDataLabels otherLabels = other.DataPoints.DefaultDataPoint.DataLabels;
            labels.IsValue = otherLabels.IsValue;
            labels.Position = otherLabels.Position;
            ChartSerieDataFormatImpl format = (ChartSerieDataFormatImpl)SerieFormat;
            ChartSerieDataFormatImpl otherFormat = (ChartSerieDataFormatImpl)other.SerieFormat;
            format.MarkerSize = otherFormat.MarkerSize;
            format.MarkerBackgroundColor = otherFormat.MarkerBackgroundColor;
            format.MarkerForegroundColor = otherFormat.MarkerForegroundColor;
            if (otherFormat.HasMarkerStyle)
            {
                format.MarkerStyle = otherFormat.MarkerStyle;
            }
        }

        /// <summary>Gets the typed name (not read from a cell), if any.</summary>
        internal string TypedName
        {
            get { return NameRange == null ? name : null; }
        }
    }
}
