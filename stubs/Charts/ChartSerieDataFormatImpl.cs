// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using Color = Syncfusion.Drawing.Color;

namespace Syncfusion.XlsIO.Implementation.Charts
{
    /// <summary>The marker format of a series. Unset colours are empty (their name is "0").</summary>
    internal partial class ChartSerieDataFormatImpl : IChartSerieDataFormat
    {
        private ExcelChartMarkerType markerStyle;

        /// <summary>Gets or sets the marker's fill colour.</summary>
        public Color MarkerBackgroundColor { get; set; }

        /// <summary>Gets or sets the marker's border colour.</summary>
        public Color MarkerForegroundColor { get; set; }

        /// <summary>Gets or sets the marker size in points.</summary>
        public int MarkerSize { get; set; } = 5;

        /// <summary>Gets or sets the marker's shape.</summary>
        public ExcelChartMarkerType MarkerStyle
        {
            get { return markerStyle; }
            set
            {
                markerStyle = value;
                HasMarkerStyle = true;
            }
        }

        /// <summary>Gets whether a marker shape was chosen; otherwise the marker is automatic.</summary>
        internal bool HasMarkerStyle { get; private set; }
    }
}
