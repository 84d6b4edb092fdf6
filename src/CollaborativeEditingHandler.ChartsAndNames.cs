/*
 * Replays chart and defined-name edits received from collaborating clients onto the XlsIO
 * `workbook` held by CollaborativeEditingHandler. Inserting a chart builds it from ChartArgs: it
 * resolves the sheet and anchor cell, sets the data range and size, then applies axes, legend,
 * data labels and markers in that order. Deleting, refreshing and redesigning a chart first look
 * it up by id, which insert writes into both Name and AlternativeText. Delete and refresh then try
 * the nearest position and size within a score of 8, and the last fallback is a sheet's only
 * chart. Defined names are added at workbook or sheet scope, and a comma-separated reference
 * becomes a ranges collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using Color = Syncfusion.Drawing.Color;

namespace Syncfusion.EJ2.Spreadsheet
{
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// Creates a new chart shape on the sheet named by PosRange (or Range) and configures it
        /// from ChartArgs; nothing is added when the args or the id are missing or the sheet cannot
        /// be resolved.
        /// </summary>
        private void ApplyInsertChart(SpreadsheetOperation operation)
        {
            SpreadsheetChartOperation chartArgs = operation.ChartArgs;
            // An empty id is rejected because the id is the only key that later delete, refresh
            // and design operations can reliably use to find this chart again.
            if (chartArgs == null || string.IsNullOrEmpty(chartArgs.Id))
                return;

            // PosRange is the placement cell; when it is null, Range serves both as the anchor and
            // as the data source. Only null falls through here, so an empty PosRange is passed on
            // as is.
            string qualifiedRange = chartArgs.PosRange ?? chartArgs.Range;
            GetWorksheetAndRangeAddress(operation, qualifiedRange, out var chartWorksheet, out var rangeAddress);
            if (chartWorksheet == null)
                return;

            var chart = chartWorksheet.Charts.Add();
            // Markers count as visible only when settings exist, Visible is true and the shape is
            // not None; this flag both picks a marker chart type (Line becomes Line_Markers) and
            // gates the marker styling per series.
            bool markerVisible = chartArgs.MarkerSettings != null && chartArgs.MarkerSettings.Visible && chartArgs.MarkerSettings.Shape != SpreadsheetChartShape.None;
            chart.ChartType = GetChartType(chartArgs.Type, markerVisible);
            chart.IsSeriesInRows = chartArgs.IsSeriesInRows ?? false;
            chart.Name = chartArgs.Id;
            chart.AlternativeText = chartArgs.Id; // Store ID in AlternativeText for roundtrip
            // Assigned before the series settings, because ApplyChartSeriesSettings iterates
            // chart.Series, which is filled from this data range.
            ApplyChartDataRange(chart, chartWorksheet, chartArgs.Range);
            IShape chartShape = chart;
            // Anchors the chart at the first cell of the resolved address, e.g. "C5:F12" gives
            // TopRow 5 and LeftColumn 3.
            if (!string.IsNullOrEmpty(rangeAddress))
            {
                var singleRange = chartWorksheet.Range[rangeAddress];
                chart.TopRow = singleRange.Row;
                chart.LeftColumn = singleRange.Column;
            }
            // Height and width are taken only when positive and are truncated, e.g. 250.9 becomes
            // 250; Top and Left below accept zero or negative values and are set after the cell
            // anchor, so they are the last position values written.
            if (chartArgs.Height.HasValue && chartArgs.Height.Value > 0)
                chartShape.Height = (int)Math.Floor(chartArgs.Height.Value);
            if (chartArgs.Width.HasValue && chartArgs.Width.Value > 0)
                chartShape.Width = (int)Math.Floor(chartArgs.Width.Value);
            if (chartArgs.Top.HasValue)
                chartShape.Top = (int)Math.Floor(chartArgs.Top.Value);
            if (chartArgs.Left.HasValue)
                chartShape.Left = (int)Math.Floor(chartArgs.Left.Value);
            if (!string.IsNullOrEmpty(chartArgs.Title))
                chart.ChartTitle = chartArgs.Title;
            ApplyChartAxes(chart, chartArgs);
            ApplyChartLegend(chart, chartArgs.LegendSettings);
            ApplyChartSeriesSettings(chart, chartArgs, markerVisible);
        }

        /// <summary>
        /// Resolves a possibly sheet-qualified data address and binds it as the chart's DataRange;
        /// an empty or unresolvable address leaves the chart without data.
        /// </summary>
        private void ApplyChartDataRange(IChartShape chart, IWorksheet chartWorksheet, string qualifiedRange)
        {
            if (string.IsNullOrEmpty(qualifiedRange))
                return;

            // A temporary operation carrying the chart sheet's index is passed so that an address
            // without a sheet name is read from the chart's own sheet.
            GetWorksheetAndRangeAddress(new SpreadsheetOperation { SheetIndex = chartWorksheet.Index }, qualifiedRange, out IWorksheet dataWorksheet, out string rangeAddress);
            if (dataWorksheet == null || string.IsNullOrEmpty(rangeAddress))
                return;

            var range = dataWorksheet.Range[rangeAddress];
            chart.DataRange = range;
        }

        /// <summary>
        /// Maps client axis settings onto the primary category (X) and value (Y) axes with
        /// identical rules; an axis the chart does not expose is skipped. Visible is nullable, so
        /// only an explicit false hides the axis.
        /// </summary>
        private static void ApplyChartAxes(IChartShape chart, SpreadsheetChartOperation chartArgs)
        {
            if (chartArgs.PrimaryXAxis != null && chart.PrimaryCategoryAxis != null)
            {
                var xAxis = chartArgs.PrimaryXAxis;
                if (!string.IsNullOrEmpty(xAxis.Title))
                    chart.PrimaryCategoryAxis.Title = xAxis.Title;
                chart.PrimaryCategoryAxis.Visible = xAxis.Visible != false;
                // Gridlines are switched on when the client line width is greater than zero, and
                // off for zero or negative widths; absent settings leave the current state.
                if (xAxis.MajorGridLines != null)
                    chart.PrimaryCategoryAxis.HasMajorGridLines = xAxis.MajorGridLines.Width > 0;
                if (xAxis.MinorGridLines != null)
                    chart.PrimaryCategoryAxis.HasMinorGridLines = xAxis.MinorGridLines.Width > 0;
                // A label font size of exactly "0px" is how hidden labels arrive, so it removes
                // tick labels; any other size string, including null, places them next to the
                // axis.
                if (xAxis.LabelStyle != null)
                    chart.PrimaryCategoryAxis.TickLabelPosition = (xAxis.LabelStyle.Size == "0px") ? ExcelTickLabelPosition.TickLabelPosition_None : ExcelTickLabelPosition.TickLabelPosition_NextToAxis;
                // A major tick width of zero removes tick marks; every other width draws them
                // outside the axis.
                if (xAxis.MajorTickLines != null)
                    chart.PrimaryCategoryAxis.MajorTickMark = (xAxis.MajorTickLines.Width == 0) ? ExcelTickMark.TickMark_None : ExcelTickMark.TickMark_Outside;
            }

            if (chartArgs.PrimaryYAxis != null && chart.PrimaryValueAxis != null)
            {
                var yAxis = chartArgs.PrimaryYAxis;
                if (!string.IsNullOrEmpty(yAxis.Title))
                    chart.PrimaryValueAxis.Title = yAxis.Title;
                chart.PrimaryValueAxis.Visible = yAxis.Visible != false;
                if (yAxis.MajorGridLines != null)
                    chart.PrimaryValueAxis.HasMajorGridLines = yAxis.MajorGridLines.Width > 0;
                if (yAxis.MinorGridLines != null)
                    chart.PrimaryValueAxis.HasMinorGridLines = yAxis.MinorGridLines.Width > 0;
                if (yAxis.LabelStyle != null)
                    chart.PrimaryValueAxis.TickLabelPosition = (yAxis.LabelStyle.Size == "0px") ? ExcelTickLabelPosition.TickLabelPosition_None : ExcelTickLabelPosition.TickLabelPosition_NextToAxis;
                if (yAxis.MajorTickLines != null)
                    chart.PrimaryValueAxis.MajorTickMark = (yAxis.MajorTickLines.Width == 0) ? ExcelTickMark.TickMark_None : ExcelTickMark.TickMark_Outside;
            }
        }

        /// <summary>
        /// With no legend settings the legend keeps its default visibility and is moved to the
        /// bottom; otherwise only an explicit Visible of false hides it.
        /// </summary>
        private static void ApplyChartLegend(IChartShape chart, SpreadsheetLegendSettingsModel legendSettings)
        {
            if (legendSettings == null)
            {
                chart.Legend.Position = ExcelLegendPosition.Bottom;
                return;
            }

            chart.HasLegend = legendSettings.Visible != false;
            chart.Legend.Position = GetLegendPosition(legendSettings.Position);
        }

        /// <summary>
        /// Applies data-label and marker options to every series created from the data range; it
        /// does nothing when the chart has no series.
        /// </summary>
        private void ApplyChartSeriesSettings(IChartShape chart, SpreadsheetChartOperation chartArgs, bool markerVisible)
        {
            for (int i = 0; i < chart.Series.Count; i++)
            {
                var series = chart.Series[i];

                if (chartArgs.DataLabelSettings != null && chartArgs.DataLabelSettings.Visible)
                {
                    // Area types (any type name containing "Area") keep the default label position
                    // and only get IsValue; all other types map the client position through
                    // GetDataLabelPosition.
                    if (!chartArgs.Type.ToString().Contains("Area"))
                        series.DataPoints.DefaultDataPoint.DataLabels.Position = GetDataLabelPosition(chartArgs.DataLabelSettings.Position, chartArgs.Type);
                    // Labels are shown as values unless the requested position is None, so Visible
                    // true with Position None leaves the values hidden.
                    series.DataPoints.DefaultDataPoint.DataLabels.IsValue = chartArgs.DataLabelSettings.Position != SpreadsheetChartLabelPosition.None;
                }

                // Marker styling needs markerVisible, which also guarantees MarkerSettings is not
                // null for the lines below.
                if (!markerVisible)
                    continue;

                var seriesFormat = series.SerieFormat;
                // The size is truncated to an integer, e.g. 7.8 becomes 7.
                seriesFormat.MarkerSize = (int)chartArgs.MarkerSettings.Size;
                // Shapes without a case here leave the series' existing marker style.
                switch (chartArgs.MarkerSettings.Shape)
                {
                    case SpreadsheetChartShape.Diamond:
                        seriesFormat.MarkerStyle = ExcelChartMarkerType.Diamond;
                        break;
                    case SpreadsheetChartShape.Triangle:
                        seriesFormat.MarkerStyle = ExcelChartMarkerType.Triangle;
                        break;
                    case SpreadsheetChartShape.Plus:
                        seriesFormat.MarkerStyle = ExcelChartMarkerType.PlusSign;
                        break;
                    case SpreadsheetChartShape.Circle:
                        seriesFormat.MarkerStyle = ExcelChartMarkerType.Circle;
                        break;
                }

                // Fill is applied unless IsFilled is explicitly false; a null IsFilled counts as
                // filled.
                if (!string.IsNullOrEmpty(chartArgs.MarkerSettings.Fill) && chartArgs.MarkerSettings.IsFilled != false)
                {
                    seriesFormat.MarkerBackgroundColor = ExtractColor(chartArgs.MarkerSettings.Fill);
                }
                if (chartArgs.MarkerSettings.Border != null && !string.IsNullOrEmpty(chartArgs.MarkerSettings.Border.Color))
                {
                    seriesFormat.MarkerForegroundColor = ExtractColor(chartArgs.MarkerSettings.Border.Color);
                }
            }
        }

        /// <summary>
        /// Removes one chart. It is found by id first, then by position and size, and as a last
        /// resort, when no position is given, it is the sheet's only chart.
        /// </summary>
        private void ApplyDeleteChart(SpreadsheetOperation operation)
        {
            // Unlike insert, an empty id is allowed here because the position fallbacks can still
            // find the chart.
            SpreadsheetChartOperation chartArgs = operation.ChartArgs;
            if (chartArgs == null)
                return;

            IWorksheet chartWorksheet = null;
            // Empty strings are skipped here, so an empty PosRange falls back to Range.
            string qualifiedRange = !string.IsNullOrEmpty(chartArgs.PosRange) ? chartArgs.PosRange : chartArgs.Range;
            if (!string.IsNullOrEmpty(qualifiedRange))
                GetWorksheetAndRangeAddress(operation, qualifiedRange, out chartWorksheet, out _);

            if (chartWorksheet == null)
            {
                // Sheet index precedence is SheetIndex, then ActiveSheetIndex, then SheetIdx, then
                // 0; an out-of-range index deletes nothing.
                int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
                if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
                    return;
                chartWorksheet = workbook.Worksheets[sheetIndex];
            }

            if (chartWorksheet.Charts.Count == 0)
                return;

            IChartShape targetChart = FindChartById(chartWorksheet, chartArgs.Id)
                ?? FindChartByPosition(chartWorksheet, chartArgs);

            // When the id matches nothing, no position is given and the sheet holds exactly one
            // chart, that chart is treated as the target.
            if (targetChart == null && chartWorksheet.Charts.Count == 1 && (!chartArgs.Top.HasValue || !chartArgs.Left.HasValue))
                targetChart = chartWorksheet.Charts[0];

            // When every lookup fails, the operation is a no-op.
            targetChart?.Remove();
        }

        /// <summary>
        /// Matches the id case-insensitively against Name or AlternativeText and returns null for
        /// an empty id. Scanning from the last chart means that with duplicate ids the most
        /// recently added chart wins.
        /// </summary>
        private static IChartShape FindChartById(IWorksheet worksheet, string chartId)
        {
            if (string.IsNullOrEmpty(chartId))
                return null;

            for (int i = worksheet.Charts.Count - 1; i >= 0; i--)
            {
                var chart = worksheet.Charts[i];
                if (string.Equals(chart.Name, chartId, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(chart.AlternativeText, chartId, StringComparison.OrdinalIgnoreCase))
                    return chart;
            }

            return null;
        }

        /// <summary>
        /// Picks the chart whose Top and Left, plus Height and Width when supplied, are closest in
        /// summed absolute distance. For example, a chart at 100/50 sized 300 high, with args
        /// 102/49 and height 303, scores 2+1+3 = 6 and matches. A score above 8 means no match, and
        /// ties keep the higher-index chart because only a strictly smaller score replaces it.
        /// </summary>
        private static IChartShape FindChartByPosition(IWorksheet worksheet, SpreadsheetChartOperation chartArgs)
        {
            if (!chartArgs.Top.HasValue || !chartArgs.Left.HasValue)
                return null;

            IChartShape bestMatch = null;
            double bestScore = double.MaxValue;

            for (int i = worksheet.Charts.Count - 1; i >= 0; i--)
            {
                var chart = worksheet.Charts[i];
                IShape shape = chart;
                double score = Math.Abs(shape.Top - chartArgs.Top.Value) + Math.Abs(shape.Left - chartArgs.Left.Value);

                if (chartArgs.Height.HasValue)
                    score += Math.Abs(shape.Height - chartArgs.Height.Value);

                if (chartArgs.Width.HasValue)
                    score += Math.Abs(shape.Width - chartArgs.Width.Value);

                if (score < bestScore)
                {
                    bestScore = score;
                    bestMatch = chart;
                }
            }

            return bestScore <= 8 ? bestMatch : null;
        }

        /// <summary>
        /// Maps the client enum by its name string; line and scatter types choose their marker
        /// variant from markerVisible, and any unrecognised name yields a clustered column.
        /// </summary>
        private static ExcelChartType GetChartType(SpreadsheetChartType chartType, bool markerVisible)
        {
            string typeName = chartType.ToString();
            switch (typeName)
            {
                case "Column":
                case "ColumnClustered":
                    return ExcelChartType.Column_Clustered;
                case "StackingColumn":
                    return ExcelChartType.Column_Stacked;
                case "StackingColumn100":
                    return ExcelChartType.Column_Stacked_100;
                case "Bar":
                case "BarClustered":
                    return ExcelChartType.Bar_Clustered;
                case "StackingBar":
                    return ExcelChartType.Bar_Stacked;
                case "StackingBar100":
                    return ExcelChartType.Bar_Stacked_100;
                case "Line":
                    return markerVisible ? ExcelChartType.Line_Markers : ExcelChartType.Line;
                case "StackingLine":
                    return markerVisible ? ExcelChartType.Line_Markers_Stacked : ExcelChartType.Line_Stacked;
                case "StackingLine100":
                    return markerVisible ? ExcelChartType.Line_Markers_Stacked_100 : ExcelChartType.Line_Stacked_100;
                case "Area":
                    return ExcelChartType.Area;
                case "StackingArea":
                    return ExcelChartType.Area_Stacked;
                case "StackingArea100":
                    return ExcelChartType.Area_Stacked_100;
                case "Pie":
                    return ExcelChartType.Pie;
                case "Doughnut":
                    return ExcelChartType.Doughnut;
                case "Scatter":
                    // Scatter without markers becomes Scatter_Line, so a scatter chart always
                    // draws either markers or lines.
                    return markerVisible ? ExcelChartType.Scatter_Markers : ExcelChartType.Scatter_Line;
                case "Radar":
                    return ExcelChartType.Radar;
                default:
                    return ExcelChartType.Column_Clustered;
            }
        }

        /// <summary>
        /// Every value not listed, like an explicit Bottom, maps to the bottom position.
        /// </summary>
        private static ExcelLegendPosition GetLegendPosition(SpreadsheetLegendPosition position)
        {
            switch (position)
            {
                case SpreadsheetLegendPosition.Top:
                    return ExcelLegendPosition.Top;
                case SpreadsheetLegendPosition.Left:
                    return ExcelLegendPosition.Left; 
                case SpreadsheetLegendPosition.Right:
                    return ExcelLegendPosition.Right;
                case SpreadsheetLegendPosition.Bottom:
                    return ExcelLegendPosition.Bottom;
                default:
                    return ExcelLegendPosition.Bottom;
            }
        }

        private static ExcelDataLabelPosition GetDataLabelPosition(SpreadsheetChartLabelPosition position, SpreadsheetChartType chartType)
        {
            // Above and Below are for line and scatter charts. Other types take the top or the
            // base inside the point, and a pie, which has no base position, keeps the automatic one.
            bool isLineChart = chartType.ToString().Contains("Line") || chartType == SpreadsheetChartType.Scatter;
            // Because the check uses Contains("Line"), StackingLine and StackingLine100 are
            // treated as line charts as well; Middle and Outer map the same way for every chart
            // type.
            switch (position)
            {
                case SpreadsheetChartLabelPosition.Top:
                    return isLineChart ? ExcelDataLabelPosition.Above : ExcelDataLabelPosition.Inside;
                case SpreadsheetChartLabelPosition.Bottom:
                    return isLineChart ? ExcelDataLabelPosition.Below : chartType == SpreadsheetChartType.Pie ? ExcelDataLabelPosition.Automatic : ExcelDataLabelPosition.InsideBase;
                case SpreadsheetChartLabelPosition.Middle:
                    return ExcelDataLabelPosition.Center;
                case SpreadsheetChartLabelPosition.Outer:
                    return ExcelDataLabelPosition.Outside;
                default:
                    return ExcelDataLabelPosition.Automatic;
            }
        }

        /// <summary>
        /// Applies a client-side move or resize to an existing chart and changes only its geometry.
        /// The chart is found by id, then by its previous geometry, then as the sheet's only chart.
        /// </summary>
        private void ApplyChartRefresh(SpreadsheetOperation operation)
        {
            if (operation == null || operation.ChartRefreshArgs == null)
                return;

            var refreshArgs = operation.ChartRefreshArgs;
            // The index precedence differs from delete: the refresh args' own SheetIdx comes
            // first, then the operation's SheetIdx, SheetIndex and ActiveSheetIndex.
            int sheetIndex = refreshArgs.SheetIdx ?? operation.SheetIdx ?? operation.SheetIndex ?? operation.ActiveSheetIndex ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
                return;

            var chartWorksheet = workbook.Worksheets[sheetIndex];
            if (chartWorksheet.Charts.Count == 0)
                return;

            var targetChart = FindChartById(chartWorksheet, refreshArgs.Id);
            if (targetChart == null)
                targetChart = FindChartByRefreshFallback(chartWorksheet, refreshArgs);

            if (targetChart == null && chartWorksheet.Charts.Count == 1)
                targetChart = chartWorksheet.Charts[0];

            if (targetChart == null)
                return;

            IShape chartShape = targetChart;

            // Apply refresh dimensions only.
            if (refreshArgs.CurrentHeight.HasValue && refreshArgs.CurrentHeight.Value > 0)
                chartShape.Height = (int)Math.Round(refreshArgs.CurrentHeight.Value);
            if (refreshArgs.CurrentWidth.HasValue && refreshArgs.CurrentWidth.Value > 0)
                chartShape.Width = (int)Math.Round(refreshArgs.CurrentWidth.Value);
            if (refreshArgs.CurrentTop.HasValue)
                chartShape.Top = (int)Math.Round(refreshArgs.CurrentTop.Value);
            if (refreshArgs.CurrentLeft.HasValue)
                chartShape.Left = (int)Math.Round(refreshArgs.CurrentLeft.Value);
        }
        /// <summary>
        /// Uses the same scoring and tolerance of 8 as FindChartByPosition, but against the Prev*
        /// geometry, because the shape still sits where it was before the client moved it. It
        /// returns null unless both PrevTop and PrevLeft are given.
        /// </summary>
        private static IChartShape FindChartByRefreshFallback(IWorksheet worksheet, SpreadsheetChartRefreshArgs refreshArgs)
        {
            if (worksheet == null || refreshArgs == null || worksheet.Charts.Count == 0 || !refreshArgs.PrevTop.HasValue || !refreshArgs.PrevLeft.HasValue)
                return null;

            IChartShape bestMatch = null;
            double bestScore = double.MaxValue;

            for (int i = worksheet.Charts.Count - 1; i >= 0; i--)
            {
                var chart = worksheet.Charts[i];
                IShape shape = chart;
                double score = Math.Abs(shape.Top - refreshArgs.PrevTop.Value) + Math.Abs(shape.Left - refreshArgs.PrevLeft.Value);

                if (refreshArgs.PrevHeight.HasValue)
                    score += Math.Abs(shape.Height - refreshArgs.PrevHeight.Value);

                if (refreshArgs.PrevWidth.HasValue)
                    score += Math.Abs(shape.Width - refreshArgs.PrevWidth.Value);

                if (score < bestScore)
                {
                    bestScore = score;
                    bestMatch = chart;
                }
            }

            return bestScore <= 8 ? bestMatch : null;
        }
        /// <summary>
        /// Changes the type or the row/column orientation of an existing chart. The chart is found
        /// by its normalised id or, failing that, as the only chart on the sheet; there is no
        /// position fallback here, so an empty id ends the operation.
        /// </summary>
        private void ApplyChartDesign(SpreadsheetOperation operation)
        {
            if (operation == null || operation.ChartDesignArgs == null)
                return;

            var chartDesignArgs = operation.ChartDesignArgs;
            string chartId = NormalizeChartId(chartDesignArgs.Id);
            if (string.IsNullOrEmpty(chartId))
                return;

            IWorksheet chartWorksheet = GetChartDesignWorksheet(operation, chartDesignArgs.Address);
            if (chartWorksheet == null || chartWorksheet.Charts.Count == 0)
                return;

            IChartShape targetChart = FindChartById(chartWorksheet, chartId);

            if (targetChart == null && chartWorksheet.Charts.Count == 1)
                targetChart = chartWorksheet.Charts[0];

            if (targetChart == null)
                return;

            // An unrecognised type string leaves the chart type unchanged instead of applying the
            // default that TryGetChartDesignType reports.
            if (!string.IsNullOrWhiteSpace(chartDesignArgs.ChartType) &&
                TryGetChartDesignType(chartDesignArgs.ChartType, out var excelChartType))
            {
                targetChart.ChartType = excelChartType;
            }

            // The value is assigned directly, so false sets series in columns whatever the current
            // orientation is.
            if (chartDesignArgs.SwitchRowColumn.HasValue)
            {
                targetChart.IsSeriesInRows = chartDesignArgs.SwitchRowColumn.Value;
            }
        }

        /// <summary>
        /// Accepts names case-insensitively and ignoring surrounding spaces, in both
        /// "stackingcolumn" and "columnstacked" spellings. Line always maps to plain Line and
        /// scatter to Scatter_Markers, since no marker flag is available here. A false result comes
        /// with a Column_Clustered value that callers must not apply.
        /// </summary>
        private static bool TryGetChartDesignType(string chartType, out ExcelChartType excelChartType)
        {
            switch (chartType?.Trim().ToLowerInvariant())
            {
                case "column":
                    excelChartType = ExcelChartType.Column_Clustered;
                    return true;
                case "stackingcolumn":
                case "columnstacked":
                    excelChartType = ExcelChartType.Column_Stacked;
                    return true;
                case "stackingcolumn100":
                case "columnstacked100":
                    excelChartType = ExcelChartType.Column_Stacked_100;
                    return true;
                case "bar":
                    excelChartType = ExcelChartType.Bar_Clustered;
                    return true;
                case "stackingbar":
                case "barstacked":
                    excelChartType = ExcelChartType.Bar_Stacked;
                    return true;
                case "stackingbar100":
                case "barstacked100":
                    excelChartType = ExcelChartType.Bar_Stacked_100;
                    return true;
                case "line":
                    excelChartType = ExcelChartType.Line;
                    return true;
                case "stackingline":
                case "linestacked":
                    excelChartType = ExcelChartType.Line_Stacked;
                    return true;
                case "stackingline100":
                case "linestacked100":
                    excelChartType = ExcelChartType.Line_Stacked_100;
                    return true;
                case "area":
                    excelChartType = ExcelChartType.Area;
                    return true;
                case "stackingarea":
                case "areastacked":
                    excelChartType = ExcelChartType.Area_Stacked;
                    return true;
                case "stackingarea100":
                case "areastacked100":
                    excelChartType = ExcelChartType.Area_Stacked_100;
                    return true;
                case "pie":
                    excelChartType = ExcelChartType.Pie;
                    return true;
                case "doughnut":
                    excelChartType = ExcelChartType.Doughnut;
                    return true;
                case "scatter":
                    excelChartType = ExcelChartType.Scatter_Markers;
                    return true;
                case "radar":
                    excelChartType = ExcelChartType.Radar;
                    return true;
                default:
                    excelChartType = ExcelChartType.Column_Clustered;
                    return false;
            }
        }

        /// <summary>
        /// Prefers the sheet named before the last '!' of the address and otherwise uses the
        /// operation's sheet index, returning null when that index is out of range.
        /// </summary>
        private IWorksheet GetChartDesignWorksheet(SpreadsheetOperation operation, string address)
        {
            if (!string.IsNullOrWhiteSpace(address))
            {
                int sheetSeparatorIndex = address.LastIndexOf('!');
                // Requiring an index above zero ignores an address that starts with '!', which has
                // no sheet name.
                if (sheetSeparatorIndex > 0)
                {
                    // Outer quotes are stripped and doubled quotes unescaped, e.g. "'Q1''s
                    // Data'!A1:B5" gives Q1's Data; a name matching no sheet falls through to the
                    // index lookup.
                    string sheetName = address.Substring(0, sheetSeparatorIndex).Trim().Trim('\'');
                    sheetName = sheetName.Replace("''", "'");

                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        var candidate = workbook.Worksheets[i];
                        if (string.Equals(candidate.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                            return candidate;
                    }
                }
            }

            int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
                return null;

            return workbook.Worksheets[sheetIndex];
        }

        /// <summary>
        /// Trims the id and removes a trailing "_overlay" case-insensitively, e.g. "Chart3_overlay"
        /// becomes "Chart3"; blank input returns an empty string, which the caller treats as
        /// nothing to do.
        /// </summary>
        private static string NormalizeChartId(string chartId)
        {
            if (string.IsNullOrWhiteSpace(chartId))
                return string.Empty;

            chartId = chartId.Trim();
            const string overlaySuffix = "_overlay";
            if (chartId.EndsWith(overlaySuffix, StringComparison.OrdinalIgnoreCase))
                chartId = chartId.Substring(0, chartId.Length - overlaySuffix.Length);

            return chartId;
        }
        /// <summary>
        /// Adds a named range from RefersTo, scoped to the workbook or to one sheet. Nothing is
        /// added when the name or reference is missing or the scope names no sheet.
        /// </summary>
        private void ApplyAddDefinedName(SpreadsheetOperation operation)
        {
            if (operation.DefinedName == null || string.IsNullOrEmpty(operation.DefinedName.Name) || string.IsNullOrEmpty(operation.DefinedName.RefersTo))
                return;

            var dn = operation.DefinedName;
            // A null, empty or "Workbook" scope (any casing) means workbook scope; any other value
            // must match a sheet name case-insensitively.
            bool isWorkbookScope = string.IsNullOrEmpty(dn.Scope) || dn.Scope.Equals("Workbook", StringComparison.OrdinalIgnoreCase);

            IWorksheet targetSheet = null;
            if (!isWorkbookScope)
            {
                for (int i = 0; i < workbook.Worksheets.Count; i++)
                {
                    if (string.Equals(workbook.Worksheets[i].Name, dn.Scope, StringComparison.OrdinalIgnoreCase))
                    {
                        targetSheet = workbook.Worksheets[i];
                        break;
                    }
                }
                if (targetSheet == null)
                    return;
            }

            // A leading "=" is dropped, so "=Sheet1!A1" and "Sheet1!A1" are handled alike.
            string formula = dn.RefersTo.StartsWith("=") ? dn.RefersTo.Substring(1) : dn.RefersTo;
            // A comma means several areas, e.g. "Sheet1!A1:A5,Sheet2!B1", and these are collected
            // into one ranges collection.
            if (formula.Contains(","))
            {
                // Parts without a sheet prefix resolve against the scope sheet or, for workbook
                // scope, the sheet at ActiveSheetIndex, then SheetIndex, then SheetIdx, then 0.
                IWorksheet activeSheet = targetSheet;
                if (activeSheet == null)
                {
                    int activeSheetIndex = operation.ActiveSheetIndex ?? operation.SheetIndex ?? operation.SheetIdx ?? 0;
                    if (activeSheetIndex >= 0 && activeSheetIndex < workbook.Worksheets.Count)
                    {
                        activeSheet = workbook.Worksheets[activeSheetIndex];
                    }
                }
                if (activeSheet == null)
                    return;

                var ranges = activeSheet.CreateRangesCollection();
                string[] rangeParts = formula.Split(new string[] { "," }, StringSplitOptions.None);
                foreach (string refStr in rangeParts)
                {
                    // Empty parts from doubled or trailing commas such as "A1,,B2" are skipped.
                    if (string.IsNullOrEmpty(refStr)) continue;
                    string cellRef = refStr;
                    IWorksheet currentSheet = activeSheet;
                    // A sheet name that matches no worksheet keeps the default sheet for that
                    // part; only the text on either side of the first '!' is used.
                    if (refStr.Contains("!"))
                    {
                        string[] sheetSplit = refStr.Split('!');
                        string sheetName = sheetSplit[0].Trim('\'').Replace("''", "'");
                        cellRef = sheetSplit[1];
                        for (int i = 0; i < workbook.Worksheets.Count; i++)
                        {
                            if (string.Equals(workbook.Worksheets[i].Name, sheetName, StringComparison.OrdinalIgnoreCase))
                            {
                                currentSheet = workbook.Worksheets[i];
                                break;
                            }
                        }
                    }
                    ranges.Add(currentSheet.Range[cellRef]);
                }

                // The same ranges collection is registered under workbook.Names or under the scope
                // sheet's own Names.
                if (isWorkbookScope)
                {
                    var newName = workbook.Names.Add(dn.Name);
                    newName.RefersToRange = ranges;
                }
                else
                {
                    var newName = targetSheet.Names.Add(dn.Name);
                    newName.RefersToRange = ranges;
                }
            }
            else
            {
                // Single-area path: the reference is split once at '!' into a sheet name and a
                // cell address.
                string referenceString = formula;
                IWorksheet refSheet = targetSheet;
                if (formula.Contains("!"))
                {
                    string[] split = formula.Split('!');
                    string sheetName = split[0].Trim('\'').Replace("''", "'");
                    referenceString = split[1];
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        if (string.Equals(workbook.Worksheets[i].Name, sheetName, StringComparison.OrdinalIgnoreCase))
                        {
                            refSheet = workbook.Worksheets[i];
                            break;
                        }
                    }
                }
                // refSheet can only be null here for workbook scope when no matching sheet prefix
                // was given, so the active-sheet precedence fills it in.
                if (refSheet == null)
                {
                    int activeSheetIndex = operation.ActiveSheetIndex ?? operation.SheetIndex ?? operation.SheetIdx ?? 0;
                    if (activeSheetIndex >= 0 && activeSheetIndex < workbook.Worksheets.Count)
                    {
                        refSheet = workbook.Worksheets[activeSheetIndex];
                    }
                }
                if (refSheet == null)
                    return;

                // Names.Add with a range registers the name in one call, unlike the multi-area
                // path, which assigns RefersToRange afterwards.
                var range = refSheet.Range[referenceString];
                if (isWorkbookScope)
                {
                    workbook.Names.Add(dn.Name, range);
                }
                else
                {
                    targetSheet.Names.Add(dn.Name, range);
                }
            }
        }
    }
}
