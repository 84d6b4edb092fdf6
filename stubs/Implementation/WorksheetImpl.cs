// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Syncfusion.XlsIO.Parser.Biff_Records;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A sheet, held by a ClosedXML sheet; the pane's top-left cell, the selection and the protection hash are kept here and written into the saved xlsx.</summary>
    public partial class WorksheetImpl : WorksheetBaseImpl, IWorksheet
    {
        private List<SelectionRecord> viewSelections;
        private int? paneFirstRow;
        private int? paneFirstColumn;
        private string protectionAlgorithm;
        private ColumnInfoRecord[] columnInfo;
        private NamesCollection sheetNames;
        private ListObjectsCollection listObjects;
        private PageSetupImpl pageSetup;

        /// <summary>Wraps a ClosedXML worksheet.</summary>
        internal WorksheetImpl(WorkbookImpl workbook, IXLWorksheet sheet)
        {
            ParentWorkbook = workbook;
            Sheet = sheet;
        }

        /// <summary>Gets the ClosedXML worksheet that holds this sheet.</summary>
        internal IXLWorksheet Sheet { get; }

        /// <summary>Gets the workbook of this sheet.</summary>
        internal WorkbookImpl ParentWorkbook { get; }

        /// <summary>Gets the application of the sheet's workbook.</summary>
        public IApplication Application
        {
            get
            {
                return ParentWorkbook.App;
            }
        }

        /// <summary>Gets one record per column index (index = one-based column number) for the columns the sheet defines; other slots are null. The array has two slots more than the last defined column.</summary>
        public ColumnInfoRecord[] ColumnInformation
        {
            get
            {
                if (columnInfo == null)
                {
                    List<IXLColumn> columns = Sheet.Columns().ToList();
                    int last = Math.Max(columns.Count == 0 ? 0 : columns.Max(c => c.ColumnNumber()), UsedRange.LastColumn);
                    var records = new ColumnInfoRecord[last + 2];
                    foreach (IXLColumn column in columns)
                    {
                        records[column.ColumnNumber()] = new ColumnInfoRecord(column.IsHidden);
                    }

                    columnInfo = records;
                }

                return columnInfo;
            }
        }

        /// <summary>Gets a column's width in pixels; a hidden column gives 0.</summary>
        public int GetColumnWidthInPixels(int column)
        {
            IXLColumn xlColumn = Sheet.Column(column);
            return xlColumn.IsHidden ? 0 : WorksheetHelper.WidthToPixels(xlColumn.Width);
        }

        /// <summary>Gets the width in pixels that a hidden column had before it was hidden.</summary>
        public int GetHiddenColumnWidthInPixels(int column)
        {
            return WorksheetHelper.WidthToPixels(Sheet.Column(column).Width);
        }

        /// <summary>Gets the height in pixels that a hidden row had before it was hidden.</summary>
        public int GetHiddenRowHeightInPixels(int row)
        {
            return (int)Math.Round(WorksheetHelper.PointsToPixels(Sheet.Row(row).Height));
        }

        /// <summary>Gets a row's height in points; a hidden row gives 0.</summary>
        public double GetRowHeight(int row)
        {
            IXLRow xlRow = Sheet.Row(row);
            return xlRow.IsHidden ? 0 : xlRow.Height;
        }

        /// <summary>Gets whether the sheet is protected (with or without a password).</summary>
        public bool IsPasswordProtected
        {
            get
            {
                return Sheet.IsProtected;
            }
        }

        /// <summary>Gets the last one-based column that holds a value, or 0 when there is none.</summary>
        public int LastColumnWithoutEmptyCell
        {
            get
            {
                return Sheet.LastColumnUsed(XLCellsUsedOptions.Contents)?.ColumnNumber() ?? 0;
            }
        }

        /// <summary>Gets the last one-based row that holds a value, or 0 when there is none.</summary>
        public int LastRowWithoutEmptyCell
        {
            get
            {
                return Sheet.LastRowUsed(XLCellsUsedOptions.Contents)?.RowNumber() ?? 0;
            }
        }

        /// <summary>Gets the sheet view's selections; there is always at least one (A1 by default). The first is written to the saved file.</summary>
        public List<SelectionRecord> Selections
        {
            get
            {
                if (viewSelections == null)
                {
                    viewSelections = new List<SelectionRecord> { SelectionFromSheet() };
                }

                return viewSelections;
            }
        }

        /// <summary>Gets or sets the default row height in points.</summary>
        public double StandardHeight
        {
            get
            {
                return Sheet.RowHeight;
            }
            set
            {
                Sheet.RowHeight = value;
            }
        }

        /// <summary>Gets or sets whether the sheet is visible, hidden or very hidden.</summary>
        public WorksheetVisibility Visibility
        {
            get
            {
                switch (Sheet.Visibility)
                {
                    case XLWorksheetVisibility.Hidden:
                        return WorksheetVisibility.Hidden;
                    case XLWorksheetVisibility.VeryHidden:
                        return WorksheetVisibility.VeryHidden;
                    default:
                        return WorksheetVisibility.Visible;
                }
            }
            set
            {
                switch (value)
                {
                    case WorksheetVisibility.Hidden:
                        Sheet.Visibility = XLWorksheetVisibility.Hidden;
                        break;
                    case WorksheetVisibility.VeryHidden:
                        Sheet.Visibility = XLWorksheetVisibility.VeryHidden;
                        break;
                    default:
                        Sheet.Visibility = XLWorksheetVisibility.Visible;
                        break;
                }
            }
        }

        /// <summary>Makes this the active and only selected sheet.</summary>
        public void Activate()
        {
            foreach (IXLWorksheet other in Sheet.Workbook.Worksheets)
            {
                other.TabSelected = false;
            }

            Sheet.SetTabActive();
            Sheet.TabSelected = true;
        }

        /// <summary>Fits a column's width to its contents.</summary>
        public void AutofitColumn(int column)
        {
            Sheet.Column(column).AdjustToContents();
            columnInfo = null;
        }

        /// <summary>Fits a row's height to its contents.</summary>
        public void AutofitRow(int row)
        {
            Sheet.Row(row).AdjustToContents();
        }

        /// <summary>Recalculates the sheet's formulas.</summary>
        public void Calculate()
        {
            Sheet.RecalculateAllFormulas();
        }

        /// <summary>Deletes count columns starting at the one-based index; formulas are shifted.</summary>
        public void DeleteColumn(int index, int count)
        {
            Sheet.Columns(index, index + Math.Max(1, count) - 1).Delete();
            ShiftThreads(false, index, -Math.Max(1, count));
            columnInfo = null;
        }

        /// <summary>Deletes count rows starting at the one-based index; formulas are shifted.</summary>
        public void DeleteRow(int index, int count)
        {
            Sheet.Rows(index, index + Math.Max(1, count) - 1).Delete();
            ShiftThreads(true, index, -Math.Max(1, count));
        }

        /// <summary>Turns on formula calculation for the workbook, so formula values are calculated when read.</summary>
        public void EnableSheetCalculations()
        {
            ParentWorkbook.Book.CalculateMode = XLCalculateMode.Auto;
        }

        /// <summary>Finds the cells whose text (or formula) holds the value, or null when none does.</summary>
        public IRange[] FindAll(string findValue, ExcelFindType flags, ExcelFindOptions findOptions)
        {
            var comparison = (findOptions & ExcelFindOptions.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            bool whole = (findOptions & ExcelFindOptions.MatchEntireCellContent) != 0;
            var found = new List<IRange>();
            foreach (IXLCell cell in Sheet.CellsUsed(XLCellsUsedOptions.Contents))
            {
                string text = flags == ExcelFindType.Formula && cell.HasFormula ? "=" + cell.FormulaA1 : cell.GetFormattedString();
                if (whole ? string.Equals(text, findValue, comparison) : text.IndexOf(findValue ?? string.Empty, comparison) >= 0)
                {
                    int row = cell.Address.RowNumber;
                    int column = cell.Address.ColumnNumber;
                    found.Add(new RangeImpl(this, row, column, row, column));
                }
            }

            return found.Count == 0 ? null : found.ToArray();
        }

        /// <summary>Gets or sets the zero-based first column of the scrolling pane (the pane's top-left cell).</summary>
        public int FirstVisibleColumn
        {
            get
            {
                if (paneFirstColumn.HasValue)
                {
                    return paneFirstColumn.Value;
                }

                return IsFreezePanes ? Sheet.SheetView.SplitColumn : LeftVisibleColumn - 1;
            }
            set
            {
                paneFirstColumn = Math.Max(0, value);
                paneFirstRow = FirstVisibleRow;
            }
        }

        /// <summary>Gets or sets the zero-based first row of the scrolling pane (the pane's top-left cell).</summary>
        public int FirstVisibleRow
        {
            get
            {
                if (paneFirstRow.HasValue)
                {
                    return paneFirstRow.Value;
                }

                return IsFreezePanes ? Sheet.SheetView.SplitRow : TopVisibleRow - 1;
            }
            set
            {
                paneFirstRow = Math.Max(0, value);
                paneFirstColumn = FirstVisibleColumn;
            }
        }

        /// <summary>Gets the number of frozen rows.</summary>
        public int HorizontalSplit
        {
            get
            {
                return Sheet.SheetView.SplitRow;
            }
        }

        /// <summary>Gets the zero-based position of the sheet in the workbook.</summary>
        public int Index
        {
            get
            {
                return Sheet.Position - 1;
            }
        }

        /// <summary>Inserts count columns before the one-based index; FormatAsBefore takes the format of the column on the left, FormatDefault leaves them unformatted.</summary>
        public void InsertColumn(int index, int count, ExcelInsertOptions options)
        {
            count = Math.Max(1, count);
            Sheet.Column(index).InsertColumnsBefore(count);
            ShiftThreads(false, index, count);
            for (int column = index; column < index + count; column++)
            {
                if (options == ExcelInsertOptions.FormatAsBefore && index > 1)
                {
                    Sheet.Column(column).Style = Sheet.Column(index - 1).Style;
                    Sheet.Column(column).Width = Sheet.Column(index - 1).Width;
                    // Each formatted cell of the column on the left gives its format to the cell beside it.
                    foreach (IXLCell cell in Sheet.Column(index - 1).CellsUsed(XLCellsUsedOptions.NormalFormats))
                    {
                        Sheet.Cell(cell.Address.RowNumber, column).Style = cell.Style;
                    }
                }
                else
                {
                    Sheet.Column(column).Clear(XLClearOptions.NormalFormats);
                    Sheet.Column(column).Width = Sheet.ColumnWidth;
                }
            }

            columnInfo = null;
        }

        /// <summary>Inserts count rows before the one-based index; FormatAsBefore takes the format of the row above, FormatDefault leaves them unformatted.</summary>
        public void InsertRow(int index, int count, ExcelInsertOptions options)
        {
            count = Math.Max(1, count);
            Sheet.Row(index).InsertRowsAbove(count);
            ShiftThreads(true, index, count);
            for (int row = index; row < index + count; row++)
            {
                if (options == ExcelInsertOptions.FormatAsBefore && index > 1)
                {
                    Sheet.Row(row).Style = Sheet.Row(index - 1).Style;
                    Sheet.Row(row).Height = Sheet.Row(index - 1).Height;
                    // Each formatted cell of the row above gives its format to the cell below it.
                    foreach (IXLCell cell in Sheet.Row(index - 1).CellsUsed(XLCellsUsedOptions.NormalFormats))
                    {
                        Sheet.Cell(row, cell.Address.ColumnNumber).Style = cell.Style;
                    }
                }
                else
                {
                    Sheet.Row(row).Clear(XLClearOptions.NormalFormats);
                    Sheet.Row(row).ClearHeight();
                }
            }
        }

        /// <summary>Gets whether the sheet has frozen panes.</summary>
        public bool IsFreezePanes
        {
            get
            {
                return Sheet.SheetView.SplitRow > 0 || Sheet.SheetView.SplitColumn > 0;
            }
        }

        /// <summary>Gets or sets whether grid lines are shown.</summary>
        public bool IsGridLinesVisible
        {
            get
            {
                return Sheet.ShowGridLines;
            }
            set
            {
                Sheet.ShowGridLines = value;
            }
        }

        /// <summary>Gets or sets whether row and column headers are shown.</summary>
        public bool IsRowColumnHeadersVisible
        {
            get
            {
                return Sheet.ShowRowColHeaders;
            }
            set
            {
                Sheet.ShowRowColHeaders = value;
            }
        }

        /// <summary>Gets or sets the one-based left column of the sheet view (the view's top-left cell).</summary>
        public int LeftVisibleColumn
        {
            get
            {
                IXLAddress address = Sheet.SheetView.TopLeftCellAddress;
                return address != null && address.ColumnNumber > 0 && address.RowNumber > 0 ? address.ColumnNumber : 1;
            }
            set
            {
                Sheet.SheetView.TopLeftCellAddress = Sheet.Cell(TopVisibleRow, Math.Max(1, value)).Address;
            }
        }

        /// <summary>Gets the sheet's tables.</summary>
        public IListObjects ListObjects
        {
            get
            {
                return listObjects ?? (listObjects = new ListObjectsCollection(this));
            }
        }

        /// <summary>Moves the sheet to the zero-based position.</summary>
        public void Move(int targetIndex)
        {
            Sheet.Position = Math.Max(0, Math.Min(targetIndex, Sheet.Workbook.Worksheets.Count - 1)) + 1;
        }

        /// <summary>Gets or sets the sheet's name.</summary>
        public string Name
        {
            get
            {
                return Sheet.Name;
            }
            set
            {
                Sheet.Name = value;
            }
        }

        /// <summary>Gets the names scoped to this sheet.</summary>
        public INames Names
        {
            get
            {
                return sheetNames ?? (sheetNames = new NamesCollection(ParentWorkbook, this));
            }
        }

        /// <summary>Gets the sheet's print settings.</summary>
        public IPageSetup PageSetup
        {
            get
            {
                return pageSetup ?? (pageSetup = new PageSetupImpl(this));
            }
        }

        /// <summary>Protects the sheet with a password; options are what stays allowed.</summary>
        public void Protect(string password, ExcelSheetProtection options)
        {
            var allowed = XLSheetProtectionElements.None;
            if ((options & ExcelSheetProtection.FormattingCells) != 0)
            {
                allowed |= XLSheetProtectionElements.FormatCells;
            }

            if ((options & ExcelSheetProtection.FormattingColumns) != 0)
            {
                allowed |= XLSheetProtectionElements.FormatColumns;
            }

            if ((options & ExcelSheetProtection.FormattingRows) != 0)
            {
                allowed |= XLSheetProtectionElements.FormatRows;
            }

            if ((options & ExcelSheetProtection.InsertingHyperlinks) != 0)
            {
                allowed |= XLSheetProtectionElements.InsertHyperlinks;
            }

            if ((options & ExcelSheetProtection.LockedCells) != 0)
            {
                allowed |= XLSheetProtectionElements.SelectLockedCells;
            }

            if ((options & ExcelSheetProtection.UnLockedCells) != 0)
            {
                allowed |= XLSheetProtectionElements.SelectUnlockedCells;
            }

            if (Sheet.IsProtected)
            {
                Sheet.Protection = WorksheetHelper.NewSheetProtection();
            }

            Sheet.Protect(password ?? string.Empty, XLProtectionAlgorithm.Algorithm.SHA512, allowed);
            if (string.IsNullOrEmpty(password))
            {
                HashValue = null;
                SaltValue = null;
            }
            else
            {
                protectionAlgorithm = "SHA-512";
                SpinCount = 100000;
                SaltValue = WorksheetHelper.NewSalt();
                HashValue = WorksheetHelper.ComputeHash(password, SaltValue, SpinCount, protectionAlgorithm);
            }
        }

        /// <summary>Gets what the sheet protection allows.</summary>
        public ExcelSheetProtection Protection
        {
            get
            {
                XLSheetProtectionElements allowed = Sheet.Protection.AllowedElements;
                var result = ExcelSheetProtection.None;
                if (allowed.HasFlag(XLSheetProtectionElements.FormatCells))
                {
                    result |= ExcelSheetProtection.FormattingCells;
                }

                if (allowed.HasFlag(XLSheetProtectionElements.FormatColumns))
                {
                    result |= ExcelSheetProtection.FormattingColumns;
                }

                if (allowed.HasFlag(XLSheetProtectionElements.FormatRows))
                {
                    result |= ExcelSheetProtection.FormattingRows;
                }

                if (allowed.HasFlag(XLSheetProtectionElements.InsertHyperlinks))
                {
                    result |= ExcelSheetProtection.InsertingHyperlinks;
                }

                if (allowed.HasFlag(XLSheetProtectionElements.SelectLockedCells))
                {
                    result |= ExcelSheetProtection.LockedCells;
                }

                if (allowed.HasFlag(XLSheetProtectionElements.SelectUnlockedCells))
                {
                    result |= ExcelSheetProtection.UnLockedCells;
                }

                return result;
            }
        }

        /// <summary>Removes frozen panes.</summary>
        public void RemovePanes()
        {
            Sheet.SheetView.SplitRow = 0;
            Sheet.SheetView.SplitColumn = 0;
            paneFirstRow = null;
            paneFirstColumn = null;
        }

        /// <summary>Sets a column's width in pixels.</summary>
        public void SetColumnWidthInPixels(int column, int width)
        {
            Sheet.Column(column).Width = WorksheetHelper.PixelsToWidth(width);
            columnInfo = null;
        }

        /// <summary>Sets a row's height in pixels.</summary>
        public void SetRowHeightInPixels(int row, double height)
        {
            Sheet.Row(row).Height = WorksheetHelper.PixelsToPoints(Math.Max(0, height));
        }

        /// <summary>Shows or hides a column.</summary>
        public void ShowColumn(int column, bool isVisible)
        {
            if (isVisible)
            {
                Sheet.Column(column).Unhide();
            }
            else
            {
                Sheet.Column(column).Hide();
            }

            columnInfo = null;
        }

        /// <summary>Shows or hides a row.</summary>
        public void ShowRow(int row, bool isVisible)
        {
            if (isVisible)
            {
                Sheet.Row(row).Unhide();
            }
            else
            {
                Sheet.Row(row).Hide();
            }
        }

        /// <summary>Gets or sets the one-based top row of the sheet view (the view's top-left cell).</summary>
        public int TopVisibleRow
        {
            get
            {
                IXLAddress address = Sheet.SheetView.TopLeftCellAddress;
                return address != null && address.ColumnNumber > 0 && address.RowNumber > 0 ? address.RowNumber : 1;
            }
            set
            {
                Sheet.SheetView.TopLeftCellAddress = Sheet.Cell(Math.Max(1, value), LeftVisibleColumn).Address;
            }
        }

        /// <summary>Removes the sheet protection; a wrong password throws.</summary>
        public void Unprotect(string password)
        {
            if (!Sheet.IsProtected)
            {
                return;
            }

            if (HashValue != null && SaltValue != null)
            {
                if (!WorksheetHelper.ComputeHash(password, SaltValue, SpinCount, protectionAlgorithm).SequenceEqual(HashValue))
                {
                    throw new ArgumentException("Invalid password");
                }

                Sheet.Protection = WorksheetHelper.NewSheetProtection();
            }
            else
            {
                Sheet.Unprotect(password ?? string.Empty);
            }

            HashValue = null;
            SaltValue = null;
        }

        /// <summary>Gets the range of cells that hold values or formats; A1 when the sheet is empty.</summary>
        public IRange UsedRange
        {
            get
            {
                IXLRange used = Sheet.RangeUsed(XLCellsUsedOptions.Contents | XLCellsUsedOptions.NormalFormats | XLCellsUsedOptions.MergedRanges);
                if (used == null)
                {
                    return new RangeImpl(this, 1, 1, 1, 1);
                }

                return new RangeImpl(this, used.RangeAddress);
            }
        }

        /// <summary>Gets the number of frozen columns.</summary>
        public int VerticalSplit
        {
            get
            {
                return Sheet.SheetView.SplitColumn;
            }
        }

        /// <summary>Freezes the rows above the one-based row and the columns left of the one-based column; (1, 1) removes the panes.</summary>
        internal void FreezeAt(int row, int column)
        {
            int rows = Math.Max(0, row - 1);
            int columns = Math.Max(0, column - 1);
            RemovePanes();
            if (rows > 0 || columns > 0)
            {
                Sheet.SheetView.Freeze(rows, columns);
            }
        }

        /// <summary>Takes the in-memory view and protection state of the sheet this one was copied from.</summary>
        internal void CopyStateFrom(WorksheetImpl source)
        {
            paneFirstRow = source.paneFirstRow;
            paneFirstColumn = source.paneFirstColumn;
            protectionAlgorithm = source.protectionAlgorithm;
            HashValue = source.HashValue;
            SaltValue = source.SaltValue;
            SpinCount = source.SpinCount;
            viewSelections = source.Selections.Select(s => CopySelection(s)).ToList();
        }

        /// <summary>Reads the pane's top-left cell, the selection and the protection hash from the sheet's xlsx part, and marks formulas stored without a result for calculation.</summary>
        internal void ReadPackage(Worksheet part)
        {
            SheetView view = part.SheetViews?.Elements<SheetView>().FirstOrDefault();
            if (view != null)
            {
                Pane pane = view.Pane;
                if (pane?.TopLeftCell?.Value != null && WorksheetHelper.TryParseCell(pane.TopLeftCell.Value, out int paneRow, out int paneColumn))
                {
                    paneFirstRow = paneRow - 1;
                    paneFirstColumn = paneColumn - 1;
                }

                List<Selection> selections = view.Elements<Selection>().ToList();
                Selection selection = pane == null ? selections.FirstOrDefault(s => s.Pane == null) : selections.FirstOrDefault(s => s.Pane != null && pane.ActivePane != null && s.Pane.Value.Equals(pane.ActivePane.Value));
                selection = selection ?? selections.LastOrDefault();
                if (selection != null)
                {
                    viewSelections = new List<SelectionRecord> { ReadSelection(selection) };
                }
            }

            SheetProtection protection = part.GetFirstChild<SheetProtection>();
            if (protection?.HashValue?.Value != null && protection.SaltValue?.Value != null)
            {
                HashValue = Convert.FromBase64String(protection.HashValue.Value);
                SaltValue = Convert.FromBase64String(protection.SaltValue.Value);
                SpinCount = protection.SpinCount?.Value ?? 0;
                protectionAlgorithm = protection.AlgorithmName?.Value;
            }

            // ClosedXML reads an above-average rule without its above or below flag: the part's rules, in order, say which are below.
            List<bool> below = part.Elements<ConditionalFormatting>().SelectMany(f => f.Elements<ConditionalFormattingRule>())
                .Where(r => r.Type?.Value == ConditionalFormatValues.AboveAverage).Select(r => r.AboveAverage?.Value == false).ToList();
            List<IXLConditionalFormat> averages = Sheet.ConditionalFormats.Where(r => r.ConditionalFormatType == XLConditionalFormatType.AboveAverage).ToList();
            for (int i = 0; i < averages.Count && i < below.Count; i++)
            {
                if (below[i])
                {
                    RuleObject(averages[i]).AboveBelowAverage.AverageType = ExcelCFAverageType.BelowAverage;
                }
            }

            // ClosedXML reads a formula whose stored result is an empty value (as openpyxl writes) as calculated to blank: such formulas are calculated when read.
            foreach (IXLCell cell in Sheet.CellsUsed(c => c.HasFormula && c.CachedValue.IsBlank))
            {
                cell.InvalidateFormula();
            }
        }

        /// <summary>Writes the pane's top-left cell, the selection and the protection hash into the sheet's saved xlsx part.</summary>
        internal void WritePackage(Worksheet part)
        {
            SheetView view = part.SheetViews?.Elements<SheetView>().FirstOrDefault();
            if (view != null)
            {
                if (view.Pane != null && IsFreezePanes)
                {
                    view.Pane.TopLeftCell = WorksheetHelper.CellName(FirstVisibleRow + 1, FirstVisibleColumn + 1);
                }

                if (viewSelections != null && viewSelections.Count > 0)
                {
                    SelectionRecord record = viewSelections[0];
                    SelectionRecord.TAddr area = record.Addr[0];
                    string first = WorksheetHelper.CellName(area.m_usFirstRow + 1, area.m_FirstCol + 1);
                    string last = WorksheetHelper.CellName(area.m_usLastRow + 1, area.m_LastCol + 1);
                    string reference = first == last ? first : first + ":" + last;
                    string active = WorksheetHelper.CellName(record.RowActiveCell + 1, record.ColumnActiveCell + 1);
                    List<Selection> selections = view.Elements<Selection>().ToList();
                    if (selections.Count == 0)
                    {
                        selections.Add(view.AppendChild(new Selection()));
                    }

                    foreach (Selection selection in selections)
                    {
                        selection.ActiveCell = active;
                        selection.SequenceOfReferences = new ListValue<StringValue> { InnerText = reference };
                    }
                }
            }

            SheetProtection protection = part.GetFirstChild<SheetProtection>();
            if (protection != null && Sheet.IsProtected && HashValue != null && SaltValue != null)
            {
                protection.Password = null;
                protection.AlgorithmName = protectionAlgorithm ?? "SHA-512";
                protection.HashValue = Convert.ToBase64String(HashValue);
                protection.SaltValue = Convert.ToBase64String(SaltValue);
                protection.SpinCount = SpinCount;
            }
        }

        private SelectionRecord SelectionFromSheet()
        {
            IXLCell active = Sheet.ActiveCell;
            int activeRow = active?.Address.RowNumber ?? 1;
            int activeColumn = active?.Address.ColumnNumber ?? 1;
            IXLRangeAddress selected = Sheet.SelectedRanges.Select(r => r.RangeAddress)
                .OrderByDescending(a => a.RowSpan * a.ColumnSpan)
                .FirstOrDefault();
            return NewSelection(activeRow, activeColumn, selected?.FirstAddress.RowNumber ?? activeRow, selected?.FirstAddress.ColumnNumber ?? activeColumn, selected?.LastAddress.RowNumber ?? activeRow, selected?.LastAddress.ColumnNumber ?? activeColumn);
        }

        private static SelectionRecord ReadSelection(Selection selection)
        {
            // The selected range is the largest area of sqref; the active cell, when sqref lists it on its own, is not taken for it.
            int[] best = null;
            foreach (string reference in (selection.SequenceOfReferences?.InnerText ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] corners = reference.Split(':');
                if (WorksheetHelper.TryParseCell(corners[0], out int firstRow, out int firstColumn))
                {
                    if (corners.Length < 2 || !WorksheetHelper.TryParseCell(corners[1], out int lastRow, out int lastColumn))
                    {
                        lastRow = firstRow;
                        lastColumn = firstColumn;
                    }

                    var area = new[] { firstRow, firstColumn, lastRow, lastColumn };
                    if (best == null || (long)(lastRow - firstRow + 1) * (lastColumn - firstColumn + 1) > (long)(best[2] - best[0] + 1) * (best[3] - best[1] + 1))
                    {
                        best = area;
                    }
                }
            }

            best = best ?? new[] { 1, 1, 1, 1 };
            if (!WorksheetHelper.TryParseCell(selection.ActiveCell?.Value, out int activeRow, out int activeColumn))
            {
                activeRow = best[0];
                activeColumn = best[1];
            }

            return NewSelection(activeRow, activeColumn, best[0], best[1], best[2], best[3]);
        }

        private static SelectionRecord NewSelection(int activeRow, int activeColumn, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            var record = new SelectionRecord
            {
                RowActiveCell = (ushort)Math.Min(activeRow - 1, ushort.MaxValue),
                ColumnActiveCell = (ushort)Math.Min(activeColumn - 1, ushort.MaxValue)
            };
            record.SetSelection(0, new SelectionRecord.TAddr((ushort)Math.Min(firstRow - 1, ushort.MaxValue), (ushort)Math.Min(lastRow - 1, ushort.MaxValue), (byte)Math.Min(firstColumn - 1, byte.MaxValue), (byte)Math.Min(lastColumn - 1, byte.MaxValue)));
            return record;
        }

        private static SelectionRecord CopySelection(SelectionRecord source)
        {
            var record = new SelectionRecord { RowActiveCell = source.RowActiveCell, ColumnActiveCell = source.ColumnActiveCell };
            for (int i = 0; i < source.Addr.Length; i++)
            {
                record.SetSelection(i, source.Addr[i]);
            }

            return record;
        }
    }
}
