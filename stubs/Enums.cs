// Stand-in for the external spreadsheet library's enumerations: written from the calls that src/ makes, not from the library.
using System;

namespace Syncfusion.XlsIO
{
    /// <summary>
    /// These enums list fewer members than Syncfusion's and take C#'s default numbering from zero,
    /// so an integer cast of a value here need not match the library's value.
    /// </summary>
    public enum ConditionValueType
    {
        HighestValue,
        LowestValue,
        Percentile
    }

    public enum DateTimeGroupingType
    {
        day,
        month,
        year
    }

    public enum ExcelAutoFillType
    {
        FillCopy,
        FillDefault,
        FillFormats,
        FillSeries,
        FillValues
    }

    public enum ExcelBordersIndex
    {
        EdgeBottom,
        EdgeLeft,
        EdgeRight,
        EdgeTop
    }

    public enum ExcelCFAverageType
    {
        AboveAverage,
        BelowAverage,
        Above = AboveAverage,
        Below = BelowAverage
    }

    public enum ExcelCFTopBottomType
    {
        Bottom,
        Top
    }

    public enum ExcelCFType
    {
        AboveBelowAverage,
        CellValue,
        ColorScale,
        DataBar,
        Duplicate,
        Formula,
        IconSet,
        NoCondition,
        SpecificText,
        TopBottom,
        Unique,
        AverageCondition = AboveBelowAverage,
        DuplicateValues = Duplicate,
        UniqueValues = Unique
    }

    /// <summary>
    /// Syncfusion's marker type also has shapes such as Square, Star and None, which are not
    /// declared here.
    /// </summary>
    public enum ExcelChartMarkerType
    {
        Circle,
        Diamond,
        PlusSign,
        Triangle
    }

    public enum ExcelChartType
    {
        Area,
        Area_Stacked,
        Area_Stacked_100,
        Bar_Clustered,
        Bar_Stacked,
        Bar_Stacked_100,
        Column_Clustered,
        Column_Stacked,
        Column_Stacked_100,
        Doughnut,
        Line,
        Line_Markers,
        Line_Markers_Stacked,
        Line_Markers_Stacked_100,
        Line_Stacked,
        Line_Stacked_100,
        Pie,
        Pie_Doughnut,
        Radar,
        Scatter_Line,
        Scatter_Markers,
        Area_Stacked100 = Area_Stacked_100,
        Bar_Stacked100 = Bar_Stacked_100,
        Column_Stacked100 = Column_Stacked_100,
        Line_Stacked100 = Line_Stacked_100,
        Line_Stacked100_Markers = Line_Markers_Stacked_100,
        Line_Stacked_Markers = Line_Markers_Stacked
    }

    public enum ExcelCheckState
    {
        Unchecked,
        Checked,
        Mixed
    }

    public enum ExcelClearOptions
    {
        ClearAll,
        ClearConditionalFormats,
        ClearContent,
        ClearDataValidations,
        ClearFormat
    }

    public enum ExcelCombinationFilterType
    {
        StringValue,
        DateTimeValue
    }

    public enum ExcelComparisonOperator
    {
        None,
        Between,
        ContainsText,
        Equal,
        Greater,
        Less
    }

    [Flags]
    public enum ExcelCopyRangeOptions
    {
        None = 0,
        All = 1,
        CopyStyles = 2,
        UpdateFormulas = 4
    }

    public enum ExcelDataLabelPosition
    {
        Above,
        Automatic,
        Below,
        Center,
        Inside,
        InsideBase,
        Outside,
        OutsideEnd
    }

    public enum ExcelDataType
    {
        Any,
        Date,
        Decimal,
        Formula,
        Integer,
        TextLength,
        Time,
        User
    }

    public enum ExcelDataValidationComparisonOperator
    {
        Between,
        Equal,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        NotBetween,
        NotEqual
    }

    /// <summary>
    /// ExcelFillType holds only Picture here, while Syncfusion's enum also has solid, pattern,
    /// texture and gradient fills.
    /// </summary>
    public enum ExcelFillType
    {
        Picture
    }

    public enum ExcelFilterCondition
    {
        BeginsWith,
        Contains,
        DoesNotBeginWith,
        DoesNotContain,
        DoesNotEndWith,
        EndsWith,
        Equal,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        NotEqual
    }

    public enum ExcelFilterDataType
    {
        NotUsed,
        String,
        FloatingPoint
    }

    public enum ExcelFilterType
    {
        Custom,
        Values,
        DynamicFilter
    }

    [Flags]
    public enum ExcelFindOptions
    {
        None = 0,
        MatchCase = 1,
        MatchEntireCellContent = 2
    }

    public enum ExcelFindType
    {
        Formula,
        Text
    }

    public enum ExcelFormatType
    {
        DateTime,
        Number
    }

    public enum ExcelHAlign
    {
        HAlignGeneral,
        HAlignCenter,
        HAlignLeft,
        HAlignRight
    }

    public enum ExcelHyperLinkType
    {
        Url,
        Workbook
    }

    public enum ExcelIconSetType
    {
        FiveArrows,
        FiveArrowsGray,
        FiveBoxes,
        FiveQuarters,
        FiveRating,
        FourArrows,
        FourArrowsGray,
        FourRating,
        FourRedToBlack,
        FourTrafficLights,
        ThreeArrows,
        ThreeArrowsGray,
        ThreeFlags,
        ThreeSigns,
        ThreeStars,
        ThreeSymbols,
        ThreeSymbols2,
        ThreeTrafficLights1,
        ThreeTrafficLights2,
        ThreeTriangles,
        FiveArrows_Gray = FiveArrowsGray,
        FourArrows_Gray = FourArrowsGray,
        ThreeArrows_Gray = ThreeArrowsGray,
        FiveArrows_Colored = FiveArrows,
        FourArrows_Colored = FourArrows,
        ThreeArrows_Colored = ThreeArrows,
        FiveBars_Colored = FiveRating,
        FiveBars_Gray = FiveQuarters,
        FourRedToBlack_Gray = FourRating,
        ThreeSymbols_CircledUncircled = ThreeSymbols,
        ThreeSymbols_UncircledBlackCircled = ThreeSymbols2,
        ThreeTrafficLights_Unrimmed = ThreeTrafficLights1,
        ThreeTrafficLights_Rimmed = ThreeTrafficLights2
    }

    public enum ExcelInsertOptions
    {
        FormatAsBefore,
        FormatDefault
    }

    public enum ExcelLegendPosition
    {
        Bottom,
        Left,
        Right,
        Top
    }

    public enum ExcelLineStyle
    {
        None,
        Dashed,
        Dotted,
        Double,
        Medium,
        Thick,
        Thin
    }

    /// <summary>
    /// ExcelOpenType has only Automatic here; Syncfusion's also names formats such as CSV and
    /// SpreadsheetML.
    /// </summary>
    public enum ExcelOpenType
    {
        Automatic
    }

    public enum ExcelPageOrientation
    {
        Portrait,
        Landscape
    }

    [Flags]
    public enum ExcelParseOptions
    {
        Default = 1
    }

    /// <summary>
    /// ExcelSaveType has only SaveAsXLS here; Syncfusion's also has SaveAsTemplate.
    /// </summary>
    public enum ExcelSaveType
    {
        SaveAsXLS
    }

    public enum ExcelShapeType
    {
        AltText,
        Chart,
        Picture,
        FormControl
    }

    [Flags]
    public enum ExcelSheetProtection
    {
        None = 0,
        FormatCells = 1,
        FormatColumns = 2,
        FormatRows = 4,
        InsertHyperlinks = 8,
        LockedCells = 16,
        UnLockedCells = 32,
        FormattingCells = FormatCells,
        FormattingColumns = FormatColumns,
        FormattingRows = FormatRows,
        InsertingHyperlinks = InsertHyperlinks
    }

    public enum ExcelTickLabelPosition
    {
        TickLabelPosition_NextToAxis,
        TickLabelPosition_None
    }

    public enum ExcelTickMark
    {
        TickMark_None,
        TickMark_Outside
    }

    public enum ExcelUnderline
    {
        None,
        Single
    }

    public enum ExcelVAlign
    {
        VAlignBottom,
        VAlignCenter,
        VAlignTop
    }

    public enum ExcelVersion
    {
        Excel2013,
        Excel2016,
        Excel97to2003,
        Xlsx
    }

    public enum MeasureUnits
    {
        Pixel,
        Point
    }

    public enum OrderBy
    {
        Ascending,
        Descending
    }

    public enum SortOn
    {
        Values
    }

    public enum WorksheetVisibility
    {
        Visible,
        Hidden,
        VeryHidden,
        StrongHidden = VeryHidden
    }
}

namespace Syncfusion.XlsIO.Parser.Biff_Records.Formula
{
    /// <summary>
    /// Only tNumFloat is declared, whereas Syncfusion's FormulaToken lists the full set of formula
    /// parse tokens.
    /// </summary>
    public enum FormulaToken
    {
        tNumFloat
    }
}

namespace Syncfusion.XlsIORenderer
{
    public enum GridLinesDisplayStyle
    {
        Auto
    }

    public enum LayoutOptions
    {
        FitSheetOnOnePage
    }
}
