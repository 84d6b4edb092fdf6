using System;
using System.Collections.Generic;


namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Class for handling SpreadSheet actions.
    /// </summary>
    public class ActionInfo
    {
        /// <summary>
        /// Gets or sets the name of the room associated with the action.
        /// </summary>
        public string? RoomName { get; set; }

        /// <summary>
        /// Gets or sets the version number of the Spreadsheet associated with the action.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Gets or sets the current user associated with the action.
        /// </summary>
        public string? CurrentUser { get; set; }
        /// <summary>
        /// Gets or sets the connection ID.
        /// </summary>
        public string? ConnectionId { get; set; }

        /// <summary>
        /// Gets or Sets the Client version Number.
        /// </summary>
        public int ClientVersion { get; set; }

        /// <summary>
        /// Gets or sets a boolean value indicating whether the operations in the action are transformed versions of those in the original action.
        /// Transformed operations occur when concurrent operations are received from different sources and need to be synchronized.
        /// </summary>
        public bool IsTransformed { get; set; }
        /// <summary>
        /// Gets or sets a list of spreadsheet-specific operations that are encapsulated within the action.
        /// Each operation corresponds to a specific modification or interaction with the spreadsheet.
        /// </summary>
        public System.Collections.Generic.List<SpreadsheetOperation>? Operations { get; set; }
    }

    /// <summary>
    /// One edit within an ActionInfo's Operations list. Nearly every member is nullable, so an
    /// operation carries only the members its Action needs and the rest stay null. Readers must
    /// null-check each member rather than assume one is set because another is.
    /// </summary>
    public class SpreadsheetOperation
    {
        /// <summary>
        /// Gets or sets the type of the action.
        /// </summary>
        public string? Action { get; set; }

        /// <summary>
        /// Gets or sets the address value within a cell or range in the spreadsheet.
        /// If not specified, the default is `null`.
        /// </summary>
        public string? Address { get; set; }
        public string? Range { get; set; }
        /// <summary>
        /// SheetIndex, SheetIdx and SheetId are three independent properties, and nothing in this
        /// class copies one into another. A reader must check the specific one the sender filled; a
        /// null in one says nothing about the others.
        /// </summary>
        public int? SheetIndex { get; set; }
        public int? SheetIdx { get; set; }
        public int? Index { get; set; }

        /// <summary>
        /// Gets or sets the Sheet Id
        /// </summary>
        public int? SheetId { get; set; }

        /// <summary>
        /// IsRedo and IsUndo are separate nullable flags. Nothing here stops both from being true,
        /// and both being null is a third state that differs from false.
        /// </summary>
        public bool? IsRedo { get; set; }
        public bool? IsUndo { get; set; }

        /// <summary>
        /// The property's type is SpreadsheetOperation itself, so operations can nest. Each level
        /// adds JSON depth, and the serializer's maximum depth caps how far a chain can go
        /// (System.Text.Json defaults to 64).
        /// </summary>
        public SpreadsheetOperation? UndoRedoAction { get; set; }

        /// <summary>
        /// Gets or sets the new value for a specific cell or range in the spreadsheet.
        /// The value type depends on the context of the operation and can be a string, number, or other suitable data type.
        /// </summary>
        public string? Value { get; set; }

        /// <summary>
        /// Gets or sets the old value for a cell or range in the spreadsheet before a modification takes place.
        /// This property is provided for informational purposes and should not be used for applying the operation.
        /// </summary>
        public string? OldValue { get; set; }
        public string? Formula { get; set; }
        public string? DisplayText { get; set; }
        /// <summary>
        /// Rich text runs sit next to the plain Value, and both may be set. Nothing here makes them
        /// agree.
        /// </summary>
        public System.Collections.Generic.List<RichTextModel>? RichText { get; set; }

        /// <summary>
        /// Gets or sets the styling applied to the spreadsheet or a specific cell.
        /// </summary>
        public CellStyleModel? Style { get; set; }
        public string? BorderType { get; set; }
        public string? Format { get; set; }
        public string? SelectedRange { get; set; }
        public ConditionalFormatModel? ConditionalFormat { get; set; }
        /// <summary>
        /// Both the previous and the current conditional-format lists are carried, next to the
        /// single ConditionalFormat. A consumer chooses among them by Action; nothing here keeps
        /// them in step.
        /// </summary>
        public System.Collections.Generic.List<ConditionalFormatModel>? PreviousConditionalFormats { get; set; }
        public System.Collections.Generic.List<ConditionalFormatModel>? ConditionalFormats { get; set; }
        /// <summary>
        /// Merge is a nullable flag. Null means the operation says nothing about merging, which is
        /// not the same as false.
        /// </summary>
        public bool? Merge { get; set; }
        public string? MergeType { get; set; }
        /// <summary>
        /// MergeCollection holds several int arrays, and MergeRange holds a single one. Their
        /// lengths are not checked by this class.
        /// </summary>
        public System.Collections.Generic.List<int[]>? MergeCollection { get; set; }
        public int[]? MergeRange { get; set; }
        public bool? Wrap { get; set; }
        public bool? IsShow { get; set; }
        public int? Row { get; set; }
        public int? Column { get; set; }
        public string? TopLeftCell { get; set; }
        public string? PaneTopLeftCell { get; set; }
        public HyperLinkModel? Hyperlink { get; set; }
        /// <summary>
        /// This is a nullable flag, so null and false are different states for any code that tests
        /// it.
        /// </summary>
        public bool? PreventEventTrigger { get; set; }

        /// <summary>
        /// Gets or sets ProtectSheetArgs
        /// </summary>
        public ProtectSheetArgs? ProtectSheetArgs { get; set; }
        public bool? IsProtected { get; set; }
        public string? Password { get; set; }
        public bool? IsLocked { get; set; }
        public ValidationModel? Validation { get; set; }
        /// <summary>
        /// Unlike the other bool? members, this one starts as false rather than null. When the
        /// payload omits it, HasValue is still true, so "not sent" cannot be told apart from "sent
        /// as false".
        /// </summary>
        public bool? IsCol { get; set; } = false;

        /// <summary>
        /// Represents sort options in spreadsheet sorting operation.
        /// </summary>
        public SpreadsheetSortOperation? SortOptions { get; set; }

        /// <summary>
        /// Notes uses a class whose RowIdx, ColIdx and IsVisible are non-nullable. Omitted values
        /// read as 0, 0 and false.
        /// </summary>
        public SpreadsheetNoteOperation? Notes { get; set; }

        public ThreadedCommentModel? Comment { get; set; }

        // Clipboard operation properties
        public string? CopiedRange { get; set; }
        public string? PastedRange { get; set; }
        public SpreadsheetClipboardInfo? CopiedInfo { get; set; }
        public int? CopySheetIndex { get; set; }
        public int? PasteSheetIndex { get; set; }
        public string? PasteType { get; set; }
        public bool? IsExternalPaste { get; set; }
        /// <summary>
        /// Per-cell contents after a paste. PreviousCellDetails below uses the same element type
        /// for the prior contents, so the two lists can be compared entry by entry through RowIndex
        /// and ColIndex.
        /// </summary>
        public System.Collections.Generic.List<SpreadsheetPastedCell>? PastedCellDetails { get; set; }

        /// <summary>
        /// Gets or sets the old column width.
        /// </summary>
        public string? OldWidth { get; set; }
        /// <summary>
        /// Widths and heights here are strings, while image and chart sizes elsewhere are double?.
        /// Parsing is the consumer's job, and these values must not be assigned straight into the
        /// numeric members.
        /// </summary>
        public string? Width { get; set; }

        /// <summary>
        /// Gets or sets the old height value.
        /// </summary>
        public string? OldHeight { get; set; }
        public string? Height { get; set; }
        public bool? Hide { get; set; }
        public int? StartIndex { get; set; }
        public int? EndIndex { get; set; }
        /// <summary>
        /// A list of indexes sent alongside StartIndex and EndIndex. The class does not require the
        /// list to fall within that span, to be sorted or to be free of duplicates.
        /// </summary>
        public System.Collections.Generic.List<int>? HiddenIndexes { get; set; }
        public int? SheetCount { get; set; }
        public int? CurrentSheetIndex { get; set; }
        public int? PreviousSheetIndex { get; set; }
        public int? Position { get; set; }
        /// <summary>
        /// A list of sheet indexes for operations that affect more than one sheet. It can be null
        /// or empty, and the two cases are distinct.
        /// </summary>
        public System.Collections.Generic.List<int>? SheetIndexes { get; set; }
        public int? TargetSheetId { get; set; }
        public bool? PlaceAfter { get; set; }
        public string? SheetName { get; set; }
        public int? DuplicatedSheetId { get; set; }
        public int? PreviousSheetId { get; set; }
        public int? NextSheetId { get; set; }
        public string? CompareValue { get; set; }
        public string? ReplaceValue { get; set; }
        public SpreadsheetFindOptions? ReplaceArgs { get; set; }
        public System.Collections.Generic.List<SpreadsheetFilterPredicate>? Predicates { get; set; }
        public bool? UseFilterRange { get; set; }
        public bool? AllowHeaderFilter { get; set; }
        public bool? IsFilterRemoved { get; set; }
        /// <summary>
        /// ModelType and ModelCount travel together, but neither is checked against the other here.
        /// </summary>
        public string? ModelType { get; set; }
        public int? ModelCount { get; set; }
        public int? ActiveSheetIndex { get; set; }
        public string? InsertType { get; set; }
        public string? ClearType { get; set; }
        public bool? IsSelectAll { get; set; }
        public string? Id { get; set; }
        public string? ImageData { get; set; }

        /// <summary>
        /// Gets or sets the height of an image in a spreadsheet.
        /// </summary>
        public double? ImageHeight { get; set; }
        public double? ImageWidth { get; set; }

        /// <summary>
        /// Gets or sets the top value.
        /// </summary>
        public double? ImageTop { get; set; } = 0;
        /// <summary>
        /// ImageTop above has an initializer of 0 but ImageLeft has none. For an image operation
        /// whose payload omits both, Top reads 0 while Left reads null.
        /// </summary>
        public double? ImageLeft { get; set; }
        public SpreadsheetImageRefreshArgs? ImageArgs { get; set; }

        /// <summary>
        /// Gets or sets the chart operation.
        /// </summary>
        public SpreadsheetChartOperation? ChartArgs { get; set; }
        public SpreadsheetChartRefreshArgs? ChartRefreshArgs { get; set; }

        /// <summary>
        /// Gets or sets the Chart Design Args
        /// </summary>
        public SpreadsheetChartDesignArgs? ChartDesignArgs { get; set; }
        public string? FillRange { get; set; }
        public string? DataRange { get; set; }
        public string? FillType { get; set; }
        public string? Direction { get; set; }

        /// <summary>
        /// Gets or sets the BeforeActionData
        /// </summary>
        public System.Text.Json.JsonElement? BeforeActionData { get; set; }
        /// <summary>
        /// Same element type as PastedCellDetails, so old and new cell states share one shape.
        /// </summary>
        public System.Collections.Generic.List<SpreadsheetPastedCell>? PreviousCellDetails { get; set; }

        /// <summary>
        /// Undo data travels as a string. Anything structured inside it is opaque to this class and
        /// is not validated on deserialization.
        /// </summary>
        public string? UndoArgs { get; set; }

        /// <summary>
        /// Gets or sets the defined name for a cell or range in the spreadsheet.
        /// </summary>
        public DefinedNameModel? DefinedName { get; set; }
    }

    /// <summary>
    /// Class for ProtectSheetArgs properties.
    /// </summary>
    public class ProtectSheetArgs
    {
        /// <summary>
        /// Gets or sets the index of the sheet to be protected.
        /// </summary>
        public int SheetIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sheet is to be protected.
        /// </summary>
        public bool? IsProtected { get; set; }

        /// <summary>
        /// Gets or sets a string for the password.
        /// </summary>
        public string? Password { get; set; }
        public bool? IsLocked { get; set; }

        /// <summary>
        /// Gets or sets the protect sheet settings.
        /// </summary>
        public ProtectSettingsModel? ProtectSettings { get; set; }
    }

    /// <summary>
    /// Sort settings for one sort operation. SortDescriptors is ordered, so the list order is
    /// preserved through serialization, and reordering entries changes the payload's meaning.
    /// </summary>
    public class SpreadsheetSortOperation
    {
        /// <summary>
        /// An empty list and null are distinct states, and each must be handled by the consumer.
        /// </summary>
        public System.Collections.Generic.List<SpreadsheetSortDescriptor>? SortDescriptors { get; set; }
        public bool? ContainsHeader { get; set; }
        public bool? CaseSensitive { get; set; }
    }

    /// <summary>
    /// One sort key. Every member is a nullable string, including Order, so no sort direction is
    /// enforced by type.
    /// </summary>
    public class SpreadsheetSortDescriptor
    {
        public string? Field { get; set; }
        public string? Order { get; set; }
        public string? Id { get; set; }
        public string? Text { get; set; }
    }

    /// <summary>
    /// Describes a copied source. Range is an int array whose length is not checked here. SId is
    /// nullable, so a missing source sheet reads as null rather than 0.
    /// </summary>
    public class SpreadsheetClipboardInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether to cut.
        /// </summary>
        public bool? IsCut { get; set; }
        public int[]? Range { get; set; }
        public int? SId { get; set; }
    }

    /// <summary>
    /// One filter condition. Type and Operator are free strings, so values are not constrained by
    /// the type.
    /// </summary>
    public class SpreadsheetFilterPredicate
    {
        public string? Field { get; set; }
        public string? Operator { get; set; }
        /// <summary>
        /// Declared as object, so what arrives depends on the serializer. With System.Text.Json it
        /// is a JsonElement, and with Newtonsoft.Json it is a primitive or a JToken, not a
        /// ready-made string or number. Code comparing it with == against a literal will not match
        /// in either case.
        /// </summary>
        public object? Value { get; set; }
        public string? Predicate { get; set; }
        public bool? MatchCase { get; set; }
        public bool? IgnoreAccent { get; set; }
        public string? Type { get; set; }
    }

    /// <summary>
    /// Class for Find and Replace options.
    /// </summary>
    public class SpreadsheetFindOptions
    {
        /// <summary>
        /// String to search for in the spreadsheet.
        /// </summary>
        public string? Value { get; set; }
        public string? ReplaceValue { get; set; }

        /// <summary>
        /// Specifies whether the search should be case-sensitive.
        /// </summary>
        public bool IsCSen { get; set; }

        /// <summary>
        /// Specifies whether the search should match entire cell content or not.
        /// </summary>
        public bool IsEMatch { get; set; }

        /// <summary>
        /// Mode of the find or replace operation (e.g., "Single" or "All").
        /// </summary>
        public string? Mode { get; set; }

        /// <summary>
        /// What kind of matching the spreadsheet should perform while searching (e.g., "By Sheet" or "By Workbook").
        /// </summary>
        public string? SearchBy { get; set; }

        /// <summary>
        /// Find by (e.g., "From the activecell" or "Whole sheet").
        /// </summary>
        public string? FindOpt { get; set; }

        /// <summary>
        /// Sheet index where the search or replace operation was performed.
        /// </summary>
        public int SheetIndex { get; set; }

        /// <summary>
        /// Replace by (e.g., "From the activecell" or "Whole sheet").
        /// </summary>
        public string? ReplaceBy { get; set; }
        /// <summary>
        /// AddressCollection and AddressSheetIndexes are separate lists. Nothing here ensures they
        /// have equal length.
        /// </summary>
        public System.Collections.Generic.List<string>? AddressCollection { get; set; }
        public System.Collections.Generic.List<int>? AddressSheetIndexes { get; set; }
        /// <summary>
        /// IsAction and Cancel are nullable, so each can be absent as well as true or false.
        /// </summary>
        public bool? IsAction { get; set; }
        public bool? Cancel { get; set; }
    }

    /// <summary>
    /// Chart operation class for spreadsheet charts.
    /// </summary>
    public class SpreadsheetChartOperation
    {
        /// <summary>
        /// Represents the type of the chart.
        /// </summary>
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SpreadsheetChartType Type { get; set; }

        /// <summary>
        /// Chart theme
        /// </summary>
        public string? Theme { get; set; }
        public SpreadsheetMarkerSettingsModel? MarkerSettings { get; set; }
        public SpreadsheetDataLabelSettingsModel? DataLabelSettings { get; set; }
        public SpreadsheetLegendSettingsModel? LegendSettings { get; set; }
        public SpreadsheetAxisModel? PrimaryXAxis { get; set; }
        public SpreadsheetAxisModel? PrimaryYAxis { get; set; }
        public bool? IsSeriesInRows { get; set; }
        public string? Range { get; set; }
        public string? PosRange { get; set; }
        public string? Id { get; set; }
        public double? Height { get; set; }
        public double? Width { get; set; }
        public double? Top { get; set; }
        public double? Left { get; set; }
        public bool? EnableCanvas { get; set; }
        public bool? SkipDateInterpolation { get; set; }
        public string? Title { get; set; }
        public bool? IsInitCell { get; set; }
    }

    /// <summary>
    /// Chart refresh args.
    /// </summary>
    public class SpreadsheetChartRefreshArgs
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Gets or sets the request type.
        /// </summary>
        public string? RequestType { get; set; }

        /// <summary>
        /// Gets or sets the sheet index.
        /// </summary>
        public int? SheetIdx { get; set; }

        /// <summary>
        /// Gets or sets the current row index.
        /// </summary>
        public int? CurrentRowIdx { get; set; }

        /// <summary>
        /// Gets or sets the current column index.
        /// </summary>
        public int? CurrentColIdx { get; set; }

        /// <summary>
        /// Gets or sets the current top.
        /// </summary>
        public double? CurrentTop { get; set; }

        /// <summary>
        /// Gets or sets the current left.
        /// </summary>
        public double? CurrentLeft { get; set; }

        /// <summary>
        /// Gets or sets the current height.
        /// </summary>
        public double? CurrentHeight { get; set; }

        /// <summary>
        /// Gets or sets the current width.
        /// </summary>
        public double? CurrentWidth { get; set; }

        /// <summary>
        /// Gets or sets the previous row index.
        /// </summary>
        public int? PrevRowIdx { get; set; }

        /// <summary>
        /// Gets or sets the previous column index.
        /// </summary>
        public int? PrevColIdx { get; set; }

        /// <summary>
        /// Gets or sets the previous top.
        /// </summary>
        public double? PrevTop { get; set; }

        /// <summary>
        /// Gets or sets the previous left.
        /// </summary>
        public double? PrevLeft { get; set; }

        /// <summary>
        /// Gets or sets the previous height.
        /// </summary>
        public double? PrevHeight { get; set; }

        /// <summary>
        /// Gets or sets the previous width.
        /// </summary>
        public double? PrevWidth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether redo.
        /// </summary>
        public bool? IsRedo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether undo or redo.
        /// </summary>
        public bool? IsUndoRedo { get; set; }
    }

    /// <summary>
    /// Chart design args class.
    /// </summary>
    public class SpreadsheetChartDesignArgs
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string? Address { get; set; }

        /// <summary>
        /// Gets or sets the chart type.
        /// </summary>
        public string? ChartType { get; set; }

        /// <summary>
        /// Gets or sets the chart theme.
        /// </summary>
        public string? ChartTheme { get; set; }

        /// <summary>
        /// Gets or sets the add chart element.
        /// </summary>
        public string? AddChartEle { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to switch row column.
        /// </summary>
        public bool? SwitchRowColumn { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether marker is visible.
        /// </summary>
        public bool? MarkerVisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to trigger event.
        /// </summary>
        public bool? TriggerEvent { get; set; }

        /// <summary>
        /// Gets or sets the chart X axis title label size.
        /// </summary>
        public double? PXAxisLSize { get; set; }

        /// <summary>
        /// Gets or sets the chart Y axis title label size.
        /// </summary>
        public double? PYAxisLSize { get; set; }
    }

    /// <summary>
    /// Image refresh args.
    /// </summary>
    public class SpreadsheetImageRefreshArgs
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Gets or sets the request type.
        /// </summary>
        public string? RequestType { get; set; }

        /// <summary>
        /// Gets or sets the sheet index.
        /// </summary>
        public int? SheetIdx { get; set; }

        /// <summary>
        /// Gets or sets the current row index.
        /// </summary>
        public int? CurrentRowIdx { get; set; }

        /// <summary>
        /// Gets or sets the current column index.
        /// </summary>
        public int? CurrentColIdx { get; set; }

        /// <summary>
        /// Gets or sets the current top.
        /// </summary>
        public double? CurrentTop { get; set; }

        /// <summary>
        /// Gets or sets the current left.
        /// </summary>
        public double? CurrentLeft { get; set; }

        /// <summary>
        /// Gets or sets the current height.
        /// </summary>
        public double? CurrentHeight { get; set; }

        /// <summary>
        /// Gets or sets the current width.
        /// </summary>
        public double? CurrentWidth { get; set; }

        /// <summary>
        /// Gets or sets the previous row index.
        /// </summary>
        public int? PrevRowIdx { get; set; }

        /// <summary>
        /// Gets or sets the previous column index.
        /// </summary>
        public int? PrevColIdx { get; set; }

        /// <summary>
        /// Gets or sets the previous top.
        /// </summary>
        public double? PrevTop { get; set; }

        /// <summary>
        /// Gets or sets the previous left.
        /// </summary>
        public double? PrevLeft { get; set; }

        /// <summary>
        /// Gets or sets the previous height.
        /// </summary>
        public double? PrevHeight { get; set; }

        /// <summary>
        /// Gets or sets the previous width.
        /// </summary>
        public double? PrevWidth { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether redo.
        /// </summary>
        public bool? IsRedo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether undo or redo.
        /// </summary>
        public bool? IsUndoRedo { get; set; }
    }

    /// <summary>
    /// Class for managing cell notes operations in the spreadsheet.
    /// </summary>
    public class SpreadsheetNoteOperation
    {
        /// <summary>
        /// Gets or sets the unique identifier of the note.
        /// </summary>
        public string? Id { get; set; }

        /// <summary>
        /// Gets or sets the text content of the note.
        /// </summary>
        public string? Text { get; set; }

        /// <summary>
        /// Gets or sets whether the note is visible.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the row index of the note's cell.
        /// </summary>
        public int RowIdx { get; set; }

        /// <summary>
        /// Gets or sets the column index of the note's cell.
        /// </summary>
        public int ColIdx { get; set; }
    }

    /// <summary>
    /// Represents a single pasted cell.
    /// </summary>
    public class SpreadsheetPastedCell
    {
        /// <summary>
        /// RowIndex and ColIndex are non-nullable ints, so an entry missing them reads as 0. That
        /// is indistinguishable from a real first row or column.
        /// </summary>
        public int RowIndex { get; set; }
        public int ColIndex { get; set; }
        /// <summary>
        /// Same as the filter predicate's Value. As object, it is deserialized as a JsonElement by
        /// System.Text.Json or a JToken or primitive by Newtonsoft.Json, so convert it explicitly
        /// before use.
        /// </summary>
        public object? Value { get; set; }
        public string? Formula { get; set; }
        public string? Format { get; set; }
        public string? FormattedText { get; set; }
        public CellStyleModel? Style { get; set; }
        public System.Collections.Generic.List<RichTextModel>? RichText { get; set; }
        public HyperLinkModel? Hyperlink { get; set; }
    }

    /// <summary>
    /// Represents the local user's selection info for broadcasting to room clients.
    /// </summary>
    public class SpreadsheetSelectionInfo
    {
        /// <summary>
        /// A selection is a separate message from ActionInfo. It carries no Version, so it is not
        /// ordered against edits by version number.
        /// </summary>
        public string? RoomName { get; set; }
        public string? ConnectionId { get; set; }
        public string? UserName { get; set; }
        /// <summary>
        /// Non-nullable, so a selection payload without a sheet index reads as sheet 0 rather than
        /// null.
        /// </summary>
        public int SheetIndex { get; set; }
        public string? SelectedRange { get; set; }
        public string? Color { get; set; }
        /// <summary>
        /// IsEditing is nullable, so null is a third state alongside true and false.
        /// </summary>
        public bool? IsEditing { get; set; }
        public string? Action { get; set; }
    }
}
