/*
 * Applies collaborative spreadsheet operations to the shared XlsIO workbook: autofill, paste,
 * sheet and workbook protection, cell locking, sorting and filtering. Each operation's range
 * strings are resolved to a worksheet and address through GetWorksheetAndRangeAddress, and
 * operations whose ranges or indices do not resolve are dropped without a change. Sorting and
 * filtering both use GetColumnIndexFromField to turn column letters into one-based indices, and
 * filtering maps client predicates onto autofilter conditions. The second half rewrites a newly
 * arrived action so its ranges still point at the intended cells. TransformOperations takes the
 * last action in a list and replays against it, in order, every earlier action whose Version is
 * newer than the target's ClientVersion. For each of those, TransformTargetAgainstPreceding runs
 * the conflict resolvers and then, for a row or column structural change, shifts or removes each
 * target operation by its action kind.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.Extensions.Caching.Memory;
using global::System.Text.Json;
using global::System.Text.Json.Serialization;
using Syncfusion.XlsIO;
using Newtonsoft.Json.Linq;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Handles collaborative editing operation application and referential transformation on the Spreadsheet Web API side.
    /// </summary>
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// Resolves both DataRange and FillRange, and does nothing unless both resolve to the same
        /// worksheet object with non-empty addresses. A FillFormattingOnly request skips the
        /// library fill: the cells recorded in PreviousCellDetails are written back first, then
        /// only styles are tiled from the source, so destination contents end up as recorded. Every
        /// other fill type goes to IRange.AutoFill with the mapped ExcelAutoFillType.
        /// </summary>
        private void ApplyAutoFill(SpreadsheetOperation operation)
        {
            if (String.IsNullOrEmpty(operation.DataRange) || String.IsNullOrEmpty(operation.FillRange))
            {
                return;
            }

            this.GetWorksheetAndRangeAddress(operation, operation.DataRange, out IWorksheet srcSheet, out string srcAddress);
            this.GetWorksheetAndRangeAddress(operation, operation.FillRange, out IWorksheet dstSheet, out string dstAddress);

            if (srcSheet == null || dstSheet == null || srcSheet != dstSheet || String.IsNullOrEmpty(srcAddress) || String.IsNullOrEmpty(dstAddress))
            {
                return;
            }

            IRange sourceRange = srcSheet.Range[srcAddress];
            IRange destinationRange = dstSheet.Range[dstAddress];
            // The comparison ignores case, and a null FillType gives false, so it falls through to
            // GetAutoFillType, which maps null to FillDefault.
            if (operation.FillType?.Equals("FillFormattingOnly", StringComparison.OrdinalIgnoreCase) == true)
            {
                RestoreAutoFillValues(dstSheet, operation.PreviousCellDetails);
                ApplyAutoFillFormatting(srcSheet, sourceRange, destinationRange);
                return;
            }

            ExcelAutoFillType fillType = GetAutoFillType(operation.FillType);
            sourceRange.AutoFill(destinationRange, fillType);
        }

        /// <summary>
        /// Writes recorded cell contents back onto the worksheet. RowIndex and ColIndex are
        /// zero-based and become one-based worksheet indices, so RowIndex 0 with ColIndex 2 lands
        /// in C1. Null entries and negative indices are skipped, and a null or empty list does
        /// nothing.
        /// </summary>
        private static void RestoreAutoFillValues(IWorksheet worksheet, List<SpreadsheetPastedCell>? previousCellDetails)
        {
            if (previousCellDetails == null || previousCellDetails.Count == 0)
            {
                return;
            }

            foreach (SpreadsheetPastedCell cell in previousCellDetails)
            {
                if (cell == null || cell.RowIndex < 0 || cell.ColIndex < 0)
                {
                    continue;
                }

                IRange destination = worksheet.Range[cell.RowIndex + 1, cell.ColIndex + 1];

                // A formula takes precedence over the value. A null value clears only the content
                // and keeps styles, and any other value is written as its string form through
                // Value2.
                if (!string.IsNullOrEmpty(cell.Formula))
                {
                    destination.Formula = cell.Formula;
                }
                else if (cell.Value == null)
                {
                    destination.Clear(ExcelClearOptions.ClearContent);
                }
                else
                {
                    destination.Value2 = cell.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Tiles the styles of the source block across the destination by wrapping the offsets with
        /// modulo. Cells are copied one at a time with CopyStyles only, so destination values stay
        /// as they are; an empty source size returns before the loop.
        /// </summary>
        private static void ApplyAutoFillFormatting(IWorksheet worksheet, IRange sourceRange, IRange destinationRange)
        {
            int sourceRows = sourceRange.LastRow - sourceRange.Row + 1;
            int sourceColumns = sourceRange.LastColumn - sourceRange.Column + 1;

            if (sourceRows <= 0 || sourceColumns <= 0)
            {
                return;
            }

            for (int row = destinationRange.Row; row <= destinationRange.LastRow; row++)
            {
                for (int column = destinationRange.Column; column <= destinationRange.LastColumn; column++)
                {
                    // A two-row source at rows 1 to 2 and a destination at rows 3 to 7 give
                    // offsets 0, 1, 2, 3 and 4, which map to source rows 1, 2, 1, 2 and 1; columns
                    // wrap the same way.
                    int sourceRow = sourceRange.Row + ((row - destinationRange.Row) % sourceRows);
                    int sourceColumn = sourceRange.Column + ((column - destinationRange.Column) % sourceColumns);

                    IRange fillSource = worksheet.Range[sourceRow, sourceColumn];
                    IRange fillDestination = worksheet.Range[row, column];
                    fillSource.CopyTo(fillDestination, ExcelCopyRangeOptions.CopyStyles);
                }
            }
        }

        /// <summary>
        /// Maps the client fill type name, compared case-insensitively, to the XlsIO fill type.
        /// Null, empty or unrecognised names give FillDefault.
        /// </summary>
        private static ExcelAutoFillType GetAutoFillType(string? fillType)
        {
            if (string.IsNullOrEmpty(fillType))
            {
                return ExcelAutoFillType.FillDefault;
            }

            switch (fillType.ToLowerInvariant())
            {
                case "fillseries":
                    return ExcelAutoFillType.FillSeries;
                case "copycells":
                    return ExcelAutoFillType.FillCopy;
                case "fillformattingonly":
                    return ExcelAutoFillType.FillFormats;
                case "fillwithoutformatting":
                    return ExcelAutoFillType.FillValues;
                default:
                    return ExcelAutoFillType.FillDefault;
            }
        }

        /// <summary>
        /// Applies a paste whose destination comes from PastedRange. An external paste is built
        /// only from the sent cell details. An internal paste also needs CopiedRange to resolve to
        /// a source range, which may lie on another sheet. Any missing or unresolved range ends the
        /// operation with no change.
        /// </summary>
        private void ApplyClipboard(SpreadsheetOperation operation)
        {
            if (String.IsNullOrEmpty(operation.PastedRange))
            {
                return;
            }

            this.GetWorksheetAndRangeAddress(operation, operation.PastedRange, out IWorksheet destSheet, out string destAddress);
            if (destSheet == null || String.IsNullOrEmpty(destAddress))
            {
                return;
            }

            if (operation.IsExternalPaste == true)
            {
                this.ApplyExternalPaste(operation, destSheet);
                return;
            }

            if (String.IsNullOrEmpty(operation.CopiedRange))
            {
                return;
            }

            this.GetWorksheetAndRangeAddress(operation, operation.CopiedRange, out IWorksheet srcSheet, out string srcAddress);
            if (srcSheet == null || String.IsNullOrEmpty(srcAddress))
            {
                return;
            }

            IRange sourceRange = srcSheet.Range[srcAddress];
            IRange destinationRange = destSheet.Range[destAddress];

            // The paste runs before the cut clearing below, so the content is copied out before
            // the source cells are wiped.
            ApplyInternalPaste(sourceRange, destinationRange, operation.PasteType);

            // Cut is carried out as a paste followed by a full clear, threaded comments included,
            // of each source cell that the pasted cells (the source's size from the destination's
            // first cell) do not cover, so a block moved onto part of itself keeps what was pasted.
            if (operation.CopiedInfo?.IsCut == true)
            {
                for (int row = sourceRange.Row; row <= sourceRange.LastRow; row++)
                {
                    for (int col = sourceRange.Column; col <= sourceRange.LastColumn; col++)
                    {
                        // Cells on a different sheet are always cleared. On the same sheet, the
                        // covered area runs from the destination's first row and column across the
                        // source's height and width. For example, A1:B2 pasted at B2 covers B2:C3,
                        // so A1, B1 and A2 are cleared and B2 is kept.
                        if (srcSheet != destSheet || row < destinationRange.Row || row > destinationRange.Row + sourceRange.LastRow - sourceRange.Row
                            || col < destinationRange.Column || col > destinationRange.Column + sourceRange.LastColumn - sourceRange.Column)
                        {
                            srcSheet[row, col].Clear(ExcelClearOptions.ClearAll);
                            // Threaded comments are deleted separately after ClearAll, and the
                            // null-conditional call skips cells that have none.
                            srcSheet[row, col].ThreadedComment?.Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes clipboard data that came from outside the spreadsheet onto the given worksheet,
        /// one cell at a time. Positions are relative: the smallest RowIndex and ColIndex among the
        /// non-null cells are anchored at the destination's top-left cell.
        /// </summary>
        private void ApplyExternalPaste(SpreadsheetOperation operation, IWorksheet worksheet)
        {
            if (operation.PastedCellDetails == null || operation.PastedCellDetails.Count == 0)
            {
                return;
            }

            if (String.IsNullOrEmpty(operation.PastedRange))
            {
                return;
            }

            string range = operation.PastedRange;
            // Only the part after the first "!" is kept, so "Sheet1!B2:C3" becomes "B2:C3" and is
            // looked up on the worksheet the caller already resolved.
            if (range.Contains("!"))
            {
                range = range.Split('!')[1];
            }

            IRange destinationRange = worksheet.Range[range];
            int baseRow = destinationRange.Row;
            int baseColumn = destinationRange.Column;
            // DefaultIfEmpty keeps Min from throwing when every entry is null; the loop below then
            // skips all of those entries anyway.
            int minRow = operation.PastedCellDetails.Where(cell => cell != null).Select(cell => cell.RowIndex).DefaultIfEmpty(0).Min();
            int minColumn = operation.PastedCellDetails.Where(cell => cell != null).Select(cell => cell.ColIndex).DefaultIfEmpty(0).Min();
            foreach (SpreadsheetPastedCell cell in operation.PastedCellDetails)
            {
                if (cell == null || cell.RowIndex < 0 || cell.ColIndex < 0)
                {
                    continue;
                }

                // With minRow 4 and a destination that starts at row 10, cells with RowIndex 4 and
                // 6 go to rows 10 and 12. Results below 1 are skipped.
                int targetRow = baseRow + (cell.RowIndex - minRow);
                int targetColumn = baseColumn + (cell.ColIndex - minColumn);

                if (targetRow < 1 || targetColumn < 1)
                {
                    continue;
                }

                IRange target = worksheet.Range[targetRow, targetColumn];
                if (!string.IsNullOrEmpty(cell.Formula))
                {
                    target.Formula = cell.Formula;
                }
                else if (cell.Value == null)
                {
                    target.Clear(ExcelClearOptions.ClearContent);
                }
                else
                {
                    target.Value2 = cell.Value.ToString();
                }

                // The number format is applied for every paste type, while styles are skipped for
                // a "Values" paste.
                if (!string.IsNullOrEmpty(cell.Format))
                {
                    target.NumberFormat = cell.Format;
                }

                if (cell.Style != null && !string.Equals(operation.PasteType, "Values", StringComparison.OrdinalIgnoreCase))
                {
                    this.UpdateStyles(target.CellStyle, cell.Style);
                }

                if (cell.Hyperlink != null && !string.IsNullOrEmpty(cell.Hyperlink.Address))
                {
                    IHyperLink hyperlink = worksheet.HyperLinks.Add(target);
                    string address = cell.Hyperlink.Address;
                    // An address containing an http, https or ftp scheme becomes a URL link; any
                    // other address is treated as a location in the workbook.
                    if (address.Contains("http://") || address.Contains("https://") || address.Contains("ftp://"))
                    {
                        hyperlink.Type = ExcelHyperLinkType.Url;
                    }
                    else
                    {
                        hyperlink.Type = ExcelHyperLinkType.Workbook;
                    }

                    hyperlink.Address = address;
                }

                // Rich text is built in two passes. The first joins all non-empty runs into the
                // cell text; the second walks the same runs with a running offset and sets a font
                // on each run's character span.
                if (cell.RichText != null && cell.RichText.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    foreach (RichTextModel model in cell.RichText)
                    {
                        if (model != null && !string.IsNullOrEmpty(model.Text))
                        {
                            builder.Append(model.Text);
                        }
                    }

                    target.RichText.Text = builder.ToString();
                    IRichTextString richText = target.RichText;
                    IFont baseFont = target.CellStyle.Font;
                    int currentPosition = 0;
                    foreach (RichTextModel model in cell.RichText)
                    {
                        if (model == null || string.IsNullOrEmpty(model.Text))
                        {
                            continue;
                        }

                        // A run without superscript or subscript reuses the cell's font object.
                        // Each superscript or subscript run gets a newly created workbook font
                        // with only that flag set.
                        IFont currentFont = baseFont;
                        if (model.Style != null && (model.Style.VerticalAlign == SpreadsheetVerticalAlign.Super || model.Style.VerticalAlign == SpreadsheetVerticalAlign.Sub))
                        {
                            currentFont = this.workbook.CreateFont();
                            if (model.Style.VerticalAlign == SpreadsheetVerticalAlign.Super)
                            {
                                currentFont.Superscript = true;
                            }
                            else
                            {
                                currentFont.Subscript = true;
                            }
                        }

                        // SetFont takes inclusive positions, so runs "ab" and "cd" cover 0 to 1
                        // and 2 to 3. Both passes skip empty runs, which keeps these offsets
                        // aligned with the joined text.
                        int endPosition = currentPosition + model.Text.Length - 1;
                        richText.SetFont(currentPosition, endPosition, currentFont);
                        currentPosition += model.Text.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the copy option from the paste type, compared case-insensitively. "Values"
        /// copies with no options, "Formats" copies styles, "Formulas" copies with formula updates,
        /// and any other value, null included, copies everything.
        /// </summary>
        private static void ApplyInternalPaste(IRange sourceRange, IRange destinationRange, string pasteType)
        {
            if (string.Equals(pasteType, "Values", StringComparison.OrdinalIgnoreCase))
            {
                sourceRange.CopyTo(destinationRange, ExcelCopyRangeOptions.None);
            }
            else if (string.Equals(pasteType, "Formats", StringComparison.OrdinalIgnoreCase))
            {
                sourceRange.CopyTo(destinationRange, ExcelCopyRangeOptions.CopyStyles);
            }
            else if (string.Equals(pasteType, "Formulas", StringComparison.OrdinalIgnoreCase))
            {
                sourceRange.CopyTo(destinationRange, ExcelCopyRangeOptions.UpdateFormulas);
            }
            else
            {
                sourceRange.CopyTo(destinationRange, ExcelCopyRangeOptions.All);
            }
        }

        /// <summary>
        /// Protects or unprotects the worksheet at ProtectSheetArgs.SheetIndex; missing args or an
        /// index outside the worksheet collection are ignored. A null password becomes an empty
        /// string, and a null IsProtected leaves the sheet as it is.
        /// </summary>
        private void ApplyProtectSheet(SpreadsheetOperation operation)
        {
            ProtectSheetArgs args = operation.ProtectSheetArgs;
            if (args == null || args.SheetIndex < 0 || args.SheetIndex >= this.workbook.Worksheets.Count)
            {
                return;
            }

            IWorksheet sheet = this.workbook.Worksheets[args.SheetIndex];
            string password = args.Password ?? string.Empty;

            if (args.IsProtected == false)
            {
                sheet.Unprotect(password);
            }
            else if (args.IsProtected == true)
            {
                // The flags start from None and each enabled setting adds one flag, so with no
                // ProtectSettings the sheet is protected with None.
                ExcelSheetProtection protection = ExcelSheetProtection.None;
                if (args.ProtectSettings != null)
                {
                    if (args.ProtectSettings.FormatCells)
                    {
                        protection |= ExcelSheetProtection.FormattingCells;
                    }

                    if (args.ProtectSettings.FormatColumns)
                    {
                        protection |= ExcelSheetProtection.FormattingColumns;
                    }

                    if (args.ProtectSettings.FormatRows)
                    {
                        protection |= ExcelSheetProtection.FormattingRows;
                    }

                    if (args.ProtectSettings.InsertLink)
                    {
                        protection |= ExcelSheetProtection.InsertingHyperlinks;
                    }

                    if (args.ProtectSettings.SelectCells)
                    {
                        protection |= ExcelSheetProtection.LockedCells;
                    }

                    if (args.ProtectSettings.SelectUnLockedCells)
                    {
                        protection |= ExcelSheetProtection.UnLockedCells;
                    }
                }

                sheet.Protect(password, protection);
            }
        }

        /// <summary>
        /// Unprotects or protects the workbook with Password, which becomes an empty string when
        /// null. Both boolean arguments to Protect are passed as true, and a null IsProtected
        /// changes nothing.
        /// </summary>
        private void ApplyProtectWorkbook(SpreadsheetOperation operation)
        {
            string password = operation.Password ?? string.Empty;
            if (operation.IsProtected == false)
            {
                this.workbook.Unprotect(password);
            }
            else if (operation.IsProtected == true)
            {
                this.workbook.Protect(true, true, password);
            }
        }

        /// <summary>
        /// Sets the Locked style flag on every cell of Range. A null IsLocked or an unresolved
        /// range does nothing.
        /// </summary>
        private void ApplyLockCells(SpreadsheetOperation operation)
        {
            if (String.IsNullOrEmpty(operation.Range) || operation.IsLocked == null)
            {
                return;
            }

            this.GetWorksheetAndRangeAddress(operation, operation.Range, out IWorksheet sheet, out string address);
            if (sheet == null || String.IsNullOrEmpty(address))
            {
                return;
            }

            IStyle style = sheet.Range[address].CellStyle;
            // EndUpdate sits in finally so the update opened by BeginUpdate is closed even when
            // the assignment throws.
            style.BeginUpdate();
            try
            {
                style.Locked = operation.IsLocked.Value;
            }
            finally
            {
                style.EndUpdate();
            }
        }

        /// <summary>
        /// Sorts by the descriptors' columns. When the sheet already has an autofilter, the
        /// filter's own range and sorter replace the requested range, so the sort acts on the
        /// filtered block.
        /// </summary>
        private void ApplySorting(SpreadsheetOperation operation)
        {
            if (String.IsNullOrEmpty(operation.Range) || operation.SortOptions == null || operation.SortOptions.SortDescriptors == null || operation.SortOptions.SortDescriptors.Count == 0)
            {
                return;
            }

            this.GetWorksheetAndRangeAddress(operation, operation.Range, out IWorksheet sheet, out string address);
            if (sheet == null || String.IsNullOrEmpty(address))
            {
                return;
            }

            IRange sortRange = sheet.Range[address];
            bool isFilteredRangeSort = sheet.AutoFilters.FilterRange != null;
            IDataSort dataSorter;

            if (isFilteredRangeSort)
            {
                sortRange = sheet.AutoFilters.FilterRange;
                dataSorter = sheet.AutoFilters.DataSorter;
            }
            else
            {
                dataSorter = this.workbook.CreateDataSorter();
            }

            dataSorter.SortRange = sortRange;
            // When options are missing, the first row is treated as a header and the comparison
            // ignores case.
            dataSorter.HasHeader = operation.SortOptions.ContainsHeader ?? true;
            dataSorter.IsCaseSensitive = operation.SortOptions.CaseSensitive ?? false;

            foreach (SpreadsheetSortDescriptor descriptor in operation.SortOptions.SortDescriptors)
            {
                if (descriptor == null || string.IsNullOrEmpty(descriptor.Field))
                {
                    continue;
                }

                // Field is read as a column letter. A descriptor is skipped when its column lies
                // outside the sort range or its Field has no leading letters, which gives index 0.
                int columnIndex = GetColumnIndexFromField(descriptor.Field);
                if (columnIndex < sortRange.Column || columnIndex > sortRange.LastColumn)
                {
                    continue;
                }

                // Inside a filter, the key is the column's offset from the filter's first column,
                // so column D in a filter that starts at B gives 2. Otherwise the key is the
                // zero-based worksheet column, so D gives 3.
                int keyColumn = isFilteredRangeSort ? (columnIndex - sortRange.Column) : (columnIndex - 1);
                bool descending = descriptor.Order?.Equals("Descending", StringComparison.OrdinalIgnoreCase) == true;
                OrderBy orderBy = descending ? OrderBy.Descending : OrderBy.Ascending;
                dataSorter.SortFields.Add(keyColumn, SortOn.Values, orderBy);
            }

            // Sort runs only when at least one descriptor produced a key.
            if (dataSorter.SortFields.Count > 0)
            {
                dataSorter.Sort();
            }
        }

        /// <summary>
        /// Applies or removes an autofilter. The sheet index is taken from SheetIndex, then
        /// ActiveSheetIndex, then SheetIdx, then 0, and that sheet is used only for removal. To
        /// apply a filter, the sheet is resolved again from Range, which replaces the earlier one.
        /// </summary>
        private void ApplyFilter(SpreadsheetOperation operation)
        {
            if (operation == null)
            {
                return;
            }

            int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= this.workbook.Worksheets.Count)
            {
                return;
            }

            IWorksheet sheet = this.workbook.Worksheets[sheetIndex];
            // Removal resets FilterRange to null and ignores Range and Predicates.
            if (operation.IsFilterRemoved == true)
            {
                sheet.AutoFilters.FilterRange = null;
                return;
            }

            if (String.IsNullOrEmpty(operation.Range))
            {
                return;
            }

            this.GetWorksheetAndRangeAddress(operation, operation.Range, out sheet, out string address);
            if (sheet == null || String.IsNullOrEmpty(address))
            {
                return;
            }

            IRange filterRange = sheet.Range[address];
            // The filter range is set before any predicate is read, so a request with no
            // predicates still leaves the filter range in place.
            sheet.AutoFilters.FilterRange = filterRange;

            if (operation.Predicates == null || operation.Predicates.Count == 0)
            {
                return;
            }

            // Predicates are grouped by column field, and null entries or entries without a field
            // are dropped.
            IEnumerable<IGrouping<string, SpreadsheetFilterPredicate>> groupedPredicates = operation.Predicates
                .Where(predicate => predicate != null && !string.IsNullOrEmpty(predicate.Field))
                .GroupBy(predicate => predicate.Field);

            foreach (var group in groupedPredicates)
            {
                int columnIndex = GetColumnIndexFromField(group.Key);
                if (columnIndex < filterRange.Column || columnIndex > filterRange.LastColumn)
                {
                    continue;
                }

                // The filter column is zero-based within the filter, so column C in a filter that
                // starts at A is index 2.
                int filterColumn = columnIndex - filterRange.Column;
                IAutoFilter filter = sheet.AutoFilters[filterColumn];
                // At most two predicates per column are used, one for each of the two conditions
                // an autofilter column holds; any further ones in the group are ignored.
                List<SpreadsheetFilterPredicate> predicates = group.Take(2).ToList();
                if (predicates.Count == 1)
                {
                    ApplySinglePredicate(filter, predicates[0]);
                    continue;
                }

                // The second predicate's Predicate decides the join: "or" in any case gives OR,
                // and any other value, null included, gives AND.
                filter.IsAnd = !string.Equals(predicates[1].Predicate, "or", StringComparison.OrdinalIgnoreCase);
                ApplyPredicateCondition(filter.FirstCondition, predicates[0]);
                ApplyPredicateCondition(filter.SecondCondition, predicates[1]);
            }
        }

        /// <summary>
        /// Applies one predicate to a filter column. A "date" type is parsed with the current
        /// culture and added as a day-grouped date filter, and a failed parse adds nothing. A
        /// "string" type with no operator or "equal" becomes a text list filter; every other case
        /// becomes a custom first condition.
        /// </summary>
        private static void ApplySinglePredicate(IAutoFilter filter, SpreadsheetFilterPredicate predicate)
        {
            if (filter == null || predicate == null)
            {
                return;
            }

            string value = predicate.Value?.ToString() ?? string.Empty;
            if (string.Equals(predicate.Type, "date", StringComparison.OrdinalIgnoreCase))
            {
                if (DateTime.TryParse(value, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime date))
                {
                    filter.AddDateFilter(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, DateTimeGroupingType.day);
                }

                return;
            }

            bool useListFilter = string.IsNullOrEmpty(predicate.Operator) || predicate.Operator.Equals("equal", StringComparison.OrdinalIgnoreCase);
            if (string.Equals(predicate.Type, "string", StringComparison.OrdinalIgnoreCase) && useListFilter)
            {
                filter.AddTextFilter(value);
                return;
            }

            ApplyPredicateCondition(filter.FirstCondition, predicate);
        }

        /// <summary>
        /// Sets the operator and operand of one custom condition. For "number", the value is parsed
        /// first with the invariant culture and then with the current culture. When both parses
        /// fail, or for any other type, the value's string form is stored instead.
        /// </summary>
        private static void ApplyPredicateCondition(IAutoFilterCondition condition, SpreadsheetFilterPredicate predicate)
        {
            if (condition == null || predicate == null)
            {
                return;
            }

            condition.ConditionOperator = GetExcelFilterOperator(predicate.Operator);
            string value = predicate.Value?.ToString() ?? string.Empty;
            if (string.Equals(predicate.Type, "number", StringComparison.OrdinalIgnoreCase) && (
                double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double number) ||
                double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out number)))
            {
                condition.Double = number;
            }
            else
            {
                condition.String = value;
            }
        }

        /// <summary>
        /// Maps the client operator name, ignoring case, to the XlsIO filter condition; null or
        /// unknown names fall back to Equal.
        /// </summary>
        private static ExcelFilterCondition GetExcelFilterOperator(string? value)
        {
            switch (value?.ToLowerInvariant())
            {
                case "startswith":
                    return ExcelFilterCondition.BeginsWith;
                case "lessthan":
                    return ExcelFilterCondition.Less;
                case "endswith":
                    return ExcelFilterCondition.EndsWith;
                case "equal":
                    return ExcelFilterCondition.Equal;
                case "notequal":
                    return ExcelFilterCondition.NotEqual;
                case "greaterthan":
                    return ExcelFilterCondition.Greater;
                case "contains":
                    return ExcelFilterCondition.Contains;
                case "lessthanorequal":
                    return ExcelFilterCondition.LessOrEqual;
                case "greaterthanorequal":
                    return ExcelFilterCondition.GreaterOrEqual;
                case "doesnotstartwith":
                    return ExcelFilterCondition.DoesNotBeginWith;
                case "doesnotcontain":
                    return ExcelFilterCondition.DoesNotContain;
                case "doesnotendwith":
                    return ExcelFilterCondition.DoesNotEndWith;
                default:
                    return ExcelFilterCondition.Equal;
            }
        }

        /// <summary>
        /// Reads the leading letters of a column or cell reference as a one-based base-26 column
        /// number, ignoring case and stopping at the first non-letter. "A" gives 1, "c5" gives 3
        /// and "AB" gives 1×26+2 = 28. Null, blank, or a reference that starts with a non-letter
        /// gives 0.
        /// </summary>
        private static int GetColumnIndexFromField(string? field)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                return 0;
            }

            int index = 0;
            string value = field!.Trim();
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                if (!char.IsLetter(ch))
                {
                    break;
                }

                index = (index * 26) + (char.ToUpperInvariant(ch) - 'A' + 1);
            }

            return index;
        }

        /// <summary>
        /// Transforms the target operation action in the given <paramref name="actions"/> list
        /// against all preceding actions so that the target's range references still point to
        /// the intended cells after our earlier structural edits (row/col insert/delete/hide/show).
        /// Returns <c>true</c> if any reference was changed.
        /// The target must be the last element of the list.
        /// </summary>
        public static bool TransformOperations(IList<ActionInfo> actions)
        {
            // With fewer than two actions there is nothing before the target to transform against.
            if (actions == null || actions.Count < 2)
            {
                return false;
            }

            ActionInfo target = actions[actions.Count - 1];
            if (target?.Operations == null || target.Operations.Count == 0)
            {
                return false;
            }

            bool changed = false;

            // Walk preceding actions forward (in arrival order). Each one is treated as a
            // structural edit that may shift the target's pending ranges.
            for (int i = 0; i < actions.Count - 1; i++)
            {
                ActionInfo preceding = actions[i];
                // Only actions with a Version above the target's ClientVersion are applied.
                // Transforms chain in list order, so each one works on the ranges the previous one
                // left.
                if (preceding == null || preceding.Version <= target.ClientVersion)
                {
                    continue;
                }

                changed |= TransformTargetAgainstPreceding(target, preceding);
            }

            if (changed)
            {
                // IsTransformed is only ever set here, never cleared, so an unchanged target keeps
                // its existing flag.
                target.IsTransformed = true;
            }

            return changed;
        }

        /// <summary>
        /// Transforms a single target action against a single preceding action.
        /// Returns <c>true</c> if any operation in the target was modified or removed.
        /// </summary>
        private static bool TransformTargetAgainstPreceding(ActionInfo target, ActionInfo preceding)
        {
            if (target?.Operations == null || preceding?.Operations == null)
            {
                return false;
            }

            // The sheet-operation, annotation, annotation-deletion and comment-state resolvers and
            // the structural-target transform all run before the range shifting below, whatever
            // kind the preceding action is. Their results are merged into the return value.
            bool structuralChanged = ResolveSheetOperationConflict(target, preceding);
            structuralChanged |= ResolveAnnotationConflict(target, preceding);
            structuralChanged |= ResolveAnnotationDeletionConflict(target, preceding);
            structuralChanged |= ResolveCommentStateConflict(target, preceding);

            structuralChanged |= TransformStructuralTarget(target, preceding);

            // When the preceding action is not a row or column structural change, no ranges are
            // shifted and only the resolvers' result is returned. Otherwise the call yields the
            // sheet, axis, insert-or-delete flag, start index and count used by every transform
            // below.
            if (!TryGetStructuralChange(preceding, out int precedingSheet, out bool isRow, out bool isInsert, out int startIndex, out int count))
            {
                return structuralChanged;
            }

            // Walk the target ops; remove ones whose full selection is invalidated.
            for (int j = target.Operations.Count - 1; j >= 0; j--)
            {
                // Ops are visited from last to first, so RemoveAt never shifts an op that has yet
                // to be visited.
                SpreadsheetOperation? op = target.Operations[j];
                if (op == null)
                {
                    continue;
                }

                // Action names are matched ordinally and with case, so "Clipboard" does not take
                // the clipboard branch.
                string action = op.Action ?? string.Empty;

                // --- Clipboard: transform the Copy selection range ---
                if (string.Equals(action, "clipboard", StringComparison.Ordinal))
                {
                    // Clipboard and replaceAll ops receive the preceding sheet and are handled
                    // before the same-sheet check, so their own transforms decide which of their
                    // ranges lie on that sheet.
                    bool cbTransformed = TransformClipboardOperation(op, precedingSheet, isRow, isInsert, startIndex, count, out bool removeClipboard);
                    if (removeClipboard)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= cbTransformed;
                    }
                    continue;
                }

                // --- ReplaceAll: transform the SelectedRange ---
                if (string.Equals(action, "replaceAll", StringComparison.Ordinal))
                {
                    structuralChanged |= TransformReplaceAllOperation(op, precedingSheet, isRow, isInsert, startIndex, count);
                    continue;
                }

                // Only transform operations that target the same sheet as the preceding operation.
                if (!IsSameSheet(op, precedingSheet))
                {
                    continue;
                }

                if (string.Equals(action, "insertImage", StringComparison.Ordinal))
                {
                    if (string.IsNullOrEmpty(op.Range))
                    {
                        continue;
                    }

                    string currentImageRange = op.Range;
                    // A null result drops the image op, and a changed string moves the image's
                    // range to the new reference.
                    string? newImageRange = TransformReference(currentImageRange, isRow, isInsert, startIndex, count);
                    if (newImageRange == null)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else if (!string.Equals(newImageRange, currentImageRange, StringComparison.Ordinal))
                    {
                        op.Range = newImageRange;
                        structuralChanged = true;
                    }

                    continue;
                }

                if (string.Equals(action, "imageRefresh", StringComparison.Ordinal))
                {
                    structuralChanged |= TransformImageRefreshOperation(op, isRow, isInsert, startIndex, count);
                    continue;
                }

                // Conditional formatting — transform the CF's own Range.
                if (string.Equals(action, "conditionalFormat", StringComparison.Ordinal))
                {
                    // A null result removes the op, and this also happens when the op carries no
                    // ConditionalFormat at all.
                    string? newCFRange = TransformConditionalFormatRange(op, isRow, isInsert, startIndex, count);
                    if (newCFRange == null)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else if (newCFRange != op.ConditionalFormat.Range)
                    {
                        op.ConditionalFormat.Range = newCFRange;
                        structuralChanged = true;
                    }
                    continue;
                }

                // Clear conditional formats — transform SelectedRange, previous formats, and current formats.
                if (string.Equals(action, "clearCF", StringComparison.Ordinal))
                {
                    bool cfTransformed = TransformClearConditionalFormat(op, isRow, isInsert, startIndex, count, out bool removeCF);
                    if (removeCF)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= cfTransformed;
                    }
                    continue;
                }

                // Cell merge/unmerge — transform the Range string.
                if (string.Equals(action, "merge", StringComparison.Ordinal))
                {
                    bool mergeTransformed = TransformMergeOperation(op, isRow, isInsert, startIndex, count, out bool removeMerge);
                    if (removeMerge)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= mergeTransformed;
                    }
                    continue;
                }

                // Auto-fill — transform DataRange, FillRange, and value cells.
                if (string.Equals(action, "autofill", StringComparison.Ordinal))
                {
                    bool autofillTransformed = TransformAutoFillOperation(op, isRow, isInsert, startIndex, count, out bool removeAutofill);
                    if (removeAutofill)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= autofillTransformed;
                    }
                    continue;
                }

                // Sorting – transform both the Range and each descriptor's Field reference.
                if (string.Equals(action, "sorting", StringComparison.Ordinal))
                {
                    bool sortTransformed = TransformSortingOperation(op, isRow, isInsert, startIndex, count, out bool removeSort);
                    if (removeSort)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= sortTransformed;
                    }
                    continue;
                }

                // Filter – transform range and existing predicate field references.
                if (string.Equals(action, "filter", StringComparison.Ordinal))
                {
                    bool filterTransformed = TransformFilterOperation(op, isRow, isInsert, startIndex, count, out bool removeFilter);
                    if (removeFilter)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= filterTransformed;
                    }
                    continue;
                }

                if (string.Equals(action, "hideShow", StringComparison.Ordinal))
                {
                    bool hideShowTransformed = TransformHideShowOperation(op, isRow, isInsert, startIndex, count, out bool removeHideShow);
                    if (removeHideShow)
                    {
                        target.Operations.RemoveAt(j);
                        structuralChanged = true;
                    }
                    else
                    {
                        structuralChanged |= hideShowTransformed;
                    }
                    continue;
                }

                // Remaining actions are shifted generically: actions in AddressActions keep their
                // reference in Address, actions in RangeActions keep it in Range, and an action in
                // neither set is left untouched.
                string? targetAddress = null;
                bool isAddressAction = false;
                if (AddressActions.Contains(action))
                {
                    targetAddress = op.Address;
                    isAddressAction = true;
                }
                else if (RangeActions.Contains(action))
                {
                    targetAddress = op.Range;
                }
                else
                {
                    continue;
                }

                if (string.IsNullOrEmpty(targetAddress))
                {
                    continue;
                }

                // A null result removes the op. An unchanged string leaves the op alone and does
                // not count as a change.
                string? newAddress = TransformReference(targetAddress, isRow, isInsert, startIndex, count);
                if (newAddress == null)
                {
                    target.Operations.RemoveAt(j);
                    structuralChanged = true;
                }
                else if (newAddress != targetAddress)
                {
                    if (isAddressAction)
                    {
                        op.Address = newAddress;
                    }
                    else
                    {
                        op.Range = newAddress;
                    }
                    structuralChanged = true;
                }
            }

            return structuralChanged;
        }

        /// <summary>
        /// Transforms the ConditionalFormat.Range inside a conditionalFormat operation.
        /// </summary>
        private static string? TransformConditionalFormatRange(
            SpreadsheetOperation operation, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            // Without a ConditionalFormat this returns null, so the caller removes the op. An
            // empty Range comes back unchanged and counts as no change.
            if (operation?.ConditionalFormat == null || string.IsNullOrEmpty(operation.ConditionalFormat.Range))
            {
                return operation?.ConditionalFormat?.Range;
            }

            string original = operation.ConditionalFormat.Range;
            return TransformReference(original, isRow, isInsert, structIndex, structCount);
        }

        /// <summary>
        /// Transforms the SelectedRange, PreviousConditionalFormats ranges, and the
        /// current ConditionalFormats collection in a clearCF operation.
        /// Sets <paramref name="removeOperation"/> to <c>true</c> when the SelectedRange is invalidated.
        /// </summary>
        private static bool TransformClearConditionalFormat(
            SpreadsheetOperation operation, bool isRow, bool isInsert, int structIndex, int structCount, out bool removeOperation)
        {
            // removeOperation is assigned first so that every return path leaves it set.
            removeOperation = false;
            bool changed = false;

            if (operation == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(operation.SelectedRange))
            {
                // An invalidated SelectedRange ends the method at once with true, so the two
                // collections are not transformed for an op that is about to be removed.
                string? newRange = TransformReference(operation.SelectedRange, isRow, isInsert, structIndex, structCount);
                if (newRange == null)
                {
                    removeOperation = true;
                    return true;
                }

                if (newRange != operation.SelectedRange)
                {
                    operation.SelectedRange = newRange;
                    changed = true;
                }
            }

            // Transform every range inside PreviousConditionalFormats
            changed |= TransformConditionalFormatCollection(
                operation.PreviousConditionalFormats, isRow, isInsert, structIndex, structCount);

            // Transform every range inside the current ConditionalFormats collection
            changed |= TransformConditionalFormatCollection(
                operation.ConditionalFormats, isRow, isInsert, structIndex, structCount);

            // Changes to either collection never remove the op; only an invalidated SelectedRange
            // does.
            return changed;
        }
    }
}
