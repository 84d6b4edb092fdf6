// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Charts live in memory on the worksheet; OpenXmlParts writes them to and reads them from the xlsx.
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using Syncfusion.XlsIO.Implementation.Charts;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>A chart on a worksheet.</summary>
    public partial class ChartShapeImpl : ShapeImpl, IChartShape
    {
        private IRange dataRange;
        private ExcelChartType chartType = ExcelChartType.Column_Clustered;
        private bool isSeriesInRows;
        private readonly ChartAxisImpl categoryAxis = new ChartAxisImpl(false);
        private readonly ChartAxisImpl valueAxis = new ChartAxisImpl(true);
        private readonly ChartSeriesCollection series;

        /// <summary>Makes an empty clustered column chart of 480 x 288 pixels at the sheet's top-left corner.</summary>
        internal ChartShapeImpl(WorksheetImpl sheet)
            : base(sheet, ExcelShapeType.Chart)
        {
            series = new ChartSeriesCollection(this);
            WidthPixels = 480;
            HeightPixels = 288;
        }

        /// <summary>Gets the chart object (pivot source).</summary>
        public ChartImpl ChartObject { get; } = new ChartImpl();

        /// <summary>Gets or sets the chart title; null for none.</summary>
        public string ChartTitle { get; set; }

        /// <summary>Gets or sets the chart type. Changing to or from a scatter type rebuilds the series of a data range.</summary>
        public ExcelChartType ChartType
        {
            get { return chartType; }
            set
            {
                bool rebuild = IsScatter(chartType) != IsScatter(value) && dataRange != null;
                chartType = value;
                if (rebuild)
                {
                    BuildSeries();
                }
            }
        }

        /// <summary>
        /// Gets or sets the cells the chart plots. Setting it rebuilds the series from the range: one series per
        /// column (or per row when IsSeriesInRows), with a text header row (column) as the series names and a text
        /// first column (row) as the category labels.
        /// </summary>
        public IRange DataRange
        {
            get { return dataRange; }
            set
            {
                dataRange = value;
                BuildSeries();
            }
        }

        /// <summary>Gets or sets whether the legend is shown.</summary>
        public bool HasLegend { get; set; } = true;

        /// <summary>Gets or sets whether each row of the data range is a series; setting it rebuilds the series.</summary>
        public bool IsSeriesInRows
        {
            get { return isSeriesInRows; }
            set
            {
                bool changed = isSeriesInRows != value;
                isSeriesInRows = value;
                if (changed && dataRange != null)
                {
                    BuildSeries();
                }
            }
        }

        /// <summary>Gets the legend.</summary>
        public IChartLegend Legend { get; } = new ChartLegendImpl();

        /// <summary>Gets the category (horizontal) axis.</summary>
        public IChartCategoryAxis PrimaryCategoryAxis
        {
            get { return categoryAxis; }
        }

        /// <summary>Gets the value (vertical) axis.</summary>
        public IChartValueAxis PrimaryValueAxis
        {
            get { return valueAxis; }
        }

        /// <summary>Gets the series.</summary>
        public IChartSeries Series
        {
            get { return series; }
        }

        /// <summary>Gets the series as a list.</summary>
        internal List<ChartSerieImpl> SeriesList
        {
            get { return series.Items; }
        }

        /// <summary>Gets or sets the one-based column under the chart's left edge; setting it moves the chart to that column's left edge.</summary>
        public new int LeftColumn
        {
            get { return base.LeftColumn; }
            set { LeftPixels = Offset(Worksheet.Sheet, value < 1 ? 1 : value, false); }
        }

        /// <summary>Gets or sets the one-based row under the chart's top edge; setting it moves the chart to that row's top edge.</summary>
        public new int TopRow
        {
            get { return base.TopRow; }
            set { TopPixels = Offset(Worksheet.Sheet, value < 1 ? 1 : value, true); }
        }

        /// <summary>Makes the series from the data range. Marker and label settings of the old series are kept by position.</summary>
        private void BuildSeries()
        {
            List<ChartSerieImpl> old = new List<ChartSerieImpl>(series.Items);
            series.Items.Clear();
            RangeImpl range = dataRange as RangeImpl;
            if (range == null || range.Areas.Count == 0)
            {
                return;
            }
            IXLRange area = range.Areas[0];
            IXLWorksheet sheet = area.Worksheet;
            int r1 = area.RangeAddress.FirstAddress.RowNumber;
            int c1 = area.RangeAddress.FirstAddress.ColumnNumber;
            int r2 = area.RangeAddress.LastAddress.RowNumber;
            int c2 = area.RangeAddress.LastAddress.ColumnNumber;

            // A blank top-left cell marks both a header row and a label column; otherwise text decides.
            bool blankCorner = sheet.Cell(r1, c1).IsEmpty();
            bool headerRow = r2 > r1 && (blankCorner || HasText(sheet, r1, c1, r1, c2));
            bool labelColumn = c2 > c1 && (blankCorner || HasText(sheet, headerRow ? r1 + 1 : r1, c1, r2, c1));
            // A scatter chart takes the first column (row) as the x values when no labels were found.
            if (IsScatter(chartType) && !isSeriesInRows && !labelColumn && c2 > c1)
            {
                labelColumn = true;
            }
            else if (IsScatter(chartType) && isSeriesInRows && !headerRow && r2 > r1)
            {
                headerRow = true;
            }
            int dataRow = headerRow ? r1 + 1 : r1;
            int dataColumn = labelColumn ? c1 + 1 : c1;

            categoryAxis.CategoryLabels = null;
            if (!isSeriesInRows)
            {
                if (labelColumn && dataRow <= r2)
                {
                    categoryAxis.CategoryLabels = new RangeImpl(range.Sheet, dataRow, c1, r2, c1);
                }
                for (int c = dataColumn; c <= c2; c++)
                {
                    AddSeries(old, headerRow ? new RangeImpl(range.Sheet, r1, c, r1, c) : null, new RangeImpl(range.Sheet, dataRow, c, r2, c));
                }
            }
            else
            {
                if (headerRow && dataColumn <= c2)
                {
                    categoryAxis.CategoryLabels = new RangeImpl(range.Sheet, r1, dataColumn, r1, c2);
                }
                for (int r = dataRow; r <= r2; r++)
                {
                    AddSeries(old, labelColumn ? new RangeImpl(range.Sheet, r, c1, r, c1) : null, new RangeImpl(range.Sheet, r, dataColumn, r, c2));
                }
            }
        }

        /// <summary>
        /// Takes as the data range the block of cells that the series' names and values and the category labels
        /// cover, when making the series from that block (in columns or in rows) gives the same series; otherwise
        /// the chart keeps its series and has no data range. Used for charts read from a file.
        /// </summary>
        internal void FindDataRange()
        {
            List<ChartSerieImpl> read = new List<ChartSerieImpl>(series.Items);
            IRange categories = categoryAxis.CategoryLabels;
            List<RangeImpl> parts = read.SelectMany(s => new[] { s.Values, s.NameRange }).Append(categories).OfType<RangeImpl>().ToList();
            List<IXLRange> areas = parts.SelectMany(p => p.Areas).ToList();
            if (read.Count == 0 || areas.Count == 0 || areas.Select(a => a.Worksheet).Distinct().Count() != 1)
            {
                return;
            }
            RangeImpl block = new RangeImpl(parts[0].Sheet,
                areas.Min(a => a.RangeAddress.FirstAddress.RowNumber), areas.Min(a => a.RangeAddress.FirstAddress.ColumnNumber),
                areas.Max(a => a.RangeAddress.LastAddress.RowNumber), areas.Max(a => a.RangeAddress.LastAddress.ColumnNumber));
            string expected = Layout(read, categories);
            bool inRows = isSeriesInRows;
            foreach (bool orientation in new[] { inRows, !inRows })
            {
                isSeriesInRows = orientation;
                dataRange = block;
                BuildSeries();
                if (Layout(series.Items, categoryAxis.CategoryLabels) == expected)
                {
                    return;
                }
            }
            isSeriesInRows = inRows;
            dataRange = null;
            series.Items.Clear();
            series.Items.AddRange(read);
            categoryAxis.CategoryLabels = categories;
        }

        /// <summary>Writes the category, name and value references of the series as one text, to compare layouts.</summary>
        private static string Layout(List<ChartSerieImpl> list, IRange categories)
        {
            return ChartRanges.Format(categories) + "|" + string.Join("|", list.Select(s => s.TypedName + ";" + ChartRanges.Format(s.NameRange) + ";" + ChartRanges.Format(s.Values)));
        }

        private void AddSeries(List<ChartSerieImpl> old, RangeImpl name, RangeImpl values)
        {
            int index = series.Items.Count;
            ChartSerieImpl serie = new ChartSerieImpl(this);
            serie.NameRange = name;
            serie.Values = values;
            ChartSerieImpl previous = index < old.Count ? old[index] : (old.Count > 0 ? old[0] : null);
            if (previous != null)
            {
                serie.CopyFormat(previous);
            }
            series.Items.Add(serie);
        }

        private static bool IsScatter(ExcelChartType type)
        {
            return type == ExcelChartType.Scatter_Line || type == ExcelChartType.Scatter_Markers;
        }

        private static bool HasText(IXLWorksheet sheet, int r1, int c1, int r2, int c2)
        {
            for (int r = r1; r <= r2; r++)
            {
                for (int c = c1; c <= c2; c++)
                {
                    IXLCell cell = sheet.Cell(r, c);
                    if (!cell.IsEmpty() && cell.DataType == XLDataType.Text)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
