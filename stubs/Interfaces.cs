// Stand-in for the external spreadsheet library's interfaces: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using System.IO;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO
{
    public interface IAboveBelowAverage
    {
        ExcelCFAverageType AverageType { get; set; }
    }

    public interface IApplication : IParentApplication
    {
        double ConvertUnits(double value, MeasureUnits from, MeasureUnits to);
        ExcelVersion DefaultVersion { get; set; }
        IWorkbooks Workbooks { get; }
    }

    public interface IAutoFilter
    {
        void AddDateFilter(int year, int month, int day, int hour, int minute, int second, DateTimeGroupingType groupingType);
        void AddTextFilter(string filter);
        ExcelFilterType FilterType { get; }
        object FilteredItems { get; }
        IAutoFilterCondition FirstCondition { get; }
        bool IsAnd { get; set; }
        bool IsFiltered { get; }
        IAutoFilterCondition SecondCondition { get; }
    }

    public interface IAutoFilterCondition
    {
        ExcelFilterCondition ConditionOperator { get; set; }
        ExcelFilterDataType DataType { get; set; }
        double Double { get; set; }
        string String { get; set; }
    }

    public interface IAutoFilters
    {
        int Count { get; }
        IDataSort DataSorter { get; }
        IRange FilterRange { get; set; }
        IAutoFilter this[int index] { get; }
    }

    public interface IBorder
    {
        Color ColorRGB { get; set; }
        ExcelLineStyle LineStyle { get; set; }
    }

    public interface IBorders
    {
        IBorder this[ExcelBordersIndex index] { get; }
    }

    public interface IChartAxis
    {
        bool HasMajorGridLines { get; set; }
        bool HasMinorGridLines { get; set; }
        ExcelTickMark MajorTickMark { get; set; }
        ExcelTickLabelPosition TickLabelPosition { get; set; }
        string Title { get; set; }
        bool Visible { get; set; }
    }

    public interface IChartCategoryAxis : IChartAxis
    {
        IRange CategoryLabels { get; set; }
        string NumberFormat { get; set; }
    }

    public interface IChartDataLabels
    {
        bool IsValue { get; set; }
        ExcelDataLabelPosition Position { get; set; }
    }

    public interface IChartDataPoint
    {
        IChartDataLabels DataLabels { get; }
    }

    public interface IChartDataPoints
    {
        IChartDataPoint DefaultDataPoint { get; }
    }

    public interface IChartLegend
    {
        ExcelLegendPosition Position { get; set; }
    }

    public interface IChartSerie
    {
        IChartDataPoints DataPoints { get; }
        string Name { get; set; }
        IRange NameRange { get; }
        IChartSerieDataFormat SerieFormat { get; }
        IRange Values { get; set; }
    }

    public interface IChartSerieDataFormat
    {
        Color MarkerBackgroundColor { get; set; }
        Color MarkerForegroundColor { get; set; }
        int MarkerSize { get; set; }
        ExcelChartMarkerType MarkerStyle { get; set; }
    }

    public interface IChartSeries : IEnumerable<IChartSerie>
    {
        IChartSerie Add();
        int Count { get; }
        IChartSerie this[int index] { get; }
    }

    public interface IChartShape : IShape
    {
        string ChartTitle { get; set; }
        ExcelChartType ChartType { get; set; }
        IRange DataRange { get; set; }
        bool HasLegend { get; set; }
        bool IsSeriesInRows { get; set; }
        int LeftColumn { get; set; }
        IChartLegend Legend { get; }
        IChartCategoryAxis PrimaryCategoryAxis { get; }
        IChartValueAxis PrimaryValueAxis { get; }
        IChartSeries Series { get; }
        int TopRow { get; set; }
    }

    public interface IChartShapes
    {
        IChartShape Add();
        int Count { get; }
        IChartShape this[int index] { get; }
    }

    public interface IChartValueAxis : IChartAxis
    {
    }

    public interface ICheckBoxShape : IShape
    {
        ExcelCheckState CheckState { get; set; }
        IRange LinkedCell { get; set; }
        string Text { get; set; }
    }

    public interface ICheckBoxes
    {
        ICheckBoxShape AddCheckBox(int row, int column, int height, int width);
        int Count { get; }
        ICheckBoxShape this[int index] { get; }
    }

    public interface IColorConditionValue
    {
        Color FormatColorRGB { get; set; }
        ConditionValueType Type { get; set; }
    }

    public interface IColorScale
    {
        IList<IColorConditionValue> Criteria { get; }
        void SetConditionCount(int count);
    }

    public interface IComboBoxShape : IShape
    {
        IRange LinkedCell { get; set; }
        IRange ListFillRange { get; set; }
        int SelectedIndex { get; set; }
    }

    public interface IComboBoxes
    {
        IComboBoxShape AddComboBox(int row, int column, int height, int width);
        int Count { get; }
        IComboBoxShape this[int index] { get; }
    }

    public interface IComment
    {
        bool IsVisible { get; set; }
        void Remove();
        string Text { get; set; }
    }

    public interface ICommentShape : IComment
    {
        int Column { get; }
        int Row { get; }
    }

    public interface IComments
    {
        int Count { get; }
        ICommentShape this[int index] { get; }
    }

    public interface IConditionalFormat
    {
        IAboveBelowAverage AboveBelowAverage { get; }
        Color BackColorRGB { get; set; }
        IColorScale ColorScale { get; }
        IDataBar DataBar { get; }
        string FirstFormula { get; set; }
        Color FontColorRGB { get; set; }
        ExcelCFType FormatType { get; set; }
        IIconSet IconSet { get; }
        bool IsBold { get; set; }
        bool IsItalic { get; set; }
        ExcelComparisonOperator Operator { get; set; }
        string SecondFormula { get; set; }
        string Text { get; set; }
        ITopBottom TopBottom { get; }
        ExcelUnderline Underline { get; set; }
    }

    public interface IConditionalFormats : Syncfusion.XlsIO.Interfaces.IOptimizedUpdate
    {
        IConditionalFormat AddCondition();
    }

    public interface IDataBar
    {
        Color BarColor { get; set; }
        bool HasGradientFill { get; set; }
    }

    public interface IDataSort
    {
        bool HasHeader { get; set; }
        bool IsCaseSensitive { get; set; }
        void Sort();
        ISortFields SortFields { get; }
        IRange SortRange { get; set; }
    }

    public interface IDataValidation : Syncfusion.XlsIO.Interfaces.IOptimizedUpdate
    {
        ExcelDataType AllowType { get; set; }
        ExcelDataValidationComparisonOperator CompareOperator { get; set; }
        string FirstFormula { get; set; }
        bool IsEmptyCellAllowed { get; set; }
        bool IsSuppressDropDownArrow { get; set; }
        string[] ListOfValues { get; set; }
        string SecondFormula { get; set; }
    }

    public interface IExtendedFormat
    {
        IBorders Borders { get; }
        Color Color { get; set; }
        IFont Font { get; }
        bool HasBorder { get; }
        ExcelHAlign HorizontalAlignment { get; set; }
        int IndentLevel { get; set; }
        bool Locked { get; set; }
        INumberFormat NumberFormatSettings { get; }
        ExcelVAlign VerticalAlignment { get; set; }
        bool WrapText { get; set; }
    }

    public interface IFill
    {
        ExcelFillType FillType { get; set; }
        Image Picture { get; }
    }

    public interface IFont
    {
        void BeginUpdate();
        bool Bold { get; set; }
        void EndUpdate();
        string FontName { get; set; }
        bool Italic { get; set; }
        Color RGBColor { get; set; }
        double Size { get; set; }
        bool Strikethrough { get; set; }
        bool Subscript { get; set; }
        bool Superscript { get; set; }
        ExcelUnderline Underline { get; set; }
    }

    public interface IHyperLink
    {
        string Address { get; set; }
        IRange Range { get; }
        ExcelHyperLinkType Type { get; set; }
    }

    public interface IHyperLinks
    {
        IHyperLink Add(IRange range);
        int Count { get; }
        void RemoveAt(int index);
        IHyperLink this[int index] { get; }
    }

    public interface IIconSet
    {
        ExcelIconSetType IconSet { get; set; }
    }

    public interface IListObject
    {
        IRange Location { get; }
        string Name { get; }
    }

    public interface IListObjects
    {
        int Count { get; }
        IListObject this[int index] { get; }
    }

    public interface IMigrantRange : IRange
    {
        void ResetRowColumn(int row, int column);
        void SetValue(double value);
        void SetValue(string value);
    }

    public interface IMultipleFilter
    {
        ExcelCombinationFilterType CombinationFilterType { get; }
    }

    public interface IName
    {
        string Name { get; }
        string RefersTo { get; }
        string Scope { get; }
        IRange RefersToRange { get; set; }
    }

    public interface INames
    {
        IName Add(string name);
        IName Add(string name, IRange namedRange);
        IName this[int index] { get; }
        int Count { get; }
    }

    public interface INumberFormat
    {
        string FormatString { get; }
        ExcelFormatType FormatType { get; }
    }

    public interface IOptionButtonShape : IShape
    {
        ExcelCheckState CheckState { get; set; }
        IRange LinkedCell { get; set; }
        string Text { get; set; }
    }

    public interface IOptionButtons
    {
        IOptionButtonShape AddOptionButton(int row, int column, int height, int width);
        int Count { get; }
        IOptionButtonShape this[int index] { get; }
    }

    public interface IPageSetup
    {
        ExcelPageOrientation Orientation { get; set; }
        bool PrintGridlines { get; set; }
    }

    public interface IParentApplication
    {
        IApplication Application { get; }
    }

    public interface IPictureShape : IShape
    {
        double HeightDouble { get; }
        bool IsShapeVisible { get; }
        double LeftDouble { get; }
        Image Picture { get; }
        double TopDouble { get; }
        double WidthDouble { get; }
    }

    public interface IPictures
    {
        IPictureShape AddPicture(int topRow, int leftColumn, Image image);
        IPictureShape AddPicture(int topRow, int leftColumn, Stream stream);
        int Count { get; }
        IPictureShape this[int index] { get; }
    }

    /// <summary>
    /// The library's IRange declares many more members than this stub, such as DateTime, Boolean
    /// and HasFormula.
    /// </summary>
    public interface IRange
    {
        IComment AddComment();
        IThreadedComment AddThreadedComment(string text, string author, DateTime createdTime);
        string Address { get; }
        string AddressGlobal { get; }
        string AddressLocal { get; }
        void AutoFill(IRange destination, ExcelAutoFillType fillType);
        IStyle CellStyle { get; set; }
        void Clear(ExcelClearOptions option);
        int Column { get; }
        IRange[] Columns { get; }
        IComment Comment { get; }
        IConditionalFormats ConditionalFormats { get; }
        void CopyTo(IRange destination, ExcelCopyRangeOptions options);
        int Count { get; }
        IDataValidation DataValidation { get; }
        string DisplayText { get; }
        IRange EntireColumn { get; }
        string Formula { get; set; }
        string FormulaArray { get; set; }
        void FreezePanes();
        bool HasFormulaArray { get; }
        bool HasRichText { get; }
        IHyperLinks Hyperlinks { get; }
        int LastColumn { get; }
        int LastRow { get; }
        void Merge();
        double Number { get; set; }
        string NumberFormat { get; set; }
        IRichTextString RichText { get; }
        int Row { get; }
        IRange[] Rows { get; }
        string Text { get; set; }
        IThreadedComment ThreadedComment { get; }
        void UnMerge();
        string Value { get; set; }
        object Value2 { get; set; }
        bool WrapText { get; set; }
        IRange this[int row, int column] { get; }
        IRange this[int row, int column, int lastRow, int lastColumn] { get; }
        IRange this[string name] { get; }
    }

    public interface IRanges : IRange
    {
        void Add(IRange range);
    }

    public interface IRichTextString
    {
        void SetFont(int startIndex, int endIndex, IFont font);
        string Text { get; set; }
    }

    public interface IShape
    {
        string AlternativeText { get; set; }
        int Height { get; set; }
        int Left { get; set; }
        string Name { get; set; }
        void Remove();
        int Top { get; set; }
        int Width { get; set; }
    }

    public interface IShapes
    {
        int Count { get; }
        IShape this[int index] { get; }
    }

    public interface ISortField
    {
        int Key { get; }
        OrderBy Order { get; }
    }

    public interface ISortFields
    {
        ISortField Add(int key, SortOn sortBasedOn, OrderBy orderBy);
        int Count { get; }
        ISortField this[int index] { get; }
    }

    public interface IStyle : IExtendedFormat
    {
        void BeginUpdate();
        void EndUpdate();
    }

    public interface IStyles
    {
        IStyle Add(string name);
        IStyle this[string name] { get; }
    }

    public interface ITabSheet
    {
        WorksheetVisibility Visibility { get; set; }
    }

    public interface IThreadedComment
    {
        void AddReply(string text, string author, DateTime createdTime);
        string Author { get; }
        int ColumnIndex { get; }
        DateTime CreatedTime { get; }
        void Delete();
        bool IsResolved { get; set; }
        IThreadedComments Replies { get; }
        int RowIndex { get; }
        string Text { get; set; }
    }

    public interface IThreadedComments
    {
        int Count { get; }
        IThreadedComment this[int index] { get; }
    }

    public interface ITopBottom
    {
        bool Percent { get; set; }
        int Rank { get; set; }
        ExcelCFTopBottomType Type { get; set; }
    }

    /// <summary>
    /// The library's IWorkbook declares many more members than this stub, such as Author and
    /// Date1904, so code that uses those members will not build against this stub.
    /// </summary>
    public interface IWorkbook
    {
        IWorksheet ActiveSheet { get; }
        int ActiveSheetIndex { get; }
        void Close();
        IDataSort CreateDataSorter();
        IFont CreateFont();
        int MaxColumnCount { get; }
        int MaxRowCount { get; }
        INames Names { get; }
        void Protect(bool isProtectWindow, bool isProtectContent, string password);
        void SaveAs(Stream stream, string separator);
        void SaveAs(Stream stream, ExcelSaveType saveType);
        IStyles Styles { get; }
        bool ThrowOnUnknownNames { get; set; }
        void Unprotect(string password);
        ExcelVersion Version { get; }
        IWorksheets Worksheets { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Create(int sheetCount);
        IWorkbook Open(Stream stream, string separator);
        IWorkbook Open(Stream stream, ExcelOpenType openType);
        IWorkbook Open(Stream stream, ExcelParseOptions options, bool isReadOnly, string password);
    }

    public interface IWorksheet : ITabSheet, IParentApplication
    {
        void Activate();
        IAutoFilters AutoFilters { get; }
        void AutofitColumn(int column);
        void AutofitRow(int row);
        void Calculate();
        IChartShapes Charts { get; }
        ICheckBoxes CheckBoxes { get; }
        IRange[] Columns { get; }
        IComboBoxes ComboBoxes { get; }
        IRanges CreateRangesCollection();
        void DeleteColumn(int index, int count);
        void DeleteRow(int index, int count);
        void EnableSheetCalculations();
        IRange[] FindAll(string findValue, ExcelFindType flags, ExcelFindOptions findOptions);
        int FirstVisibleColumn { get; set; }
        int FirstVisibleRow { get; set; }
        int HorizontalSplit { get; }
        IHyperLinks HyperLinks { get; }
        int Index { get; }
        void InsertColumn(int index, int count, ExcelInsertOptions options);
        void InsertRow(int index, int count, ExcelInsertOptions options);
        bool IsFreezePanes { get; }
        bool IsGridLinesVisible { get; set; }
        bool IsPasswordProtected { get; }
        bool IsRowColumnHeadersVisible { get; set; }
        int LeftVisibleColumn { get; set; }
        IListObjects ListObjects { get; }
        IMigrantRange MigrantRange { get; }
        void Move(int targetIndex);
        string Name { get; set; }
        INames Names { get; }
        IOptionButtons OptionButtons { get; }
        IPageSetup PageSetup { get; }
        IPictures Pictures { get; }
        void Protect(string password, ExcelSheetProtection options);
        ExcelSheetProtection Protection { get; }
        IRange Range { get; }
        void RemovePanes();
        IRange[] Rows { get; }
        void SetColumnWidthInPixels(int column, int width);
        void SetDefaultColumnStyle(int column, IStyle style);
        void SetRowHeightInPixels(int row, double height);
        void ShowColumn(int column, bool isVisible);
        void ShowRow(int row, bool isVisible);
        double StandardHeight { get; set; }
        int TopVisibleRow { get; set; }
        void Unprotect(string password);
        IRange UsedRange { get; }
        int VerticalSplit { get; }
        IRange this[int row, int column] { get; }
        IRange this[string name] { get; }
    }

    public interface IWorksheets
    {
        IWorksheet AddCopy(IWorksheet sheet);
        int Count { get; }
        IWorksheet Create();
        IWorksheet Create(string name);
        void Remove(int index);
        IWorksheet this[int index] { get; }
    }
}

namespace Syncfusion.XlsIO.Interfaces
{
    public interface IOptimizedUpdate
    {
        void BeginUpdate();
        void EndUpdate();
    }
}
