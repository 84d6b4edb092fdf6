// Enums of the spreadsheet models, written from the uses in src/ (open, save and collaborative paths); their names are the JSON values.
namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Specifies the visibility of a sheet.
    /// </summary>
    public enum SheetModelState
    {
        /// <summary>
        /// The sheet is shown.
        /// </summary>
        Visible,
        /// <summary>
        /// The sheet is hidden and can be unhidden by the user.
        /// </summary>
        Hidden,
        /// <summary>
        /// The sheet is hidden and cannot be unhidden by the user.
        /// </summary>
        VeryHidden
    }

    /// <summary>
    /// Specifies the type of a chart. The names are sent to the client as they are.
    /// </summary>
    public enum SpreadsheetChartType
    {
        /// <summary>
        /// The chart type has no mapping.
        /// </summary>
        None,
        /// <summary>
        /// Clustered column chart.
        /// </summary>
        Column,
        /// <summary>
        /// Stacked column chart.
        /// </summary>
        StackingColumn,
        /// <summary>
        /// 100% stacked column chart.
        /// </summary>
        StackingColumn100,
        /// <summary>
        /// Clustered bar chart.
        /// </summary>
        Bar,
        /// <summary>
        /// Stacked bar chart.
        /// </summary>
        StackingBar,
        /// <summary>
        /// 100% stacked bar chart.
        /// </summary>
        StackingBar100,
        /// <summary>
        /// Area chart.
        /// </summary>
        Area,
        /// <summary>
        /// Stacked area chart.
        /// </summary>
        StackingArea,
        /// <summary>
        /// 100% stacked area chart.
        /// </summary>
        StackingArea100,
        /// <summary>
        /// Line chart.
        /// </summary>
        Line,
        /// <summary>
        /// Stacked line chart.
        /// </summary>
        StackingLine,
        /// <summary>
        /// 100% stacked line chart.
        /// </summary>
        StackingLine100,
        /// <summary>
        /// Pie chart.
        /// </summary>
        Pie,
        /// <summary>
        /// Doughnut chart.
        /// </summary>
        Doughnut,
        /// <summary>
        /// Scatter chart.
        /// </summary>
        Scatter
    }

    /// <summary>
    /// Specifies the type of a conditional format. Colour scale names spell their colours (for example GYR is green, yellow, red).
    /// </summary>
    public enum SpreadsheetConditionalFormatType
    {
        /// <summary>
        /// Highlights cells greater than a value.
        /// </summary>
        GreaterThan,
        /// <summary>
        /// Highlights cells less than a value.
        /// </summary>
        LessThan,
        /// <summary>
        /// Highlights cells between two values.
        /// </summary>
        Between,
        /// <summary>
        /// Highlights cells equal to a value.
        /// </summary>
        EqualTo,
        /// <summary>
        /// Highlights cells that contain a text.
        /// </summary>
        ContainsText,
        /// <summary>
        /// Highlights duplicate values.
        /// </summary>
        Duplicate,
        /// <summary>
        /// Highlights unique values.
        /// </summary>
        Unique,
        /// <summary>
        /// Highlights cells for which a formula is true.
        /// </summary>
        Formula,
        /// <summary>
        /// Highlights the top items.
        /// </summary>
        Top10Items,
        /// <summary>
        /// Highlights the bottom items.
        /// </summary>
        Bottom10Items,
        /// <summary>
        /// Highlights the top percentage.
        /// </summary>
        Top10Percentage,
        /// <summary>
        /// Highlights the bottom percentage.
        /// </summary>
        Bottom10Percentage,
        /// <summary>
        /// Highlights values above the average.
        /// </summary>
        AboveAverage,
        /// <summary>
        /// Highlights values below the average.
        /// </summary>
        BelowAverage,
        /// <summary>
        /// Blue data bar.
        /// </summary>
        BlueDataBar,
        /// <summary>
        /// Green data bar.
        /// </summary>
        GreenDataBar,
        /// <summary>
        /// Red data bar.
        /// </summary>
        RedDataBar,
        /// <summary>
        /// Orange data bar.
        /// </summary>
        OrangeDataBar,
        /// <summary>
        /// Light blue data bar.
        /// </summary>
        LightBlueDataBar,
        /// <summary>
        /// Purple data bar.
        /// </summary>
        PurpleDataBar,
        /// <summary>
        /// Green, yellow, red colour scale.
        /// </summary>
        GYRColorScale,
        /// <summary>
        /// Red, yellow, green colour scale.
        /// </summary>
        RYGColorScale,
        /// <summary>
        /// Green, white, red colour scale.
        /// </summary>
        GWRColorScale,
        /// <summary>
        /// Red, white, green colour scale.
        /// </summary>
        RWGColorScale,
        /// <summary>
        /// Blue, white, red colour scale.
        /// </summary>
        BWRColorScale,
        /// <summary>
        /// Red, white, blue colour scale.
        /// </summary>
        RWBColorScale,
        /// <summary>
        /// White, red colour scale.
        /// </summary>
        WRColorScale,
        /// <summary>
        /// Red, white colour scale.
        /// </summary>
        RWColorScale,
        /// <summary>
        /// Green, white colour scale.
        /// </summary>
        GWColorScale,
        /// <summary>
        /// White, green colour scale.
        /// </summary>
        WGColorScale,
        /// <summary>
        /// Green, yellow colour scale.
        /// </summary>
        GYColorScale,
        /// <summary>
        /// Yellow, green colour scale.
        /// </summary>
        YGColorScale,
        /// <summary>
        /// Three coloured arrows.
        /// </summary>
        ThreeArrows,
        /// <summary>
        /// Three grey arrows.
        /// </summary>
        ThreeArrowsGray,
        /// <summary>
        /// Four grey arrows.
        /// </summary>
        FourArrowsGray,
        /// <summary>
        /// Four coloured arrows.
        /// </summary>
        FourArrows,
        /// <summary>
        /// Five grey arrows.
        /// </summary>
        FiveArrowsGray,
        /// <summary>
        /// Five coloured arrows.
        /// </summary>
        FiveArrows,
        /// <summary>
        /// Three unrimmed traffic lights.
        /// </summary>
        ThreeTrafficLights1,
        /// <summary>
        /// Three rimmed traffic lights.
        /// </summary>
        ThreeTrafficLights2,
        /// <summary>
        /// Three signs.
        /// </summary>
        ThreeSigns,
        /// <summary>
        /// Four traffic lights.
        /// </summary>
        FourTrafficLights,
        /// <summary>
        /// Four circles from red to black.
        /// </summary>
        FourRedToBlack,
        /// <summary>
        /// Three circled symbols.
        /// </summary>
        ThreeSymbols,
        /// <summary>
        /// Three uncircled symbols.
        /// </summary>
        ThreeSymbols2,
        /// <summary>
        /// Three flags.
        /// </summary>
        ThreeFlags,
        /// <summary>
        /// Four rating bars.
        /// </summary>
        FourRating,
        /// <summary>
        /// Five quarters.
        /// </summary>
        FiveQuarters,
        /// <summary>
        /// Five rating bars.
        /// </summary>
        FiveRating,
        /// <summary>
        /// Three triangles.
        /// </summary>
        ThreeTriangles,
        /// <summary>
        /// Three stars.
        /// </summary>
        ThreeStars,
        /// <summary>
        /// Five boxes.
        /// </summary>
        FiveBoxes
    }

    /// <summary>
    /// Specifies a preset highlight of a conditional format: F is the fill colour, T the text colour. The lower-cased names are the keys the save path matches.
    /// </summary>
    public enum SpreadsheetCFColor
    {
        /// <summary>
        /// Light red fill with dark red text.
        /// </summary>
        RedFT,
        /// <summary>
        /// Yellow fill with dark yellow text.
        /// </summary>
        YellowFT,
        /// <summary>
        /// Green fill with dark green text.
        /// </summary>
        GreenFT,
        /// <summary>
        /// Light red fill.
        /// </summary>
        RedF,
        /// <summary>
        /// Red text.
        /// </summary>
        RedT
    }

    /// <summary>
    /// Specifies the type of a data validation. WholeNumber comes first: the open path does not write it.
    /// </summary>
    public enum SpreadsheetValidationType
    {
        /// <summary>
        /// Whole numbers.
        /// </summary>
        WholeNumber,
        /// <summary>
        /// Decimal numbers.
        /// </summary>
        Decimal,
        /// <summary>
        /// Dates.
        /// </summary>
        Date,
        /// <summary>
        /// Times.
        /// </summary>
        Time,
        /// <summary>
        /// Text of a length.
        /// </summary>
        TextLength,
        /// <summary>
        /// A list of values.
        /// </summary>
        List,
        /// <summary>
        /// A custom formula.
        /// </summary>
        Custom
    }

    /// <summary>
    /// Specifies the comparison of a data validation. Between comes first: the open path does not write it.
    /// </summary>
    public enum SpreadsheetValidationOperator
    {
        /// <summary>
        /// Between two values.
        /// </summary>
        Between,
        /// <summary>
        /// Not between two values.
        /// </summary>
        NotBetween,
        /// <summary>
        /// Equal to a value.
        /// </summary>
        EqualTo,
        /// <summary>
        /// Not equal to a value.
        /// </summary>
        NotEqualTo,
        /// <summary>
        /// Greater than a value.
        /// </summary>
        GreaterThan,
        /// <summary>
        /// Less than a value.
        /// </summary>
        LessThan,
        /// <summary>
        /// Greater than or equal to a value.
        /// </summary>
        GreaterThanOrEqualTo,
        /// <summary>
        /// Less than or equal to a value.
        /// </summary>
        LessThanOrEqualTo
    }

    /// <summary>
    /// Specifies the position of chart data labels. None (0) means no data labels.
    /// </summary>
    public enum SpreadsheetChartLabelPosition
    {
        /// <summary>
        /// No data labels.
        /// </summary>
        None,
        /// <summary>
        /// Position chosen automatically.
        /// </summary>
        Auto,
        /// <summary>
        /// Above the point.
        /// </summary>
        Top,
        /// <summary>
        /// In the middle of the point.
        /// </summary>
        Middle,
        /// <summary>
        /// Below the point.
        /// </summary>
        Bottom,
        /// <summary>
        /// Outside the point.
        /// </summary>
        Outer
    }

    /// <summary>
    /// Specifies the shape of chart markers. None means no markers.
    /// </summary>
    public enum SpreadsheetChartShape
    {
        /// <summary>
        /// No marker.
        /// </summary>
        None,
        /// <summary>
        /// Circle marker.
        /// </summary>
        Circle,
        /// <summary>
        /// Triangle marker.
        /// </summary>
        Triangle,
        /// <summary>
        /// Diamond marker.
        /// </summary>
        Diamond,
        /// <summary>
        /// Plus marker.
        /// </summary>
        Plus
    }

    /// <summary>
    /// Specifies the position of a chart legend.
    /// </summary>
    public enum SpreadsheetLegendPosition
    {
        /// <summary>
        /// Position chosen automatically.
        /// </summary>
        Auto,
        /// <summary>
        /// Above the chart.
        /// </summary>
        Top,
        /// <summary>
        /// Below the chart.
        /// </summary>
        Bottom,
        /// <summary>
        /// Left of the chart.
        /// </summary>
        Left,
        /// <summary>
        /// Right of the chart.
        /// </summary>
        Right
    }

    /// <summary>
    /// Specifies the font weight or font style of a cell. Normal (0) means not set.
    /// </summary>
    public enum SpreadsheetFontStyle
    {
        /// <summary>
        /// Normal weight or style.
        /// </summary>
        Normal,
        /// <summary>
        /// Bold weight.
        /// </summary>
        Bold,
        /// <summary>
        /// Italic style.
        /// </summary>
        Italic
    }

    /// <summary>
    /// Specifies the horizontal alignment of a cell. Normal (0) is the value of an omitted alignment: the open path does not write it, and the save path, which skips None, changes nothing for it either.
    /// </summary>
    public enum SpreadsheetTextAlign
    {
        /// <summary>
        /// Not set.
        /// </summary>
        Normal,
        /// <summary>
        /// No alignment.
        /// </summary>
        None,
        /// <summary>
        /// Left aligned.
        /// </summary>
        Left,
        /// <summary>
        /// Centred.
        /// </summary>
        Center,
        /// <summary>
        /// Right aligned.
        /// </summary>
        Right
    }

    /// <summary>
    /// Specifies the vertical alignment of a cell, or superscript and subscript for a rich-text run. Normal (0) is the value of an omitted alignment: the open path does not write it, and the save path, which skips None, changes nothing for it either.
    /// </summary>
    public enum SpreadsheetVerticalAlign
    {
        /// <summary>
        /// Not set.
        /// </summary>
        Normal,
        /// <summary>
        /// No alignment.
        /// </summary>
        None,
        /// <summary>
        /// Top aligned.
        /// </summary>
        Top,
        /// <summary>
        /// Centred vertically.
        /// </summary>
        Middle,
        /// <summary>
        /// Bottom aligned.
        /// </summary>
        Bottom,
        /// <summary>
        /// Superscript.
        /// </summary>
        Super,
        /// <summary>
        /// Subscript.
        /// </summary>
        Sub
    }
}
