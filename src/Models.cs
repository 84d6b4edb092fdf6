using System;
using Syncfusion.XlsIO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Represents the model of a sheet in the spreadsheet.
    /// </summary>
    public class SheetModel
    {
        /// <summary>
        /// Gets or sets the name of the sheet.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the used range of the sheet.
        /// </summary>
        public UsedRangeModel UsedRange
        {
            // Null when absent from the payload. No reference-typed property in this model has an
            // initializer.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the visibility of grid lines.
        /// </summary>
        public bool? ShowGridLines
        {
            // Nullable, so null means "not specified" and is distinct from false. Collapsing it to
            // false loses that.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the visibility of headers.
        /// </summary>
        public bool? ShowHeaders
        {
            // Same three-state rule as ShowGridLines.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the row count of the sheet.
        /// </summary>
        public int RowCount
        {
            // A plain int, so an absent value reads as 0 and cannot be told apart from an explicit
            // 0.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the column count of the sheet.
        /// </summary>
        public int ColCount
        {
            // Same as RowCount: absent reads as 0.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the state of the sheet.
        /// </summary> 
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SheetModelState State
        {
            // Both System.Text.Json and Newtonsoft write and read this as the enum member name.
            // Renaming a SheetModelState member changes the JSON, and an unknown name fails
            // deserialization.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the visible top-left cell of the sheet.
        /// </summary> 
        public string TopLeftCell  
        {
            // Kept as text; nothing in this model parses or checks the address.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the pane top-left cell of the sheet.
        /// </summary> 
        public string PaneTopLeftCell 
        {
            // Kept apart from TopLeftCell, and also stored as unparsed text.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the standard height of the sheet.
        /// </summary> 
        public double StandardHeight { get; set; } = 20;
        /// <summary>
        /// Gets or sets the frozen rows of the sheet.
        /// </summary> 
        public int FrozenRows  
        {
            // 0 when absent, the same as an explicit 0.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the frozen columns of the sheet.
        /// </summary> 
        public int FrozenColumns
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the columns of the sheet.
        /// </summary> 
        public System.Collections.Generic.List<ColumnModel> Columns
        {
            // Null rather than empty when absent, so check for null before iterating. Each
            // ColumnModel carries its own Index, so list position need not match the column index.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the rows of the sheet.
        /// </summary> 
        public System.Collections.Generic.List<RowModel> Rows
        {
            // Same null rule as Columns. Each RowModel carries its own Index.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the conditional formats of the sheet.
        /// </summary> 
        public System.Collections.Generic.List<ConditionalFormatModel> ConditionalFormats
        {
            // Null when absent.
            get;
            set;
        }
        /// <summary>
        /// Get or sets the selected range of the sheet.
        /// </summary> 
        public string SelectedRange
        {
            // Text address, not parsed here.
            get;
            set;
        }
        /// <summary>
        /// Get or sets the active cell of the sheet.
        /// </summary> 
        public string ActiveCell
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets whether the sheet is protected or not.
        /// </summary> 
        public bool IsProtected
        {
            // Independent of Password and the hash fields; nothing here keeps them consistent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the sheet protection settings.
        /// </summary>
        public ProtectSettingsModel ProtectSettings
        {
            // Can be null even when IsProtected is true.
            get;
            set;
        }
        /// <summary>
        /// Get or sets the password of the sheet.
        /// </summary> 
        public string Password
        {
            // A plain string kept alongside HashValue, SaltValue and SpinCount; the model allows
            // both forms at once.
            get;
            set;
        }
        /// <summary>
        /// Get or sets the validation of the sheet.
        /// </summary> 
        public System.Collections.Generic.List<ValidationModel> Validations
        {
            // Null when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the chart collections.
        /// </summary>
        public System.Collections.Generic.List<ChartModel> ChartColl
        {
            // Null when absent. CellModel.Chart uses the same ChartModel type, so a chart can be
            // carried at either level.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the image collections.
        /// </summary>
        public System.Collections.Generic.List<ImageModel> ImageColl
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the merged cell collections.
        /// </summary>
        public System.Collections.Generic.List<MergedCellModel> MergedCells
        {
            // Null when absent.
            get;
            set;
        }
        /// <summary>
        /// Get or sets the notes of the sheet.
        /// </summary>
        public System.Collections.Generic.List<NoteModel> Notes
        {
            get;
            set;
        }
        /// <summary>
        /// Get or sets the hyperlinks of the sheet.
        /// </summary>
        public System.Collections.Generic.List<HyperLinkModel> HyperLinks
        {
            get;
            set;
        }
        /// <summary>
        /// Get or sets the threaded comments of the sheet.
        /// </summary>
        public System.Collections.Generic.List<ThreadedCommentModel> Comments
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the form controls (checkbox, radio button, combo box) of the sheet.
        /// </summary>
        public System.Collections.Generic.List<FormControlModel> FormControls
        {
            // One flat list for all kinds. FormControlsModel.From groups it by Type and drops
            // unrecognised types.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the hash value of the sheet protection.
        /// </summary>
        public string HashValue
        {
            // Read together with SaltValue and SpinCount. These are stored as strings and not
            // decoded in this model.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the salt value of the sheet protection.
        /// </summary>
        public string SaltValue
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the spin count of the sheet protection.
        /// </summary>
        public int SpinCount
        {
            // 0 when absent.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the spreadsheet model.
    /// </summary>
    public class SpreadsheetModel
    {
        /// <summary>
        /// Gets or sets the active sheet index.
        /// </summary>
        public int ActiveSheetIndex
        {
            // 0 when absent, and not checked against the Sheets count here.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the list separator.
        /// </summary>
        public string ListSeparator
        {
            // Null when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the collection of sheets.
        /// </summary>
        public System.Collections.Generic.List<SheetModel> Sheets
        {
            // Null when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the filter collections of spreadsheet.
        /// </summary>
        public System.Collections.Generic.List<SpreadsheetFilterCollectionModel> FilterCollection
        {
            // Each entry names its own sheetIndex, so the list is not grouped per sheet.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the sort collections of spreadsheet.
        /// </summary>
        public System.Collections.Generic.List<SpreadsheetSortCollectionModel> SortCollection
        {
            // As with FilterCollection, each entry names its own sheetIndex.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the defined names.
        /// </summary>
        public System.Collections.Generic.List<DefinedNameModel> DefinedNames
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the password for the workbook.
        /// </summary>
        public string Password
        {
            // Workbook level, separate from SheetModel.Password.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cell style collection.
        /// </summary>
        public CellStyleModel CellStyle
        {
            // Same CellStyleModel type as the cell, rich text and conditional format styles.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the workbook is protected or not.
        /// </summary>
        public bool IsProtected
        {
            // Nothing in this model ties this flag to Password or the hash fields.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the hash value of the workbook protection.
        /// </summary>
        public string HashValue
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the salt value of the workbook protection.
        /// </summary>
        public string SaltValue
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the spin count of the workbook protection.
        /// </summary>
        public int SpinCount
        {
            // 0 when absent.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the model of used range.
    /// </summary>
    public class UsedRangeModel
    {
        /// <summary>
        /// Gets or sets the column index of used range.
        /// </summary>
        public int ColIndex
        {
            // Both indexes read as 0 when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the row index of used range.
        /// </summary>
        public int RowIndex
        {
            get;
            set;
        }
    }


    /// <summary>
    /// Represents the model of the column.
    /// </summary>
    public class ColumnModel
    {
        /// <summary>
        /// Gets or sets the locked state of the column.
        /// </summary>
        public bool? IsLocked
        {
            // Nullable: null means not specified, which is distinct from unlocked.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the Hidden state of the column.
        /// </summary>
        public bool Hidden
        {
            // Plain bool, so an absent value reads as visible.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the width of the column.
        /// </summary>
        public double Width
        {
            // 0 when absent, which cannot be told apart from an explicit zero width.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the validation model of the column.
        /// </summary>
        public ValidationModel Validation
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the index of the column.
        /// </summary>
        public int Index
        {
            // Identifies the column explicitly instead of relying on list position.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the model of the row.
    /// </summary>
    public class RowModel
    {
        /// <summary>
        /// Gets or sets the index of the row.
        /// </summary>
        public int Index
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the height of the row.
        /// </summary>
        public double Height
        {
            // 0 when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the hidden state of the row.
        /// </summary>
        public bool Hidden
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the CustomHeight of the row.
        /// </summary>
        public bool CustomHeight
        {
            // False when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cells of the row.
        /// </summary>
        public System.Collections.Generic.List<CellModel> Cells
        {
            // Null when absent. Each cell carries its own Index.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the model of the cell.
    /// </summary>
    public class CellModel
    {
        /// <summary>
        /// Gets or sets the index of the cell.
        /// </summary>
        public int Index
        {
            // Position within the row, given explicitly instead of by list order.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the lock state of the cell.
        /// </summary>
        public bool? IsLocked
        {
            // Three-state, like ColumnModel.IsLocked.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the hyperlink of the cell.
        /// </summary>
        public object Hyperlink
        {
            // Typed as object, so any JSON shape is accepted. Newtonsoft fills it with a JToken
            // and System.Text.Json with a JsonElement, so readers must handle whichever serializer
            // produced it.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the note of the cell.
        /// </summary>
        public object Notes
        {
            // Same object typing and serializer rule as Hyperlink.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the validation of the cell.
        /// </summary>
        public ValidationModel Validation
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the formatting of cell.
        /// </summary>
        public string Format
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the formula of the cell.
        /// </summary>
        public string Formula
        {
            // Kept apart from Value; both can be set on one cell.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the value of the cell.
        /// </summary>
        public string Value
        {
            // Always a string, even for numbers and dates; the type carries no numeric form.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cell formatting style.
        /// </summary>
        public CellStyleModel Style
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cell wrap text.
        /// </summary>
        public bool? Wrap
        {
            // Three-state: null means not specified.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the chart collections.
        /// </summary>
        public System.Collections.Generic.List<ChartModel> Chart
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the image collections.
        /// </summary>
        public System.Collections.Generic.List<ImageModel> Image
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cell colspan.
        /// </summary>
        public int ColSpan
        {
            // Both spans read as 0 when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cell rowspan.
        /// </summary>
        public int RowSpan
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the cell comment.
        /// </summary>
        public ThreadedCommentModel Comment
        {
            // One thread root; its replies nest inside it.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the richText collection of the cell.
        /// </summary>
        public System.Collections.Generic.List<RichTextModel> RichText
        {
            // Null when absent. Each run has its own text and style.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the rich text model for cells.
    /// </summary>
    public class RichTextModel
    {
        /// <summary>
        /// Gets or sets the text of the rich text.
        /// </summary>
        public string Text
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the font of the rich text.
        /// </summary>
        public CellStyleModel Style
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the model of the validation.
    /// </summary>
    public class ValidationModel
    {
        /// <summary>
        /// Gets or sets the type of the validation.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetValidationType Type
        {
            // Both serializers use enum member names, so renaming a member changes the JSON.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the first value of  validation.
        /// </summary>
        public string Value1
        {
            // Strings even for numeric or date rules; nothing here converts them.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the second  value of  validation.
        /// </summary>
        public string Value2
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether to display an in-cell dropdown for validation.
        /// </summary>
        public bool? InCellDropDown
        {
            // Nullable: null is "not specified", not false.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether to ignore blank cells during validation.
        /// </summary>
        public bool? IgnoreBlank
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the operator used for validation comparisons.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetValidationOperator Operator
        {
            // Serialized by name, like Type.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the range to which the validation applies.
        /// </summary>
        public string[] Range { get; set; }
    }

    /// <summary>
    /// Represents the model for conditional formatting in the spreadsheet.
    /// </summary>
    public class ConditionalFormatModel
    {
        /// <summary>
        /// Gets or sets the type of conditional formatting.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetConditionalFormatType Type
        {
            // Serialized by name by both serializers.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the value(s) associated with the conditional formatting.
        /// </summary>
        public string Value
        {
            // A single string, even where more than one value applies.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the range to which the conditional formatting applies.
        /// </summary>
        public string Range
        {
            // One range string, whereas ValidationModel.Range is an array.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the type of conditional formatting color.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetCFColor cFColor
        {
            // The lower-case name becomes the JSON key "cFColor" for both serializers unless a
            // naming policy applies, so renaming the property changes the contract.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the format to be applied when the conditional formatting is applied.
        /// </summary>
        public CfFormatModel Format
        {
            // Null when absent.
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the format to be applied when the conditional formatting is applied.
    /// </summary>
    public class CfFormatModel
    {
        /// <summary>
        /// Gets or sets the style to be applied when the conditional formatting is applied.
        /// </summary>
        public CellStyleModel Style
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the model for defined names in the workbook.
    /// </summary>
    public class DefinedNameModel
    {
        /// <summary>
        /// Gets or sets the name of the defined name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the formula that the defined name refers to.
        /// </summary>
        public string RefersTo
        {
            // Formula text, not evaluated here.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the scope of the defined name.
        /// The scope determines where the defined name is applicable (e.g., workbook or specific sheet).
        /// </summary>
        public string Scope
        {
            // Free text; nothing here restricts its values.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the comment associated with the defined name.
        /// </summary>
        public string Comment
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Represents the filter collection model.
    /// </summary>
    public class SpreadsheetFilterCollectionModel
    {
        /// <summary>
        /// Gets or sets the sheet index.
        /// </summary>        
        public int sheetIndex { get; set; }
        /// <summary>
        /// Gets or sets the filter range.
        /// </summary>        
        public string filterRange { get; set; }
        /// <summary>
        /// Gets or sets the filter columns.
        /// </summary>        
        public System.Collections.Generic.List<int> column { get; set; }
        /// <summary>
        /// Gets or sets the filter criteria.
        /// </summary>        
        public System.Collections.Generic.List<string> criteria { get; set; }
        /// <summary>
        /// Gets or sets the filter values.
        /// </summary>        
        public System.Collections.Generic.List<object> value { get; set; }
        /// <summary>
        /// Gets or sets the filter datatype.
        /// </summary>        
        public System.Collections.Generic.List<string> dataType { get; set; }
        /// <summary>
        /// Gets or sets the filter predicates.
        /// </summary>        
        public System.Collections.Generic.List<string> predicates { get; set; }
        /// <summary>
        /// Gets or sets the filter data validity.
        /// </summary>        
        public bool hasFilter { get; set; } = false;
    }

    /// <summary>
    /// Represents the sort collection model.
    /// </summary>
    public class SpreadsheetSortCollectionModel
    {
        /// <summary>
        /// Gets or sets the sort range.
        /// </summary>        
        public string sortRange { get; set; }
        /// <summary>
        /// Gets or sets the sort column index.
        /// </summary>        
        public int columnIndex { get; set; }
        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>        
        public string order { get; set; }
        /// <summary>
        /// Gets or sets the sheet index.
        /// </summary>        
        public int sheetIndex { get; set; }
    }

    /// <summary>
    /// Represents the merged cell model.
    /// </summary>
    public class MergedCellModel
    {
        /// <summary>
        /// Gets or sets the row span of the merged cell.
        /// </summary>
        public int RowSpan { get; set; }
        /// <summary>
        /// Gets or sets the column span of the merged cell.
        /// </summary>
        public int ColSpan { get; set; }
        /// <summary>
        /// Gets or sets the address of the merged cell.
        /// </summary>
        public int[] Address { get; set; }
    }

    /// <summary>
    /// Represents the note model.
    /// </summary>
    public class NoteModel
    {
        /// <summary>
        /// Gets or sets the text of the note.
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Gets or sets a value to show note indicator.
        /// </summary>
        public bool IsVisible { get; set; }
        /// <summary>
        /// Gets or sets the address of the note.
        /// </summary>
        public int[] Address { get; set; }
    }

    /// <summary>
    /// Represents the hyper link model.
    /// </summary>
    public class HyperLinkModel
    {
        /// <summary>
        /// Gets or sets the address of the hyperlink.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Gets or sets the cell range of the hyperlink.
        /// </summary>
        public int[] Range { get; set; }
    }

    /// <summary>
    /// Represents the details of a threaded comment in the spreadsheet.
    /// </summary>
    public class ThreadedCommentModel
    {
        /// <summary>
        /// Gets or sets the author of the comment.
        /// </summary>
        public string Author
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the text content of the comment.
        /// </summary>
        public string Text
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the time when the comment was created.
        /// </summary>
        public DateTime CreatedTime
        {
            // default(DateTime) when absent. The Kind depends on the serializer and the input
            // text.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether the comment is resolved.
        /// </summary>
        public bool IsResolved
        {
            // False when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the replies associated with the comment.
        /// </summary>
        public System.Collections.Generic.List<ThreadedCommentModel> Replies
        {
            // Same type, so replies can nest without a depth limit here. Null when absent.
            get;
            set;
        }
        /// <summary>
        /// Gets or sets the address of the comment.
        /// </summary>
        public int[] Address { get; set; }
    }

    /// <summary>
    /// Represents the chart model.
    /// </summary>
    public class ChartModel
    {
        /// <summary>
        /// The Height property.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The Width property.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// The Top property.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// The Left property.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// The Type property.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetChartType Type { get; set; }

        /// <summary>
        /// The Address property.
        /// </summary>
        public int[] Address { get; set; }

        /// <summary>
        /// The Range property.
        /// </summary>
        public string Range { get; set; } = string.Empty;

        /// <summary>
        /// The Title property.
        /// </summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether the series are plotted by rows.
        /// </summary>
        public bool IsSeriesInRows { get; set; }

        /// <summary>
        /// Gets or sets the series of the chart.
        /// </summary>
        public System.Collections.Generic.List<SeriesItem> Series { get; set; }

        /// <summary>
        /// Gets or sets the primary X axis of the chart.
        /// </summary>
        public SpreadsheetAxisModel PrimaryXAxis { get; set; }

        /// <summary>
        /// Gets or sets the primary Y axis of the chart.
        /// </summary>
        public SpreadsheetAxisModel PrimaryYAxis { get; set; }

        /// <summary>
        /// Gets or sets the legend settings of the chart.
        /// </summary>
        public SpreadsheetLegendSettingsModel LegendSettings { get; set; }

        /// <summary>
        /// Gets or sets the data label settings of the chart.
        /// </summary>
        public SpreadsheetDataLabelSettingsModel DataLabelSettings { get; set; }

        /// <summary>
        /// Gets or sets the marker settings of the chart.
        /// </summary>
        public SpreadsheetMarkerSettingsModel MarkerSettings { get; set; }
    }

    /// <summary>
    /// Represents a data series collection used in spreadsheet chart rendering.
    /// </summary>
    public class SeriesItem
    {
        /// <summary>
        /// Gets or sets the name of the series.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the data range for series values.
        /// Example: "Sheet1!B2:B10"
        /// </summary>
        public string Range { get; set; }

        /// <summary>
        /// Gets or sets the data range holding category (X-axis) labels.
        /// Example: "Sheet1!A2:A10"
        /// </summary>
        public string Category { get; set; }
    }

    /// <summary>
    /// Represents an axis model for the spreadsheet chart.
    /// </summary>
    public class SpreadsheetAxisModel
    {
        /// <summary>
        /// Gets or sets the axis title text.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the major gridlines for the axis.
        /// </summary>
        public SpreadsheetChartGridLinesModel MajorGridLines { get; set; }

        /// <summary>
        /// Gets or sets the minor gridlines for the axis.
        /// </summary>
        public SpreadsheetChartGridLinesModel MinorGridLines { get; set; }

        /// <summary>
        /// Gets or sets the major tick lines for the axis.
        /// </summary>
        public SpreadsheetChartTickLineModel MajorTickLines { get; set; }

        /// <summary>
        /// Gets or sets the label style for the axis.
        /// </summary>
        public SpreadsheetChartLabelStyleModel LabelStyle { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the axis is visible.
        /// </summary>
        public bool? Visible { get; set; }
    }

    /// <summary>
    /// Represents gridline settings.
    /// </summary>
    public class SpreadsheetChartGridLinesModel
    {
        /// <summary>
        /// Gets or sets the gridline width.
        /// </summary>
        public double Width { get; set; } = 0;
    }

    /// <summary>
    /// Represents tick line settings.
    /// </summary>
    public class SpreadsheetChartTickLineModel
    {
        /// <summary>
        /// Gets or sets the width of the tick lines.
        /// </summary>
        public double? Width { get; set; }
    }

    /// <summary>
    /// Represents label styling for axis labels.
    /// </summary>
    public class SpreadsheetChartLabelStyleModel
    {
        /// <summary>
        /// Gets or sets a value indicating size of the label.
        /// </summary>
        public string Size { get; set; }
    }

    /// <summary>
    /// Represents data label settings for a spreadsheet chart.
    /// </summary>
    public class SpreadsheetDataLabelSettingsModel
    {
        /// <summary>
        /// Gets or sets the position of the data labels.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetChartLabelPosition Position { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the data labels are visible.
        /// </summary>
        public bool Visible { get; set; }
    }

    /// <summary>
    /// Represents marker settings for chart points in scatter or line charts.
    /// </summary>
    public class SpreadsheetMarkerSettingsModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the markers are visible.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the shape of the marker.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
        public SpreadsheetChartShape Shape { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public double Size { get; set; } = 5.0;

        /// <summary>
        /// Gets or sets the fill color of the marker.
        /// </summary>
        public string Fill { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the marker should be filled.
        /// </summary>
        public bool? IsFilled { get; set; }

        /// <summary>
        /// Gets or sets the border settings for markers.
        /// </summary>
        public SpreadsheetBorderModel Border { get; set; }
    }

    /// <summary>
    /// Represents border settings for chart markers.
    /// </summary>
    public class SpreadsheetBorderModel
    {
        /// <summary>
        /// Gets or sets the border color (as string).
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Gets or sets the border width.
        /// </summary>
        public double Width { get; set; } = 1;
    }

}
