/*
 * Turns an XlsIO workbook into a JSON string for the Spreadsheet web component by streaming it
 * through one Utf8JsonWriter. ProcessWorkBook hands off to ProcessWorkbookCore. That method writes
 * each sheet through ProcessSheetContentCore and its Core helpers, then the workbook-wide filters,
 * sorts, protection and defined names, and finally closes the workbook. Many keys and arrays
 * appear only when they differ from a default or have entries, so the writer calls must stay in
 * the order shown. A second set of static methods applies the same mapping rules to SheetModel and
 * related model objects, sharing GetBorder, RgbToHex and the Lookup32 table.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using Syncfusion.XlsIO.Implementation.Collections;
using Syncfusion.XlsIO.Implementation.Shapes;
using Syncfusion.XlsIO.Interfaces;
using Syncfusion.XlsIO.Parser.Biff_Records;
using Syncfusion.XlsIO.Parser.Biff_Records.Formula;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// The <see cref="SheetOpen"/> class provides methods to process and transform sample workbook data into JSON format
    /// for use in web applications, typically within the Spreadsheet component.
    /// </summary>
    public partial class SheetOpen
    {
        /// <summary>
        /// Holds two-character uppercase hex text for each byte value from 0 to 255, built once and
        /// shared by every call. RgbToHex looks up three entries and joins them, so (255, 199, 206)
        /// becomes "FF" + "C7" + "CE" = "FFC7CE". An index outside 0 to 255 would throw, but Color
        /// channels are bytes and stay in range.
        /// </summary>
        private static readonly string[] Lookup32 = Enumerable.Range(0, 256).Select(i => i.ToString("X2", CultureInfo.CurrentCulture)).ToArray();

        /// <summary>
        /// Processes an Excel workbook and converts it into a JSON representation of the spreadsheet.
        /// This method applies the specified open request options, such as including styles, formatting,
        /// formulas, charts, images, comments, and other content when generating the JSON.
        /// </summary>
        /// <param name="workbook">The workbook instance to be processed and converted.</param>
        /// <param name="openRequest">
        /// An <see cref="OpenRequest"/> object containing open options, which control which
        /// spreadsheet features are parsed and included in the generated output.
        /// </param>
        /// <returns>
        /// A JSON string representing the processed spreadsheet, including its data and configuration. 
        /// Returns an empty string if the workbook is null or contains no worksheets.
        /// </returns>
        public string ProcessWorkBook(IWorkbook workbook, OpenRequest openRequest = null)
        {
            // A null openRequest is allowed. The helpers then use their defaults: every optional
            // feature is on (styles, formats, formulas, charts, images, merges, validations,
            // conditional formats) and the full used range is used rather than the values-only
            // one.
            return ProcessWorkbookCore(workbook, openRequest);
        }

        /// <summary>
        /// Builds the whole JSON document in memory and returns it as text. The write order is
        /// fixed: workbook settings, the sheets array, then filterCollection, sortCollection,
        /// protection keys and definedNames. Each optional block is opened only when it has
        /// content.
        /// </summary>
        private string ProcessWorkbookCore(IWorkbook workbook, OpenRequest openRequest)
        {
            // This early return happens before the workbook is closed, so here the caller still
            // holds an open workbook; on every other path Close is called near the end of this
            // method.
            if (workbook == null || workbook.Worksheets.Count == 0) return string.Empty;

            // The writer appends to this stream, and the buffer grows past the initial capacity
            // for larger sheets. The complete output is held in memory and copied out once by
            // ToArray at the end.
            using (MemoryStream memoryStream = new MemoryStream(4194304)) // preallocate ~4MB
            {
                // Indented false keeps the output compact. SkipValidation true stops the writer
                // from checking that every WriteStart has a matching WriteEnd, or that a property
                // name comes before each value. A mismatched call therefore produces malformed
                // JSON instead of an exception, so each conditional block below must close exactly
                // what it opened.
                var options = new JsonWriterOptions { Indented = false, SkipValidation = true };
                using (var writer = new Utf8JsonWriter(memoryStream, options))
                {
                    // The root object has a single Workbook property, so the result has the shape
                    // {"Workbook":{"sheets":[...],"filterCollection":[...],...}}.
                    writer.WriteStartObject();

                    // Start Workbook Property
                    writer.WritePropertyName("Workbook");
                    writer.WriteStartObject();

                    // Written only when it is not 0, so a workbook whose first sheet is active
                    // produces no activeSheetIndex key.
                    if (workbook.ActiveSheetIndex != 0) writer.WriteNumber("activeSheetIndex", (int)workbook.ActiveSheetIndex);
                    // The list separator comes from the current thread's culture, not from the
                    // file. A culture using ";" writes "listSeparator":";", while a comma writes
                    // nothing. The same separator joins literal list values in
                    // ProcessValidationsCore.
                    if (CultureInfo.CurrentCulture.TextInfo.ListSeparator != ",") writer.WriteString("listSeparator", CultureInfo.CurrentCulture.TextInfo.ListSeparator);

                    // Enable sheet calculations when formulas are parsed.
                    if (openRequest?.ParseOptions != null && !openRequest.ParseOptions.IgnoreFormula)
                    {
                        // Calculation is turned on through the first sheet, and only when
                        // ParseOptions is given with IgnoreFormula false. With no ParseOptions,
                        // ProcessCellCore still writes formulas, but this call does not happen.
                        var sheet = workbook.Worksheets[0];
                        if (sheet != null)
                        {
                            sheet.EnableSheetCalculations();
                        }
                    }

                    // This is null when the workbook is not a WorkbookImpl. It is passed to every
                    // sheet for rich-text splitting and tested for null before the protection
                    // block below.
                    var workbookImpl = workbook as WorkbookImpl;

                    // Data Processing
                    writer.WritePropertyName("sheets");
                    writer.WriteStartArray();

                    // One helper instance is shared by all sheets. ProcessCellStyleCore uses it to
                    // measure the indent width of a font, and it is cleared during cleanup.
                    var workbookUtil = new WorkbookUtil();
                    // Sheets are written in collection order. Position i in the sheets array
                    // therefore matches the sheetIndex values written by the filter, sort and
                    // form-control blocks, as long as no worksheet entry is null.
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                        ProcessSheetContentCore(writer, workbook.Worksheets[i], openRequest, workbookUtil, workbookImpl, i);
                    writer.WriteEndArray();

                    // Filters
                    bool filterCollectionStarted = false;
                    // Second pass over the sheets, for autofilters. Each sheet with a filter range
                    // adds one object. The filterCollection array is opened on the first such
                    // sheet, so the key is absent when no sheet has a filter.
                    int sheetCount = workbook.Worksheets.Count;
                    for (int sheetIdx = 0; sheetIdx < sheetCount; sheetIdx++)
                    {
                        IWorksheet sheet = workbook.Worksheets[sheetIdx];
                        if (sheet == null) continue;

                        IAutoFilters autoFilters = sheet.AutoFilters;
                        if (autoFilters == null) continue;

                        IRange filterRange = autoFilters.FilterRange;
                        if (filterRange == null) continue;

                        if (!filterCollectionStarted)
                        {
                            writer.WritePropertyName("filterCollection");
                            writer.WriteStartArray();
                            filterCollectionStarted = true;
                        }

                        writer.WriteStartObject();

                        // AddressLocal gives the filter range without the sheet name, for example
                        // "A1:D20".
                        string filterRangeLocal = filterRange.AddressLocal;
                        // Sheet 0 omits sheetIndex; every later sheet states it.
                        if (sheetIdx != 0) writer.WriteNumber("sheetIndex", sheetIdx);
                        writer.WriteString("filterRange", filterRangeLocal);

                        // These are five parallel lists: each accepted condition appends one entry
                        // to all of them, so entry k of column, criteria, value, dataType and
                        // predicates together describe one condition. A custom filter on the third
                        // column with two conditions gives column [2, 2].
                        int filterCount = autoFilters.Count;
                        var columns = new List<int>(filterCount);
                        var criteria = new List<string>(filterCount);
                        var values = new List<object>(filterCount);
                        var dataTypes = new List<string>(filterCount);
                        var predicates = new List<string>(filterCount);

                        // filterIdx is the autofilter's position within the filter range, starting
                        // at 0. It is written as the column number of every condition that
                        // autofilter produces.
                        for (int filterIdx = 0; filterIdx < filterCount; filterIdx++)
                        {
                            IAutoFilter autoFilter = autoFilters[filterIdx];
                            // Columns without an active filter add nothing to the lists.
                            if (!autoFilter.IsFiltered) continue;

                            // The and/or predicate belongs to the whole column and is repeated for
                            // each condition that column adds.
                            string predicateVal = autoFilter.IsAnd ? "and" : "or";
                            ExcelFilterType filterType = autoFilter.FilterType;

                            if (filterType == ExcelFilterType.Custom)
                            {
                                // A custom filter always adds its first condition. The operator is
                                // written as its enum name, a null operand becomes an empty
                                // string, and the data type name is lowercased, for example
                                // "string".
                                IAutoFilterCondition condition  = autoFilter.FirstCondition;
                                columns.Add(filterIdx);
                                criteria.Add(condition.ConditionOperator.ToString());
                                values.Add(condition.String ?? string.Empty);
                                dataTypes.Add(condition.DataType.ToString().ToLower());
                                predicates.Add(predicateVal);

                                condition  = autoFilter.SecondCondition;
                                // The second condition is added only when its data type is set, so
                                // a one-condition custom filter produces a single entry.
                                if (condition.DataType != ExcelFilterDataType.NotUsed)
                                {
                                    columns.Add(filterIdx);
                                    criteria.Add(condition.ConditionOperator.ToString());
                                    values.Add(condition.String ?? string.Empty);
                                    dataTypes.Add(condition.DataType.ToString().ToLower());
                                    predicates.Add(predicateVal);
                                }
                            }
                            else if (filterType == ExcelFilterType.Values)
                            {
                                // A values filter lists the selected items, and each text item
                                // becomes an Equal condition on a string. A null FilteredItems, or
                                // one that is not a CombinationFilter, adds nothing.
                                CombinationFilter filterItems = autoFilter.FilteredItems as CombinationFilter;
                                if (filterItems != null)
                                {
                                    int itemCount = filterItems.Count;
                                    for (int itemIdx = 0; itemIdx < itemCount; itemIdx++)
                                    {
                                        IMultipleFilter filterData = filterItems[itemIdx];
                                        ExcelCombinationFilterType combinationType = filterData.CombinationFilterType;

                                        if (combinationType == ExcelCombinationFilterType.StringValue)
                                        {
                                            columns.Add(filterIdx);
                                            criteria.Add(ExcelFilterCondition.Equal.ToString());
                                            // The item is read as a TextFilter, and a null Text
                                            // becomes an empty string.
                                            values.Add((filterData as TextFilter).Text ?? string.Empty);
                                            dataTypes.Add("string");
                                            predicates.Add(predicateVal);
                                        }
                                        else
                                        {
                                            // Items that are not text are kept only when they are
                                            // date filters grouped by year, month or day. Any
                                            // other grouping adds no entry.
                                            DateTimeFilter dateFilterData = filterData as DateTimeFilter;
                                            if (dateFilterData != null)
                                            {
                                                DateTimeGroupingType dateTimeGroupingType = dateFilterData.GroupingType;
                                                if (dateTimeGroupingType == DateTimeGroupingType.year ||
                                                    dateTimeGroupingType == DateTimeGroupingType.month ||
                                                    dateTimeGroupingType == DateTimeGroupingType.day)
                                                {
                                                    columns.Add(filterIdx);
                                                    criteria.Add(ExcelFilterCondition.Equal.ToString());
                                                    // The date becomes text through its default
                                                    // current-culture format. The grouping name (year,
                                                    // month or day) is used as the data type.
                                                    values.Add(dateFilterData.DateTimeValue.ToString());
                                                    dataTypes.Add(dateTimeGroupingType.ToString());
                                                    predicates.Add(predicateVal);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // An object with no accepted conditions keeps only filterRange and, for
                        // sheets after the first, sheetIndex.
                        if (columns.Count > 0)
                        {
                            writer.WritePropertyName("column");
                            writer.WriteStartArray();
                            for (int ci = 0; ci < columns.Count; ci++) writer.WriteNumberValue(columns[ci]);
                            writer.WriteEndArray();

                            writer.WritePropertyName("criteria");
                            writer.WriteStartArray();
                            for (int ci = 0; ci < criteria.Count; ci++) writer.WriteStringValue(criteria[ci]);
                            writer.WriteEndArray();

                            writer.WritePropertyName("value");
                            writer.WriteStartArray();
                            // Every value is written as a JSON string. A DateTime uses its
                            // current-culture ToString, any other object uses its ToString, and
                            // null becomes an empty string.
                            for (int vi = 0; vi < values.Count; vi++)
                            {
                                object val = values[vi];
                                if (val is string s) writer.WriteStringValue(s);
                                else if (val is DateTime dt) writer.WriteStringValue(dt.ToString());
                                else writer.WriteStringValue(val?.ToString() ?? string.Empty);
                            }
                            writer.WriteEndArray();

                            writer.WritePropertyName("dataType");
                            writer.WriteStartArray();
                            for (int ci = 0; ci < dataTypes.Count; ci++) writer.WriteStringValue(dataTypes[ci]);
                            writer.WriteEndArray();

                            writer.WritePropertyName("predicates");
                            writer.WriteStartArray();
                            for (int ci = 0; ci < predicates.Count; ci++) writer.WriteStringValue(predicates[ci]);
                            writer.WriteEndArray();
                        }

                        writer.WriteEndObject();
                    }

                    // Closes filterCollection only if some sheet opened it.
                    if (filterCollectionStarted)
                    {
                        writer.WriteEndArray();
                    }

                    // Sorts
                    bool sortCollectionStarted = false;
                    // Reassigned for each sheet that has sort fields, and repeated in every sort
                    // object of that sheet.
                    string sortRangeLocal = string.Empty;
                    // Third pass over the sheets, for sort state. Each sort field becomes its own
                    // flat object in sortCollection, across all sheets. The array is opened on the
                    // first sheet that has at least one field.
                    for (int sheetIdx = 0; sheetIdx < sheetCount; sheetIdx++)
                    {
                        IWorksheet sheet = workbook.Worksheets[sheetIdx];
                        if (sheet == null) continue;

                        IAutoFilters autoFilters = sheet.AutoFilters;
                        if (autoFilters == null) continue;

                        IDataSort dataSorter = autoFilters.DataSorter;
                        if (dataSorter == null) continue;

                        ISortFields sortFields = dataSorter.SortFields;
                        // A null field collection counts as zero fields, so that sheet is skipped.
                        int sortCount = sortFields?.Count ?? 0;
                        if (sortCount == 0) continue;

                        if (!sortCollectionStarted)
                        {
                            writer.WritePropertyName("sortCollection");
                            writer.WriteStartArray();
                            sortCollectionStarted = true;
                        }

                        IRange sortRange = dataSorter.SortRange;
                        // A null sort range writes an empty string as sortRange.
                        sortRangeLocal = sortRange?.AddressLocal ?? string.Empty;

                        for (int sortIdx = 0; sortIdx < sortCount; sortIdx++)
                        {
                            ISortField sortField = sortFields[sortIdx];

                            writer.WriteStartObject();
                            writer.WriteString("sortRange", sortRangeLocal);
                            // Key is written as the library stores it, without any index
                            // conversion.
                            writer.WriteNumber("columnIndex", sortField.Key);

                            string orderValue = sortField.Order.ToString();
                            // The order is written as the enum name. "OnTop" is rewritten as
                            // "Ascending" and every other name passes through unchanged, so a
                            // Descending field writes "Descending".
                            if (orderValue == "OnTop") orderValue = "Ascending";
                            writer.WriteString("order", orderValue);

                            // As with filters, sheet 0 leaves sheetIndex out.
                            if (sheetIdx != 0) writer.WriteNumber("sheetIndex", sheetIdx);

                            writer.WriteEndObject();
                        }
                    }

                    if (sortCollectionStarted)
                    {
                        writer.WriteEndArray();
                    }

                    // Write Protection
                    if (workbookImpl != null)
                    {
                        // For workbook protection, a nonzero legacy password value takes
                        // precedence and is written as the decimal text of IsPassword. Only
                        // without it are the hash and salt written, as Base64. Either way
                        // isProtected is set to true.
                        if (workbookImpl.Password != null && workbookImpl.Password.IsPassword != 0)
                        {
                            writer.WriteString("password", workbookImpl.Password.IsPassword.ToString());
                            writer.WriteBoolean("isProtected", true);
                        }
                        else if (workbookImpl.HashValue != null && workbookImpl.SaltValue != null)
                        {
                            writer.WriteString("hashValue", Convert.ToBase64String(workbookImpl.HashValue));
                            writer.WriteString("saltValue", Convert.ToBase64String(workbookImpl.SaltValue));
                            // A spin count of 500 is not written; any other count is.
                            if (workbookImpl.SpinCount != 500)
                            {
                                writer.WriteNumber("spinCount", (int)workbookImpl.SpinCount);
                            }
                            writer.WriteBoolean("isProtected", true);
                        }
                    }

                    // Shared by the table loop and the workbook-name block, so table names and
                    // workbook names land in one definedNames array that is opened once and closed
                    // once.
                    bool definedNameCollectionStarted = false;

                    // Names written as ListObjects
                    if (workbook.Worksheets != null)
                    {
                        // Each table (list object) on any sheet is written as a defined name whose
                        // scope is Workbook.
                        for (int sheetIdx = 0; sheetIdx < workbook.Worksheets.Count; sheetIdx++)
                        {
                            IWorksheet worksheet = workbook.Worksheets[sheetIdx];
                            IListObjects listObjects = worksheet.ListObjects;
                            if (listObjects != null && listObjects.Count > 0)
                            {
                                if (!definedNameCollectionStarted)
                                {
                                    writer.WritePropertyName("definedNames");
                                    writer.WriteStartArray();
                                    definedNameCollectionStarted = true;
                                }

                                for (int listObjIdx = 0; listObjIdx < listObjects.Count; listObjIdx++)
                                {
                                    IListObject listObject = listObjects[listObjIdx];

                                    writer.WriteStartObject();

                                    // A table with an empty name still gets an object, just
                                    // without a name key.
                                    if (!string.IsNullOrEmpty(listObject.Name)) writer.WriteString("name", listObject.Name);

                                    string referTo = string.Empty;
                                    try
                                    {
                                        // The table location's global address has the form
                                        // "Sheet!range". Everything after the first "!" is kept
                                        // and prefixed with the plain worksheet name, so
                                        // "Sheet1!$A$1:$C$4" stays "Sheet1!$A$1:$C$4". Any
                                        // exception leaves referTo empty, and then refersTo is not
                                        // written.
                                        var listObjectAddress = listObject.Location?.AddressGlobal;
                                        if (!string.IsNullOrEmpty(listObjectAddress) && listObjectAddress.Contains("!")) referTo = worksheet.Name + "!" + listObjectAddress.Split('!')[1];
                                    }
                                    catch { }

                                    if (!string.IsNullOrEmpty(referTo)) writer.WriteString("refersTo", referTo);

                                    // Scope is Workbook for every table, whichever sheet the table
                                    // sits on.
                                    writer.WriteString("scope", "Workbook");

                                    writer.WriteEndObject();
                                }
                            }
                        }
                    }

                    // Names
                    if (workbook.Names?.Count > 0)
                    {
                        // Start definedNames if not already started
                        if (!definedNameCollectionStarted)
                        {
                            // Opened here only when no table opened the array above.
                            writer.WritePropertyName("definedNames");
                            writer.WriteStartArray();
                            definedNameCollectionStarted = true;
                        }

                        // Disable throwing exceptions for unknown names while processing
                        bool previousThrowOnUnknownNames = workbook.ThrowOnUnknownNames;
                        // Errors for unknown names are switched off while names are read, so a
                        // name whose reference cannot be resolved does not throw from RefersTo.
                        // The previous setting is put back right after the call.
                        workbook.ThrowOnUnknownNames = false;

                        ProcessDefinedNameCore(workbook, writer);

                        // Restore original setting
                        workbook.ThrowOnUnknownNames = previousThrowOnUnknownNames;

                        // End definedNames array
                        if (definedNameCollectionStarted)
                            writer.WriteEndArray();
                    }
                    else if (definedNameCollectionStarted)
                    {
                        // Tables opened the array but the workbook has no names, so the array
                        // still has to be closed here.
                        writer.WriteEndArray();
                    }

                    // Closes the Workbook object; the next WriteEndObject closes the root object.
                    writer.WriteEndObject();

                    // End Workbook Property
                    writer.WriteEndObject();

                    // Cleanup
                    try { workbookUtil?.Clear(); } catch { }
                    workbookUtil = null;
                    // The caller's workbook is closed here, after all its data has been read, so
                    // the caller gets it back closed.
                    workbook.Close();
                    // The writer buffers its output, so it must be flushed before the stream is
                    // read; otherwise the tail of the JSON would be missing from the array.
                    writer.Flush();
                    // ToArray copies the written bytes, which are decoded as UTF-8, the encoding
                    // Utf8JsonWriter produces.
                    return System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Writes one object per workbook name into the "definedNames" array that the caller has
        /// already opened: "name", "refersTo" (a formula starting with "=", for example
        /// "=Sheet1!$A$1:$B$3") and "scope" ("Workbook", or the sheet name for a name that is
        /// local to a sheet). The save path reads these keys back into DefinedNameModel.
        /// </summary>
        private void ProcessDefinedNameCore(IWorkbook workbook, Utf8JsonWriter writer)
        {
            INames names = workbook.Names;
            for (int nameIdx = 0; nameIdx < names.Count; nameIdx++)
            {
                IName name = names[nameIdx];
                // Built-in names (print areas, filter ranges) are not user names, and a name
                // without a reference cannot be saved back.
                if (string.IsNullOrEmpty(name.Name) || name.Name.StartsWith("_xlnm.", StringComparison.OrdinalIgnoreCase)) continue;
                string refersTo = name.RefersTo;
                if (string.IsNullOrEmpty(refersTo)) continue;

                writer.WriteStartObject();
                writer.WriteString("name", name.Name);
                // "=" is prefixed only when it is missing, so "Sheet1!$A$1" and "=Sheet1!$A$1"
                // both come out as "=Sheet1!$A$1".
                writer.WriteString("refersTo", refersTo.StartsWith("=", StringComparison.Ordinal) ? refersTo : "=" + refersTo);
                writer.WriteString("scope", string.IsNullOrEmpty(name.Scope) ? "Workbook" : name.Scope);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Writes one object of the sheets array. Keys follow a fixed order: usedRange, name, view
        /// settings, columns, rows, conditional formats, selection, protection, standard height,
        /// then validations, charts, images, merges, notes, form controls, hyperlinks and threaded
        /// comments. A null worksheet writes nothing at all, not even an empty object.
        /// </summary>
        private void ProcessSheetContentCore(Utf8JsonWriter writer, IWorksheet worksheet, OpenRequest openRequest, WorkbookUtil workbookUtil, WorkbookImpl workbookImpl, int sheetIdx)
        {
            if (worksheet == null) return;
            writer.WriteStartObject();

            // Cast to WorksheetImpl once and reuse this reference throughout the method.
            WorksheetImpl worksheetImpl = worksheet as WorksheetImpl;

            // Read parse-option flags once per sheet.
            bool isChartEnabled = true;
            bool isImageEnabled = true;
            bool isConditionalFormatEnabled = true;
            bool isMergedCellEnabled = true;
            bool isValidationEnabled = true;

            // Without ParseOptions every feature stays on, and each Ignore flag turns off its
            // matching block. Notes, form controls, hyperlinks and threaded comments have no flag
            // and are always processed.
            if (openRequest?.ParseOptions != null)
            {
                isChartEnabled = !openRequest.ParseOptions.IgnoreChart;
                isImageEnabled = !openRequest.ParseOptions.IgnoreImage;
                isConditionalFormatEnabled = !openRequest.ParseOptions.IgnoreConditionalFormat;
                isMergedCellEnabled = !openRequest.ParseOptions.IgnoreMergedCell;
                isValidationEnabled = !openRequest.ParseOptions.IgnoreValidation;
            }

            // 1. Used Range
            IRange usedRangeObj = worksheet.UsedRange;
            int lastRow = 0, lastCol = 0;
            if (usedRangeObj != null)
            {
                // With UsedRangeIncludesValuesOnly, the extent stops at the last row and column
                // holding a non-empty cell, so formatting-only cells past the data are dropped.
                // Otherwise UsedRange also counts formatted cells. Both give 1-based numbers, and
                // a missing UsedRange leaves both at 0.
                if (openRequest != null && openRequest.UsedRangeIncludesValuesOnly && worksheetImpl != null)
                {
                    lastRow = worksheetImpl.LastRowWithoutEmptyCell;
                    lastCol = worksheetImpl.LastColumnWithoutEmptyCell;
                }
                else
                {
                    lastRow = usedRangeObj.LastRow;
                    lastCol = usedRangeObj.LastColumn;
                }
            }
            writer.WritePropertyName("usedRange");
            writer.WriteStartObject();
            // usedRange is written 0-based: LastRow 10 and LastColumn 4 give rowIndex 9 and
            // colIndex 3. A sheet with nothing used writes an empty usedRange object.
            if (lastCol > 0)
            {
                writer.WriteNumber("colIndex", lastCol - 1);
            }
            if (lastRow > 0)
            {
                writer.WriteNumber("rowIndex", lastRow - 1);
            }
            writer.WriteEndObject();

            writer.WriteString("name", worksheet.Name);
            if (!worksheet.IsGridLinesVisible) writer.WriteBoolean("showGridLines", false);
            if (!worksheet.IsRowColumnHeadersVisible) writer.WriteBoolean("showHeaders", false);

            // 2. Panes / Freeze
            string topLeftCell = RangeImpl.GetCellName(worksheet.LeftVisibleColumn, worksheet.TopVisibleRow);
            // GetCellName takes a 1-based column, then a row, so a view scrolled to row 5, column
            // 3 gives "C5". "A1" is the unscrolled view and is not written.
            if (topLeftCell != "A1") writer.WriteString("topLeftCell", topLeftCell);

            // FirstVisibleColumn and FirstVisibleRow are 0-based and are shifted by 1 for
            // GetCellName, so row 3, column 0 becomes "A4". The pane cell, and the frozen counts
            // with it, are written only when it differs from topLeftCell. Frozen counts also need
            // freeze panes and a nonzero split.
            string paneTopLeftCell = RangeImpl.GetCellName(worksheet.FirstVisibleColumn + 1, worksheet.FirstVisibleRow + 1);
            if (paneTopLeftCell != topLeftCell)
            {
                writer.WriteString("paneTopLeftCell", paneTopLeftCell);
                if (worksheet.IsFreezePanes)
                {
                    if (worksheet.HorizontalSplit != 0) writer.WriteNumber("frozenRows", worksheet.HorizontalSplit);
                    if (worksheet.VerticalSplit != 0) writer.WriteNumber("frozenColumns", worksheet.VerticalSplit);
                }
            }
            // rowCount and colCount are written only above 100, so smaller sheets write neither
            // key.
            if (lastRow > 100) writer.WriteNumber("rowCount", lastRow);
            if (lastCol > 100) writer.WriteNumber("colCount", lastCol);

            // 3. State
            if (worksheet.Visibility != WorksheetVisibility.Visible)
            {
                // Hidden and VeryHidden are written by name; visible sheets write no state key.
                if (worksheet.Visibility == WorksheetVisibility.Hidden) writer.WriteString("state", "Hidden");
                else if (worksheet.Visibility == WorksheetVisibility.VeryHidden) writer.WriteString("state", "VeryHidden");
            }

            // 4. Columns
            ProcessColumnsCore(writer, worksheetImpl, lastCol, openRequest);

            // 5. Rows + Cells
            ProcessRowsCore(writer, worksheetImpl, lastRow, lastCol, openRequest, workbookUtil, workbookImpl);

            // 8. Conditional Formats
            if (isConditionalFormatEnabled) ProcessConditionalFormatsCore(writer, worksheetImpl);

            // 9. Selected Range
            if (worksheetImpl != null)
            {
                // Only the first address of the first selection record is used. Its fields are
                // 0-based, so adding 1 to each gives a 1-based reference. First column 1, first
                // row 2, last column 3 and last row 5 become "B3:D6".
                List<SelectionRecord> selections = worksheetImpl.Selections;
                if (selections.Count > 0)
                {
                    var addr = selections[0].Addr[0];
                    string selectRange = RangeImpl.GetCellName(addr.m_FirstCol + 1, addr.m_usFirstRow + 1) + ":" +
                                         RangeImpl.GetCellName(addr.m_LastCol + 1, addr.m_usLastRow + 1);
                    writer.WriteString("selectedRange", selectRange);
                }
            }

            // 10. Protection settings
            if (worksheet.IsPasswordProtected)
            {
                // Protection keys are written only for password-protected sheets.
                writer.WriteBoolean("isProtected", true);
                writer.WritePropertyName("protectSettings");
                writer.WriteStartObject();
                // The protection value is turned into its enum text and searched by case-sensitive
                // substring. "LockedCells" also matches inside "UnLockedCells", so either
                // selection option sets selectCells.
                string protection = worksheet.Protection.ToString();
                if (protection.Contains("LockedCells") || protection.Contains("UnLockedCells")) writer.WriteBoolean("selectCells", true);
                if (protection.Contains("FormattingCells")) writer.WriteBoolean("formatCells", true);
                if (protection.Contains("FormattingColumns")) writer.WriteBoolean("formatColumns", true);
                if (protection.Contains("FormattingRows")) writer.WriteBoolean("formatRows", true);
                if (protection.Contains("InsertingHyperlinks")) writer.WriteBoolean("insertLink", true);
                writer.WriteEndObject();

                // Hash and salt are written as Base64 only when both are present, and a spin count
                // of 500 is left out.
                WorksheetBaseImpl worksheetBaseImpl = worksheet as WorksheetBaseImpl;
                if (worksheetBaseImpl != null)
                {
                    if (worksheetBaseImpl.HashValue != null && worksheetBaseImpl.SaltValue != null)
                    {
                        writer.WriteString("hashValue", Convert.ToBase64String(worksheetBaseImpl.HashValue));
                        writer.WriteString("saltValue", Convert.ToBase64String(worksheetBaseImpl.SaltValue));
                        if (worksheetBaseImpl.SpinCount != 500)
                        {
                            writer.WriteNumber("spinCount", (int)worksheetBaseImpl.SpinCount);
                        }
                    }
                }
            }

            // The standard row height is converted from points to pixels. It is written only when
            // it is more than 0.01 pixels away from 26.67.
            double sheetStdHgt = ((IApplication)worksheet.Application).ConvertUnits(worksheet.StandardHeight, MeasureUnits.Point, MeasureUnits.Pixel);
            if (Math.Abs(sheetStdHgt - 26.67) > 0.01) writer.WriteNumber("standardHeight", sheetStdHgt);

            // 11. Validations
            if (isValidationEnabled) ProcessValidationsCore(writer, worksheetImpl);

            // 12. Chart
            if (isChartEnabled) ProcessChartCore(writer, worksheetImpl);

            // 13. Image
            if (isImageEnabled)
            {
                ProcessImageCore(writer, worksheetImpl);
            }

            // 14. Merged Cells
            if (isMergedCellEnabled) ProcessMergedCellsCore(writer, worksheetImpl);

            // 15. Note
            ProcessNotesCore(writer, worksheetImpl);

            // 16. Form Controls
            ProcessFormControlsCore(writer, worksheetImpl, sheetIdx);

            // 17. Hyperlink
            ProcessHyperlinkCore(writer, worksheetImpl);

            // 18. Comments
            ProcessCommentsCore(writer, worksheetImpl);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Serializes column information for a worksheet into a JSON array and writes it to the specified <see cref="Utf8JsonWriter"/>.
        /// Only columns that are hidden, customized (width != 64), or have a custom default style are included.
        /// </summary>
        private void ProcessColumnsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl, int lastColumn, OpenRequest openRequest)
        {
            // A missing worksheet implementation or an empty used range means no columns key at
            // all.
            if (worksheetImpl == null || lastColumn == 0) return;

            var columnInformation = worksheetImpl.ColumnInformation;
            // ColumnInformation is read with 1-based column numbers. Both loops that look past the
            // used range stop below this last index.
            int maxColumnCount = columnInformation.Length - 1;

            // Check whether any column within the used range needs to be written.
            bool hasColumns = false;
            // A column needs an entry when its default style is unlocked, when it is hidden, or
            // when its pixel width is not 64. These are the same three tests ProcessColumnCore
            // applies. The scan stops at the first hit; its only result is whether a columns array
            // should be opened at all.
            for (int colIdx = 1; colIdx <= lastColumn; colIdx++)
            {
                bool currentColumnHasData = false;
                if (!worksheetImpl.GetDefaultColumnStyle(colIdx).Locked) currentColumnHasData = true;
                if (columnInformation[colIdx] != null)
                {
                    if (columnInformation[colIdx].IsHidden) currentColumnHasData = true;
                    else
                    {
                        int colWidth = worksheetImpl.GetColumnWidthInPixels(colIdx);
                        if (colWidth != 64) currentColumnHasData = true;
                    }
                }
                if (currentColumnHasData) { hasColumns = true; break; }
            }

            // Scans the remaining columns beyond lastColumn to locate any custom column definitions
            if (!hasColumns && lastColumn < maxColumnCount)
            {
                // Looks at the columns after the used range, and only when none inside it
                // qualified.
                for (int colIdx = lastColumn + 1; colIdx < maxColumnCount; colIdx++)
                {
                    bool currentColumnHasData = false;
                    if (!worksheetImpl.GetDefaultColumnStyle(colIdx).Locked) currentColumnHasData = true;
                    if (columnInformation[colIdx] != null)
                    {
                        if (columnInformation[colIdx].IsHidden) currentColumnHasData = true;
                        else
                        {
                            int colWidth = worksheetImpl.GetColumnWidthInPixels(colIdx);
                            if (colWidth != 64) currentColumnHasData = true;
                        }
                    }
                    if (currentColumnHasData) { hasColumns = true; break; }
                }
            }

            if (!hasColumns) return;

            // Trace: columns 1 and 2 are default and column 3 has width 100. Column 1 returns
            // false, so addIdx becomes true; column 2 is also false; column 3 is written with
            // index 2. A hidden column 4 then follows directly, so addIdx is false and it carries
            // no index.
            bool addIdx = false;
            writer.WritePropertyName("columns");
            writer.WriteStartArray();

            // A column written after a skipped column carries an explicit index.
            for (int colIdx = 1; colIdx <= lastColumn; colIdx++)
            {
                bool isColumnWritten = ProcessColumnCore(writer, worksheetImpl, colIdx, addIdx);
                addIdx = !isColumnWritten;
            }

            // Columns past the used range are written only when the used range is not limited to
            // values. addIdx carries over from the last used column, so the first custom column
            // after a gap gets its index.
            if (lastColumn < maxColumnCount && (openRequest == null || !openRequest.UsedRangeIncludesValuesOnly))
            {
                for (int colIdx = lastColumn + 1; colIdx < maxColumnCount; colIdx++)
                {
                    bool isColumnWritten = ProcessColumnCore(writer, worksheetImpl, colIdx, addIdx);
                    addIdx = !isColumnWritten;
                }
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Writes one column object and returns true when the column has an unlocked default style,
        /// is hidden, or has a width other than 64 pixels. Otherwise it writes nothing and returns
        /// false; a column with no record can qualify only through its unlocked style.
        /// </summary>
        private bool ProcessColumnCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl, int colIdx, bool addIdx)
        {
            var columnInformation = worksheetImpl.ColumnInformation;
            bool colStarted = false;

            if (!worksheetImpl.GetDefaultColumnStyle(colIdx).Locked)
            {
                colStarted = true;
            }

            if (columnInformation[colIdx] != null)
            {
                if (columnInformation[colIdx].IsHidden)
                {
                    colStarted = true;
                }
                else
                {
                    int width = worksheetImpl.GetColumnWidthInPixels(colIdx);
                    if (width != 64) colStarted = true;
                }
            }

            if (!colStarted) return false;

            writer.WriteStartObject();
            // isLocked false is the only lock value written; locked columns leave the key out.
            if (!worksheetImpl.GetDefaultColumnStyle(colIdx).Locked) writer.WriteBoolean("isLocked", false);
            if (columnInformation[colIdx] != null)
            {
                // A hidden column's width comes from GetHiddenColumnWidthInPixels, because its
                // current width is not used; a visible column uses GetColumnWidthInPixels.
                int colWidth = columnInformation[colIdx].IsHidden ? worksheetImpl.GetHiddenColumnWidthInPixels(colIdx) : worksheetImpl.GetColumnWidthInPixels(colIdx);
                if (columnInformation[colIdx].IsHidden)
                {
                    writer.WriteBoolean("hidden", true);
                }
                // Width is written only when it is not 64, and widths of 15 or less are raised to
                // 15. A 6-pixel column writes 15, and a hidden column of 64 pixels writes hidden
                // with no width.
                if (colWidth != 64) writer.WriteNumber("width", colWidth <= 15 ? 15 : colWidth);
            }
            // index is the 0-based column, so column 5 writes 4.
            if (addIdx) writer.WriteNumber("index", colIdx - 1);
            writer.WriteEndObject();

            return true;
        }

        /// <summary>
        /// Serializes row information for a worksheet into a JSON array and writes it to the specified <see cref="Utf8JsonWriter"/>.
        /// Hidden rows and rows with custom heights are marked, and the cells of every row are written.
        /// </summary>
        private void ProcessRowsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl, int lastRow, int lastColumn, OpenRequest openRequest, WorkbookUtil workbookUtil, WorkbookImpl workbookImpl)
        {
            // A missing worksheet implementation or no used rows means no rows key at all.
            if (worksheetImpl == null || lastRow == 0) return;

            writer.WritePropertyName("rows");
            writer.WriteStartArray();

            IApplication app = worksheetImpl.Application;
            // A single range object is moved to each cell with ResetRowColumn instead of creating
            // a range per cell. Everything ProcessCellCore reads from it must be read before the
            // next reset.
            IMigrantRange xlRange = worksheetImpl.MigrantRange;
            // The standard height in pixels is the reference each row height is compared with.
            double stdHgt = app.ConvertUnits(worksheetImpl.StandardHeight, MeasureUnits.Point, MeasureUnits.Pixel);

            // Read parse-option flags once per sheet, not once per cell.
            bool includeStyles = true;
            bool includeFormat = true;
            bool includeFormula = true;

            if (openRequest?.ParseOptions != null)
            {
                includeStyles = !openRequest.ParseOptions.IgnoreStyle;
                includeFormat = !openRequest.ParseOptions.IgnoreFormat;
                includeFormula = !openRequest.ParseOptions.IgnoreFormula;
            }

            // Every row from 1 to lastRow gets an object, even an empty one, so a row's position
            // in the array equals its 0-based row index.
            for (int rowIdx = 1; rowIdx <= lastRow; rowIdx++) // rowIdx=1 as excel ranges start from 1
            {
                writer.WriteStartObject();
                double rowHgt = worksheetImpl.GetRowHeight(rowIdx);
                // A height of 0 marks a hidden row. Its pixel height is then read with
                // GetHiddenRowHeightInPixels instead of being converted from points.
                bool isHiddenRow = rowHgt == 0;
                double rowHgtInPixels;

                if (isHiddenRow)
                {
                    writer.WriteBoolean("hidden", true);
                    rowHgtInPixels = worksheetImpl.GetHiddenRowHeightInPixels(rowIdx);
                }
                else
                {
                    rowHgtInPixels = app.ConvertUnits(rowHgt, MeasureUnits.Point, MeasureUnits.Pixel);
                }

                // This is an exact comparison of doubles. A row gets a height whenever its pixel
                // value differs at all from the standard height, hidden rows included.
                if (rowHgtInPixels != stdHgt)
                    writer.WriteNumber("height", rowHgtInPixels);

                // The row storage may be null. Only a stored row with IsBadFontHeight adds
                // customHeight.
                RowStorage rowStorage = WorksheetHelper.GetOrCreateRow(worksheetImpl, rowIdx, false);
                if (rowStorage != null && rowStorage.IsBadFontHeight)
                {
                    writer.WriteBoolean("customHeight", true);
                }

                writer.WritePropertyName("cells");
                writer.WriteStartArray();

                // Every column from 1 to lastColumn writes a cell object, even an empty {}, so a
                // cell's position in the cells array equals its 0-based column.
                for (int colIdx = 1; colIdx <= lastColumn; colIdx++)
                {
                    xlRange.ResetRowColumn(rowIdx, colIdx);
                    ProcessCellCore(writer, xlRange, includeStyles, includeFormat, includeFormula, workbookUtil, worksheetImpl.IsPasswordProtected, worksheetImpl, openRequest, workbookImpl);
                }
                writer.WriteEndArray();

                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Serializes cell information into the provided JSON writer based on the specified parameters.
        /// </summary>
        private void ProcessCellCore(Utf8JsonWriter writer, IMigrantRange xlRange, bool includeStyles, bool includeFormat, bool includeFormula, WorkbookUtil workbookUtil, bool sheetIsProtected, WorksheetImpl worksheetImpl, OpenRequest openRequest, WorkbookImpl workbookImpl)
        {
            // Always writes an object, possibly empty, so the caller's column positions stay
            // aligned.
            writer.WriteStartObject();

            IExtendedFormat cellStyle = xlRange.CellStyle;
            string cellFormula = xlRange.Formula;
            string cellVal = xlRange.Value;
            // The non-short-circuit & evaluates both sides. isLocked false is written only for an
            // unlocked cell on a protected sheet.
            if (!cellStyle.Locked & sheetIsProtected)
            {
                writer.WriteBoolean("isLocked", false);
            }

            double number = xlRange.Number;
            string format = xlRange.NumberFormat;

            // Whether the number format of the cell is a date/time format
            bool isDateTimeFormat = false;
            // Any exception while reading the number format settings counts as a non-date format.
            try
            {
                isDateTimeFormat = xlRange.CellStyle.NumberFormatSettings != null &&
                    xlRange.CellStyle.NumberFormatSettings.FormatType == ExcelFormatType.DateTime;
            }
            catch { isDateTimeFormat = false; }

            // A custom format is written only when it is not empty or General.
            if (includeFormat && !string.IsNullOrEmpty(format) && !format.Equals("General", StringComparison.OrdinalIgnoreCase))
            {
                // Reached only when formats are included and the format is neither empty nor
                // General. The General test ignores case, so "GENERAL" is skipped too.
                string formatToWrite = format;
                if (isDateTimeFormat)
                {
                    var nfSettings = cellStyle.NumberFormatSettings;
                    // Date formats lose their backslash escapes, so yyyy\-mm\-dd becomes
                    // yyyy-mm-dd.
                    string formatCode = nfSettings.FormatString.Replace("\\", "");

                    // This single format is replaced by a 24-hour or a 12-hour pattern, depending
                    // on whether the current culture's LongTimePattern is exactly "HH:mm:ss".
                    if (formatCode == "[$-F400]h:mm:ss AM/PM")
                    {
                        // same as the casting to datetime value
                        formatToWrite = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern == "HH:mm:ss" ? "HH:mm:ss" : "h:mm:ss AM/PM";
                    }
                    else
                    {
                        // Other date formats drop the [$-F400], [$-F800] and [$-409] prefixes, so
                        // "[$-409]m/d/yyyy" becomes "m/d/yyyy".
                        formatToWrite = formatCode.Replace("[$-F400]", "").Replace("[$-F800]", "").Replace("[$-409]", "");
                    }
                }
                else
                {
                    // Dollar symbol and currency and accounting custom and some built in formats are maintained as
                    // $#,##0.00 locale dependent, so no need to maintain invariant culture
                    if (!format.Contains("\"$\"") && format.Contains("[$-409]"))
                    {
                        // "[$-409]#,##0.00" becomes "#,##0.00", while a format with "$" in quotes
                        // keeps its prefix. Unlike the date branch, backslashes are left in place
                        // here.
                        formatToWrite = format.Replace("[$-409]", "");
                    }
                }
                writer.WriteString("format", formatToWrite);
            }

            // A non-null Formula sends the cell down the formula branch; plain values use the
            // number/text branch further down. With formulas switched off, the displayed result is
            // written as a plain value instead, and an empty display text writes nothing.
            if (cellFormula != null)
            {
                // Formula handling — controlled by parse options.
                if (includeFormula)
                {
                    // Only emit formula for UNIQUE/SORT dynamic array anchors
                    if (xlRange.HasFormulaArray && (cellFormula.StartsWith("=UNIQUE(", StringComparison.OrdinalIgnoreCase) || cellFormula.StartsWith("=SORT(", StringComparison.OrdinalIgnoreCase)))
                    {
                        // The array record stores a 0-based first row and column, while the range
                        // is 1-based, hence the +1. For an array anchored at B2 (FirstRow 1,
                        // FirstColumn 1), only row 2, column 2 writes the formula. The spilled
                        // cells write neither formula nor value.
                        ArrayRecord arrayRecord = worksheetImpl.CellRecords.GetArrayRecord(xlRange.Row, xlRange.Column);
                        if (arrayRecord != null && arrayRecord.FirstRow + 1 == xlRange.Row && arrayRecord.FirstColumn + 1 == xlRange.Column)
                        {
                            writer.WriteString("formula", cellFormula);
                            // The cached display text is written with the formula only when manual
                            // calculation is requested and the text is not empty.
                            if (openRequest?.IsManualCalculationEnabled == true && !string.IsNullOrEmpty(xlRange.DisplayText))
                            {
                                writer.WriteString("value", xlRange.DisplayText);
                            }
                        }
                    }
                    else
                    {
                        // When Value is empty, the Formula text is used as the formula to write.
                        if (string.IsNullOrEmpty(cellVal))
                        {
                            cellVal = cellFormula;
                        }

                        // Formula text that starts with "=[" is not written at all, neither as
                        // formula nor as value.
                        if (cellVal.IndexOf("=[") != 0)
                        {
                            writer.WriteString("formula", cellVal);
                            if (openRequest?.IsManualCalculationEnabled == true && !string.IsNullOrEmpty(xlRange.DisplayText))
                            {
                                writer.WriteString("value", xlRange.DisplayText);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(xlRange.DisplayText))
                {
                    // includeFormula=false: emit displayed value instead
                    writer.WriteString("value", xlRange.DisplayText);
                }
            }
            else
            {
                // Number is NaN for cells that are not numeric; those cells have their text
                // written as it is.
                number = xlRange.Number;
                if (double.IsNaN(number))
                {
                    if (!string.IsNullOrEmpty(cellVal))
                    {
                        writer.WriteString("value", cellVal);
                        // Text with a line break in a cell without wrap gets an explicit wrap
                        // false. The wrap true written at the end of this method requires
                        // WrapText, so the two never appear together.
                        if (!cellStyle.WrapText && cellVal.Contains("\n"))
                        {
                            writer.WriteBoolean("wrap", false);
                        }
                    }
                }
                else
                {
                    // Numbers use the invariant culture whatever the thread culture, so 1234.5 is
                    // written "1234.5", never "1234,5".
                    cellVal = Convert.ToString(number, CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(cellVal))
                    {
                        writer.WriteString("value", cellVal);
                    }
                }
            }

            if (includeStyles)
            {
                // Cell style
                IFont fontStyle = cellStyle.Font;
                // Style keys come before richText and wrap in the cell object.
                ProcessCellStyleCore(writer, cellStyle, fontStyle, workbookUtil);

                // RichText
                if (xlRange.HasRichText)
                {
                    // GetDrawString splits the cell text into runs and returns a parallel list of
                    // fonts, one per run, with the cell font as the base.
                    RangeRichTextString xlRichText = xlRange.RichText as RangeRichTextString;
                    List<IFont> fonts;
                    List<string> texts = workbookImpl.GetDrawString(xlRange.Text, xlRichText, out fonts, fontStyle);
                    // The first pass decides whether any run differs from the defaults: black,
                    // Calibri, 11 pt, and no bold, italic, single underline, strikethrough,
                    // superscript or subscript. If none does, no richText key is written and the
                    // cell style alone describes the text.
                    bool isStyleApplied = false;
                    for (int i = 0, textLength = texts.Count; i < textLength; i++)
                    {
                        IFont richTextFont = fonts[i];
                        Color color = richTextFont.RGBColor;
                        bool isColorChanged = color.R != 0 || color.G != 0 || color.B != 0;
                        if (richTextFont.Superscript || richTextFont.Subscript || richTextFont.Bold || richTextFont.Italic ||
                            isColorChanged || richTextFont.FontName != "Calibri" || richTextFont.Size != 11 ||
                            richTextFont.Underline == ExcelUnderline.Single || richTextFont.Strikethrough)
                        {
                            isStyleApplied = true;
                        }
                    }
                    if (isStyleApplied)
                    {
                        // Rich text is written only when at least one run has a style applied.
                        writer.WritePropertyName("richText");
                        writer.WriteStartArray();
                        // The second pass writes every run in order. Runs at the defaults get only
                        // text; the others get a style object with just the keys that differ.
                        for (int rtIdx = 0, rtCount = texts.Count; rtIdx < rtCount; rtIdx++)
                        {
                            writer.WriteStartObject();
                            writer.WriteString("text", texts[rtIdx]);
                            IFont rtFont = fonts[rtIdx];
                            Color rtColor = rtFont.RGBColor;
                            bool rtColorChanged = rtColor.R != 0 || rtColor.G != 0 || rtColor.B != 0;
                            if (rtFont.Superscript || rtFont.Subscript || rtFont.Bold || rtFont.Italic ||
                                rtColorChanged || rtFont.FontName != "Calibri" || rtFont.Size != 11 ||
                                rtFont.Underline == ExcelUnderline.Single || rtFont.Strikethrough)
                            {
                                writer.WritePropertyName("style");
                                writer.WriteStartObject();
                                if (rtFont.Superscript)
                                {
                                    // Enum names are lowercased, giving "super" or "sub".
                                    // Superscript takes precedence if both are set.
                                    writer.WriteString("verticalAlign", SpreadsheetVerticalAlign.Super.ToString().ToLower());
                                }
                                else if (rtFont.Subscript)
                                {
                                    writer.WriteString("verticalAlign", SpreadsheetVerticalAlign.Sub.ToString().ToLower());
                                }
                                if (rtFont.Bold)
                                {
                                    writer.WriteString("fontWeight", SpreadsheetFontStyle.Bold.ToString().ToLower());
                                }
                                if (rtFont.Italic)
                                {
                                    writer.WriteString("fontStyle", SpreadsheetFontStyle.Italic.ToString().ToLower());
                                }
                                if (rtColorChanged)
                                {
                                    // Colors are written as #RRGGBB, so a run in (255, 0, 0)
                                    // writes "#FF0000".
                                    writer.WriteString("color", "#" + RgbToHex(rtColor.R, rtColor.G, rtColor.B));
                                }
                                if (rtFont.FontName != "Calibri")
                                {
                                    writer.WriteString("fontFamily", rtFont.FontName);
                                }
                                if (rtFont.Size != 11)
                                {
                                    // Sizes use the invariant culture with a pt suffix, so 10.5
                                    // becomes "10.5pt".
                                    writer.WriteString("fontSize", rtFont.Size.ToString(CultureInfo.InvariantCulture) + "pt");
                                }

                                List<string> rtTextDecorations = new List<string>();
                                if (rtFont.Underline == ExcelUnderline.Single)
                                {
                                    rtTextDecorations.Add("underline");
                                }
                                if (rtFont.Strikethrough)
                                {
                                    rtTextDecorations.Add("line-through");
                                }
                                if (rtTextDecorations.Count > 0)
                                {
                                    // Both decorations join with a space into "underline
                                    // line-through". Only single underline counts.
                                    writer.WriteString("textDecoration", string.Join(" ", rtTextDecorations));
                                }
                                writer.WriteEndObject();
                            }
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                }
            }

            // Wrap is written after the richText block.
            if (cellStyle.WrapText) writer.WriteBoolean("wrap", true);

            writer.WriteEndObject();
        }

        /// <summary>
        /// This method is designed for Cell styles and based on that applies to JSON object fields and properties.
        /// Provides spreadsheet cell based information for export document.
        /// </summary>
        private void ProcessCellStyleCore(Utf8JsonWriter writer, IExtendedFormat cellStyle, IFont fontStyle, WorkbookUtil workbookUtil)
        {
            // Fills a scratch CellStyleModel and tracks whether anything differs from the
            // defaults: white fill, black Calibri 11 pt, bottom and general alignment, and no
            // indent, decoration or border. A style object is written only then.
            bool styleApplied = false;
            CellStyleModel style = new CellStyleModel();
            Color bgColor = cellStyle.Color;
            Color fColor = fontStyle.RGBColor;
            // A white background counts as none; (255, 255, 0) writes "#FFFF00".
            if (bgColor.R != 255 || bgColor.G != 255 || bgColor.B != 255)
            {
                style.BackgroundColor = "#" + RgbToHex(bgColor.R, bgColor.G, bgColor.B);
                styleApplied = true;
            }
            if (fColor.R != 0 || fColor.G != 0 || fColor.B != 0)
            {
                style.Color = "#" + RgbToHex(fColor.R, fColor.G, fColor.B);
                styleApplied = true;
            }
            if (fontStyle.FontName != "Calibri")
            {
                style.FontFamily = fontStyle.FontName;
                styleApplied = true;
            }
            if (fontStyle.Size != 11)
            {
                style.FontSize = fontStyle.Size.ToString(CultureInfo.InvariantCulture) + "pt";
                styleApplied = true;
            }
            if (fontStyle.Bold)
            {
                style.FontWeight = SpreadsheetFontStyle.Bold;
                styleApplied = true;
            }
            if (fontStyle.Italic)
            {
                style.FontStyle = SpreadsheetFontStyle.Italic;
                styleApplied = true;
            }
            // Bottom is the default vertical alignment, so it is not written
            if (cellStyle.VerticalAlignment != ExcelVAlign.VAlignBottom)
            {
                // Center maps to middle and top maps to top. Any other vertical value adds
                // nothing.
                if (cellStyle.VerticalAlignment == ExcelVAlign.VAlignCenter)
                {
                    style.VerticalAlign = SpreadsheetVerticalAlign.Middle;
                    styleApplied = true;
                }
                else if (cellStyle.VerticalAlignment == ExcelVAlign.VAlignTop)
                {
                    style.VerticalAlign = SpreadsheetVerticalAlign.Top;
                    styleApplied = true;
                }
            }
            // Left, center and right map one to one. General and the other horizontal values add
            // nothing.
            if (cellStyle.HorizontalAlignment != ExcelHAlign.HAlignGeneral)
            {
                if (cellStyle.HorizontalAlignment == ExcelHAlign.HAlignLeft)
                {
                    style.TextAlign = SpreadsheetTextAlign.Left;
                    styleApplied = true;
                }
                else if (cellStyle.HorizontalAlignment == ExcelHAlign.HAlignCenter)
                {
                    style.TextAlign = SpreadsheetTextAlign.Center;
                    styleApplied = true;
                }
                else if (cellStyle.HorizontalAlignment == ExcelHAlign.HAlignRight)
                {
                    style.TextAlign = SpreadsheetTextAlign.Right;
                    styleApplied = true;
                }
            }
            // The indent is converted to pixels: GetIndentPixelWidth for the cell font, times 3
            // per level, rounded. If that width is 7, level 2 gives 2 × 21 = 42, written as
            // "42px". Right-aligned cells skip textIndent but still count as styled.
            if (cellStyle.IndentLevel != 0)
            {
                if (style.TextAlign != SpreadsheetTextAlign.Right)
                {
                    // There is no direct API to find Text indentation
                    float pixelWidth = workbookUtil.GetIndentPixelWidth(fontStyle) * 3;
                    style.TextIndent = ((int)Math.Round(cellStyle.IndentLevel * pixelWidth)).ToString() + "px";
                }
                styleApplied = true;
            }
            if (fontStyle.Strikethrough)
            {
                // Strikethrough with single underline combines into "underline line-through".
                // Other underline kinds are ignored.
                style.TextDecoration = fontStyle.Underline == ExcelUnderline.Single ? "underline line-through" : "line-through";
                styleApplied = true;
            }
            else if (fontStyle.Underline == ExcelUnderline.Single)
            {
                style.TextDecoration = "underline";
                styleApplied = true;
            }
            // Only edges whose line style is not None are written, each through GetBorder, for
            // example "2px solid #000000" for a medium black edge.
            if (cellStyle.HasBorder)
            {
                IBorders borders = cellStyle.Borders;
                IBorder border = borders[ExcelBordersIndex.EdgeLeft];
                if (border.LineStyle != ExcelLineStyle.None)
                {
                    style.BorderLeft = GetBorder(border);
                    styleApplied = true;
                }

                border = borders[ExcelBordersIndex.EdgeRight];
                if (border.LineStyle != ExcelLineStyle.None)
                {
                    style.BorderRight = GetBorder(border);
                    styleApplied = true;
                }

                border = borders[ExcelBordersIndex.EdgeTop];
                if (border.LineStyle != ExcelLineStyle.None)
                {
                    style.BorderTop = GetBorder(border);
                    styleApplied = true;
                }

                border = borders[ExcelBordersIndex.EdgeBottom];
                if (border.LineStyle != ExcelLineStyle.None)
                {
                    style.BorderBottom = GetBorder(border);
                    styleApplied = true;
                }
            }

            if (styleApplied)
            {
                // Keys are written in a fixed order, and enum values are lowercased with the
                // invariant culture, so Bold writes "bold" and Middle writes "middle".
                writer.WritePropertyName("style");
                writer.WriteStartObject();

                if (!String.IsNullOrEmpty(style.BackgroundColor)) writer.WriteString("backgroundColor", style.BackgroundColor);
                if (!String.IsNullOrEmpty(style.Color)) writer.WriteString("color", style.Color);
                if (!String.IsNullOrEmpty(style.FontFamily)) writer.WriteString("fontFamily", style.FontFamily);
                if (!String.IsNullOrEmpty(style.FontSize)) writer.WriteString("fontSize", style.FontSize);
                if (style.FontWeight != SpreadsheetFontStyle.Normal) writer.WriteString("fontWeight", style.FontWeight.ToString().ToLowerInvariant());
                if (style.FontStyle != SpreadsheetFontStyle.Normal) writer.WriteString("fontStyle", style.FontStyle.ToString().ToLowerInvariant());
                if (style.TextAlign != SpreadsheetTextAlign.Normal) writer.WriteString("textAlign", style.TextAlign.ToString().ToLowerInvariant());
                if (style.VerticalAlign != SpreadsheetVerticalAlign.Normal) writer.WriteString("verticalAlign", style.VerticalAlign.ToString().ToLowerInvariant());
                if (!String.IsNullOrEmpty(style.TextIndent)) writer.WriteString("textIndent", style.TextIndent);
                if (!String.IsNullOrEmpty(style.TextDecoration)) writer.WriteString("textDecoration", style.TextDecoration);
                if (!String.IsNullOrEmpty(style.BorderLeft)) writer.WriteString("borderLeft", style.BorderLeft);
                if (!String.IsNullOrEmpty(style.BorderRight)) writer.WriteString("borderRight", style.BorderRight);
                if (!String.IsNullOrEmpty(style.BorderTop)) writer.WriteString("borderTop", style.BorderTop);
                if (!String.IsNullOrEmpty(style.BorderBottom)) writer.WriteString("borderBottom", style.BorderBottom);

                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Serializes data validation rules from the given worksheet implementation into a JSON array and writes it to the specified
        /// <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessValidationsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            // A missing worksheet implementation or an empty validation table writes no
            // validations key.
            if (worksheetImpl == null) return;

            DataValidationTable table = worksheetImpl.DVTable;
            if (table == null || table.Count == 0) return;

            writer.WritePropertyName("validations");
            writer.WriteStartArray();

            // The table holds collections of rules, and each rule becomes one object.
            foreach (DataValidationCollection collection in table)
            {
                foreach (DataValidationImpl item in collection)
                {
                    writer.WriteStartObject();

                    // The User allow type is the list rule.
                    if (item.AllowType == ExcelDataType.User)
                    {
                        writer.WriteString("type", "List");
                        string firstFormula = item.FirstFormula;
                        if (!string.IsNullOrEmpty(firstFormula))
                        {
                            // A first formula starting with a quote is a literal list, and its
                            // values are joined with the current culture's list separator, so
                            // a,b,c stays a,b,c under a comma culture. Any other formula is a
                            // reference or expression and gets a leading "=", so $A$1:$A$5 becomes
                            // "=$A$1:$A$5".
                            if (firstFormula.StartsWith("\""))
                            {
                                writer.WriteString("value1", string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, item.ListOfValues));
                            }
                            else
                            {
                                writer.WriteString("value1", "=" + firstFormula);
                            }
                        }

                        // inCellDropDown is the inverse of the suppress flag and is written for
                        // every list rule.
                        writer.WriteBoolean("inCellDropDown", !item.IsSuppressDropDownArrow);
                    }
                    else
                    {
                        // Allow types not listed here write no type key.
                        switch (item.AllowType)
                        {
                            case ExcelDataType.Decimal:
                                writer.WriteString("type", "Decimal");
                                break;
                            case ExcelDataType.Date:
                                writer.WriteString("type", "Date");
                                break;
                            case ExcelDataType.Time:
                                writer.WriteString("type", "Time");
                                break;
                            case ExcelDataType.TextLength:
                                writer.WriteString("type", "TextLength");
                                break;
                            case ExcelDataType.Formula:
                                writer.WriteString("type", "Custom");
                                break;
                        }

                        // A first token that is a numeric constant is written as its token text
                        // with the decimal separator made invariant, so "1,5" under a
                        // comma-decimal culture becomes "1.5". Otherwise the formula text is
                        // written with a leading "=".
                        Ptg[] valueTokens = item.FirstFormulaTokens;
                        if (valueTokens != null && valueTokens.Length != 0 && valueTokens[0].TokenCode == FormulaToken.tNumFloat)
                        {
                            writer.WriteString("value1", ParseDecimalSeparator(valueTokens[0].ToString()));
                        }
                        else
                        {
                            string firstFormula = item.FirstFormula;
                            if (!string.IsNullOrEmpty(firstFormula))
                            {
                                writer.WriteString("value1", "=" + firstFormula);
                            }
                        }

                        // Between and NotBetween also read a second value. Between writes no
                        // operator key, and NotBetween writes "NotBetween".
                        ExcelDataValidationComparisonOperator compareOperator = item.CompareOperator;
                        switch (compareOperator)
                        {
                            case ExcelDataValidationComparisonOperator.Between:
                            case ExcelDataValidationComparisonOperator.NotBetween:
                                Ptg[] secondaryTokens = item.SecondFormulaTokens;
                                // Custom formula rules never get value2.
                                if (item.AllowType != ExcelDataType.Formula)
                                {
                                    if (secondaryTokens != null && secondaryTokens.Length != 0 && secondaryTokens[0].TokenCode == FormulaToken.tNumFloat)
                                    {
                                        writer.WriteString("value2", ParseDecimalSeparator(secondaryTokens[0].ToString()));
                                    }
                                    else
                                    {
                                        string secondaryFormula = item.SecondFormula;
                                        if (!string.IsNullOrEmpty(secondaryFormula))
                                        {
                                            writer.WriteString("value2", "=" + secondaryFormula);
                                        }
                                    }
                                }

                                if (compareOperator == ExcelDataValidationComparisonOperator.NotBetween)
                                {
                                    writer.WriteString("operator", "NotBetween");
                                }
                                break;
                            default:
                                // The remaining operators map to the Spreadsheet names, and an
                                // unmapped operator writes no operator key.
                                switch (compareOperator)
                                {
                                    case ExcelDataValidationComparisonOperator.Equal:
                                        writer.WriteString("operator", "EqualTo");
                                        break;
                                    case ExcelDataValidationComparisonOperator.NotEqual:
                                        writer.WriteString("operator", "NotEqualTo");
                                        break;
                                    case ExcelDataValidationComparisonOperator.Greater:
                                        writer.WriteString("operator", "GreaterThan");
                                        break;
                                    case ExcelDataValidationComparisonOperator.Less:
                                        writer.WriteString("operator", "LessThan");
                                        break;
                                    case ExcelDataValidationComparisonOperator.GreaterOrEqual:
                                        writer.WriteString("operator", "GreaterThanOrEqualTo");
                                        break;
                                    case ExcelDataValidationComparisonOperator.LessOrEqual:
                                        writer.WriteString("operator", "LessThanOrEqualTo");
                                        break;
                                }
                                break;
                        }
                    }

                    // ignoreBlank is written for every rule, whether true or false.
                    writer.WriteBoolean("ignoreBlank", item.IsEmptyCellAllowed);

                    writer.WritePropertyName("range");
                    writer.WriteStartArray();
                    // All ranges of the rule are joined with commas into one string inside a
                    // one-element array, for example ["A1:A10,C1:C10"].
                    writer.WriteStringValue(string.Join(",", item.DVRanges));
                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Evaluates the conditional formatting applied to a worksheet and serializes the formatting details, 
        /// including style, type, and value, into a JSON representation for export.
        /// </summary>
        private void ProcessConditionalFormatsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            if (worksheetImpl == null) return;

            WorksheetConditionalFormats conditions = worksheetImpl.ConditionalFormats;
            int count = conditions.Count;
            // A sheet without conditional formats writes no key.
            if (count <= 0) return;

            writer.WritePropertyName("conditionalFormats");
            writer.WriteStartArray();

            for (int i = 0; i < count; i++)
            {
                ConditionalFormats cFormat = conditions[i];
                // Rules inside each collection are visited from last to first, so they are written
                // in reverse of their stored order.
                for (int j = cFormat.Count - 1; j >= 0; j--)
                {
                    ConditionalFormatImpl libFormat = cFormat[j] as ConditionalFormatImpl;
                    if (libFormat == null || libFormat.FormatType == ExcelCFType.NoCondition)
                        continue;

                    // The range is shared by all rules of the collection: every area joined with
                    // commas, such as "A1:A10,C1:C10".
                    string range = string.Join(",", cFormat.CellsList);

                    // Color scales, data bars and icon sets write only a type and a range; they
                    // get no style or cFColor.
                    if (libFormat.FormatType == ExcelCFType.ColorScale)
                    {
                        writer.WriteStartObject();
                        ProcessColorScaleTypeCore(writer, libFormat);
                        writer.WriteString("range", range);
                        writer.WriteEndObject();
                        continue;
                    }
                    if (libFormat.FormatType == ExcelCFType.DataBar)
                    {
                        writer.WriteStartObject();
                        ProcessDataBarTypeCore(writer, libFormat);
                        writer.WriteString("range", range);
                        writer.WriteEndObject();
                        continue;
                    }
                    if (libFormat.FormatType == ExcelCFType.IconSet)
                    {
                        writer.WriteStartObject();
                        ProcessIconSetTypeCore(writer, libFormat.IconSet.IconSet);
                        writer.WriteString("range", range);
                        writer.WriteEndObject();
                        continue;
                    }

                    string type = null;
                    object value = null;
                    CellStyleModel style = null;
                    string color = null;

                    // Duplicate, unique and average rules are matched by format type before any
                    // operator test.
                    if (libFormat.FormatType == ExcelCFType.DuplicateValues)
                    {
                        type = "Duplicate";
                    }
                    else if (libFormat.FormatType == ExcelCFType.UniqueValues)
                    {
                        type = "Unique";
                    }
                    else if (libFormat.FormatType == ExcelCFType.AverageCondition)
                    {
                        // Average rules other than above or below add no entry.
                        if (libFormat.AboveBelowAverage.AverageType == ExcelCFAverageType.AboveAverage)
                        {
                            type = "AboveAverage";
                        }
                        else if (libFormat.AboveBelowAverage.AverageType == ExcelCFAverageType.BelowAverage)
                        {
                            type = "BelowAverage";
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (libFormat.Operator == ExcelComparisonOperator.ContainsText)
                    {
                        // Contains-text is matched by operator, so any format type not handled
                        // above is caught here when its operator is ContainsText. The search text
                        // becomes the value.
                        type = "ContainsText";
                        value = libFormat.Text;
                    }
                    else if(libFormat.FormatType == ExcelCFType.TopBottom)
                    {
                        ITopBottom topBottom = libFormat.TopBottom;
                        // Rank is written as text. Top with Percent gives Top10Percentage and
                        // without it Top10Items; Bottom follows the same pattern.
                        value = topBottom.Rank.ToString();
                        if (topBottom.Type == ExcelCFTopBottomType.Top)
                        {
                            type = topBottom.Percent ? "Top10Percentage" : "Top10Items";
                        }
                        else
                        {
                            type = topBottom.Percent ? "Bottom10Percentage" : "Bottom10Items";
                        }
                    }
                    else if (libFormat.FormatType == ExcelCFType.Formula)
                    {
                        type = "Formula";
                        if (libFormat.FirstFormula != null)
                        {
                            // The formula gets a leading "=", and a null formula leaves value
                            // unset.
                            value = "=" + libFormat.FirstFormula;
                        }
                    }
                    else if (libFormat.FormatType == ExcelCFType.CellValue)
                    {
                        if (libFormat.Operator == ExcelComparisonOperator.Between)
                        {
                            type = "Between";
                            if (libFormat.FirstFormula != null && libFormat.SecondFormula != null)
                            {
                                // Between joins both formulas with a comma, for example "10,20".
                                // If either formula is null, no value is written.
                                value = libFormat.FirstFormula + "," + libFormat.SecondFormula;
                            }
                        }
                        else
                        {
                            // Less, Equal and Greater are supported, and any other cell-value
                            // operator skips the rule. type is still null at the null test only
                            // when the operator is Greater.
                            if (libFormat.Operator == ExcelComparisonOperator.Less)
                            {
                                type = "LessThan";
                            }
                            else if (libFormat.Operator == ExcelComparisonOperator.Equal)
                            {
                                type = "EqualTo";
                            }
                            else if (libFormat.Operator != ExcelComparisonOperator.Greater)
                            {
                                continue;
                            }

                            if (type == null)
                            {
                                type = "GreaterThan";
                            }

                            if (libFormat.FirstFormula != null)
                            {
                                string firstFormula = libFormat.FirstFormula;
                                // A quoted literal has its outer quotes removed and each pair of
                                // quotes reduced to one, so "say ""hi""" with outer quotes becomes
                                // say "hi". Numbers and references pass through unchanged.
                                if (firstFormula.StartsWith("\"") && firstFormula.EndsWith("\""))
                                {
                                    firstFormula = firstFormula.Substring(1, firstFormula.Length - 2);
                                    if (firstFormula.Contains("\"\""))
                                    {
                                        firstFormula = firstFormula.Replace("\"\"", "\"");
                                    }
                                    value = firstFormula;
                                }
                                else
                                {
                                    value = firstFormula;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Not supported conditional type found, check for other supported type
                        continue;
                    }

                    if (type == null && value == null && !libFormat.IsBackgroundColorPresent && !libFormat.IsFontColorPresent && !libFormat.IsBold && !libFormat.IsItalic && libFormat.Underline != ExcelUnderline.Single)
                    {
                        // Valid cell either have any one of the above style and conditional type (except cell value)
                        continue;
                    }

                    // Conditional style present, found valid cell range
                    writer.WriteStartObject();

                    // Type and value are optional, but range is always written.
                    if (type != null)
                    {
                        writer.WriteString("type", type);
                    }
                    if (value != null)
                    {
                        writer.WriteString("value", value.ToString());
                    }
                    writer.WriteString("range", range);

                    // Three fill-and-text presets, one fill-only preset and one text-only preset
                    // are recognised by exact RGB values. A match writes only cFColor and no
                    // custom style. The yellow text preset accepts a green channel of either 101
                    // or 87.
                    Color backColor = libFormat.BackColorRGB;
                    Color foreColor = libFormat.FontColorRGB;
                    bool specialColorApplied = false;
                    if (libFormat.IsBackgroundColorPresent)
                    {
                        if (libFormat.IsFontColorPresent)
                        {
                            if (backColor.R == 255 && backColor.G == 199 && backColor.B == 206 && foreColor.R == 156 && foreColor.G == 0 && foreColor.B == 6)
                            {
                                // Red fill with dark red text.
                                color = "RedFT";
                                specialColorApplied = true;
                            }
                            else if (backColor.R == 255 && backColor.G == 235 && backColor.B == 156 && foreColor.R == 156 && (foreColor.G == 101 || foreColor.G == 87) && foreColor.B == 0)
                            {
                                // Yellow fill with dark yellow text.
                                color = "YellowFT";
                                specialColorApplied = true;
                            }
                            else if (backColor.R == 198 && backColor.G == 239 && backColor.B == 206 && foreColor.R == 0 && foreColor.G == 97 && foreColor.B == 0)
                            {
                                // Green fill with dark green text.
                                color = "GreenFT";
                                specialColorApplied = true;
                            }
                        }
                        else if (backColor.R == 255 && backColor.G == 199 && backColor.B == 206)
                        {
                            // Red fill.
                            color = "RedF";
                            specialColorApplied = true;
                        }
                    }
                    else if (libFormat.IsFontColorPresent)
                    {
                        if (foreColor.R == 156 && foreColor.G == 0 && foreColor.B == 6)
                        {
                            color = "RedT";
                            specialColorApplied = true;
                        }
                    }

                    if (specialColorApplied)
                    {
                        writer.WriteString("cFColor", color);
                    }
                    else
                    {
                        // When no preset matched, a custom style is built from the rule's fill,
                        // font color, bold, italic and single underline, nested as format.style.
                        // If none of these is set, the rule object has only type, value and range.
                        style = new CellStyleModel();
                        // Custom conditional style.
                        if (libFormat.IsBackgroundColorPresent)
                        {
                            style.BackgroundColor = "#" + RgbToHex(backColor.R, backColor.G, backColor.B);
                        }
                        if (libFormat.IsFontColorPresent)
                        {
                            style.Color = "#" + RgbToHex(foreColor.R, foreColor.G, foreColor.B);
                        }
                        if (libFormat.IsBold)
                        {
                            style.FontWeight = SpreadsheetFontStyle.Bold;
                        }
                        if (libFormat.IsItalic)
                        {
                            style.FontStyle = SpreadsheetFontStyle.Italic;
                        }
                        if (libFormat.Underline == ExcelUnderline.Single)
                        {
                            style.TextDecoration = "underline";
                        }
                        if (style.BackgroundColor != null || style.Color != null || style.FontWeight != SpreadsheetFontStyle.Normal || style.FontStyle != SpreadsheetFontStyle.Normal || style.TextDecoration != null)
                        {
                            writer.WritePropertyName("format");
                            writer.WriteStartObject();
                            writer.WritePropertyName("style");
                            writer.WriteStartObject();

                            if (style.BackgroundColor != null) writer.WriteString("backgroundColor", style.BackgroundColor);
                            if (style.Color != null) writer.WriteString("color", style.Color);
                            if (style.FontWeight != SpreadsheetFontStyle.Normal) writer.WriteString("fontWeight", style.FontWeight.ToString().ToLowerInvariant());
                            if (style.FontStyle != SpreadsheetFontStyle.Normal) writer.WriteString("fontStyle", style.FontStyle.ToString().ToLowerInvariant());
                            if (style.TextDecoration != null) writer.WriteString("textDecoration", style.TextDecoration);

                            writer.WriteEndObject();
                            writer.WriteEndObject();
                        }
                    }

                    writer.WriteEndObject();
                }
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Processes the color scale conditional formatting for a given worksheet implementation and writes the result to the provided JSON writer.
        /// </summary>
        private void ProcessColorScaleTypeCore(Utf8JsonWriter writer, ConditionalFormatImpl libFormat)
        {
            IList<IColorConditionValue> criteria = libFormat.ColorScale.Criteria;
            int criteriaCount = criteria.Count;

            // Only two- and three-color scales are mapped. Any other count returns without a type,
            // so the caller's object holds only the range.
            if (criteriaCount != 3 && criteriaCount != 2)
            {
                return;
            }

            // Matching starts from the last criterion's color, then the one before it, then the
            // first. For three criteria with colors (248,105,107), (255,235,132) and (99,190,123),
            // the last is green, the middle yellow and the first red, giving "GYRColorScale".
            Color foreColor = criteria[criteriaCount - 1].FormatColorRGB;
            bool specialColorApplied = false;

            if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
            {
                // Green has been found.
                foreColor = criteria[criteriaCount - 2].FormatColorRGB;

                // The yellow test accepts two shades, (255,235,132) and (255,239,156). The white
                // tests accept (255,255,255) and (252,252,255).
                if (foreColor.R == 255 && (foreColor.G == 235 && foreColor.B == 132 || foreColor.G == 239 && foreColor.B == 156))
                {
                    // Green, Yellow colors
                    if (criteriaCount == 2)
                    {
                        writer.WriteString("type", "GYColorScale");
                        specialColorApplied = true;
                    }
                    else
                    {
                        foreColor = criteria[0].FormatColorRGB;
                        if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                        {
                            // Green, Yellow, Red colors.
                            writer.WriteString("type", "GYRColorScale");
                            specialColorApplied = true;
                        }
                    }
                }
                else if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    // Green, White colors.
                    if (criteriaCount == 2)
                    {
                        writer.WriteString("type", "GWColorScale");
                        specialColorApplied = true;
                    }
                    else
                    {
                        foreColor = criteria[0].FormatColorRGB;
                        if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                        {
                            // Green, White, Red colors.
                            writer.WriteString("type", "GWRColorScale");
                            specialColorApplied = true;
                        }
                    }
                }
            }
            else if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107
                )
            {
                // Red has been found.
                foreColor = criteria[criteriaCount - 2].FormatColorRGB;

                if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    // Red, White colors.
                    if (criteriaCount == 2)
                    {
                        writer.WriteString("type", "RWColorScale");
                        specialColorApplied = true;
                    }
                    else
                    {
                        foreColor = criteria[0].FormatColorRGB;
                        if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                        {
                            // Red, White, Green colors.
                            writer.WriteString("type", "RWGColorScale");
                            specialColorApplied = true;
                        }
                        else if ((foreColor.R == 90 && foreColor.G == 138 || foreColor.R == 99 && foreColor.G == 142) && foreColor.B == 198)
                        {
                            // Red, White, Blue colors.
                            writer.WriteString("type", "RWBColorScale");
                            specialColorApplied = true;
                        }
                    }
                }
                else if (foreColor.R == 255 && (foreColor.G == 235 && foreColor.B == 132 || foreColor.G == 239 && foreColor.B == 156
                    ))
                {
                    // Red, Yellow colors.
                    foreColor = criteria[0].FormatColorRGB;
                    if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                    {
                        // Red, Yellow and Green colors.
                        writer.WriteString("type", "RYGColorScale");
                        specialColorApplied = true;
                    }
                }
            }
            else if (criteriaCount == 2)
            {
                // White has been found.
                if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    // Reached only for two-color scales whose last color is neither green nor red.
                    // When that last color is white, the first color decides between red and
                    // green.
                    foreColor = criteria[0].FormatColorRGB;

                    if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                    {
                        // White and Red colors.
                        writer.WriteString("type", "WRColorScale");
                        specialColorApplied = true;
                    }
                    else if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                    {
                        // White and Green colors.
                        writer.WriteString("type", "WGColorScale");
                        specialColorApplied = true;
                    }
                }
                else if (foreColor.R == 255 && (foreColor.G == 235 && foreColor.B == 132 || foreColor.G == 239 && foreColor.B == 156))
                {
                    //Yellow has been found.
                    foreColor = criteria[0].FormatColorRGB;

                    if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                    {
                        //Yellow and Green colors.
                        writer.WriteString("type", "YGColorScale");
                        specialColorApplied = true;
                    }
                }
            }
            else if ((foreColor.R == 90 && foreColor.G == 138 || foreColor.R == 99 && foreColor.G == 142) && foreColor.B == 198)
            {
                //Blue has been found.
                foreColor = criteria[criteriaCount - 2].FormatColorRGB;

                // A blue last color maps only when the criterion before it is white and the first
                // is red. With two criteria those two checks look at the same entry, so only
                // three-color scales can match.
                if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    foreColor = criteria[0].FormatColorRGB;

                    if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                    {
                        //Blue, White and Red colors.
                        writer.WriteString("type", "BWRColorScale");
                        specialColorApplied = true;
                    }
                }
            }

            // Unsupported case, rendering with any fallback color scale type.
            if (!specialColorApplied)
            {
                // Unmatched color combinations still get a type: two criteria fall back to
                // GYColorScale, three to GWRColorScale.
                if (criteriaCount == 2)
                {
                    writer.WriteString("type", "GYColorScale");
                }
                else
                {
                    writer.WriteString("type", "GWRColorScale");
                }
            }
        }

        /// <summary>
        /// Writes the data bar conditional format type to the specified JSON writer based on the bar color of the provided conditional format.
        /// </summary>
        private void ProcessDataBarTypeCore(Utf8JsonWriter writer, ConditionalFormatImpl libFormat)
        {
            // The bar color picks one of six types by exact RGB, with two accepted shades each for
            // green, red and blue. No match writes no type, so the object holds only the range.
            Color barColor = libFormat.DataBar.BarColor;
            if (barColor.R == 99 && (barColor.G == 195 && barColor.B == 132 || barColor.G == 190 &&
                barColor.B == 123))
            {
                writer.WriteString("type", "GreenDataBar");
            }
            else if ((barColor.R == 255 && barColor.G == 85 && barColor.B == 90 || barColor.R == 248 && barColor.G == 105 &&
                barColor.B == 107))
            {
                writer.WriteString("type", "RedDataBar");
            }
            else if ((barColor.R == 90 && barColor.G == 138 || barColor.R == 99 && barColor.G == 142) && barColor.B == 198)
            {
                writer.WriteString("type", "BlueDataBar");
            }
            else if (barColor.R == 255 && barColor.G == 182 && barColor.B == 40)
            {
                writer.WriteString("type", "OrangeDataBar");
            }
            else if (barColor.R == 0 && barColor.G == 138 && barColor.B == 239)
            {
                writer.WriteString("type", "LightBlueDataBar");
            }
            else if (barColor.R == 214 && barColor.G == 0 && barColor.B == 123)
            {
                writer.WriteString("type", "PurpleDataBar");
            }
        }

        /// <summary>
        /// Writes a string representation of the specified icon set type to the provided JSON writer based on the icon.
        /// </summary>
        private void ProcessIconSetTypeCore(Utf8JsonWriter writer, ExcelIconSetType icon)
        {
            // Starts as ThreeArrows, which is also the result for any icon set not listed below.
            string iconSetType = "ThreeArrows";

            switch (icon)
            {
                case ExcelIconSetType.ThreeArrows_Colored:
                    iconSetType = "ThreeArrows";
                    break;

                case ExcelIconSetType.ThreeArrows_Gray:
                    iconSetType = "ThreeArrowsGray";
                    break;

                case ExcelIconSetType.ThreeTriangles:
                    iconSetType = "ThreeTriangles";
                    break;

                case ExcelIconSetType.FourArrows_Gray:
                    iconSetType = "FourArrowsGray";
                    break;

                case ExcelIconSetType.FourArrows_Colored:
                    iconSetType = "FourArrows";
                    break;

                case ExcelIconSetType.FiveArrows_Gray:
                    iconSetType = "FiveArrowsGray";
                    break;

                case ExcelIconSetType.FiveArrows_Colored:
                    iconSetType = "FiveArrows";
                    break;

                case ExcelIconSetType.ThreeTrafficLights_Unrimmed:
                    // Unrimmed traffic lights map to the 1 variant and rimmed ones to the 2
                    // variant.
                    iconSetType = "ThreeTrafficLights1";
                    break;

                case ExcelIconSetType.ThreeTrafficLights_Rimmed:
                    iconSetType = "ThreeTrafficLights2";
                    break;

                case ExcelIconSetType.ThreeSigns:
                    iconSetType = "ThreeSigns";
                    break;

                case ExcelIconSetType.FourTrafficLights:
                    iconSetType = "FourTrafficLights";
                    break;

                case ExcelIconSetType.FourRedToBlack:
                    iconSetType = "FourRedToBlack";
                    break;

                case ExcelIconSetType.ThreeSymbols_CircledUncircled:
                    iconSetType = "ThreeSymbols";
                    break;

                case ExcelIconSetType.ThreeSymbols_UncircledBlackCircled:
                    iconSetType = "ThreeSymbols2";
                    break;

                case ExcelIconSetType.ThreeFlags:
                    iconSetType = "ThreeFlags";
                    break;

                case ExcelIconSetType.ThreeStars:
                    iconSetType = "ThreeStars";
                    break;

                case ExcelIconSetType.FourRedToBlack_Gray:
                    // Some library names are renamed: the gray red-to-black set becomes
                    // FourRating, gray bars become FiveQuarters and colored bars become
                    // FiveRating.
                    iconSetType = "FourRating";
                    break;

                case ExcelIconSetType.FiveBars_Gray:
                    iconSetType = "FiveQuarters";
                    break;

                case ExcelIconSetType.FiveBars_Colored:
                    iconSetType = "FiveRating";
                    break;

                case ExcelIconSetType.FiveBoxes:
                    iconSetType = "FiveBoxes";
                    break;
            }

            writer.WriteString("type", iconSetType);
        }

        /// <summary>
        /// Serializes chart data for a worksheet into a JSON array and writes it to the specified <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessChartCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            // chartColl is opened whenever the sheet has charts, even if ProcessChartModelCore
            // then skips every one, which leaves an empty array.
            int chartsCount = worksheetImpl.Charts.Count;
            if (chartsCount == 0) return;

            writer.WritePropertyName("chartColl");
            writer.WriteStartArray();

            for (int i = 0; i < chartsCount; i++)
            {
                // Only ChartShapeImpl entries are processed; other chart objects are passed over.
                if (worksheetImpl.Charts[i] is ChartShapeImpl chart)
                    ProcessChartModelCore(writer, chart, worksheetImpl);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Builds and serializes chart metadata for a worksheet into an existing JSON writer.
        /// </summary>
        private void ProcessChartModelCore(Utf8JsonWriter writer, ChartShapeImpl chart, WorksheetImpl worksheetImpl)
        {
            bool isDataRangeExists = chart.DataRange != null;
            // A chart needs a data range or at least one series, and a chart backed by a pivot
            // source is skipped entirely.
            if ((isDataRangeExists || chart.Series.Count > 0) && string.IsNullOrEmpty(chart.ChartObject.PreservedPivotSource))
            {
                writer.WriteStartObject();
                // Size and position are written as the library reports them, with no unit
                // conversion.
                writer.WriteNumber("height", chart.Height);
                writer.WriteNumber("width", chart.Width);
                writer.WriteNumber("top", chart.Top);
                writer.WriteNumber("left", chart.Left);

                // GetChartType returns Column for library types it does not list.
                SpreadsheetChartType chartType = GetChartType(chart.ChartType);
                if (chartType != SpreadsheetChartType.None)
                {
                    writer.WriteString("type", chartType.ToString());
                }

                bool isChartUpdated = false;

                if (isDataRangeExists)
                {
                    // A single-area data range is written as the sheet name plus the local
                    // address. With Address "'Team''s Data'!$A$1:$C$5", the sheet part loses its
                    // outer quotes and doubled apostrophes become one, giving "Team's Data!A1:C5"
                    // when AddressLocal is A1:C5. A range with commas falls through to the series
                    // path.
                    string dataRange = chart.DataRange.AddressLocal;
                    if (!dataRange.Contains(","))
                    {
                        dataRange = chart.DataRange.Address.Split('!')[0].Trim('\'').Replace("''", "'") + "!" + chart.DataRange.AddressLocal;
                        writer.WriteString("range", dataRange);
                        isChartUpdated = true;
                    }
                }

                // The series path is used for multi-area ranges or for charts built only from
                // series. Series without values, with external values or without a local address
                // are left out.
                if (!isChartUpdated && chart.Series.Count > 0)
                {
                    IRange catRange = null;
                    if (chart.PrimaryCategoryAxis != null)
                    {
                        catRange = chart.PrimaryCategoryAxis.CategoryLabels;
                    }

                    List<string> ranges = new List<string>();
                    writer.WritePropertyName("series");
                    writer.WriteStartArray();

                    string sheetName = "";
                    foreach (IChartSerie series in chart.Series)
                    {
                        IRange valueRange = series.Values;
                        if (valueRange != null && !(valueRange is ExternalRange) && valueRange.AddressLocal != null)
                        {
                            writer.WriteStartObject();

                            // The category range is written on the first series that is written
                            // and then cleared, so later series carry no category. It also goes to
                            // the front of the combined range.
                            if (catRange != null)
                            {
                                if (!string.IsNullOrEmpty(catRange.AddressLocal))
                                {
                                    string catValue = catRange.AddressLocal.Replace(",", " ");
                                    ranges.Insert(0, catValue);
                                    writer.WriteString("category", catValue);
                                }
                                // CategoryLabels range has been applied.
                                catRange = null;
                            }
                            // The sheet name comes from the first written series: the text before
                            // the last "!" in its first area, so "Sheet1!$B$2:$B$6" gives
                            // "Sheet1". Any quotes around the name are kept.
                            if (sheetName == "")
                            {
                                string reference = valueRange.AddressGlobal;
                                if (reference != null && reference.Contains('!'))
                                {
                                    int index = reference.Split(',')[0].LastIndexOf('!');
                                    sheetName = reference.Substring(0, index);
                                }
                            }
                            string name = null;
                            string range = valueRange.AddressLocal;
                            string localRange = range; // Range used in the corresponding chart series range
                            // With a name cell, the first area is stretched to start at that cell,
                            // so the combined range includes the header. Values B2:B6 with name B1
                            // give B1:B6, and the name becomes "=B1". A single-cell first area is
                            // left as it is. The areas are then joined with spaces.
                            if (series.NameRange != null)
                            {
                                // Series name with range.
                                string nameRange = series.NameRange.AddressLocal;
                                if (!string.IsNullOrEmpty(nameRange))
                                {
                                    string[] rangeAreas = localRange.Split(',');
                                    if (rangeAreas[0].Contains(":"))
                                    {
                                        string lastCell = rangeAreas[0].Split(':')[1];
                                        rangeAreas[0] = nameRange + ":" + lastCell;
                                    }

                                    localRange = string.Join(" ", rangeAreas);
                                    name = "=" + series.NameRange.AddressLocal;
                                }
                            }
                            else if (!string.IsNullOrEmpty(series.Name))
                            {
                                // Without a name cell, a literal series name is used as it is.
                                name = series.Name;
                            }

                            if (name != null)
                            {
                                writer.WriteString("name", name);
                            }

                            // The combined list takes the stretched range, while the series itself
                            // keeps its plain value range; commas become spaces in both.
                            ranges.Add(localRange.Replace(",", " "));
                            writer.WriteString("range", range.Replace(",", " "));
                            writer.WriteEndObject();
                        }
                    }
                    writer.WriteEndArray();
                    // The overall range is written after the series array. With categories A2:A6
                    // and two named series it reads "Sheet1!A2:A6 B1:B6 C1:C6". Without a sheet
                    // name, no "!" is added.
                    writer.WriteString("range", sheetName + (sheetName == "" ? "" : "!") + string.Join(" ", ranges));
                }

                writer.WritePropertyName("address");
                writer.WriteStartArray();
                // address is the 0-based top-left cell the chart is anchored to.
                writer.WriteNumberValue(chart.TopRow - 1);
                writer.WriteNumberValue(chart.LeftColumn - 1);
                writer.WriteEndArray();
                if (chart.IsSeriesInRows)
                {
                    // Only true is written; the false default is left out.
                    writer.WriteBoolean("isSeriesInRows", chart.IsSeriesInRows);
                }

                if (chart.ChartTitle != null)
                {
                    writer.WriteString("title", chart.ChartTitle);
                }
                if (chart.PrimaryCategoryAxis != null)
                {
                    // In the axis object, hidden tick labels write a 0px label size, gridlines
                    // write a width of 1, no major tick marks writes a tick width of 0, and an
                    // invisible axis writes visible false. An axis with none of these is an empty
                    // object, or has only a title.
                    writer.WritePropertyName("primaryXAxis");
                    writer.WriteStartObject();
                    if (chart.PrimaryCategoryAxis.Title != null)
                    {
                        writer.WriteString("title", chart.PrimaryCategoryAxis.Title);
                    }
                    // Tick labels are not visible
                    if (chart.PrimaryCategoryAxis.TickLabelPosition == ExcelTickLabelPosition.TickLabelPosition_None)
                    {
                        writer.WritePropertyName("labelStyle");
                        writer.WriteStartObject();
                        writer.WriteString("size", "0px");
                        writer.WriteEndObject();
                    }
                    // Major gridlines found
                    if (chart.PrimaryCategoryAxis.HasMajorGridLines)
                    {
                        writer.WritePropertyName("majorGridLines");
                        writer.WriteStartObject();
                        writer.WriteNumber("width", 1);
                        writer.WriteEndObject();
                    }
                    // Minor gridlines found
                    if (chart.PrimaryCategoryAxis.HasMinorGridLines)
                    {
                        writer.WritePropertyName("minorGridLines");
                        writer.WriteStartObject();
                        writer.WriteNumber("width", 1);
                        writer.WriteEndObject();
                    }
                    // Major tick lines are not visible
                    if (chart.PrimaryCategoryAxis.MajorTickMark == ExcelTickMark.TickMark_None)
                    {
                        writer.WritePropertyName("majorTickLines");
                        writer.WriteStartObject();
                        writer.WriteNumber("width", 0);
                        writer.WriteEndObject();
                    }
                    // Axis are not visible
                    if (!chart.PrimaryCategoryAxis.Visible)
                    {
                        writer.WriteBoolean("visible", false);
                    }
                    writer.WriteEndObject();
                }
                if (chart.PrimaryValueAxis != null)
                {
                    // The value axis follows the same rules as the category axis above.
                    writer.WritePropertyName("primaryYAxis");
                    writer.WriteStartObject();
                    if (chart.PrimaryValueAxis.Title != null)
                    {
                        writer.WriteString("title", chart.PrimaryValueAxis.Title);
                    }
                    // Tick labels are not visible
                    if (chart.PrimaryValueAxis.TickLabelPosition == ExcelTickLabelPosition.TickLabelPosition_None)
                    {
                        writer.WritePropertyName("labelStyle");
                        writer.WriteStartObject();
                        writer.WriteString("size", "0px");
                        writer.WriteEndObject();
                    }
                    // Major gridlines found
                    if (chart.PrimaryValueAxis.HasMajorGridLines)
                    {
                        writer.WritePropertyName("majorGridLines");
                        writer.WriteStartObject();
                        writer.WriteNumber("width", 1);
                        writer.WriteEndObject();
                    }
                    // Minor gridlines found
                    if (chart.PrimaryValueAxis.HasMinorGridLines)
                    {
                        writer.WritePropertyName("minorGridLines");
                        writer.WriteStartObject();
                        writer.WriteNumber("width", 1);
                        writer.WriteEndObject();
                    }
                    // Major tick lines are not visible
                    if (chart.PrimaryValueAxis.MajorTickMark == ExcelTickMark.TickMark_None)
                    {
                        writer.WritePropertyName("majorTickLines");
                        writer.WriteStartObject();
                        writer.WriteNumber("width", 0);
                        writer.WriteEndObject();
                    }
                    // Axis are not visible
                    if (!chart.PrimaryValueAxis.Visible)
                    {
                        writer.WriteBoolean("visible", false);
                    }
                    writer.WriteEndObject();
                }

                writer.WritePropertyName("legendSettings");
                writer.WriteStartObject();
                // With a legend, its position is written through GetLegendPosition; without one,
                // visible false is written.
                if (chart.HasLegend)
                {
                    writer.WriteString("position", GetLegendPosition(chart.Legend.Position).ToString());
                }
                else
                {
                    writer.WriteBoolean("visible", false);
                }
                writer.WriteEndObject();

                writer.WritePropertyName("dataLabelSettings");
                writer.WriteStartObject();
                // Data labels are read from the first series' default data point. Only a position
                // other than Auto writes position and visible true; otherwise dataLabelSettings
                // stays an empty object.
                if (chart.Series[0] != null && chart.Series[0].DataPoints?.DefaultDataPoint?.DataLabels != null)
                {
                    SpreadsheetChartLabelPosition labelPosition = GetDataLabelPosition(chart.Series[0].DataPoints.DefaultDataPoint.DataLabels.Position);
                    if (labelPosition != SpreadsheetChartLabelPosition.Auto)
                    {
                        writer.WriteString("position", labelPosition.ToString());
                        writer.WriteBoolean("visible", true);
                    }
                }
                writer.WriteEndObject();

                // Markers are written only for types whose library name contains both "Marker" and
                // "Line", such as Line_Markers, and whose mapped type name contains no "Column".
                // The settings come from the first series.
                if (chart.Series[0] != null && chart.Series[0].SerieFormat != null && chart.ChartType.ToString().IndexOf("Marker") > -1 &&
                    chart.ChartType.ToString().IndexOf("Line") > -1 && chartType.ToString().IndexOf("Column") == -1)
                {
                    writer.WritePropertyName("markerSettings");
                    writer.WriteStartObject();

                    IChartSerieDataFormat serieFormat = chart.Series[0].SerieFormat;
                    writer.WriteBoolean("visible", true);
                    // Diamond, triangle and plus map to shapes; other marker styles leave shape
                    // out.
                    if (serieFormat.MarkerStyle == ExcelChartMarkerType.Diamond) writer.WriteString("shape", SpreadsheetChartShape.Diamond.ToString());
                    else if (serieFormat.MarkerStyle == ExcelChartMarkerType.Triangle) writer.WriteString("shape", SpreadsheetChartShape.Triangle.ToString());
                    else if (serieFormat.MarkerStyle == ExcelChartMarkerType.PlusSign) writer.WriteString("shape", SpreadsheetChartShape.Plus.ToString());
                    Color markerFillColor = serieFormat.MarkerBackgroundColor;
                    Color markerBorderColor = serieFormat.MarkerForegroundColor;

                    // A fill color whose Name is "0" writes isFilled false, and any other fill
                    // color writes fill as #RRGGBB. The border color is written only when its Name
                    // is not "0".
                    if (markerFillColor.Name == "0") writer.WriteBoolean("isFilled", false);
                    else writer.WriteString("fill", "#" + RgbToHex(markerFillColor.R, markerFillColor.G, markerFillColor.B));
                    writer.WriteNumber("size", serieFormat.MarkerSize);
                    if (markerBorderColor.Name != "0")
                    {
                        writer.WritePropertyName("border");
                        writer.WriteStartObject();
                        writer.WriteString("color", "#" + RgbToHex(markerBorderColor.R, markerBorderColor.G, markerBorderColor.B));
                        writer.WriteEndObject();
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Processes the image present in a worksheet and writes the information to the provided <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessImageCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            if (worksheetImpl == null) return;

            IPictures images = worksheetImpl.Pictures;
            int imageCount = images.Count;
            // imageColl is opened when the sheet has any pictures, or at least one visible shape
            // filled with a picture. Pictures that turn out hidden or empty are skipped later, so
            // the array can be empty.
            bool hasPictures = imageCount > 0;

            int shapeCount = worksheetImpl.Shapes.Count;
            for (int i = 0; i < shapeCount; i++)
            {
                var shape = worksheetImpl.Shapes[i] as ShapeImpl;
                if (shape != null && shape.ShapeType != ExcelShapeType.Chart && shape.Fill != null
                    && shape.Fill.FillType == ExcelFillType.Picture && shape.Fill.Picture != null && shape.IsShapeVisible)
                {
                    hasPictures = true;
                    break;
                }
            }

            if (!hasPictures) return;

            writer.WritePropertyName("imageColl");
            writer.WriteStartArray();

            for (int i = 0; i < imageCount; i++)
            {
                IPictureShape picture = images[i];
                Image image = picture.Picture;
                if (image != null && picture.IsShapeVisible)
                {
                    writer.WriteStartObject();
                    // Each dimension is written only when it is positive.
                    if (picture.HeightDouble > 0) writer.WriteNumber("height", picture.HeightDouble);
                    if (picture.WidthDouble > 0) writer.WriteNumber("width", picture.WidthDouble);
                    if (picture.TopDouble > 0) writer.WriteNumber("top", picture.TopDouble);
                    if (picture.LeftDouble > 0) writer.WriteNumber("left", picture.LeftDouble);

                    // The raw bytes are Base64 encoded into a data URI that names image/jpeg for
                    // every image.
                    byte[] imageData = ImageToByteArray(image);
                    writer.WriteString("src", "data:image/jpeg;base64," + Convert.ToBase64String(imageData, 0, imageData.Length));
                    // preservePos true is written for every image.
                    writer.WriteBoolean("preservePos", true);

                    // Img address
                    var shapeImpl = picture as ShapeImpl;
                    // The 0-based anchor address is written only when the picture is a ShapeImpl.
                    if (shapeImpl != null)
                    {
                        writer.WritePropertyName("address");
                        writer.WriteStartArray();
                        writer.WriteNumberValue(shapeImpl.TopRow - 1);
                        writer.WriteNumberValue(shapeImpl.LeftColumn - 1);
                        writer.WriteEndArray();
                    }
                    writer.WriteEndObject();
                }
            }

            // Shapes with fill type as picture
            for (int i = 0; i < shapeCount; i++)
            {
                // In this second loop, a visible non-chart shape with a picture fill and a picture
                // is written with all four dimensions and an address, whatever their values.
                var shape = worksheetImpl.Shapes[i] as ShapeImpl;
                if (shape == null)
                    continue;

                if (shape.ShapeType == ExcelShapeType.Chart)
                    continue;

                if (shape.Fill != null && shape.Fill.FillType == ExcelFillType.Picture)
                {
                    Image image = shape.Fill.Picture;
                    if (image != null && shape.IsShapeVisible)
                    {
                        writer.WriteStartObject();
                        writer.WriteNumber("height", shape.HeightDouble);
                        writer.WriteNumber("width", shape.WidthDouble);
                        writer.WriteNumber("top", shape.TopDouble);
                        writer.WriteNumber("left", shape.LeftDouble);
                        writer.WriteBoolean("preservePos", true);

                        byte[] imageData = ImageToByteArray(image);
                        writer.WriteString("src", "data:image/jpeg;base64," + Convert.ToBase64String(imageData, 0, imageData.Length));

                        writer.WritePropertyName("address");
                        writer.WriteStartArray();
                        writer.WriteNumberValue(shape.TopRow - 1);
                        writer.WriteNumberValue(shape.LeftColumn - 1);
                        writer.WriteEndArray();

                        writer.WriteEndObject();
                    }
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Serializes the form controls of a worksheet into a JSON array and writes it to the specified <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessFormControlsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl, int sheetIdx)
        {
            // Check boxes, option buttons and combo boxes are written in that order into one
            // formControls array. The key is left out only when all three are empty or null.
            ICheckBoxes checkBoxes = worksheetImpl.CheckBoxes;
            IOptionButtons optionButtons = worksheetImpl.OptionButtons;
            IComboBoxes comboBoxes = worksheetImpl.ComboBoxes;

            int totalBoxes = checkBoxes?.Count ?? 0;
            int totalOptions = optionButtons?.Count ?? 0;
            int totalCombos = comboBoxes?.Count ?? 0;

            if (totalBoxes == 0 && totalOptions == 0 && totalCombos == 0) return;

            writer.WritePropertyName("formControls");
            writer.WriteStartArray();

            // CheckBoxes
            for (int i = 0; i < totalBoxes; i++)
            {
                ICheckBoxShape checkBox = checkBoxes[i];
                // Each control is cast to ShapeImpl for its anchor cell and position.
                ShapeImpl checkBoxImpl = (ShapeImpl)checkBox;

                writer.WriteStartObject();
                writer.WriteString("type", "CheckBox");
                // Minimum sizes apply: height at least 20 and width at least 120, so a box 80
                // pixels wide writes 120.
                writer.WriteNumber("height", checkBox.Height < 20 ? 20 : checkBox.Height);
                writer.WriteNumber("width", checkBox.Width < 120 ? 120 : checkBox.Width);
                // value is the check state's enum name.
                writer.WriteString("value", checkBox.CheckState.ToString());
                writer.WriteString("text", checkBox.Text ?? string.Empty);
                // An unlinked control writes an empty cellLink rather than leaving the key out.
                writer.WriteString("cellLink", checkBox.LinkedCell != null ? checkBox.LinkedCell.Address : string.Empty);
                // Unlike filters and sorts, sheetIndex is written for every control, including
                // those on sheet 0.
                writer.WriteNumber("sheetIndex", sheetIdx);
                // rowIndex and colIndex give the 0-based anchor cell, while top and left are the
                // shape's own offsets.
                writer.WriteNumber("rowIndex", checkBoxImpl.TopRow - 1);
                writer.WriteNumber("colIndex", checkBoxImpl.LeftColumn - 1);
                writer.WriteNumber("top", checkBoxImpl.TopDouble);
                writer.WriteNumber("left", checkBoxImpl.LeftDouble);
                writer.WriteEndObject();
            }

            // OptionButtons
            for (int i = 0; i < totalOptions; i++)
            {
                IOptionButtonShape option = optionButtons[i];
                ShapeImpl optionImpl = (ShapeImpl)option;

                writer.WriteStartObject();
                // Option buttons are written as RadioButton, with the same size limits, state and
                // link rules as check boxes.
                writer.WriteString("type", "RadioButton");
                writer.WriteNumber("height", option.Height < 20 ? 20 : option.Height);
                writer.WriteNumber("width", option.Width < 120 ? 120 : option.Width);
                writer.WriteString("value", option.CheckState.ToString());
                writer.WriteString("text", option.Text ?? string.Empty);
                writer.WriteString("cellLink", option.LinkedCell != null ? option.LinkedCell.Address : string.Empty);
                writer.WriteNumber("sheetIndex", sheetIdx);
                writer.WriteNumber("rowIndex", optionImpl.TopRow - 1);
                writer.WriteNumber("colIndex", optionImpl.LeftColumn - 1);
                writer.WriteNumber("top", optionImpl.TopDouble);
                writer.WriteNumber("left", optionImpl.LeftDouble);
                writer.WriteEndObject();
            }

            // ComboBoxes / DropDowns
            for (int i = 0; i < totalCombos; i++)
            {
                IComboBoxShape combo = comboBoxes[i];
                ShapeImpl comboImpl = (ShapeImpl)combo;

                writer.WriteStartObject();
                writer.WriteString("type", "DropDown");
                // Drop-downs have a minimum height of 22 instead of 20.
                writer.WriteNumber("height", combo.Height < 22 ? 22 : combo.Height);
                writer.WriteNumber("width", combo.Width < 120 ? 120 : combo.Width);
                // The selected index is shifted down by one, so the first item (1) writes 0 and no
                // selection (0) writes -1.
                writer.WriteNumber("selectedIndex", combo.SelectedIndex - 1);
                // inputRange is the address of the list fill range, or empty when there is none.
                writer.WriteString("inputRange", combo.ListFillRange != null ? combo.ListFillRange.Address : string.Empty);
                writer.WriteString("cellLink", combo.LinkedCell != null ? combo.LinkedCell.Address : string.Empty);
                writer.WriteNumber("sheetIndex", sheetIdx);
                writer.WriteNumber("rowIndex", comboImpl.TopRow - 1);
                writer.WriteNumber("colIndex", comboImpl.LeftColumn - 1);
                writer.WriteNumber("top", comboImpl.TopDouble);
                writer.WriteNumber("left", comboImpl.LeftDouble);
                writer.WriteEndObject();
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Serializes merged cell information from a given worksheet implementation into a JSON array and writes it to the specified
        /// <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessMergedCellsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            // Nothing is written when there are no merged regions. Otherwise the array is opened
            // even if every region turns out to be a single cell.
            IRange[] mergedCells = worksheetImpl.MergedCells;
            if (mergedCells == null || mergedCells.Length == 0) return;
            writer.WritePropertyName("mergedCells");

            writer.WriteStartArray();
            foreach (IRange cell in mergedCells)
            {
                int rowSpan = cell.Rows.Length;
                int colSpan = cell.Columns.Length;

                // Each region of more than one cell writes its spans and its 0-based top-left
                // cell. A region 3 rows by 2 columns at B2 writes rowSpan 3, colSpan 2 and address
                // [1, 1].
                if (rowSpan > 1 || colSpan > 1)
                {
                    writer.WriteStartObject();
                    writer.WriteNumber("rowSpan", rowSpan);
                    writer.WriteNumber("colSpan", colSpan);
                    writer.WritePropertyName("address");
                    writer.WriteStartArray();
                    writer.WriteNumberValue(cell.Row - 1);
                    writer.WriteNumberValue(cell.Column - 1);
                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Serializes worksheet notes (comments) into a JSON array and writes them to the specified <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessNotesCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            // These are classic cell notes; notes whose text is null are skipped.
            IComments comments = worksheetImpl.Comments;
            if (comments == null || comments.Count == 0) return;
            writer.WritePropertyName("notes");

            writer.WriteStartArray();
            for (int i = 0; i < comments.Count; i++)
            {
                ICommentShape comment = comments[i];
                string commentText = comment.Text;
                if (commentText != null)
                {
                    writer.WriteStartObject();
                    writer.WriteString("text", commentText);
                    // isVisible appears only when it is true.
                    if (comment.IsVisible) writer.WriteBoolean("isVisible", comment.IsVisible);

                    writer.WritePropertyName("address");
                    writer.WriteStartArray();
                    // The address is the 0-based row and column of the note's cell.
                    writer.WriteNumberValue(comment.Row - 1);
                    writer.WriteNumberValue(comment.Column - 1);
                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Serializes hyperlink information from a worksheet implementation into a JSON array and writes it to the specified
        /// <see cref="Utf8JsonWriter"/>.
        /// </summary>
        private void ProcessHyperlinkCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            IHyperLinks hyperLinks = worksheetImpl.HyperLinks;
            if (hyperLinks == null || hyperLinks.Count == 0) return;
            writer.WritePropertyName("hyperLinks");

            writer.WriteStartArray();
            for (int i = 0; i < hyperLinks.Count; i++)
            {
                IHyperLink hyperLink = hyperLinks[i];
                // A link is written only when it has both an address and a range. The address text
                // goes out as is, with the 0-based top-left cell of the range.
                string address = hyperLink.Address;
                IRange range = hyperLink.Range;

                if (address != null && range != null)
                {
                    writer.WriteStartObject();
                    writer.WriteString("address", address);
                    writer.WritePropertyName("range");
                    writer.WriteStartArray();
                    writer.WriteNumberValue(range.Row - 1);
                    writer.WriteNumberValue(range.Column - 1);
                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Serializes worksheet comments into a JSON array format and writes the result to the specified JSON writer.
        /// </summary>
        private void ProcessCommentsCore(Utf8JsonWriter writer, WorksheetImpl worksheetImpl)
        {
            // Threaded comments are written with author, text and created time, and isResolved
            // only when it is true.
            if (worksheetImpl == null) return;
            IThreadedComments comments = worksheetImpl.ThreadedComments;
            if (comments == null || comments.Count == 0) return;
            writer.WritePropertyName("comments");

            writer.WriteStartArray();
            for (int i = 0; i < comments.Count; i++)
            {
                IThreadedComment comment = comments[i];
                if (comment == null)
                    continue;

                writer.WriteStartObject();
                writer.WriteString("author", comment.Author);
                writer.WriteString("text", comment.Text);
                writer.WriteString("createdTime", comment.CreatedTime);
                if (comment.IsResolved)
                    writer.WriteBoolean("isResolved", comment.IsResolved);

                // Replies are nested under their comment with author, text and time only, and no
                // address. Null replies are skipped.
                IThreadedComments replies = comment.Replies;
                if (replies != null && replies.Count > 0)
                {
                    writer.WritePropertyName("replies");
                    writer.WriteStartArray();
                    for (int j = 0; j < replies.Count; j++)
                    {
                        IThreadedComment reply = replies[j];
                        if (reply == null)
                            continue;

                        writer.WriteStartObject();
                        writer.WriteString("author", reply.Author);
                        writer.WriteString("text", reply.Text);
                        writer.WriteString("createdTime", reply.CreatedTime);
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                }

                writer.WritePropertyName("address");
                writer.WriteStartArray();
                // The address is the 0-based cell the thread belongs to.
                writer.WriteNumberValue(comment.RowIndex - 1);
                writer.WriteNumberValue(comment.ColumnIndex - 1);
                writer.WriteEndArray();

                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        #region Sheet models

        /// <summary>
        /// This method is designed for Filters and based on that applies to JSON object fields and properties.
        /// Provides spreadsheet filter based information for export document.
        /// </summary>
        private static void UpdateFilter(IAutoFilters autoFilters, IRange filterRange, SpreadsheetModel spreadsheet, int sheetIdx)
        {
            // Model counterpart of the filter pass. It adds one SpreadsheetFilterCollectionModel
            // for the sheet with the same parallel lists, then the sort entries, creating each
            // collection list on first use.
            if (spreadsheet.FilterCollection == null)
            {
                spreadsheet.FilterCollection = new List<SpreadsheetFilterCollectionModel>();
            }
            SpreadsheetFilterCollectionModel filter = new SpreadsheetFilterCollectionModel();
            filter.filterRange = filterRange.AddressLocal;
            // sheetIndex is stored for every sheet, including sheet 0.
            filter.sheetIndex = sheetIdx;
            filter.column = new List<int>();
            filter.criteria = new List<string>();
            filter.value = new List<object>();
            filter.dataType = new List<string>();
            filter.predicates = new List<string>();
            for (int filterIdx = 0; filterIdx < autoFilters.Count; filterIdx++)
            {
                IAutoFilter autoFilter = autoFilters[filterIdx];
                if (autoFilter.IsFiltered)
                {
                    if (autoFilter.FilterType == ExcelFilterType.Custom)
                    {
                        string predicate = autoFilter.IsAnd ? "and" : "or";
                        filter.column.Add(filterIdx);
                        IAutoFilterCondition condition = autoFilter.FirstCondition;
                        filter.criteria.Add(condition.ConditionOperator.ToString());
                        // Here a null operand is stored as null, not as an empty string.
                        filter.value.Add(condition.String);
                        filter.dataType.Add(condition.DataType.ToString().ToLower());
                        filter.predicates.Add(predicate);
                        condition = autoFilter.SecondCondition;
                        if (condition.DataType != ExcelFilterDataType.NotUsed)
                        {
                            filter.column.Add(filterIdx);
                            filter.criteria.Add(condition.ConditionOperator.ToString());
                            filter.value.Add(condition.String);
                            filter.dataType.Add(condition.DataType.ToString().ToLower());
                            filter.predicates.Add(predicate);
                        }
                    }
                    else if (autoFilter.FilterType == ExcelFilterType.Values)
                    {
                        string predicate = autoFilter.IsAnd ? "and" : "or";
                        CombinationFilter filterItems = autoFilter.FilteredItems as CombinationFilter;
                        // Each selected item becomes an Equal condition. Text items use "string",
                        // and date items grouped by year, month or day use the grouping name.
                        for (int itemCount = filterItems.Count, index = 0; index < itemCount; index++)
                        {
                            IMultipleFilter filterData = filterItems[index];
                            switch (filterData.CombinationFilterType)
                            {
                                case ExcelCombinationFilterType.StringValue:
                                    filter.value.Add((filterData as TextFilter).Text);
                                    filter.dataType.Add("string");
                                    filter.criteria.Add(ExcelFilterCondition.Equal.ToString());
                                    filter.column.Add(filterIdx);
                                    filter.predicates.Add(predicate);
                                    break;
                                default:
                                    DateTimeFilter dateFilterData = filterData as DateTimeFilter;
                                    // Groupings other than year, month and day add no entry.
                                    switch (dateFilterData.GroupingType)
                                    {
                                        case DateTimeGroupingType.year:
                                        case DateTimeGroupingType.month:
                                        case DateTimeGroupingType.day:
                                            DateTime dateTimeValue = dateFilterData.DateTimeValue;
                                            filter.value.Add(dateTimeValue.ToString());
                                            filter.criteria.Add(ExcelFilterCondition.Equal.ToString());
                                            filter.column.Add(filterIdx);
                                            filter.dataType.Add(dateFilterData.GroupingType.ToString());
                                            filter.predicates.Add(predicate);
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // The filter entry is added even when no column is filtered.
            spreadsheet.FilterCollection.Add(filter);
            IDataSort dataSorter = autoFilters.DataSorter;
            ISortFields sortfields = dataSorter.SortFields;
            if (sortfields.Count > 0)
            {
                if (spreadsheet.SortCollection == null)
                {
                    spreadsheet.SortCollection = new List<SpreadsheetSortCollectionModel>();
                }
                // Each sort field is appended to SortCollection with the shared sort range and the
                // sheet index, and "OnTop" becomes "Ascending" as in the JSON path.
                string sortRange = dataSorter.SortRange.AddressLocal;
                for (int sortIdx = 0; sortIdx < sortfields.Count; sortIdx++)
                {
                    SpreadsheetSortCollectionModel sortCollection = new SpreadsheetSortCollectionModel();
                    ISortField sortField = sortfields[sortIdx];
                    sortCollection.columnIndex = sortField.Key;
                    sortCollection.sortRange = sortRange;
                    sortCollection.order = sortField.Order.ToString();
                    if (sortCollection.order == "OnTop")
                    {
                        sortCollection.order = "Ascending";
                    }
                    sortCollection.sheetIndex = sheetIdx;
                    spreadsheet.SortCollection.Add(sortCollection);
                }
            }
        }
        /// <summary>
        /// This method provides collection of sheet information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="workbook">Excel document </param>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model </param>
        /// <param name="openRequest">Basic information from open request</param>
        /// <param name="workbookImpl">WorkbookImpl  </param>
        private static void ProcessWorkSheet(IWorkbook workbook, IWorksheet worksheet, SheetModel sheetProps, OpenRequest openRequest, WorkbookUtil workbookUtil, WorkbookImpl workbookImpl)
        {
            // Model counterpart of ProcessSheetContentCore. openRequest is read without a null
            // test, so it must be supplied.
            bool isChartEnabled = true;
            bool isImageEnabled = true;
            bool isConditionalFormatEnabled = true;
            if (openRequest.ParseOptions != null)
            {
                isChartEnabled = !openRequest.ParseOptions.IgnoreChart;
                isImageEnabled = !openRequest.ParseOptions.IgnoreImage;
                isConditionalFormatEnabled = !openRequest.ParseOptions.IgnoreConditionalFormat;
            }

            sheetProps.Name = worksheet.Name;
            if (!worksheet.IsGridLinesVisible)
            {
                sheetProps.ShowGridLines = false;
            }
            if (!worksheet.IsRowColumnHeadersVisible)
            {
                sheetProps.ShowHeaders = false;
            }
            // StandardHeight is stored in pixels. InitRowCol in ProcessSheetContent compares each
            // row's pixel height with it, so it must be set before that call.
            sheetProps.StandardHeight = ((IApplication)worksheet.Application).ConvertUnits(worksheet.StandardHeight, MeasureUnits.Point, MeasureUnits.Pixel);

            IRange usedRangeObj = worksheet.UsedRange;
            WorksheetImpl worksheetImpl = worksheet as WorksheetImpl;
            int lastRow;
            int lastCol;
            // The values-only extent is read through worksheetImpl, so this path expects a
            // WorksheetImpl.
            if (openRequest.UsedRangeIncludesValuesOnly)
            {
                lastRow = worksheetImpl.LastRowWithoutEmptyCell;
                lastCol = worksheetImpl.LastColumnWithoutEmptyCell;
            }
            else
            {
                lastRow = usedRangeObj.LastRow;
                lastCol = usedRangeObj.LastColumn;
            }

            if (lastRow > 100)
            {
                sheetProps.RowCount = lastRow;
            }
            if (lastCol > 100)
            {
                sheetProps.ColCount = lastCol;
            }
            if (worksheet.Visibility != WorksheetVisibility.Visible)
            {
                if (worksheet.Visibility == WorksheetVisibility.Hidden)
                {
                    sheetProps.State = SheetModelState.Hidden;
                }
                else if (worksheet.Visibility == WorksheetVisibility.VeryHidden)
                {
                    sheetProps.State = SheetModelState.VeryHidden;
                }
            }
            // The UsedRange indexes are 0-based. ProcessSheetContent sizes its loops from them,
            // and GetRow uses RowIndex to tell used rows from extra ones.
            UsedRangeModel usedRangeModel = new UsedRangeModel();
            if (lastRow > 0)
            {
                usedRangeModel.RowIndex = lastRow - 1;
            }
            if (lastCol > 0)
            {
                usedRangeModel.ColIndex = lastCol - 1;
            }
            sheetProps.UsedRange = usedRangeModel;

            string topLeftCell = RangeImpl.GetCellName(worksheet.LeftVisibleColumn, worksheet.TopVisibleRow);
            if (topLeftCell != "A1")
            {
                sheetProps.TopLeftCell = topLeftCell;
            }
            string paneTopLeftCell = RangeImpl.GetCellName(worksheet.FirstVisibleColumn + 1, worksheet.FirstVisibleRow + 1);
            if (paneTopLeftCell != topLeftCell)
            {
                sheetProps.PaneTopLeftCell = paneTopLeftCell;
                if (worksheet.IsFreezePanes)
                {
                    if (worksheet.HorizontalSplit != 0) sheetProps.FrozenRows = worksheet.HorizontalSplit;
                    if (worksheet.VerticalSplit != 0) sheetProps.FrozenColumns = worksheet.VerticalSplit;
                }
            }

            // IsProtected is set here before ProcessSheetContent runs, because InitCell reads it
            // to decide whether an unlocked cell records IsLocked false.
            if (worksheet.IsPasswordProtected)
            {
                sheetProps.IsProtected = true;
                sheetProps.ProtectSettings = new ProtectSettingsModel();
                string protection = worksheet.Protection.ToString();
                if (protection.Contains("LockedCells") || protection.Contains("UnLockedCells"))
                {
                    // SelectLockedCells and SelectUnlockedCells options are not available in SpreadSheet.
                    sheetProps.ProtectSettings.SelectCells = true;
                }
                if (protection.Contains("FormattingCells"))
                {
                    sheetProps.ProtectSettings.FormatCells = true;
                }
                if (protection.Contains("FormattingColumns"))
                {
                    sheetProps.ProtectSettings.FormatColumns = true;
                }
                if (protection.Contains("FormattingRows"))
                {
                    sheetProps.ProtectSettings.FormatRows = true;
                }
                if (protection.Contains("InsertingHyperlinks"))
                {
                    sheetProps.ProtectSettings.InsertLink = true;
                }

                WorksheetBaseImpl worksheetBaseImpl = worksheet as WorksheetBaseImpl;
                if (worksheetBaseImpl != null)
                {
                    if (worksheetBaseImpl.HashValue != null && worksheetBaseImpl.SaltValue != null)
                    {
                        sheetProps.HashValue = Convert.ToBase64String(worksheetBaseImpl.HashValue);
                        sheetProps.SaltValue = Convert.ToBase64String(worksheetBaseImpl.SaltValue);
                        if (worksheetBaseImpl.SpinCount != 500)
                        {
                            sheetProps.SpinCount = (int)worksheetBaseImpl.SpinCount;
                        }
                    }
                }
            }

            // Order matters here. Rows and cells must exist before ProcessShapes places
            // alternative text through GetCell. ProcessImage must run before ProcessShapes because
            // it replaces ImageColl with a new list, while ProcessShapes only appends to it.
            ProcessSheetContent(worksheetImpl, sheetProps, usedRangeModel, workbook, openRequest, workbookUtil, workbookImpl);
            ProcessNote(worksheetImpl, sheetProps);
            ProcessHyperlink(worksheetImpl, sheetProps);

            if (isConditionalFormatEnabled)
            {
                ProcessConditionalFormats(worksheetImpl, sheetProps);
            }

            if (isChartEnabled)
            {
                ProcessChart(worksheetImpl, sheetProps);
            }

            if (isImageEnabled)
            {
                ProcessImage(worksheetImpl, sheetProps);
                ProcessShapes(worksheetImpl, sheetProps);
            }

            ProcessThreadedComments(worksheetImpl, sheetProps);

            // The selection is converted the same way as in the JSON path.
            List<SelectionRecord> selections = worksheetImpl.Selections;
            if (selections.Count > 0)
            {
                var addr = selections[0].Addr[0];
                string selectRange = RangeImpl.GetCellName(addr.m_FirstCol + 1, addr.m_usFirstRow + 1) + ":" +
                    RangeImpl.GetCellName(addr.m_LastCol + 1, addr.m_usLastRow + 1);
                sheetProps.SelectedRange = selectRange;
            }
        }

        /// <summary>
        /// This method provides collection of sheet and cell information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheetImpl">Excel worksheet Impl </param>
        /// <param name="sheetProps">Sheet model </param>
        /// <param name="usedRange">Used range of the sheet </param>
        /// <param name="workbook">Excel document </param>
        /// <param name="openRequest">Basic information from open request</param>
        /// <param name="workbookImpl">WorkbookImpl  </param>
        private static void ProcessSheetContent(WorksheetImpl worksheetImpl, SheetModel sheetProps, UsedRangeModel usedRange, IWorkbook workbook, OpenRequest openRequest, WorkbookUtil workbookUtil, WorkbookImpl workbookImpl)
        {

            // Loop bounds are 1-based counts derived from the 0-based used range, so RowIndex 9
            // gives 10 rows.
            int rowIdx = 1, rowCount = (usedRange.RowIndex) + 1;
            int colCount = (usedRange.ColIndex) + 1;

            IApplication application = worksheetImpl.Application;
            Syncfusion.XlsIO.Parser.Biff_Records.ColumnInfoRecord[] colsInfo = worksheetImpl.ColumnInformation;

            List<ColumnModel> columns = new List<ColumnModel>();
            // addIdx is true after a column was skipped, so the next stored column gets an
            // explicit Index.
            bool addIdx = false;
            // Library columns start from 1, the Spreadsheet columns from 0
            // Defining custom cell attributes
            List<CellModel> cells = new List<CellModel>();
            // Per-row state shared with the local functions: cellCount counts cells that got any
            // data or style, and maxCol holds the 1-based column of the last such cell.
            int colIdx = 1, cellCount = 0, maxCol = 0;
            IMigrantRange xlRange = worksheetImpl.MigrantRange;
            bool isManualCalculationEnabled = openRequest.IsManualCalculationEnabled;
            // Defaults when no parse options are provided.
            bool includeStyles = true;
            bool includeFormat = true;
            bool isIncludeMergedCell = true;
            bool includeFormula = true;
            bool includeValidation = true;

            if (openRequest.ParseOptions != null)
            {
                includeStyles = !openRequest.ParseOptions.IgnoreStyle;
                includeFormat = !openRequest.ParseOptions.IgnoreFormat;
                isIncludeMergedCell = !openRequest.ParseOptions.IgnoreMergedCell;
                includeFormula = !openRequest.ParseOptions.IgnoreFormula;
                includeValidation = !openRequest.ParseOptions.IgnoreValidation;
            }

            // format used to carry the date time default start time
            string format; string formatCode;
            string formula;
            string cellVal;
            double numCellVal;
            bool styleApplied;
            CellStyleModel style;
            Color bgColor, fColor;
            IFont fontStyle;
            IBorders borders;
            IBorder border;
            bool updated;
            CellModel spreadCell;
            IExtendedFormat cellStyle;
            ColumnModel column;
            int colWidth;
            RowModel row = null;
            double rowHgt;
            RowStorage rowStorage;
            List<RowModel> rows = new List<RowModel>();

            // InitRowCol creates the first row model. The local functions below all read and write
            // the variables declared above.
            InitRowCol();

            // The first row also prepares the columns
            #region Cells
            while (colIdx <= colCount)
            {
                // Row 1 is handled on its own so that one pass over its columns also builds the
                // column models.
                InitCell();
                ProcessColumn();
                colIdx++;
            }
            // Add cells to row
            ProcessRowContent();
            #endregion

            // Columns beyond the used range with custom settings
            int maxColCount = colsInfo.Length - 1;
            // Columns past the used range are scanned only when the used range is not limited to
            // values, stopping below the last ColumnInformation index. No cells are built for
            // them.
            if (colCount < maxColCount && !openRequest.UsedRangeIncludesValuesOnly)
            {
                colIdx = colCount + 1;
                while (colIdx < maxColCount)
                {
                    ProcessColumn();
                    colIdx++;
                }
            }

            // Columns stays unset when no column needed an entry.
            if (columns.Count > 0)
            {
                sheetProps.Columns = columns;
            }

            // Row 1 is done, so the remaining rows start at 2 and get fresh cell lists but no
            // column work.
            rowIdx++;
            while (rowIdx <= rowCount)
            {
                InitRowCol();
                cellCount = 0; maxCol = 0;
                colIdx = 1;
                cells = new List<CellModel>();
                while (colIdx <= colCount)
                {
                    InitCell();
                    colIdx++;
                }
                ProcessRowContent();
                rowIdx++;
            }
            sheetProps.Rows = rows;
            // Merged cells and validations are added after all rows are built.
            if (isIncludeMergedCell)
            {
                ProcessMergedCells(worksheetImpl, sheetProps);
            }
            if (includeValidation)
            {
                ProcessDataValidation(worksheetImpl, sheetProps);
            }

            // Builds the model for the cell at rowIdx, colIdx and always appends it, empty or not.
            // updated records whether it holds anything, and ProcessRowContent later trims the
            // empty tail.
            void InitCell()
            {
                spreadCell = new CellModel();
                xlRange.ResetRowColumn(rowIdx, colIdx);
                cellStyle = xlRange.CellStyle;
                updated = false;
                // Relies on IsProtected having been set by ProcessWorkSheet before this method
                // runs.
                if (!cellStyle.Locked && sheetProps.IsProtected)
                {
                    spreadCell.IsLocked = false;
                    updated = true;
                }

                if (includeFormat)
                {
                    // Unlike the JSON path, every non-General format is rewritten from its
                    // backslash-free code. A date code drops the locale prefixes, a code with "$"
                    // in quotes keeps the raw format, a [$-409] prefix is removed, and anything
                    // else is stored without backslashes.
                    format = xlRange.NumberFormat;
                    if (!format.Equals("General", StringComparison.OrdinalIgnoreCase))
                    {
                        INumberFormat nfSettings = cellStyle.NumberFormatSettings;
                        formatCode = nfSettings.FormatString.Replace("\\", "");
                        if (nfSettings.FormatType == ExcelFormatType.DateTime)
                        {
                            if (formatCode == "[$-F400]h:mm:ss AM/PM")
                            {
                                // same as the casting to datetime value
                                spreadCell.Format = CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern == "HH:mm:ss" ? "HH:mm:ss" : "h:mm:ss AM/PM";
                            }
                            else
                            {
                                spreadCell.Format = formatCode.Replace("[$-F400]", "").Replace("[$-F800]", "").Replace("[$-409]", "");
                            }
                        }
                        else
                        {
                            // Dollar symbol and currency and accounting custom and some built in formats are maintained as
                            // $#,##0.00 locale dependent, so no need to maintain invariant culture
                            if (formatCode.Contains("\"$\""))
                            {
                                spreadCell.Format = format;
                            }
                            else if (formatCode.Contains("[$-409]"))
                            {
                                spreadCell.Format = formatCode.Replace("[$-409]", "");
                            }
                            else
                            {
                                spreadCell.Format = formatCode;
                            }
                        }
                        updated = true;
                    }
                }


                // Wrap true is recorded first. A later Wrap false for text with a line break
                // happens only when WrapText is off, so it never overwrites this value.
                if (cellStyle.WrapText)
                {
                    spreadCell.Wrap = true;
                    updated = true;
                }

                formula = xlRange.Formula;
                cellVal = xlRange.Value;

                if (formula != null)
                {
                    if (includeFormula)
                    {
                        //Show formula only for Dynamic ranges
                        if (xlRange.HasFormulaArray && (formula.StartsWith("=UNIQUE(") || formula.StartsWith("=SORT(")))
                        {
                            // This is the same anchor test as in the JSON path; rowIdx and colIdx
                            // are already 1-based.
                            ArrayRecord aRec = worksheetImpl.CellRecords.GetArrayRecord(rowIdx, colIdx);
                            if (aRec != null && aRec.FirstRow + 1 == rowIdx && aRec.FirstColumn + 1 == colIdx)
                            {
                                spreadCell.Formula = formula;
                                if (isManualCalculationEnabled)
                                {
                                    spreadCell.Value = xlRange.DisplayText;
                                }
                                updated = true;
                            }
                        }
                        else
                        {
                            // The fallback to the formula text and the "=[" exclusion match
                            // ProcessCellCore.
                            if (string.IsNullOrEmpty(cellVal))
                            {
                                cellVal = formula;
                            }

                            if (cellVal.IndexOf("=[") != 0)
                            {
                                spreadCell.Formula = cellVal;
                                // Here the display text is stored whenever manual calculation is
                                // on, even when it is empty.
                                if (isManualCalculationEnabled)
                                {
                                    spreadCell.Value = xlRange.DisplayText;
                                }
                                updated = true;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(xlRange.DisplayText))
                    {
                        spreadCell.Value = xlRange.DisplayText;
                        updated = true;
                    }
                }
                else
                {
                    numCellVal = xlRange.Number;
                    if (Double.IsNaN(numCellVal))
                    {
                        if (!string.IsNullOrEmpty(cellVal))
                        {
                            spreadCell.Value = cellVal;
                            if (!cellStyle.WrapText && cellVal.Contains("\n"))
                            {
                                spreadCell.Wrap = false;
                            }
                            updated = true;
                        }
                    }
                    else
                    {
                        // Numbers are stored as invariant-culture text, so 1234.5 becomes
                        // "1234.5".
                        cellVal = Convert.ToString(numCellVal, CultureInfo.InvariantCulture);
                        if (!string.IsNullOrEmpty(cellVal))
                        {
                            spreadCell.Value = cellVal;
                            updated = true;
                        }
                    }
                }

                if (includeStyles)
                {
                    styleApplied = false;
                    style = new CellStyleModel();
                    bgColor = cellStyle.Color;
                    if (bgColor.R != 255 || bgColor.G != 255 || bgColor.B != 255)
                    {
                        style.BackgroundColor = "#" + RgbToHex(bgColor.R, bgColor.G, bgColor.B);
                        styleApplied = true;
                    }
                    fontStyle = cellStyle.Font;
                    fColor = fontStyle.RGBColor;
                    if (fColor.R != 0 || fColor.G != 0 || fColor.B != 0)
                    {
                        style.Color = "#" + RgbToHex(fColor.R, fColor.G, fColor.B);
                        styleApplied = true;
                    }
                    if (fontStyle.FontName != "Calibri")
                    {
                        style.FontFamily = fontStyle.FontName;
                        styleApplied = true;
                    }
                    if (fontStyle.Size != 11)
                    {
                        style.FontSize = fontStyle.Size.ToString(CultureInfo.InvariantCulture) + "pt";
                        styleApplied = true;
                    }
                    if (fontStyle.Bold)
                    {
                        style.FontWeight = SpreadsheetFontStyle.Bold;
                        styleApplied = true;
                    }
                    if (fontStyle.Italic)
                    {
                        style.FontStyle = SpreadsheetFontStyle.Italic;
                        styleApplied = true;
                    }
                    // Bottom is the default vertical alignment, so it is not written
                    if (cellStyle.VerticalAlignment != ExcelVAlign.VAlignBottom)
                    {
                        if (cellStyle.VerticalAlignment == ExcelVAlign.VAlignCenter)
                        {
                            style.VerticalAlign = SpreadsheetVerticalAlign.Middle;
                            styleApplied = true;
                        }
                        else if (cellStyle.VerticalAlignment == ExcelVAlign.VAlignTop)
                        {
                            style.VerticalAlign = SpreadsheetVerticalAlign.Top;
                            styleApplied = true;
                        }
                    }
                    if (cellStyle.HorizontalAlignment != ExcelHAlign.HAlignGeneral)
                    {
                        if (cellStyle.HorizontalAlignment == ExcelHAlign.HAlignLeft)
                        {
                            style.TextAlign = SpreadsheetTextAlign.Left;
                            styleApplied = true;
                        }
                        else if (cellStyle.HorizontalAlignment == ExcelHAlign.HAlignCenter)
                        {
                            style.TextAlign = SpreadsheetTextAlign.Center;
                            styleApplied = true;
                        }
                        else if (cellStyle.HorizontalAlignment == ExcelHAlign.HAlignRight)
                        {
                            style.TextAlign = SpreadsheetTextAlign.Right;
                            styleApplied = true;
                        }
                    }
                    if (cellStyle.IndentLevel != 0)
                    {
                        if (style.TextAlign != SpreadsheetTextAlign.Right)
                        {
                            // There is no direct API to find Text indentation
                            float pixelWidth = workbookUtil.GetIndentPixelWidth(fontStyle) * 3;
                            style.TextIndent = ((int)Math.Round(cellStyle.IndentLevel * pixelWidth)).ToString() + "px";
                        }
                        styleApplied = true;
                    }
                    if (fontStyle.Strikethrough)
                    {
                        style.TextDecoration = fontStyle.Underline == ExcelUnderline.Single ? "underline line-through" : "line-through";
                        styleApplied = true;
                    }
                    else if (fontStyle.Underline == ExcelUnderline.Single)
                    {
                        style.TextDecoration = "underline";
                        styleApplied = true;
                    }
                    // Here HasBorder alone marks the cell as styled, even if every edge's line
                    // style is None.
                    if (cellStyle.HasBorder)
                    {
                        borders = cellStyle.Borders;
                        border = borders[ExcelBordersIndex.EdgeLeft];
                        if (border.LineStyle != ExcelLineStyle.None)
                        {
                            style.BorderLeft = GetBorder(border);
                        }
                        border = borders[ExcelBordersIndex.EdgeRight];
                        if (border.LineStyle != ExcelLineStyle.None)
                        {
                            style.BorderRight = GetBorder(border);
                        }
                        border = borders[ExcelBordersIndex.EdgeTop];
                        if (border.LineStyle != ExcelLineStyle.None)
                        {
                            style.BorderTop = GetBorder(border);
                        }
                        border = borders[ExcelBordersIndex.EdgeBottom];
                        if (border.LineStyle != ExcelLineStyle.None)
                        {
                            style.BorderBottom = GetBorder(border);
                        }
                        styleApplied = true;
                    }
                    if (styleApplied)
                    {
                        spreadCell.Style = style;
                        updated = true;
                    }

                    // Rich text is read only when styles are included. All runs are collected, but
                    // the list is kept only if at least one run has a style.
                    if (xlRange.HasRichText)
                    {
                        RangeRichTextString xlRichText = xlRange.RichText as RangeRichTextString;
                        List<IFont> fonts;
                        List<RichTextModel> richTextCollection = new List<RichTextModel>();
                        RichTextModel richTextModel;
                        List<string> texts = workbookImpl.GetDrawString(xlRange.Text, xlRichText, out fonts, fontStyle);
                        bool isStyleApplied = false;
                        for (int i = 0, textLength = texts.Count; i < textLength; i++)
                        {
                            string text = texts[i];
                            IFont richTextFont = fonts[i];
                            richTextModel = new RichTextModel { Text = text };
                            Color color = richTextFont.RGBColor;
                            bool isColorChanged = color.R != 0 || color.G != 0 || color.B != 0;
                            if (richTextFont.Superscript || richTextFont.Subscript || richTextFont.Bold || richTextFont.Italic ||
                                isColorChanged || richTextFont.FontName != "Calibri" || richTextFont.Size != 11 ||
                                richTextFont.Underline == ExcelUnderline.Single || richTextFont.Strikethrough)
                            {
                                richTextModel.Style = new CellStyleModel();
                                if (richTextFont.Superscript)
                                {
                                    richTextModel.Style.VerticalAlign = SpreadsheetVerticalAlign.Super;
                                }
                                else if (richTextFont.Subscript)
                                {
                                    richTextModel.Style.VerticalAlign = SpreadsheetVerticalAlign.Sub;
                                }
                                if (richTextFont.Bold)
                                {
                                    richTextModel.Style.FontWeight = SpreadsheetFontStyle.Bold;
                                }
                                if (richTextFont.Italic)
                                {
                                    richTextModel.Style.FontStyle = SpreadsheetFontStyle.Italic;
                                }
                                if (isColorChanged)
                                {
                                    richTextModel.Style.Color = "#" + RgbToHex(color.R, color.G, color.B);
                                }
                                if (richTextFont.FontName != "Calibri")
                                {
                                    richTextModel.Style.FontFamily = richTextFont.FontName;
                                }
                                if (richTextFont.Size != 11)
                                {
                                    richTextModel.Style.FontSize = richTextFont.Size.ToString(CultureInfo.InvariantCulture) + "pt";
                                }
                                List<string> textDecorations = new List<string>();
                                if (richTextFont.Underline == ExcelUnderline.Single)
                                {
                                    textDecorations.Add("underline");
                                }
                                if (richTextFont.Strikethrough)
                                {
                                    textDecorations.Add("line-through");
                                }
                                if (textDecorations.Count > 0)
                                {
                                    richTextModel.Style.TextDecoration = string.Join(" ", textDecorations);
                                }
                                isStyleApplied = true;

                            }
                            richTextCollection.Add(richTextModel);
                        }
                        //do not record any cells that do not have style applied. 
                        //Just for JSON size performance optimization - only material designs with style applied will have this property set
                        if (isStyleApplied)
                        {
                            spreadCell.RichText = richTextCollection;
                            updated = true;
                        }
                    }
                }

                // Every cell is added to the row, so list positions match columns until the trim.
                if (updated)
                {
                    cellCount++; maxCol = colIdx;
                }
                cells.Add(spreadCell);
            }

            // Applies the same column tests as ProcessColumnCore. The width is read only when the
            // column has a record, and hidden columns use their hidden width.
            void ProcessColumn()
            {
                column = new ColumnModel();
                updated = false;
                if (!worksheetImpl.GetDefaultColumnStyle(colIdx).Locked)
                {
                    column.IsLocked = false;
                    updated = true;
                }

                if (colsInfo[colIdx] != null)
                {
                    if (colsInfo[colIdx].IsHidden)
                    {
                        colWidth = worksheetImpl.GetHiddenColumnWidthInPixels(colIdx);
                        column.Hidden = true;
                        updated = true;
                    }
                    else
                    {
                        colWidth = worksheetImpl.GetColumnWidthInPixels(colIdx);
                    }
                    if (colWidth != 64)
                    { // Default width for col is 64px
                        column.Width = colWidth <= 15 ? 15 : colWidth; // 15px for device enhancement
                        updated = true;
                    }

                }

                // A stored column clears addIdx and a skipped one sets it. With columns 1 and 2
                // default and column 3 custom, column 3 gets Index 2.
                if (updated)
                {
                    if (addIdx)
                    {
                        column.Index = colIdx - 1; // Index starts with 1 in excel
                    }
                    columns.Add(column);
                    addIdx = false;
                }
                else
                {
                    addIdx = true;
                }
            }

            // Cells after the last used column are dropped: ten cells with the last data in column
            // 4 keep four. A row without any used cell keeps Cells null. The row itself is always
            // added, so Rows[i] is row i + 1.
            void ProcessRowContent()
            {
                if (cellCount != 0)
                {
                    if (maxCol < cells.Count)
                    {
                        cells.RemoveRange(maxCol, cells.Count - maxCol);
                    }
                    row.Cells = cells;
                }
                // Create rows to append
                rows.Add(row);
            }

            // Hidden rows (height 0) take their pixel height from GetHiddenRowHeightInPixels, and
            // other rows are converted from points. Height is stored only when it differs from
            // StandardHeight.
            void InitRowCol()
            {
                // Create new row.
                row = new RowModel();

                // Row [Height]
                rowHgt = worksheetImpl.GetRowHeight(rowIdx);
                if (rowHgt == 0)
                {
                    rowHgt = worksheetImpl.GetHiddenRowHeightInPixels(rowIdx);
                    row.Hidden = true;
                }
                else
                {
                    rowHgt = application.ConvertUnits(rowHgt, MeasureUnits.Point, MeasureUnits.Pixel);
                }
                if (rowHgt != sheetProps.StandardHeight)
                {
                    row.Height = rowHgt;
                }

                // Apply custom height to the row.
                rowStorage = WorksheetHelper.GetOrCreateRow(worksheetImpl, rowIdx, false);
                // The row storage may be null; only a stored row with IsBadFontHeight sets
                // CustomHeight.
                if (rowStorage != null && rowStorage.IsBadFontHeight)
                {
                    row.CustomHeight = true;
                }
            }
        }

        private static void ProcessMergedCells(WorksheetImpl worksheetImpl, SheetModel sheetProps)
        {
            // Model version of merged cells. The list is created whenever the array exists, even
            // if no region has more than one cell.
            IRange[] mergedCells = worksheetImpl.MergedCells;
            if (mergedCells != null)
            {
                int count = mergedCells.Length;
                sheetProps.MergedCells = new List<MergedCellModel>();
                for (int i = 0; i < count; i++)
                {
                    IRange cell = mergedCells[i];
                    int rowSpan = cell.Rows.Length;
                    int colSpan = cell.Columns.Length;
                    if (rowSpan > 1 || colSpan > 1)
                    {
                        MergedCellModel mergedModel = new MergedCellModel();
                        mergedModel.RowSpan = rowSpan;
                        mergedModel.ColSpan = colSpan;
                        mergedModel.Address = new int[] { cell.Row - 1, cell.Column - 1 };
                        sheetProps.MergedCells.Add(mergedModel);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the current culture decimal separator with the invariant one.
        /// </summary>
        /// <param name="val">Value to parse</param>
        private static string ParseDecimalSeparator(string val)
        {
            // Nothing changes when the current culture already uses the invariant ".". Otherwise
            // each current decimal separator in the text becomes ".", so "12,75" becomes "12.75"
            // under a comma-decimal culture.
            if (CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator && val.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                val = val.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
            }
            return val;
        }

        /// <summary>
        /// This method provides collection of chart information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model </param>
        private static void ProcessChart(WorksheetImpl worksheet, SheetModel sheetProps)
        {
            // Model counterpart of ProcessChartModelCore, storing the same chart fields in a
            // ChartModel per accepted chart.
            int chartsCount = worksheet.Charts.Count;
            if (chartsCount == 0)
            {
                return;
            }

            sheetProps.ChartColl = new List<ChartModel>();
            for (int i = 0; i < chartsCount; i++)
            {
                ChartShapeImpl chart = worksheet.Charts[i] as ChartShapeImpl;
                bool isDataRangeExists = chart.DataRange != null;
                if ((isDataRangeExists || chart.Series.Count > 0) && string.IsNullOrEmpty(chart.ChartObject.PreservedPivotSource))
                {
                    ChartModel chartModel = new ChartModel();
                    SpreadsheetChartType spreadsheetChartType = GetChartType(chart.ChartType);
                    if (spreadsheetChartType != SpreadsheetChartType.None)
                    {
                        chartModel.Type = spreadsheetChartType;
                    }
                    chartModel.Height = chart.Height;
                    chartModel.Width = chart.Width;
                    chartModel.Top = chart.Top;
                    chartModel.Left = chart.Left;
                    chartModel.Address = new int[] { chart.TopRow - 1, chart.LeftColumn - 1 };

                    if (chart.IsSeriesInRows)
                    {
                        chartModel.IsSeriesInRows = chart.IsSeriesInRows;
                    }
                    bool isChartUpdated = false;
                    if (isDataRangeExists)
                    {
                        string dataRange = chart.DataRange.AddressLocal;
                        if (!dataRange.Contains(",")) //No multi series.
                        {
                            // Applies the same sheet-name cleanup as ProcessChartModelCore.
                            chartModel.Range = chart.DataRange.Address.Split('!')[0].Trim('\'').Replace("''", "'") + "!" + dataRange;
                            isChartUpdated = true;
                        }
                    }

                    // Here the series are collected first. The category range is added after the
                    // loop, attached to the first series and placed at the front of the combined
                    // range.
                    if (!isChartUpdated && chart.Series.Count > 0)
                    {
                        string sheetName = "";
                        IRange valueRange;
                        List<SeriesItem> series = new List<SeriesItem>();
                        List<string> ranges = new List<string>();
                        foreach (IChartSerie chartSeries in chart.Series)
                        {
                            valueRange = chartSeries.Values;
                            if (valueRange != null && !(valueRange is ExternalRange) && valueRange.AddressLocal != null)
                            {
                                if (sheetName == "")
                                {
                                    string reference = valueRange.AddressGlobal;
                                    if (reference != null && reference.Contains('!'))
                                    {
                                        int index = reference.Split(',')[0].LastIndexOf('!');
                                        sheetName = reference.Substring(0, index);
                                    }
                                }

                                SeriesItem seriesItem = new SeriesItem();
                                string range = valueRange.AddressLocal;
                                string localRange = range; // Range used in the corresponding chart series range

                                if (chartSeries.NameRange != null)
                                {
                                    // Series name with range.
                                    string nameRange = chartSeries.NameRange.AddressLocal;
                                    if (!string.IsNullOrEmpty(nameRange))
                                    {
                                        string[] rangeAreas = localRange.Split(',');
                                        if (rangeAreas[0].Contains(":"))
                                        {
                                            string lastCell = rangeAreas[0].Split(':')[1];
                                            rangeAreas[0] = nameRange + ":" + lastCell;
                                        }

                                        localRange = string.Join(" ", rangeAreas);
                                        seriesItem.Name = "=" + nameRange;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(chartSeries.Name))
                                {
                                    seriesItem.Name = chartSeries.Name;
                                }
                                ranges.Add(localRange.Replace(",", " "));
                                seriesItem.Range = range.Replace(",", " ");
                                series.Add(seriesItem);
                            }
                        }
                        if (series.Count > 0)
                        {
                            chartModel.Series = series;
                            IRange catRange = null;
                            if (chart.PrimaryCategoryAxis != null)
                            {
                                catRange = chart.PrimaryCategoryAxis.CategoryLabels;
                            }
                            if (catRange != null && !string.IsNullOrEmpty(catRange.AddressLocal))
                            {
                                string catValue = catRange.AddressLocal.Replace(",", " ");
                                ranges.Insert(0, catValue);
                                series[0].Category = catValue;
                            }
                        }
                        // The combined range is built as in the JSON path. With no valid series,
                        // both parts are empty and Range is an empty string.
                        chartModel.Range = sheetName + (sheetName == "" ? "" : "!") + string.Join(" ", ranges);
                    }
                    if (chart.ChartTitle != null)
                    {
                        chartModel.Title = chart.ChartTitle;
                    }
                    // PrimaryXAxis and PrimaryYAxis are still null here because the model was just
                    // created, so only the existence of the library axis decides.
                    if (chartModel.PrimaryXAxis == null && chart.PrimaryCategoryAxis != null)
                    {
                        chartModel.PrimaryXAxis = new SpreadsheetAxisModel();
                        if (chart.PrimaryCategoryAxis.Title != null)
                        {
                            chartModel.PrimaryXAxis.Title = chart.PrimaryCategoryAxis.Title;
                        }
                        // Axis are not visible
                        if (!chart.PrimaryCategoryAxis.Visible)
                        {
                            chartModel.PrimaryXAxis.Visible = false;
                        }
                        // Tick labels are not visible
                        if (chart.PrimaryCategoryAxis.TickLabelPosition == ExcelTickLabelPosition.TickLabelPosition_None)
                        {
                            chartModel.PrimaryXAxis.LabelStyle = new SpreadsheetChartLabelStyleModel { Size = "0px" };
                        }
                        // Major tick lines are not visible
                        if (chart.PrimaryCategoryAxis.MajorTickMark == ExcelTickMark.TickMark_None)
                        {
                            chartModel.PrimaryXAxis.MajorTickLines = new SpreadsheetChartTickLineModel { Width = 0 };
                        }
                    }

                    if (chartModel.PrimaryYAxis == null && chart.PrimaryValueAxis != null)
                    {
                        chartModel.PrimaryYAxis = new SpreadsheetAxisModel();
                        if (chart.PrimaryValueAxis.Title != null)
                        {
                            chartModel.PrimaryYAxis.Title = chart.PrimaryValueAxis.Title;
                        }
                        // Axis are not visible
                        if (!chart.PrimaryValueAxis.Visible)
                        {
                            chartModel.PrimaryYAxis.Visible = false;
                        }
                        // Tick labels are not visible
                        if (chart.PrimaryValueAxis.TickLabelPosition == ExcelTickLabelPosition.TickLabelPosition_None)
                        {
                            chartModel.PrimaryYAxis.LabelStyle = new SpreadsheetChartLabelStyleModel { Size = "0px" };
                        }
                        // Major tick lines are not visible
                        if (chart.PrimaryValueAxis.MajorTickMark == ExcelTickMark.TickMark_None)
                        {
                            chartModel.PrimaryYAxis.MajorTickLines = new SpreadsheetChartTickLineModel { Width = 0 };
                        }
                    }

                    // LegendSettings and, further down, DataLabelSettings are always created, so
                    // these objects exist even when they carry no values.
                    if (chartModel.LegendSettings == null)
                    {
                        chartModel.LegendSettings = new SpreadsheetLegendSettingsModel();
                    }
                    if (chart.HasLegend)
                    {
                        chartModel.LegendSettings.Position = GetLegendPosition(chart.Legend.Position);
                    }
                    else
                    {
                        chartModel.LegendSettings.Visible = false;
                    }
                    // axis gridlines
                    if (chart.PrimaryCategoryAxis.HasMajorGridLines || chart.PrimaryValueAxis.HasMajorGridLines)
                    {
                        // When either axis has major gridlines, both axis models get a gridline
                        // object, and width 1 is set only on the axis that has them.
                        chartModel.PrimaryXAxis.MajorGridLines = new SpreadsheetChartGridLinesModel();
                        if (chart.PrimaryCategoryAxis.HasMajorGridLines)
                        {
                            chartModel.PrimaryXAxis.MajorGridLines.Width = 1;
                        }
                        chartModel.PrimaryYAxis.MajorGridLines = new SpreadsheetChartGridLinesModel();
                        if (chart.PrimaryValueAxis.HasMajorGridLines)
                        {
                            chartModel.PrimaryYAxis.MajorGridLines.Width = 1;
                        }
                    }
                    if (chart.PrimaryCategoryAxis.HasMinorGridLines || chart.PrimaryValueAxis.HasMinorGridLines)
                    {
                        // Minor gridlines follow the same rule as major ones.
                        chartModel.PrimaryXAxis.MinorGridLines = new SpreadsheetChartGridLinesModel();
                        if (chart.PrimaryCategoryAxis.HasMinorGridLines)
                        {
                            chartModel.PrimaryXAxis.MinorGridLines.Width = 1;
                        }
                        chartModel.PrimaryYAxis.MinorGridLines = new SpreadsheetChartGridLinesModel();
                        if (chart.PrimaryValueAxis.HasMinorGridLines)
                        {
                            chartModel.PrimaryYAxis.MinorGridLines.Width = 1;
                        }
                    }

                    if (chartModel.DataLabelSettings == null)
                    {
                        chartModel.DataLabelSettings = new SpreadsheetDataLabelSettingsModel();
                    }
                    if (chart.Series[0] != null)
                    {
                        if (chart.Series[0].DataPoints?.DefaultDataPoint?.DataLabels != null)
                        {
                            SpreadsheetChartLabelPosition labelPosition = GetDataLabelPosition(chart.Series[0].DataPoints.DefaultDataPoint.DataLabels.Position);
                            if (labelPosition != SpreadsheetChartLabelPosition.Auto)
                            {
                                chartModel.DataLabelSettings.Position = labelPosition;
                                chartModel.DataLabelSettings.Visible = true;
                            }
                        }
                        if (chart.Series[0].SerieFormat != null)
                        {
                            IChartSerieDataFormat serieFormat = chart.Series[0].SerieFormat;
                            // Marker settings here depend only on the library type name containing
                            // "Marker" and "Line", with no test on the mapped type.
                            if (chart.ChartType.ToString().IndexOf("Marker") > -1 && chart.ChartType.ToString().IndexOf("Line") > -1)
                            {
                                chartModel.MarkerSettings = new SpreadsheetMarkerSettingsModel { Visible = true, Size = serieFormat.MarkerSize };
                                if (serieFormat.MarkerStyle == ExcelChartMarkerType.Diamond)
                                    chartModel.MarkerSettings.Shape = SpreadsheetChartShape.Diamond;
                                else if (serieFormat.MarkerStyle == ExcelChartMarkerType.Triangle)
                                    chartModel.MarkerSettings.Shape = SpreadsheetChartShape.Triangle;
                                else if (serieFormat.MarkerStyle == ExcelChartMarkerType.PlusSign)
                                    chartModel.MarkerSettings.Shape = SpreadsheetChartShape.Plus;
                                Color markerFillColor = serieFormat.MarkerBackgroundColor;
                                Color markerBorderColor = serieFormat.MarkerForegroundColor;

                                // As in the JSON path, a color named "0" means no fill or no
                                // border color.
                                if (markerFillColor.Name == "0")
                                    chartModel.MarkerSettings.IsFilled = false;
                                else
                                    chartModel.MarkerSettings.Fill = "#" + RgbToHex(markerFillColor.R, markerFillColor.G, markerFillColor.B);
                                if (markerBorderColor.Name != "0")
                                {
                                    chartModel.MarkerSettings.Border = new SpreadsheetBorderModel
                                    {
                                        Color = "#" + RgbToHex(markerBorderColor.R, markerBorderColor.G, markerBorderColor.B)
                                    };
                                }
                            }
                        }
                    }
                    sheetProps.ChartColl.Add(chartModel);
                }
            }
        }

        /// <summary>
        /// This method provides collection of shapes information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model</param>
        private static void ProcessShapes(WorksheetImpl worksheet, SheetModel sheetProps)
        {
            // Runs after ProcessImage and appends to its ImageColl, creating the list only if it
            // does not exist yet.
            int shapesCount = worksheet.Shapes.Count;
            if (shapesCount == 0)
            {
                return;
            }
            if (sheetProps.ImageColl == null)
            {
                sheetProps.ImageColl = new List<ImageModel>();
            }
            for (int i = 0; i < shapesCount; i++)
            {
                ShapeImpl shape = worksheet.Shapes[i] as ShapeImpl;
                // An alternative-text shape puts its alternative text into the cell under its
                // top-left corner when that cell is empty. GetCell creates the row or cell if
                // needed.
                if (shape.ShapeType == ExcelShapeType.AltText)
                {
                    CellModel cell = GetCell(sheetProps, shape.TopRow - 1, shape.LeftColumn - 1);
                    if (string.IsNullOrEmpty(cell.Value) && !string.IsNullOrEmpty(shape.AlternativeText))
                    {
                        cell.Value = shape.AlternativeText;
                    }
                }

                // A picture-filled non-chart shape is stored with the same fields as in the JSON
                // path.
                if (shape.ShapeType != ExcelShapeType.Chart && shape.Fill != null && shape.Fill.FillType == ExcelFillType.Picture)
                {
                    Image image = shape.Fill.Picture;
                    if (image != null && shape.IsShapeVisible)
                    {
                        ImageModel imageModel = new ImageModel();
                        imageModel.Height = shape.HeightDouble;
                        imageModel.Width = shape.WidthDouble;
                        imageModel.Top = shape.TopDouble;
                        imageModel.Left = shape.LeftDouble;
                        imageModel.PreservePos = true;
                        byte[] imageData = ImageToByteArray(image);
                        imageModel.Src = "data:image/jpeg;base64," + Convert.ToBase64String(imageData, 0, imageData.Length);
                        imageModel.Address = new int[] { shape.TopRow - 1, shape.LeftColumn - 1 };
                        sheetProps.ImageColl.Add(imageModel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cell model at a 0-based row and column, padding the row's Cells with empty
        /// models as needed. With 2 cells and colIndex 4, three are added and Cells[4] is returned.
        /// This restores positions removed by the trim in ProcessRowContent.
        /// </summary>
        private static CellModel GetCell(SheetModel sheetProps, int rowIndex, int colIndex)
        {
            RowModel rowModel = GetRow(sheetProps, rowIndex);
            if (rowModel.Cells == null)
            {
                rowModel.Cells = new List<CellModel>();
            }
            int length = rowModel.Cells.Count;
            if (colIndex >= rowModel.Cells.Count)
            {
                do
                {
                    rowModel.Cells.Add(new CellModel());
                    length++;
                }
                while (colIndex >= length);
            }
            return rowModel.Cells[colIndex];
        }

        /// <summary>
        /// Rows inside the used range are found by position, since ProcessSheetContent stores one
        /// per row. Rows past it are found by Index among the entries after the used range, and a
        /// new RowModel with that Index is appended if none exists. With RowIndex 9, a request for
        /// row 14 searches from position 10.
        /// </summary>
        private static RowModel GetRow(SheetModel sheetProps, int rowIndex)
        {
            // With no rows list, one new row is created and returned, whatever rowIndex is.
            if (sheetProps.Rows == null)
            {
                RowModel newRm = new RowModel();
                sheetProps.Rows = new List<RowModel>() { newRm };
                return newRm;
            }
            else
            {
                if (rowIndex <= sheetProps.UsedRange.RowIndex)
                {
                    return sheetProps.Rows[rowIndex];
                }
                else
                {
                    for (int i = sheetProps.UsedRange.RowIndex + 1, rowCount = sheetProps.Rows.Count; i < rowCount; i++)
                    {
                        if (sheetProps.Rows[i].Index == rowIndex)
                        {
                            return sheetProps.Rows[i];
                        }
                    }
                    RowModel rm = new RowModel() { Index = rowIndex };
                    sheetProps.Rows.Add(rm);
                    return rm;
                }
            }
        }

        private static SpreadsheetChartLabelPosition GetDataLabelPosition(ExcelDataLabelPosition position)
        {
            // Center and inside base both map to Middle, above to Top, below to Bottom and outside
            // end to Outer. Anything else stays Auto, which callers treat as no explicit position.
            SpreadsheetChartLabelPosition lPosition = SpreadsheetChartLabelPosition.Auto;
            switch (position)
            {
                case ExcelDataLabelPosition.Center:
                case ExcelDataLabelPosition.InsideBase:
                    lPosition = SpreadsheetChartLabelPosition.Middle;
                    break;
                case ExcelDataLabelPosition.Above:
                    lPosition = SpreadsheetChartLabelPosition.Top;
                    break;
                case ExcelDataLabelPosition.Below:
                    lPosition = SpreadsheetChartLabelPosition.Bottom;
                    break;
                case ExcelDataLabelPosition.OutsideEnd:
                    lPosition = SpreadsheetChartLabelPosition.Outer;
                    break;
            }
            return lPosition;
        }

        private static SpreadsheetLegendPosition GetLegendPosition(ExcelLegendPosition position)
        {
            // Top, left, bottom and right map directly; any other position, such as a corner,
            // stays Auto.
            SpreadsheetLegendPosition legendPosition = SpreadsheetLegendPosition.Auto;
            switch (position)
            {
                case ExcelLegendPosition.Top:
                    legendPosition = SpreadsheetLegendPosition.Top;
                    break;
                case ExcelLegendPosition.Left:
                    legendPosition = SpreadsheetLegendPosition.Left;
                    break;
                case ExcelLegendPosition.Bottom:
                    legendPosition = SpreadsheetLegendPosition.Bottom;
                    break;
                case ExcelLegendPosition.Right:
                    legendPosition = SpreadsheetLegendPosition.Right;
                    break;
            }
            return legendPosition;
        }

        private static SpreadsheetChartType GetChartType(ExcelChartType type)
        {
            // Column is the default, so unlisted library types come out as Column. Line variants
            // with and without markers share one type, and markers are described separately.
            SpreadsheetChartType chartType = SpreadsheetChartType.Column;
            switch (type)
            {
                case ExcelChartType.Column_Clustered:
                    chartType = SpreadsheetChartType.Column;
                    break;
                case ExcelChartType.Column_Stacked:
                    chartType = SpreadsheetChartType.StackingColumn;
                    break;
                case ExcelChartType.Column_Stacked100:
                    chartType = SpreadsheetChartType.StackingColumn100;
                    break;
                case ExcelChartType.Line:
                case ExcelChartType.Line_Markers:
                    chartType = SpreadsheetChartType.Line;
                    break;
                case ExcelChartType.Line_Stacked:
                case ExcelChartType.Line_Stacked_Markers:
                    chartType = SpreadsheetChartType.StackingLine;
                    break;
                case ExcelChartType.Line_Stacked100:
                case ExcelChartType.Line_Stacked100_Markers:
                    chartType = SpreadsheetChartType.StackingLine100;
                    break;
                case ExcelChartType.Bar_Clustered:
                    chartType = SpreadsheetChartType.Bar;
                    break;
                case ExcelChartType.Bar_Stacked:
                    chartType = SpreadsheetChartType.StackingBar;
                    break;
                case ExcelChartType.Bar_Stacked100:
                    chartType = SpreadsheetChartType.StackingBar100;
                    break;
                case ExcelChartType.Area:
                    chartType = SpreadsheetChartType.Area;
                    break;
                case ExcelChartType.Area_Stacked:
                    chartType = SpreadsheetChartType.StackingArea;
                    break;
                case ExcelChartType.Area_Stacked100:
                    chartType = SpreadsheetChartType.StackingArea100;
                    break;
                case ExcelChartType.Scatter_Markers:
                case ExcelChartType.Scatter_Line:
                    chartType = SpreadsheetChartType.Scatter;
                    break;
                case ExcelChartType.Pie:
                    chartType = SpreadsheetChartType.Pie;
                    break;
                case ExcelChartType.Pie_Doughnut:
                    chartType = SpreadsheetChartType.Doughnut;
                    break;
            }
            return chartType;
        }

        /// <summary>
        /// This method is designed for Conditional Format and based on that applies to JSON object fields and properties.
        /// Provides spreadsheet cell conditional format model information for export document.
        /// </summary>
        /// <param name="worksheetImpl">WorksheetImpl</param>
        /// <param name="sheetProps">Sheet model</param>
        private static void ProcessConditionalFormats(WorksheetImpl worksheetImpl, SheetModel sheetProps)
        {
            // Model counterpart of ProcessConditionalFormatsCore. Each rule becomes a
            // ConditionalFormatModel in the same reverse order, and color scales, data bars and
            // icon sets get only a type.
            WorksheetConditionalFormats conditions = worksheetImpl.ConditionalFormats;
            int count = conditions.Count;
            if (count <= 0)
            {
                return;
            }

            List<ConditionalFormatModel> conditionalFormats = new List<ConditionalFormatModel>();
            for (int i = 0; i < count; i++)
            {
                ConditionalFormats cFormat = conditions[i];
                string range;
                ConditionalFormatImpl libFormat;
                ConditionalFormatModel condition;
                for (int j = cFormat.Count - 1; j >= 0; j--)
                {
                    libFormat = cFormat[j] as ConditionalFormatImpl;
                    if (libFormat == null || libFormat.FormatType == ExcelCFType.NoCondition)
                    {
                        continue;
                    }

                    // A model is created for every rule; unsupported rules leave through continue
                    // before being added.
                    condition = new ConditionalFormatModel();
                    range = string.Join(",", cFormat.CellsList);
                    if (libFormat.FormatType == ExcelCFType.ColorScale)
                    {
                        UpdateColorScaleType(condition, libFormat);
                    }
                    else if (libFormat.FormatType == ExcelCFType.DataBar)
                    {
                        UpdateDataBarType(condition, libFormat);
                    }
                    else if (libFormat.FormatType == ExcelCFType.IconSet)
                    {
                        UpdateIconSetType(condition, libFormat.IconSet.IconSet);
                    }
                    else
                    {
                        if (libFormat.FormatType == ExcelCFType.DuplicateValues)
                        {
                            condition.Type = SpreadsheetConditionalFormatType.Duplicate;
                        }
                        else if (libFormat.FormatType == ExcelCFType.UniqueValues)
                        {
                            condition.Type = SpreadsheetConditionalFormatType.Unique;
                        }
                        else if (libFormat.FormatType == ExcelCFType.AverageCondition)
                        {
                            if (libFormat.AboveBelowAverage.AverageType == ExcelCFAverageType.AboveAverage)
                            {
                                condition.Type = SpreadsheetConditionalFormatType.AboveAverage;
                            }
                            else if (libFormat.AboveBelowAverage.AverageType == ExcelCFAverageType.BelowAverage)
                            {
                                condition.Type = SpreadsheetConditionalFormatType.BelowAverage;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else if (libFormat.Operator == ExcelComparisonOperator.ContainsText)
                        {
                            condition.Type = SpreadsheetConditionalFormatType.ContainsText;
                            condition.Value = libFormat.Text;
                        }
                        else if (libFormat.FormatType == ExcelCFType.TopBottom)
                        {
                            ITopBottom topBottom = libFormat.TopBottom;
                            condition.Value = topBottom.Rank.ToString();
                            if (topBottom.Type == ExcelCFTopBottomType.Top)
                            {
                                condition.Type = topBottom.Percent ? SpreadsheetConditionalFormatType.Top10Percentage : SpreadsheetConditionalFormatType.Top10Items;
                            }
                            else
                            {
                                condition.Type = topBottom.Percent ? SpreadsheetConditionalFormatType.Bottom10Percentage : SpreadsheetConditionalFormatType.Bottom10Items;
                            }
                        }
                        else if (libFormat.FormatType == ExcelCFType.Formula)
                        {
                            condition.Type = SpreadsheetConditionalFormatType.Formula;
                            if (libFormat.FirstFormula != null)
                            {
                                condition.Value = "=" + libFormat.FirstFormula;
                            }

                        }
                        else if (libFormat.FormatType == ExcelCFType.CellValue)
                        {
                            if (libFormat.Operator == ExcelComparisonOperator.Between)
                            {
                                condition.Type = SpreadsheetConditionalFormatType.Between;
                                if (libFormat.FirstFormula != null && libFormat.SecondFormula != null)
                                {
                                    condition.Value = libFormat.FirstFormula + "," + libFormat.SecondFormula;
                                }
                            }
                            else
                            {
                                if (libFormat.Operator == ExcelComparisonOperator.Less)
                                {
                                    condition.Type = SpreadsheetConditionalFormatType.LessThan;
                                }
                                else if (libFormat.Operator == ExcelComparisonOperator.Equal)
                                {
                                    condition.Type = SpreadsheetConditionalFormatType.EqualTo;
                                }
                                else if (libFormat.Operator != ExcelComparisonOperator.Greater)
                                {
                                    continue;
                                }

                                if (libFormat.FirstFormula != null)
                                {
                                    string firstFormula = libFormat.FirstFormula;
                                    if (firstFormula.StartsWith("\"") && firstFormula.EndsWith("\""))
                                    {
                                        firstFormula = firstFormula.Substring(1, firstFormula.Length - 2);
                                        if (firstFormula.Contains("\"\""))
                                        {
                                            firstFormula = firstFormula.Replace("\"\"", "\"");
                                        }
                                        condition.Value = firstFormula;
                                    }
                                    else
                                    {
                                        condition.Value = firstFormula;
                                    }
                                }
                            }
                        }
                        else
                        {
                            continue;
                        } // Not supported conditional type found, check for other supported type

                        Color backColor = libFormat.BackColorRGB;
                        Color foreColor = libFormat.FontColorRGB;
                        bool specialColorApplied = false;
                        if (libFormat.IsBackgroundColorPresent)
                        {
                            if (libFormat.IsFontColorPresent)
                            {
                                if (backColor.R == 255 && backColor.G == 199 && backColor.B == 206 && foreColor.R == 156 && foreColor.G == 0 && foreColor.B == 6)
                                {
                                    // Red fill with dark red text.
                                    specialColorApplied = true;
                                }
                                else if (backColor.R == 255 && backColor.G == 235 && backColor.B == 156 && foreColor.R == 156 && (foreColor.G == 101 || foreColor.G == 87) && foreColor.B == 0)
                                {
                                    // Yellow fill with dark yellow text.
                                    condition.cFColor = SpreadsheetCFColor.YellowFT;
                                    specialColorApplied = true;
                                }
                                else if (backColor.R == 198 && backColor.G == 239 && backColor.B == 206 && foreColor.R == 0 && foreColor.G == 97 && foreColor.B == 0)
                                {
                                    // Green fill with dark green text.
                                    condition.cFColor = SpreadsheetCFColor.GreenFT;
                                    specialColorApplied = true;
                                }
                            }
                            else if (backColor.R == 255 && backColor.G == 199 && backColor.B == 206)
                            {
                                // Red fill.
                                condition.cFColor = SpreadsheetCFColor.RedF;
                                specialColorApplied = true;
                            }
                        }
                        else if (libFormat.IsFontColorPresent)
                        {
                            if (foreColor.R == 156 && foreColor.G == 0 && foreColor.B == 6)
                            {
                                condition.cFColor = SpreadsheetCFColor.RedT;
                                specialColorApplied = true;
                            }
                        }

                        // Unlike the JSON path, Format is set whenever no preset matched, even
                        // when the style holds no values.
                        if (!specialColorApplied)
                        {
                            // Custom conditional style.
                            CellStyleModel cs = new CellStyleModel();
                            if (libFormat.IsBackgroundColorPresent)
                            {
                                cs.BackgroundColor = "#" + RgbToHex(backColor.R, backColor.G, backColor.B);
                            }
                            if (libFormat.IsFontColorPresent)
                            {
                                cs.Color = "#" + RgbToHex(foreColor.R, foreColor.G, foreColor.B);
                            }
                            if (libFormat.IsBold)
                            {
                                cs.FontWeight = SpreadsheetFontStyle.Bold;
                            }
                            if (libFormat.IsItalic)
                            {
                                cs.FontStyle = SpreadsheetFontStyle.Italic;
                            }
                            if (libFormat.Underline == ExcelUnderline.Single)
                            {
                                cs.TextDecoration = "underline";
                            }

                            condition.Format = new CfFormatModel()
                            {
                                Style = cs,
                            };
                        }

                    }
                    // Range is set for every added rule, including color scales, data bars and
                    // icon sets.
                    condition.Range = range;
                    conditionalFormats.Add(condition);
                }
            }
            // The list is assigned even when every rule was skipped.
            sheetProps.ConditionalFormats = conditionalFormats;
        }

        /// <summary>
        /// This method is designed for Conditional Format data bar types and based on that applies predefined types
        /// to be applied in JSON object fields and properties for the postprocessing.
        /// </summary>
        /// <param name="cf">Conditional format model</param>
        /// <param name="libFormat">Conditional format model from the Library, to be mapped to Spreadsheet supported</param>
        private static void UpdateDataBarType(ConditionalFormatModel cf, ConditionalFormatImpl libFormat)
        {
            // Applies the same color-to-type mapping as ProcessDataBarTypeCore; a color with no
            // match leaves Type unchanged.
            Color barColor = libFormat.DataBar.BarColor;
            if (barColor.R == 99 && (barColor.G == 195 && barColor.B == 132 || barColor.G == 190 &&
                barColor.B == 123))
            {
                cf.Type = SpreadsheetConditionalFormatType.GreenDataBar;
            }
            else if ((barColor.R == 255 && barColor.G == 85 && barColor.B == 90 || barColor.R == 248 && barColor.G == 105 &&
                barColor.B == 107))
            {
                cf.Type = SpreadsheetConditionalFormatType.RedDataBar;
            }
            else if ((barColor.R == 90 && barColor.G == 138 || barColor.R == 99 && barColor.G == 142) && barColor.B == 198)
            {
                cf.Type = SpreadsheetConditionalFormatType.BlueDataBar;
            }
            else if (barColor.R == 255 && barColor.G == 182 && barColor.B == 40)
            {
                cf.Type = SpreadsheetConditionalFormatType.OrangeDataBar;
            }
            else if (barColor.R == 0 && barColor.G == 138 && barColor.B == 239)
            {
                cf.Type = SpreadsheetConditionalFormatType.LightBlueDataBar;
            }
            else if (barColor.R == 214 && barColor.G == 0 && barColor.B == 123)
            {
                cf.Type = SpreadsheetConditionalFormatType.PurpleDataBar;
            }
        }

        /// <summary>
        /// This method is designed for Conditional Format color scale types and based on that applies predefined types
        /// to be applied in JSON object fields and properties for the postprocessing.
        /// </summary>
        /// <param name="cf">Conditional format model</param>
        /// <param name="libFormat">Conditional format data from the Spreadsheet Library, to be mapped to spreadsheet supported</param>
        private static void UpdateColorScaleType(ConditionalFormatModel cf, ConditionalFormatImpl libFormat)
        {
            // Applies the same color matching as ProcessColorScaleTypeCore, but sets cf.Type
            // instead of writing. A criteria count other than 2 or 3 returns with Type unchanged.
            IList<IColorConditionValue> criteria = libFormat.ColorScale.Criteria;

            int criteriaCount = criteria.Count;
            if (criteriaCount != 3 && criteriaCount != 2)
            {
                return;
            }

            Color foreColor = criteria[criteriaCount - 1].FormatColorRGB;
            if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
            {
                // Green has been found.
                foreColor = criteria[criteriaCount - 2].FormatColorRGB;

                if (foreColor.R == 255 && (foreColor.G == 235 && foreColor.B == 132 || foreColor.G == 239 && foreColor.B == 156))
                {
                    // Green, Yellow colors
                    if (criteriaCount == 2)
                    {
                        cf.Type = SpreadsheetConditionalFormatType.GYColorScale;
                    }
                    else
                    {
                        foreColor = criteria[0].FormatColorRGB;
                        if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                        {
                            // Green, Yellow, Red colors.
                            cf.Type = SpreadsheetConditionalFormatType.GYRColorScale;
                        }
                    }
                }
                else if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    // Green, White colors.

                    if (criteriaCount == 2)
                    {
                        cf.Type = SpreadsheetConditionalFormatType.GWColorScale;
                    }
                    else
                    {
                        foreColor = criteria[0].FormatColorRGB;
                        if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                        {
                            // Green, White, Red colors.
                            cf.Type = SpreadsheetConditionalFormatType.GWRColorScale;
                        }
                    }
                }
            }
            else if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107
                )
            {
                // Red has been found.
                foreColor = criteria[criteriaCount - 2].FormatColorRGB;

                if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    // Red, White colors.
                    if (criteriaCount == 2)
                    {
                        cf.Type = SpreadsheetConditionalFormatType.RWColorScale;
                    }
                    else
                    {
                        foreColor = criteria[0].FormatColorRGB;
                        if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                        {
                            // Red, White, Green colors.
                            cf.Type = SpreadsheetConditionalFormatType.RWGColorScale;
                        }
                        else if ((foreColor.R == 90 && foreColor.G == 138 || foreColor.R == 99 && foreColor.G == 142) && foreColor.B == 198)
                        {
                            // Red, White, Blue colors.
                            cf.Type = SpreadsheetConditionalFormatType.RWBColorScale;
                        }
                    }
                }
                else if (foreColor.R == 255 && (foreColor.G == 235 && foreColor.B == 132 || foreColor.G == 239 && foreColor.B == 156
                    ))
                {
                    // Red, Yellow colors.
                    foreColor = criteria[0].FormatColorRGB;
                    if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                    {
                        // Red, Yellow and Green colors.
                        cf.Type = SpreadsheetConditionalFormatType.RYGColorScale;
                    }
                }
            }
            else if (criteriaCount == 2)
            {
                // White has been found.
                if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    foreColor = criteria[0].FormatColorRGB;

                    if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                    {
                        // White and Red colors.
                        cf.Type = SpreadsheetConditionalFormatType.WRColorScale;
                    }
                    else if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                    {
                        // White and Green colors.
                        cf.Type = SpreadsheetConditionalFormatType.WGColorScale;
                    }
                }
                else if (foreColor.R == 255 && (foreColor.G == 235 && foreColor.B == 132 || foreColor.G == 239 && foreColor.B == 156))
                {
                    //Yellow has been found.
                    foreColor = criteria[0].FormatColorRGB;

                    if (foreColor.R == 99 && foreColor.G == 190 && foreColor.B == 123)
                    {
                        //Yellow and Green colors.
                        cf.Type = SpreadsheetConditionalFormatType.YGColorScale;
                    }
                }
            }
            else if ((foreColor.R == 90 && foreColor.G == 138 || foreColor.R == 99 && foreColor.G == 142) && foreColor.B == 198)
            {
                //Blue has been found.
                foreColor = criteria[criteriaCount - 2].FormatColorRGB;

                if ((foreColor.R == 255 && foreColor.G == 255 || foreColor.R == 252 && foreColor.G == 252) && foreColor.B == 255)
                {
                    foreColor = criteria[0].FormatColorRGB;

                    if (foreColor.R == 248 && foreColor.G == 105 && foreColor.B == 107)
                    {
                        //Blue, White and Red colors.
                        cf.Type = SpreadsheetConditionalFormatType.BWRColorScale;
                    }
                }
            }
            // The fallback runs only while Value is null and Type is still GreaterThan. It then
            // picks GYColorScale for two criteria or GWRColorScale for three.
            if (cf.Value == null && cf.Type == SpreadsheetConditionalFormatType.GreaterThan)
            {
                // Unsupported case, rendering with any fallback color scale type.
                if (criteriaCount == 2)
                {
                    cf.Type = SpreadsheetConditionalFormatType.GYColorScale;
                }
                else
                {
                    cf.Type = SpreadsheetConditionalFormatType.GWRColorScale;
                }
            }
        }

        /// <summary>
        /// This method is designed for Conditional Format IconSet types and based on that applies predefined types
        /// to be applied in JSON object fields and properties for the postprocessing.
        /// </summary>
        /// <param name="cf">Conditional format model</param>
        /// <param name="icon">IconSet type</param>
        private static void UpdateIconSetType(ConditionalFormatModel cf, ExcelIconSetType icon)
        {
            // Starts as ThreeArrows, which is also the result for icon sets not listed below.
            SpreadsheetConditionalFormatType conditionalFormat = SpreadsheetConditionalFormatType.ThreeArrows;
            switch (icon)
            {
                case ExcelIconSetType.ThreeArrows_Colored:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeArrows;
                    break;

                case ExcelIconSetType.ThreeArrows_Gray:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeArrowsGray;
                    break;

                case ExcelIconSetType.ThreeTriangles:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeTriangles;
                    break;

                case ExcelIconSetType.FourArrows_Gray:
                    conditionalFormat = SpreadsheetConditionalFormatType.FourArrowsGray;
                    break;

                case ExcelIconSetType.FourArrows_Colored:
                    conditionalFormat = SpreadsheetConditionalFormatType.FourArrows;
                    break;

                case ExcelIconSetType.FiveArrows_Gray:
                    conditionalFormat = SpreadsheetConditionalFormatType.FiveArrowsGray;
                    break;

                case ExcelIconSetType.FiveArrows_Colored:
                    conditionalFormat = SpreadsheetConditionalFormatType.FiveArrows;
                    break;

                case ExcelIconSetType.ThreeTrafficLights_Unrimmed:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeTrafficLights1;
                    break;

                case ExcelIconSetType.ThreeTrafficLights_Rimmed:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeTrafficLights2;
                    break;

                case ExcelIconSetType.ThreeSigns:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeSigns;
                    break;

                case ExcelIconSetType.FourTrafficLights:
                    conditionalFormat = SpreadsheetConditionalFormatType.FourTrafficLights;
                    break;

                case ExcelIconSetType.FourRedToBlack:
                    conditionalFormat = SpreadsheetConditionalFormatType.FourRedToBlack;
                    break;

                case ExcelIconSetType.ThreeSymbols_CircledUncircled:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeSymbols;
                    break;

                case ExcelIconSetType.ThreeSymbols_UncircledBlackCircled:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeSymbols2;
                    break;

                case ExcelIconSetType.ThreeFlags:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeFlags;
                    break;

                case ExcelIconSetType.ThreeStars:
                    conditionalFormat = SpreadsheetConditionalFormatType.ThreeStars;
                    break;

                case ExcelIconSetType.FourRedToBlack_Gray:
                    conditionalFormat = SpreadsheetConditionalFormatType.FourRating;
                    break;

                case ExcelIconSetType.FiveBars_Gray:
                    conditionalFormat = SpreadsheetConditionalFormatType.FiveQuarters;
                    break;

                case ExcelIconSetType.FiveBars_Colored:
                    conditionalFormat = SpreadsheetConditionalFormatType.FiveRating;
                    break;

                case ExcelIconSetType.FiveBoxes:
                    conditionalFormat = SpreadsheetConditionalFormatType.FiveBoxes;
                    break;
            }
            cf.Type = conditionalFormat;
        }

        /// <summary>
        /// This method is designed for Validations and based on that applies to JSON object fields and properties.
        /// Provides spreadsheet cell validation information for export document.
        /// </summary>
        /// <param name="worksheetImpl">Excel worksheet Impl </param>
        /// <param name="sheetProps">Sheet model </param>
        private static void ProcessDataValidation(WorksheetImpl worksheetImpl, SheetModel sheetProps)
        {
            // Model counterpart of ProcessValidationsCore. Range keeps the list of ranges rather
            // than one comma-joined string.
            DataValidationTable table = worksheetImpl.DVTable;
            if (table != null && table.Count > 0)
            {
                List<ValidationModel> validations = new List<ValidationModel>();
                ValidationModel currentValidation;
                foreach (DataValidationCollection collection in table)
                {
                    foreach (DataValidationImpl item in collection)
                    {
                        currentValidation = new ValidationModel();
                        if (item.AllowType == ExcelDataType.User)
                        {
                            currentValidation.Type = SpreadsheetValidationType.List;
                            string firstFormula = item.FirstFormula;
                            if (!string.IsNullOrEmpty(firstFormula))
                            {
                                if (firstFormula.StartsWith("\""))
                                {
                                    currentValidation.Value1 = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, item.ListOfValues);
                                }
                                else
                                {
                                    currentValidation.Value1 = "=" + firstFormula;
                                }
                            }
                            currentValidation.InCellDropDown = !item.IsSuppressDropDownArrow;
                        }
                        else
                        {
                            switch (item.AllowType)
                            {
                                case ExcelDataType.Decimal:
                                    currentValidation.Type = SpreadsheetValidationType.Decimal;
                                    break;
                                case ExcelDataType.Date:
                                    currentValidation.Type = SpreadsheetValidationType.Date;
                                    break;
                                case ExcelDataType.Time:
                                    currentValidation.Type = SpreadsheetValidationType.Time;
                                    break;
                                case ExcelDataType.TextLength:
                                    currentValidation.Type = SpreadsheetValidationType.TextLength;
                                    break;
                                case ExcelDataType.Formula:
                                    currentValidation.Type = SpreadsheetValidationType.Custom;
                                    break;
                            }
                            Ptg[] valueTokens = item.FirstFormulaTokens;
                            if (valueTokens != null && valueTokens.Length != 0 && valueTokens[0].TokenCode == FormulaToken.tNumFloat)
                            {
                                currentValidation.Value1 = ParseDecimalSeparator(valueTokens[0].ToString());
                            }
                            else
                            {
                                // "value1" where type is of formula where the formula is validation string formula.
                                string firstFormula = item.FirstFormula;
                                if (!string.IsNullOrEmpty(firstFormula))
                                {
                                    currentValidation.Value1 = "=" + firstFormula;
                                }
                            }
                            ExcelDataValidationComparisonOperator compareOperator = item.CompareOperator;
                            switch (compareOperator)
                            {
                                case ExcelDataValidationComparisonOperator.Between:
                                case ExcelDataValidationComparisonOperator.NotBetween:
                                    Ptg[] secondaryTokens = item.SecondFormulaTokens;
                                    // Custom rules, whose type comes from the Formula allow type,
                                    // get no Value2, as in the JSON path.
                                    if (currentValidation.Type != SpreadsheetValidationType.Custom)
                                    {
                                        if (secondaryTokens != null && secondaryTokens.Length != 0 && secondaryTokens[0].TokenCode == FormulaToken.tNumFloat)
                                        {
                                            currentValidation.Value2 = ParseDecimalSeparator(secondaryTokens[0].ToString());
                                        }
                                        else
                                        {
                                            // "value2" where type is of formula where the formula is validation string formula.
                                            string secondaryFormula = item.SecondFormula;
                                            if (!string.IsNullOrEmpty(secondaryFormula))
                                            {
                                                currentValidation.Value2 = "=" + secondaryFormula;
                                            }
                                        }
                                    }
                                    if (compareOperator == ExcelDataValidationComparisonOperator.NotBetween)
                                    {
                                        currentValidation.Operator = SpreadsheetValidationOperator.NotBetween;
                                    }
                                    break;
                                default:
                                    switch (compareOperator)
                                    {
                                        case ExcelDataValidationComparisonOperator.Equal:
                                            currentValidation.Operator = SpreadsheetValidationOperator.EqualTo;
                                            break;
                                        case ExcelDataValidationComparisonOperator.NotEqual:
                                            currentValidation.Operator = SpreadsheetValidationOperator.NotEqualTo;
                                            break;
                                        case ExcelDataValidationComparisonOperator.Greater:
                                            currentValidation.Operator = SpreadsheetValidationOperator.GreaterThan;
                                            break;
                                        case ExcelDataValidationComparisonOperator.Less:
                                            currentValidation.Operator = SpreadsheetValidationOperator.LessThan;
                                            break;
                                        case ExcelDataValidationComparisonOperator.GreaterOrEqual:
                                            currentValidation.Operator = SpreadsheetValidationOperator.GreaterThanOrEqualTo;
                                            break;
                                        case ExcelDataValidationComparisonOperator.LessOrEqual:
                                            currentValidation.Operator = SpreadsheetValidationOperator.LessThanOrEqualTo;
                                            break;
                                    }
                                    break;
                            }
                        }
                        currentValidation.IgnoreBlank = item.IsEmptyCellAllowed;
                        currentValidation.Range = item.DVRanges;
                        validations.Add(currentValidation);
                    }
                }
                sheetProps.Validations = validations;
            }
        }

        /// <summary>
        /// This method provides collection of threaded comment information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model </param>
        private static void ProcessThreadedComments(WorksheetImpl worksheet, SheetModel sheetProps)
        {
            // IsResolved and an empty Replies list are stored for every comment, whereas the JSON
            // path leaves them out when false or empty.
            IThreadedComments threadComments = worksheet.ThreadedComments;
            if (threadComments != null && threadComments.Count > 0)
            {
                sheetProps.Comments = new List<ThreadedCommentModel>();
                for (int i = 0; i < threadComments.Count; i++)
                {
                    IThreadedComment comment = threadComments[i];
                    if (comment == null)
                        continue;

                    var commentModel = new ThreadedCommentModel
                    {
                        Author = comment.Author,
                        Text = comment.Text,
                        CreatedTime = comment.CreatedTime,
                        IsResolved = comment.IsResolved,
                        Replies = new List<ThreadedCommentModel>(),
                        Address = new int[] { comment.RowIndex - 1, comment.ColumnIndex - 1 }
                    };
                    IThreadedComments replies = comment.Replies;
                    if (replies != null && replies.Count > 0)
                    {
                        for (int j = 0; j < replies.Count; j++)
                        {
                            IThreadedComment reply = replies[j];
                            if (reply == null)
                                continue;

                            commentModel.Replies.Add(new ThreadedCommentModel
                            {
                                Author = reply.Author,
                                Text = reply.Text,
                                CreatedTime = reply.CreatedTime
                            });
                        }
                    }
                    sheetProps.Comments.Add(commentModel);
                }
            }
        }

        /// <summary>
        /// This method provides collection of images information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model </param>
        private static void ProcessImage(WorksheetImpl worksheet, SheetModel sheetProps)
        {
            // Replaces ImageColl with a new list when the sheet has pictures, so ProcessShapes
            // must run after it. Each picture is cast to ShapeImpl for its address.
            IPictures images = worksheet.Pictures;
            int imageCount = images.Count;
            if (imageCount == 0)
            {
                return;
            }
            sheetProps.ImageColl = new List<ImageModel>();
            IPictureShape picture;
            ShapeImpl pictureShape;
            ImageModel imageModel;
            for (int i = 0; i < imageCount; i++)
            {
                picture = images[i];
                Image image = picture.Picture;
                if (image != null && picture.IsShapeVisible)
                {
                    imageModel = new ImageModel();
                    imageModel.Height = picture.HeightDouble;
                    imageModel.Width = picture.WidthDouble;
                    imageModel.Top = picture.TopDouble;
                    imageModel.Left = picture.LeftDouble;
                    imageModel.PreservePos = true;
                    byte[] imageData = ImageToByteArray(image);
                    imageModel.Src = "data:image/jpeg;base64," + Convert.ToBase64String(imageData, 0, imageData.Length);
                    pictureShape = picture as ShapeImpl;
                    imageModel.Address = new int[] { pictureShape.TopRow - 1, pictureShape.LeftColumn - 1 };
                    sheetProps.ImageColl.Add(imageModel);
                }
            }
        }

        /// <summary>
        /// This method provides collection of notes information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model </param>
        private static void ProcessNote(WorksheetImpl worksheet, SheetModel sheetProps)
        {
            // IsVisible is stored for every note, true or false, and notes with null text are
            // skipped.
            IComments comments = worksheet.Comments;
            if (comments != null)
            {
                int count = comments.Count;
                if (count > 0)
                {
                    sheetProps.Notes = new List<NoteModel>();
                    for (int i = 0; i < count; i++)
                    {
                        ICommentShape comment = comments[i];
                        string text = comment.Text;
                        if (text != null)
                        {
                            sheetProps.Notes.Add(new NoteModel
                            {
                                Text = text,
                                IsVisible = comment.IsVisible,
                                Address = new int[] { comment.Row - 1, comment.Column - 1 }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method provides collection of hyperlink information from sample document used to device the Spreadsheet
        /// </summary>
        /// <param name="worksheet">Excel worksheet </param>
        /// <param name="sheetProps">Sheet model </param>
        private static void ProcessHyperlink(WorksheetImpl worksheet, SheetModel sheetProps)
        {
            // Uses the same filter as ProcessHyperlinkCore; Range holds the 0-based top-left cell
            // of the link's range.
            IHyperLinks hyperLinks = worksheet.HyperLinks;
            if (hyperLinks != null)
            {
                int count = hyperLinks.Count;
                if (count > 0)
                {
                    sheetProps.HyperLinks = new List<HyperLinkModel>();
                    for (int i = 0; i < count; i++)
                    {
                        IHyperLink hyperLink = hyperLinks[i];
                        string address = hyperLink.Address;
                        IRange range = hyperLink.Range;
                        if (address != null && range != null)
                        {
                            sheetProps.HyperLinks.Add(new HyperLinkModel
                            {
                                Address = address,
                                Range = new int[] { range.Row - 1, range.Column - 1 }
                            });
                        }
                    }
                }
            }
        }

        #region Common

        /// <summary>
        /// This method provides image based information from the document to be used in the Spreadsheet component
        /// </summary>
        /// <param name="img">Image object from the sample document</param>
        private static Byte[] ImageToByteArray(Image img)
        {
            // Returns the image's ImageData, which callers Base64 encode into a data URI.
            return img.ImageData;
        }

        /// <summary>
        /// This method provides border based information from the document to be exported
        /// </summary>
        /// <param name="border">IBorder object from the sample document</param>
        private static string GetBorder(IBorder border)
        {
            // The defaults are 1px solid. Thick gives 3px, medium 2px, dashed and dotted change
            // only the style, and double gives 3px double; every other line style stays 1px solid.
            // A medium red edge gives "2px solid #FF0000".
            string borderWeight = "1px";
            string borderStyle = "solid";
            ExcelLineStyle style = border.LineStyle;
            if (style == ExcelLineStyle.Thick)
            {
                borderWeight = "3px";
            }
            else if (style == ExcelLineStyle.Medium)
            {
                borderWeight = "2px";
            }
            else if (style == ExcelLineStyle.Dashed)
            {
                borderStyle = "dashed";
            }
            else if (style == ExcelLineStyle.Dotted)
            {
                borderStyle = "dotted";
            }
            else if (style == ExcelLineStyle.Double)
            {
                borderWeight = "3px";
                borderStyle = "double";
            }
            Color color = border.ColorRGB;
            return borderWeight + " " + borderStyle + " #" + RgbToHex(color.R, color.G, color.B);
        }
        #endregion
        /// <summary>
        /// Returns six uppercase hex digits without "#", which callers add, so (0, 97, 0) gives
        /// "006100".
        /// </summary>
        private static string RgbToHex(int r, int g, int b)
        {
            return Lookup32[r] + Lookup32[g] + Lookup32[b];
        }
        #endregion
    }
}
