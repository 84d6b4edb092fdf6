/*
 * Builds a spreadsheet file from a client model sent as JSON and returns it as an MVC file
 * download, a raw stream or a base64 data URL, in a spreadsheet, CSV or PDF format chosen by the
 * save settings. The constructor deserializes the model and PDF layout; every public entry then
 * runs InitiateSave (engine, sheets, named ranges, per-sheet content), ExportAsStream and
 * PerformCleanUp, in that order. Instance fields carry the shared state: the workbook, the current
 * worksheet, the output stream and merge addresses pending per sheet index. An instance serves one
 * save, because ProcessSheets nulls _workbookUtil and cleanup nulls mergeRanges.
 */
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Newtonsoft.Json;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation.Charts;
using Syncfusion.XlsIO.Implementation;
using Syncfusion.XlsIORenderer;
using Syncfusion.Pdf;
using Microsoft.AspNetCore.Mvc;
using System;
using Syncfusion.Drawing;
using System.Linq;
using Syncfusion.XlsIO.Interfaces;
using Syncfusion.XlsIO.Implementation.PivotAnalysis;
using Syncfusion.XlsIO.Implementation.Exceptions;
using System.Globalization;
using Syncfusion.XlsIO.Parser.Biff_Records;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Turns one deserialized SpreadsheetModel into an XlsIO workbook and serializes it. Most
    /// helpers write into the shared worksheet field, so any call that depends on "the current
    /// sheet" must run after something has pointed that field at the right index.
    /// </summary>
    internal class SaveHelper
    {

        /// <summary>
        /// Request settings: save type, workbook version, file name, content type and the
        /// custom-formula flag all come from here.
        /// </summary>
        private SaveSettings saveSettings;
        /// <summary>
        /// Client model; ProcessSheet writes normalized values back into it (clamped selection,
        /// top-left cell, active cell, default rows) before they are used, and ClearSortRange
        /// blanks some of its cell values.
        /// </summary>
        private SpreadsheetModel spreadData;
        /// <summary>
        /// Read only by the PDF branch of ExportAsStream, which applies its orientation to every
        /// worksheet and its fit-to-page flag to the renderer.
        /// </summary>
        private PDFLayoutSettings pdfLayoutSettings;
        /// <summary>
        /// Measures indent widths for UpdateStyles; ProcessSheets clears and nulls it after the
        /// last sheet, so UpdateStyles can run only before that point.
        /// </summary>
        private WorkbookUtil _workbookUtil = new WorkbookUtil();
        /// <summary>
        /// Created by InitializeExcelEngine and disposed in PerformCleanUp after the workbook is
        /// closed.
        /// </summary>
        private ExcelEngine excelEngine;
        /// <summary>
        /// Supplies the workbook collection and unit conversions; its DefaultVersion is set before
        /// any workbook is created.
        /// </summary>
        private IApplication application;
        /// <summary>
        /// Created lazily by the first InitializeWorkSheet call; stays null until ProcessSheets
        /// starts.
        /// </summary>
        private IWorkbook workbook;
        /// <summary>
        /// Current sheet. ProcessSheet, the chart actions, UpdateCellImage and the
        /// conditional-format helpers reassign it; UpdateFilter, UpdateHyperlink and
        /// UpdateSelection use it without reassigning, relying on the last sheet selected.
        /// </summary>
        private IWorksheet worksheet;
        /// <summary>
        /// Output buffer created in ExportAsStream and rewound there; it is handed to the caller
        /// and not disposed by this class.
        /// </summary>
        private MemoryStream mStream;
        /// <summary>
        /// Merge addresses such as "B3:C5" keyed by sheet index, collected from cell
        /// RowSpan/ColSpan in ProcessSheet and merged by ProcessSheets once that sheet is otherwise
        /// complete.
        /// </summary>
        private Dictionary<int, List<string>> mergeRanges = new Dictionary<int, List<string>>();

        /// <summary>
        /// Both JSON strings are deserialized at construction, so layout settings are parsed even
        /// for non-PDF saves; no workbook work happens until a save method is called.
        /// </summary>
        internal SaveHelper(SaveSettings saveSettings)
        {
            this.spreadData = GetDeserializedObject<SpreadsheetModel>(saveSettings.JSONData);
            this.pdfLayoutSettings = GetDeserializedObject<PDFLayoutSettings>(saveSettings.PdfLayoutSettings);
            this.saveSettings = saveSettings;
        }

        /// <summary>
        /// Wraps the finished stream in an MVC FileStreamResult; the stream is already at position
        /// 0 so the whole file is sent, and the download name is FileName with its extension
        /// replaced to match SaveType.
        /// </summary>
        internal FileStreamResult Save()
        {
            SaveAsStream();
            var contentType = saveSettings.GetContentType();
            var stream = new FileStreamResult(mStream, contentType)
            {
                FileDownloadName = GetFileNameWithExtension()
            };
            return stream;
        }

        /// <summary>
        /// Same pipeline as SaveAsStream, but the buffered bytes are returned as a data URL string
        /// instead of the stream itself.
        /// </summary>
        internal string SaveAsBase64()
        {
            InitiateSave();
            ExportAsStream();
            PerformCleanUp();
            return ConvertStreamToBase64();
        }

        /// <summary>
        /// Runs the full pipeline and returns the rewound MemoryStream; the caller owns it and
        /// should dispose it.
        /// </summary>
        internal System.IO.Stream SaveAsStream()
        {
            InitiateSave();
            ExportAsStream();
            PerformCleanUp();
            return mStream;
        }

        /// <summary>
        /// The engine must exist first, since InitializeWorkSheet creates the workbook through
        /// application.
        /// </summary>
        private void InitiateSave()
        {
            InitializeExcelEngine();
            ProcessSheets();
        }
        /// <summary>
        /// ToArray copies the entire buffer regardless of Position, giving text of the form
        /// "data:&lt;content type&gt;;base64,&lt;payload&gt;".
        /// </summary>
        private string ConvertStreamToBase64()
        {
            byte[] byteArray = mStream.ToArray();
            string base64String = "data:" + saveSettings.GetContentType() + ";base64," + Convert.ToBase64String(byteArray);
            return base64String;
        }

        /// <summary>
        /// Writes the populated workbook into a fresh MemoryStream according to SaveType: CSV with
        /// a list separator, PDF through the XlsIO renderer, and every other type through the
        /// workbook's native SaveAs.
        /// </summary>
        private void ExportAsStream()
        {
            mStream = new MemoryStream();
            if (saveSettings.SaveType == SaveType.Csv)
            {
                // A client that sends no separator gets comma-separated output; the default is
                // written back into the model.
                if (spreadData.ListSeparator == null)
                    spreadData.ListSeparator = ",";
                workbook.SaveAs(mStream, spreadData.ListSeparator);
            }
            else if (saveSettings.SaveType == SaveType.Pdf)
            {
                Syncfusion.XlsIORenderer.XlsIORenderer renderer = new Syncfusion.XlsIORenderer.XlsIORenderer();
                XlsIORendererSettings settings = new XlsIORendererSettings();
                // Sheet models and worksheets share indexes because ProcessSheets created the
                // worksheets in model order; with no sheet list the loop does nothing.
                int size = spreadData.Sheets != null ? spreadData.Sheets.Count : 0;
                for (int i = 0; i < size; i++)
                {
                    // ShowGridLines is treated as on unless explicitly false; once any sheet
                    // prints gridlines the renderer-wide setting is switched to Auto for the whole
                    // document.
                    if (spreadData.Sheets[i].ShowGridLines != false)
                    {
                        workbook.Worksheets[i].PageSetup.PrintGridlines = true;
                        settings.DisplayGridLines = GridLinesDisplayStyle.Auto;
                    }
                    // Orientation is applied to every sheet, whether or not it shows gridlines.
                    workbook.Worksheets[i].PageSetup.Orientation = pdfLayoutSettings.Orientation;
                }
                // Fit-to-one-page is a renderer option, so it covers all sheets together rather
                // than one sheet at a time.
                if (pdfLayoutSettings.FitSheetOnOnePage)
                {
                    settings.LayoutOptions = LayoutOptions.FitSheetOnOnePage;
                }
                // The renderer converts the whole workbook in one call; the resulting PdfDocument
                // is then saved into the same output stream.
                PdfDocument pdfDocument = renderer.ConvertToPDF(workbook, settings);
                pdfDocument.Save(mStream);
            }
            else
            {
                // Every non-CSV, non-PDF type goes through the native SaveAs call.
                workbook.SaveAs(mStream, ExcelSaveType.SaveAsXLS);
            }
            // Rewinding lets FileStreamResult and any caller read from the first byte.
            mStream.Position = 0;
        }

        /// <summary>
        /// Closes the workbook before disposing the engine that owns it, then drops the merge map;
        /// mStream is left open for the caller.
        /// </summary>
        private void PerformCleanUp()
        {
            workbook.Close();
            excelEngine.Dispose();
            mergeRanges = null;

        }

        /// <summary>
        /// DefaultVersion is set before any workbook exists so the workbook created in
        /// InitializeWorkSheet takes the requested version, which the XLS checks in ApplyCfRule
        /// later read back.
        /// </summary>
        private void InitializeExcelEngine()
        {
            excelEngine = new ExcelEngine();
            application = excelEngine.Excel;
            application.DefaultVersion = saveSettings.VersionType;
        }
        /// <summary>
        /// Builds every sheet before filling any, so named ranges, charts and validations that
        /// point at other sheets can resolve names; then fills each sheet, applies its filters and
        /// merges, and finally activates the active sheet.
        /// </summary>
        private void ProcessSheets()
        {
            int sheetsCount;
            // With no sheet list one default sheet is created and sheetsCount stays 0, so neither
            // per-sheet loop runs.
            if (spreadData.Sheets == null)
            {
                sheetsCount = 0;
                InitializeWorkSheet();
            }
            else
            {
                sheetsCount = spreadData.Sheets.Count;
            }
            for (int index = 0; index < sheetsCount; index++)
            {
                // The first call creates the workbook and renames its only sheet; later calls
                // append sheets, keeping worksheet index equal to model index.
                InitializeWorkSheet(spreadData.Sheets[index].Name);
            }
            // Named ranges are defined after all sheets exist and before content, because
            // GetSheetIndex must find every referenced sheet by name.
            ProcessNamedRange();
            for (int index = 0; index < sheetsCount; index++)
            {
                ProcessSheet(index);
                // FilterCollection is workbook-wide; UpdateFilter picks the entries for this
                // sheet. Sheet calculation is enabled and run first so formula cells have computed
                // values when the filter and sort are applied.
                if (spreadData.FilterCollection != null && spreadData.FilterCollection.Count > 0)
                {
                    var sheet = workbook.Worksheets[index];
                    sheet.EnableSheetCalculations();
                    sheet.Calculate();
                    UpdateFilter(index);
                }
                // Merges gathered from cell spans are applied here, after the sheet's cells,
                // styles and filters have been written.
                if (mergeRanges.ContainsKey(index))
                {
                    var sheet = workbook.Worksheets[index];
                    var ranges = mergeRanges[index];
                    foreach (var range in ranges)
                    {
                        sheet.Range[range].Merge();
                    }
                }
            }
            // No UpdateStyles call follows this point, so the width-measuring helper is released.
            _workbookUtil.Clear();
            _workbookUtil = null;
            // ActiveSheetIndex must be a valid worksheet index; it is used as given, without
            // clamping.
            workbook.Worksheets[spreadData.ActiveSheetIndex].Activate();
        }

        /// <summary>
        /// Writes one sheet model into its worksheet: view settings, protection, column and row
        /// formats, validations, cell contents and styles, then sheet-level images, charts, notes,
        /// links, comments, form controls, selection and visibility. Charts are collected as
        /// deferred actions and built near the end, after the cell loop and sheet-level
        /// collections.
        /// </summary>
        private void ProcessSheet(int index)
        {
            SheetModel sheet = spreadData.Sheets[index];
            worksheet = workbook.Worksheets[index];
            int rowsCount;
            string password;
            
            
            // XLS holds at most 65536 rows and 256 columns, so for XLS every loop bound, address
            // and index below is clamped to those limits.
            bool isXls = saveSettings.SaveType == SaveType.Xls;
            worksheet.IsGridLinesVisible = sheet.ShowGridLines != false;
            worksheet.IsRowColumnHeadersVisible = sheet.ShowHeaders != false;

            // A sheet without rows gets one empty row so the row loop below still has a valid list
            // to index.
            if (spreadData.Sheets[index].Rows == null)
            {
                sheet.Rows = new List<RowModel> { new RowModel() };
            }

            rowsCount = sheet.Rows.Count;
            // Rows beyond the XLS limit are not written at all for XLS output.
            if (isXls && rowsCount > 65536)
            {
                rowsCount = 65536;
            }
            
            // Only a single "start:end" range is normalized here; a value containing spaces
            // (several ranges) is left for UpdateSelection, which keeps only its last range. A
            // single range is expected to contain a colon, since ranges[1] is read.
            if (sheet.SelectedRange != null && sheet.SelectedRange.IndexOf(' ') < 0)
            {
                if (isXls)
                {
                    // Example: "A1:B70000" gives indexes {0,0,69999,1}, clamped to {0,0,65535,1},
                    // which becomes "A1:B65536".
                    sheet.SelectedRange = GetRangeAddress(GetXlsIndexes(GetRangeIndexes(sheet.SelectedRange)));
                }
                string[] ranges = sheet.SelectedRange.Split(':');
                var from = (worksheet as WorksheetImpl).GetRangeByString(ranges[0], false);
                var to = (worksheet as WorksheetImpl).GetRangeByString(ranges[1], false);
                // A selection written end-first is turned around, so "C5:A1" becomes "A1:C5"
                // before the selection record is built.
                if (from.Row > to.Row || from.Column > to.Column)
                {
                    sheet.SelectedRange = sheet.SelectedRange.Split(':')[1] + ":" + sheet.SelectedRange.Split(':')[0];
                }
            }
            // Conditional formats are added before any cell is written; each rule targets its own
            // ranges, independent of cell order.
            if (sheet.ConditionalFormats != null)
            {
                ApplyCFormat(sheet, index);
            }
            // Protection flags start from None and accumulate. FormatCells assigns rather than
            // ORs, which is equivalent because it is tested first, and SelectCells allows
            // selecting both locked and unlocked cells.
            if (sheet.IsProtected)
            {
                password = sheet.Password == null ? "" : sheet.Password;
                var options = ExcelSheetProtection.None;

                if (sheet.ProtectSettings.FormatCells)
                {
                    options = ExcelSheetProtection.FormatCells;
                }
                if (sheet.ProtectSettings.InsertLink)
                {
                    options |= ExcelSheetProtection.InsertHyperlinks;
                }
                if (sheet.ProtectSettings.FormatColumns)
                {
                    options |= ExcelSheetProtection.FormatColumns;
                }
                if (sheet.ProtectSettings.FormatRows)
                {
                    options |= ExcelSheetProtection.FormatRows;
                }
                if (sheet.ProtectSettings.SelectCells)
                {
                    options =options | ExcelSheetProtection.LockedCells | ExcelSheetProtection.UnLockedCells;
                }

                // When the client sends a stored hash and salt, the sheet is protected with a
                // fixed literal and the decoded hash and salt then replace the ones that literal
                // produced, so the saved file carries the client's credential without its plain
                // text.
                if(sheet.HashValue != null &&  sheet.SaltValue != null)
                {
                    worksheet.Protect("password", options);
                    WorksheetBaseImpl sheetImpl = worksheet as WorksheetBaseImpl;
                    sheetImpl.HashValue = Convert.FromBase64String(sheet.HashValue);
                    sheetImpl.SaltValue = Convert.FromBase64String(sheet.SaltValue);
                    // A spin count of zero or less falls back to 500 iterations.
                    if (sheet.SpinCount > 0)
                    {
                        sheetImpl.SpinCount = (uint)sheet.SpinCount;
                    }
                    else
                    {
                        sheetImpl.SpinCount = 500;
                    }
                }else
                {
                    // Without hash data the plain password is used, with null turned into an empty
                    // string.
                    worksheet.Protect(password, options);
                }
            }
            // Two named styles per sheet, prefixed with the sheet name so names stay distinct
            // across the workbook's shared style collection; they are applied only as default
            // column styles for columns with an explicit IsLocked.
            IStyle lockedColumnStyle = workbook.Styles.Add(worksheet.Name + "LockedColumnStyle"), 
                    unLockedColumnStyle = workbook.Styles.Add(worksheet.Name + "UnLockedColumnStyle");
            lockedColumnStyle.Locked = true;
            unLockedColumnStyle.Locked = false;
            
            // TopLeftCell is the scroll position of the sheet; the resolved range gives one-based
            // row and column for the visible-origin properties.
            if (sheet.TopLeftCell != null)
            {
                if (isXls)
                {
                    int[] topLeftIndexes = GetXlsIndexes(GetCellIndexes(sheet.TopLeftCell));
                    sheet.TopLeftCell = GetCellAddress(topLeftIndexes[0], topLeftIndexes[1]);
                }
                var topRow = (worksheet as WorksheetImpl).GetRangeByString(sheet.TopLeftCell, false);
                worksheet.LeftVisibleColumn = topRow.Column;
                worksheet.TopVisibleRow = topRow.Row;
            }
            // Freezing at the cell just past the frozen block: FrozenRows 2 and FrozenColumns 1
            // target Range[3,2], i.e. B3, which keeps rows 1–2 and column A fixed; 0 and 0 target
            // A1.
            worksheet.Range[sheet.FrozenRows + 1, sheet.FrozenColumns + 1].FreezePanes();
            // PaneTopLeftCell is the first cell shown in the scrolling pane; the one-based row and
            // column are reduced by one before assignment.
            if (sheet.PaneTopLeftCell != null)
            {
                if (isXls)
                {
                    int[] topLeftIndexes = GetXlsIndexes(GetCellIndexes(sheet.PaneTopLeftCell));
                    sheet.PaneTopLeftCell = GetCellAddress(topLeftIndexes[0], topLeftIndexes[1]);
                }
                var topRow = (worksheet as WorksheetImpl).GetRangeByString(sheet.PaneTopLeftCell, false);
                worksheet.FirstVisibleColumn = topRow.Column - 1;
                worksheet.FirstVisibleRow = topRow.Row - 1;
            }
            // The model stores the default row height in pixels; the application converts it to
            // the points the worksheet expects.
            worksheet.StandardHeight = (worksheet as IParentApplication).Application.ConvertUnits(sheet.StandardHeight, MeasureUnits.Pixel, MeasureUnits.Point);
            var columns = sheet.Columns;
            if (columns != null)
            {
                var columnsCount = columns.Count;
                // Columns past the 256th are dropped for XLS.
                if (isXls && columnsCount > 256)
                {
                    columnsCount = 256;
                }
                for (int j = 0; j < columnsCount; j++)
                {
                    ColumnModel column = columns[j];
                    if (column != null)
                    {
                        // IsLocked is nullable; only an explicit true or false assigns one of the
                        // two per-sheet column styles.
                        if (column.IsLocked != null)
                        {
                            worksheet.SetDefaultColumnStyle(j + 1, (bool)column.IsLocked ? lockedColumnStyle : unLockedColumnStyle);
                        }
                        // A width of 0 means the column keeps the default width.
                        if (column.Width != 0)
                        {
                            worksheet.SetColumnWidthInPixels(j + 1, (int)column.Width);
                        }
                        if (column.Hidden)
                        {
                            worksheet.ShowColumn(j + 1, false);
                        }
                        // A column-level validation is attached to the whole column through row
                        // 1's EntireColumn; BeginUpdate/EndUpdate batch the property changes.
                        if (column.Validation != null)
                        {
                            var dataValidation = (worksheet.MigrantRange as IRange)[1, j + 1].EntireColumn.DataValidation;
                            dataValidation.BeginUpdate();
                            UpdateCellValidation(dataValidation, column.Validation, this.spreadData.ListSeparator, workbook);
                            dataValidation.EndUpdate();
                        }
                    }
                }
            }
            if (sheet.Validations != null)
            {
                // Each validation may list several address strings, and every address receives its
                // own copy of the same rule.
                foreach (var validation in sheet.Validations)
                {
                    var range = validation.Range;
                    if (range != null)
                    {
                        foreach (var rangeVal in range)
                        {
                            var dataValidation = (worksheet.MigrantRange as IRange)[rangeVal].DataValidation;
                            dataValidation.BeginUpdate();
                            UpdateCellValidation(dataValidation, validation, this.spreadData.ListSeparator, workbook);
                            dataValidation.EndUpdate();
                        }
                    }
                }
            }

            // One migrant range is moved with ResetRowColumn instead of creating a range per cell;
            // every write below targets whichever cell was last reset, so each ResetRowColumn must
            // precede the calls meant for that cell.
            var xlRange = worksheet.MigrantRange;
            // Migrant mode is used only for CSV: formula cells also receive their cached value,
            // and null rows have their first cell touched and unlocked.
            bool migrantMode = saveSettings.SaveType == SaveType.Csv;
            // When the sheet carries a Comments list, per-cell comments are skipped and the list
            // is written after the cell loop instead.
            bool hasComments = sheet.Comments != null;
            // Chart builders are queued and run after the cell loop and sheet-level collections.
            var chartActions = new List<Action>();
            for (int rIdx = 0; rIdx < rowsCount; rIdx++)
            {
                RowModel row = sheet.Rows[rIdx];
                if (row != null)
                {
                    if (row.Height != 0)
                    {
                        // Heights above 409.5 are capped at 409.5 before being set.
                        worksheet.SetRowHeightInPixels(rIdx + 1, row.Height < 409.5 ? row.Height : 409.5);
                    }
                    // Cells beyond the 256th column are dropped for XLS, matching the column clamp
                    // above.
                    var colCount = row.Cells != null ? row.Cells.Count : 0;
                    if (isXls && colCount > 256)
                    {
                        colCount = 256;
                    }
                    for (var cIdx = 0; cIdx < colCount; cIdx++)
                    {
                        var cell = row.Cells[cIdx];
                        if (cell != null)
                        {
                            // Model indexes are zero-based and worksheet coordinates one-based,
                            // hence the +1 on both.
                            xlRange.ResetRowColumn(rIdx + 1, cIdx + 1);
                            if (cell.Hyperlink != null)
                            {
                                UpdateHyperlink(xlRange, cell.Hyperlink);
                            }
                            if (cell.Notes != null)
                            {
                                UpdateNote(xlRange, cell.Notes);
                            }
                            // Per-cell comments are written only when the sheet has no separate
                            // Comments list.
                            if (!hasComments && cell.Comment != null)
                            {
                                UpdateComment(xlRange, cell.Comment);
                            }
                            if (!string.IsNullOrEmpty(cell.Formula))
                            {
                                try
                                {
                                    // UNIQUE is written as an array formula so the whole result is
                                    // stored, not just the first value.
                                    if (cell.Formula.StartsWith("=UNIQUE("))
                                    {
                                        xlRange.FormulaArray = cell.Formula;
                                    }
                                    else if (cell.Formula.StartsWith("=SORT(") && cell.Value != "#SPILL!")
                                    {
                                        // Extracts the first SORT argument: "=SORT(A1:B5,1,1)"
                                        // drops the six-character prefix and the closing
                                        // parenthesis, then splits on commas to get "A1:B5".
                                        string formula = cell.Formula.Substring(6);
                                        string[] sortArgs = formula.Substring(0, formula.Length - 1).Split(',');
                                        if (sortArgs[0].IndexOf(':') > -1)
                                        {
                                            // A source range means the sort spills into
                                            // neighbouring cells; their client-side values are
                                            // cleared from the model so they are not written as
                                            // constants that would block the spill.
                                            this.ClearSortRange(sheet, sortArgs[0], rIdx, cIdx);
                                        }
                                        xlRange.FormulaArray = cell.Formula;
                                    }
                                    else
                                    {
                                        xlRange.Formula = cell.Formula;
                                    }
                                    // CSV has no formula evaluation here, so the cell's cached
                                    // value is written as well.
                                    if (migrantMode)
                                    {
                                        SetCellValue(xlRange, cell);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Formulas the engine cannot parse (unknown custom functions,
                                    // parse errors, out-of-range references) fall back to the
                                    // cached value; any other exception aborts the save.
                                    if (ex.Message.Contains("isn't custom function") || ex.GetType().ToString() == "Syncfusion.XlsIO.Implementation.Exceptions.ParseException" || ex.GetType().ToString() == "System.ArgumentOutOfRangeException")
                                    {
                                        SetCellValue(xlRange, cell);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }

                            }
                            else if (!string.IsNullOrEmpty(cell.Value))
                            {
                                // Cells without a formula get their value through SetCellValue,
                                // which decides between a number and text.
                                SetCellValue(xlRange, cell);
                            }

                            if (cell.Style != null)
                            {
                                // Styling goes through the cell's own style object, so it affects
                                // this cell only.
                                var cellStyle = xlRange.CellStyle;
                                UpdateStyles(cellStyle, cell.Style);
                            }
                            // Each non-empty run gets a new font applied to its character span;
                            // startIndex accumulates run lengths, so runs "Hi" and "there" cover
                            // characters 0–1 and 2–6. Empty runs are skipped without advancing.
                            if (cell.RichText != null)
                            {
                                IFont font;
                                IRichTextString richTextString = xlRange.RichText;
                                IFont baseFont = xlRange.CellStyle.Font;
                                int startIndex = 0;
                                foreach (RichTextModel textRun in cell.RichText)
                                {
                                    if (!string.IsNullOrEmpty(textRun.Text))
                                    {
                                        font = workbook.CreateFont();
                                        // A run with no style gets the freshly created font
                                        // unchanged.
                                        if (textRun.Style != null)
                                        {
                                            font.Superscript = (textRun.Style.VerticalAlign == SpreadsheetVerticalAlign.Super);
                                            font.Subscript = (textRun.Style.VerticalAlign == SpreadsheetVerticalAlign.Sub);
                                            font.Bold = (textRun.Style.FontWeight == SpreadsheetFontStyle.Bold);
                                            font.Italic = (textRun.Style.FontStyle == SpreadsheetFontStyle.Italic);
                                            if (!string.IsNullOrEmpty(textRun.Style.Color))
                                            {
                                                font.RGBColor = ExtractColor(textRun.Style.Color);
                                            }
                                            if (!string.IsNullOrEmpty(textRun.Style.FontFamily))
                                            {
                                                font.FontName = textRun.Style.FontFamily;
                                            }
                                            font.FontName = string.IsNullOrEmpty(textRun.Style.FontFamily) ? "Calibri" : textRun.Style.FontFamily;
                                            // Size text like "12pt" becomes 12; an empty size
                                            // gives 11, and an unparseable size leaves the created
                                            // font's size.
                                            if (string.IsNullOrEmpty(textRun.Style.FontSize))
                                            {
                                                font.Size = 11.0;
                                            }
                                            else
                                            {
                                                if (double.TryParse(textRun.Style.FontSize.Replace("pt", ""), out var size))
                                                {
                                                    font.Size = size;
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(textRun.Style.TextDecoration))
                                            {
                                                if (textRun.Style.TextDecoration.Contains("underline"))
                                                {
                                                    font.Underline = ExcelUnderline.Single;
                                                }
                                                if (textRun.Style.TextDecoration.Contains("line-through"))
                                                {
                                                    font.Strikethrough = true;
                                                }
                                            }
                                        }
                                        // SetFont takes inclusive start and end indexes, hence the
                                        // -1.
                                        richTextString.SetFont(startIndex, startIndex + textRun.Text.Length - 1, font);
                                        startIndex += textRun.Text.Length;
                                    }
                                }
                            }
                            // Applied after the value is written, because UpdateNumberFormat
                            // re-reads the cell value to store it as a number.
                            if (!string.IsNullOrEmpty(cell.Format))
                            {
                                UpdateNumberFormat(xlRange, cell.Format);
                            }
                            if (cell.Validation != null)
                            {
                                UpdateCellValidation(xlRange.DataValidation, cell.Validation, this.spreadData.ListSeparator, workbook);
                            }
                            // Images are placed immediately; charts are queued so they run after
                            // the whole sheet's data is present.
                            if (cell.Image != null)
                            {
                                UpdateCellImage(cell, index, rIdx, cIdx);
                            }
                            if (cell.Chart != null)
                            {
                                chartActions.Add(AddCellChartFn(cell, index, rIdx, cIdx));
                            }
                            // Only an explicit false unlocks a cell; null or true keeps the
                            // default locked state.
                            if (cell.IsLocked == false)
                            {
                                xlRange.CellStyle.Locked = false;
                            }
                            // Example: a cell at rIdx 2, cIdx 1 with RowSpan 3 and ColSpan 2 gives
                            // firstRow 3, columns B to C and lastRow 5, so "B3:C5" is queued for
                            // this sheet.
                            if (cell.RowSpan > 1 || cell.ColSpan > 1)
                            {
                                var firstRow = rIdx + 1;
                                var firstColumn = ColNameFromIndex(cIdx + 1);
                                var lastColumn = cell.ColSpan > 1 ? ColNameFromIndex(cIdx + cell.ColSpan) : firstColumn;
                                var lastRow = cell.RowSpan > 1 ? rIdx + cell.RowSpan : firstRow;
                                var rangeAddress = firstColumn + firstRow + ":" + lastColumn + lastRow;
                                if (!mergeRanges.ContainsKey(index))
                                {
                                    mergeRanges[index] = new List<string>();
                                }
                                mergeRanges[index].Add(rangeAddress);
                            }
                            // Wrap is nullable; only an explicit true turns wrapping on.
                            if (cell.Wrap != null && (bool)cell.Wrap)
                            {
                                xlRange.WrapText = true;
                            }
                        }
                    }
                }
                else if (migrantMode)
                {
                    // In CSV mode a null row still has its first cell addressed and unlocked.
                    xlRange.ResetRowColumn(rIdx + 1, 1);
                    xlRange.CellStyle.Locked = false;
                }
                // Hidden rows are hidden whether or not they have cells.
                if (row != null && row.Hidden)
                    worksheet.ShowRow(rIdx + 1, false);
            }

            // Merges listed on the sheet are applied immediately, unlike cell spans. Address is
            // zero-based [row, column]: Address {0,0} with RowSpan 2 and ColSpan 3 gives
            // {0,0,1,2}, i.e. "A1:C2".
            if (sheet.MergedCells != null)
            {
                foreach (var merged in sheet.MergedCells)
                {
                    if (merged.Address != null)
                    {
                        var row = merged.Address[0];
                        var column = merged.Address[1];
                        var lr = merged.Address[0] + merged.RowSpan - 1;
                        var lc = merged.Address[1] + merged.ColSpan - 1;
                        worksheet.Range[GetRangeAddress(new int[] { row, column, lr, lc })].Merge();
                    }
                }
            }
            if (sheet.ImageColl != null)
            {
                // Each sheet-level image is wrapped in a temporary CellModel so UpdateCellImage
                // can be reused, passing its zero-based address as the cell indexes.
                foreach (var img in sheet.ImageColl)
                {
                    if (img.Address != null)
                    {
                        CellModel cell = new CellModel();
                        cell.Image = new List<ImageModel> { img };
                        UpdateCellImage(cell, index, img.Address[0], img.Address[1]);
                    }
                }
            }
            if (sheet.ChartColl != null)
            {
                // Sheet-level charts reuse the per-cell chart builder through a temporary
                // CellModel and join the same deferred queue.
                foreach (var chart in sheet.ChartColl)
                {
                    if (chart.Address != null)
                    {
                        CellModel cell = new CellModel();
                        cell.Chart = new List<ChartModel> { chart };
                        chartActions.Add(AddCellChartFn(cell, index, chart.Address[0], chart.Address[1]));
                    }
                }
            }
            if (sheet.Notes != null)
            {
                foreach (var note in sheet.Notes)
                {
                    if (note.Address != null)
                    {
                        // Sheet-level notes carry zero-based addresses; the migrant range is moved
                        // there before the note is added.
                        xlRange.ResetRowColumn(note.Address[0] + 1, note.Address[1] + 1);
                        UpdateNote(xlRange, note);
                    }
                }
            }
            if (sheet.HyperLinks != null)
            {
                foreach (var link in sheet.HyperLinks)
                {
                    if (link.Range != null)
                    {
                        // Link Range holds zero-based [row, column]; the link's Address is the
                        // target, handled by UpdateHyperlink.
                        xlRange.ResetRowColumn(link.Range[0] + 1, link.Range[1] + 1);
                        UpdateHyperlink(xlRange, link.Address);
                    }
                }
            }
            if (sheet.Comments != null)
            {
                foreach (var comment in sheet.Comments)
                {
                    if (comment.Address != null)
                    {
                        // Threaded comments from the sheet list are written after all cells, at
                        // their zero-based addresses.
                        xlRange.ResetRowColumn(comment.Address[0] + 1, comment.Address[1] + 1);
                        UpdateComment(xlRange, comment);
                    }
                }
            }
            
            // Queued chart builders run only now, after all cells and sheet-level collections of
            // this sheet have been written.
            foreach (var chartAction in chartActions)
            {
                chartAction();
            }
            // Form controls are written only for save types other than XLS and CSV.
            if (sheet.FormControls != null && sheet.FormControls.Count > 0 && saveSettings.SaveType != SaveType.Xls && saveSettings.SaveType != SaveType.Csv)
            {
                UpdateFormControls(FormControlsModel.From(sheet.FormControls), index);
            }
            if (sheet.SelectedRange != null)
            {
                // A selection without an active cell makes A1 active.
                if (sheet.ActiveCell == null) { sheet.ActiveCell = "A1"; }
                if (isXls)
                {
                    int[] activeCellIndexes = GetXlsIndexes(GetCellIndexes(sheet.ActiveCell));
                    sheet.ActiveCell = GetCellAddress(activeCellIndexes[0], activeCellIndexes[1]);
                }
                UpdateSelection(sheet.SelectedRange, sheet.ActiveCell);
            }

            // Hidden maps to Hidden and VeryHidden to StrongHidden; Visible needs no change.
            if (sheet.State != SheetModelState.Visible)
            {
                if (sheet.State == SheetModelState.Hidden)
                {
                    worksheet.Visibility = WorksheetVisibility.Hidden;
                }
                else if (sheet.State == SheetModelState.VeryHidden)
                {
                    worksheet.Visibility = WorksheetVisibility.StrongHidden;
                }
            }
        }

        /// <summary>
        /// Adds the sheet's checkbox, option button and combo box form controls to the workbook.
        /// </summary>
        private void UpdateFormControls(FormControlsModel formControls, int sheetIndex)
        {
            // A null or empty set returns immediately, without touching the worksheet.
            if (formControls == null || formControls.IsEmpty) return;
            var sheet = workbook.Worksheets[sheetIndex];

            foreach (var fc in formControls.CheckBoxes)
            {
                // Controls are anchored at one-based row and column from the zero-based model,
                // with height and width rounded to whole numbers, height passed first.
                var checkBox = sheet.CheckBoxes.AddCheckBox(fc.RowIndex + 1, fc.ColIndex + 1, (int)Math.Round(fc.Height), (int)Math.Round(fc.Width));
                checkBox.Text = fc.Text ?? string.Empty;
                // The stored value is parsed into a check state; a missing or unknown value leaves
                // the box unchecked.
                checkBox.CheckState = ParseCheckState(fc.Value);
                // The linked cell is resolved on the control's own sheet after any sheet prefix is
                // dropped; an empty link leaves the control unlinked.
                var cellLink = NormalizeAddress(fc.CellLink);
                if (cellLink != null) checkBox.LinkedCell = sheet[cellLink];
                // Position is applied after creation, overriding the anchor-derived offsets with
                // the client's exact top and left.
                ApplyPosition(checkBox, fc);
            }
            foreach (var fc in formControls.OptionButtons)
            {
                var optionButton = sheet.OptionButtons.AddOptionButton(fc.RowIndex + 1, fc.ColIndex + 1, (int)Math.Round(fc.Height), (int)Math.Round(fc.Width));
                optionButton.Text = fc.Text ?? string.Empty;
                optionButton.CheckState = ParseCheckState(fc.Value);
                var cellLink = NormalizeAddress(fc.CellLink);
                if (cellLink != null) optionButton.LinkedCell = sheet[cellLink];
                ApplyPosition(optionButton, fc);
            }
            foreach (var fc in formControls.ComboBoxes)
            {
                var comboBox = sheet.ComboBoxes.AddComboBox(fc.RowIndex + 1, fc.ColIndex + 1, (int)Math.Round(fc.Height), (int)Math.Round(fc.Width));
                // The list source is read from the control's own sheet, even when the client
                // address carried another sheet's prefix.
                var inputRange = NormalizeAddress(fc.InputRange);
                if (inputRange != null) comboBox.ListFillRange = sheet[inputRange];
                var cellLink = NormalizeAddress(fc.CellLink);
                if (cellLink != null) comboBox.LinkedCell = sheet[cellLink];
                // IComboBoxShape.SelectedIndex is 1-based and 0 means "nothing selected";
                // the client stores the 0-based selection the control emitted.
                comboBox.SelectedIndex = fc.SelectedIndex.HasValue ? fc.SelectedIndex.Value + 1 : 0;
                // Same position override as for the other control types.
                ApplyPosition(comboBox, fc);
            }
        }

        /// <summary>
        /// Math.Round rounds halves to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private static void ApplyPosition(IShape shape, FormControlModel fc)
        {
            shape.Top = (int)Math.Round(fc.Top);
            shape.Left = (int)Math.Round(fc.Left);
        }

        /// <summary>
        /// Drops any sheet prefix and absolute markers from a cell address; returns null when nothing remains.
        /// </summary>
        private static string NormalizeAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address)) return null;
            // The last '!' is used, so "'Sheet 1'!$B$3" becomes "$B$3" and then "B3" once the
            // dollar signs are removed.
            var index = address.LastIndexOf('!');
            if (index >= 0) address = address.Substring(index + 1);
            address = address.Replace("$", "").Trim();
            return address.Length == 0 ? null : address;
        }

        /// <summary>
        /// Case-insensitive name match, e.g. "unchecked"; null or unrecognized text falls back to
        /// Unchecked.
        /// </summary>
        private static ExcelCheckState ParseCheckState(string value)
        {
            return Enum.TryParse(value, true, out ExcelCheckState state) ? state : ExcelCheckState.Unchecked;
        }

        /// <summary>
        /// Adds a threaded comment with its author and creation time converted to local time, then
        /// each reply in list order, and sets the resolved flag last.
        /// </summary>
        private void UpdateComment(IMigrantRange xlRange, ThreadedCommentModel comment)
        {
            var xlComment = xlRange.AddThreadedComment(comment.Text, comment.Author, comment.CreatedTime.ToLocalTime());
            if (comment.Replies != null)
            {
                foreach (var reply in comment.Replies)
                {
                    xlComment.AddReply(reply.Text, reply.Author, reply.CreatedTime.ToLocalTime());
                }
            }
            xlComment.IsResolved = comment.IsResolved;
        }

        /// <summary>
        /// Returns a closure that builds all charts of one cell; it captures the sheet index and
        /// resets the worksheet field when run, because other helpers move that field before the
        /// queue executes.
        /// </summary>
        private Action AddCellChartFn(CellModel cell, int index, int rIdx, int cIdx)
        {
            return new Action(() => {
                worksheet = workbook.Worksheets[index];
                for (int i = 0; i < cell.Chart.Count; i++)
                {
                    ChartModel chartModel = cell.Chart[i];
                    if (chartModel != null)
                    {
                        var chart = worksheet.Charts.Add();

                        // Markers are drawn only when marker settings are visible, the shape is
                        // not None and the chart type's name does not contain "Column".
                        bool markerVisible = chartModel.MarkerSettings != null && chartModel.MarkerSettings.Visible && chartModel.MarkerSettings.Shape != SpreadsheetChartShape.None && (chartModel.Type.ToString().IndexOf("Column") == -1);

                        chart.ChartType = GetChartType(chartModel.Type, markerVisible);
                        chart.IsSeriesInRows = chartModel.IsSeriesInRows;

                        IWorksheet ws;
                        string rng;

                        if (!string.IsNullOrEmpty(chartModel.Range))
                        {
                            // A range such as "Data!A1:B5" uses the named sheet; an index of 0 or
                            // none (no prefix, or a leading '!') keeps the current sheet.
                            var exclamationIndex = chartModel.Range.LastIndexOf('!');
                            if (exclamationIndex > 0)
                            {
                                ws = workbook.Worksheets[GetSheetIndex(chartModel.Range.Substring(0, exclamationIndex))];
                                rng = chartModel.Range.Substring(exclamationIndex + 1);
                            }
                            else
                            {
                                ws = worksheet;
                                rng = chartModel.Range;
                            }

                            try
                            {
                                // A space in the range means several separate areas; with explicit
                                // series, each series gets its values from its own space-separated
                                // ranges instead of a single DataRange.
                                if (rng.Contains(" ") && chartModel.Series != null && chartModel.Series.Count > 0)
                                {
                                    foreach (var serie in chartModel.Series)
                                    {
                                        var chartSerie = chart.Series.Add();

                                        if (!string.IsNullOrEmpty(serie.Name))
                                        {
                                            // A name starting with "=" is a cell reference; it is
                                            // rewritten to "=" plus that cell's global address on
                                            // the chart's source sheet, otherwise the text is used
                                            // literally.
                                            chartSerie.Name = serie.Name.StartsWith("=") ? "=" + ws[serie.Name.Substring(1)].AddressGlobal : serie.Name;
                                        }
                                        var rangesCollection = ws.CreateRangesCollection();

                                        var seriesRanges = serie.Range.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        foreach (var seriesRange in seriesRanges)
                                        {
                                            // Any sheet prefix on a series area is dropped, so
                                            // every area is read from the chart's source sheet.
                                            var seriesRng = seriesRange.Contains("!") ? seriesRange.Substring(seriesRange.IndexOf('!') + 1) : seriesRange;
                                            rangesCollection.Add(ws.Range[seriesRng]);
                                        }
                                        chartSerie.Values = rangesCollection;
                                    }

                                    // Set category labels from the first series
                                    if (!string.IsNullOrEmpty(chartModel.Series[0].Category) && chart.PrimaryCategoryAxis != null)
                                    {
                                        var categoryCollection = ws.CreateRangesCollection();
                                        // Categories are taken from the first series only and
                                        // apply to the whole chart's category axis.
                                        var categories = chartModel.Series[0].Category.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        foreach (var category in categories)
                                        {
                                            var categoryRng = category.Contains("!") ? category.Substring(category.IndexOf('!') + 1) : category;
                                            categoryCollection.Add(ws.Range[categoryRng]);
                                        }
                                        chart.PrimaryCategoryAxis.CategoryLabels = (categoryCollection as IRange);
                                    }
                                }
                                else
                                {
                                    // A single contiguous range is handed over as DataRange,
                                    // letting XlsIO derive series and categories.
                                    chart.DataRange = ws.Range[rng];
                                }
                            }
                            catch
                            {
                                throw;
                            }
                        }

                        // Zero-based cell indexes become the one-based anchor row and column.
                        chart.TopRow = (rIdx > 0) ? rIdx + 1 : 1;
                        chart.LeftColumn = (cIdx > 0) ? cIdx + 1 : 1;
                        chart.Height = Convert.ToInt32(Math.Floor(chartModel.Height));
                        // Sizes and offsets are floored to integers; a width of 0 defaults to 480,
                        // while height has no default.
                        chart.Width = (chartModel.Width == 0) ? 480 : Convert.ToInt32(Math.Floor(chartModel.Width));
                        chart.Top = Convert.ToInt32(Math.Floor(chartModel.Top));
                        chart.Left = Convert.ToInt32(Math.Floor(chartModel.Left));

                        if (chartModel.Title != null)
                        {
                            chart.ChartTitle = chartModel.Title;
                        }

                        if (chart.PrimaryCategoryAxis != null)
                        {
                            // The category axis uses the General format with source linking, so
                            // labels follow the source cells' formatting.
                            chart.PrimaryCategoryAxis.NumberFormat = "General";
                            (chart.PrimaryCategoryAxis as ChartAxisImpl).IsSourceLinked = true;
                        }

                        if (chartModel.PrimaryXAxis != null)
                        {
                            if (chartModel.PrimaryXAxis.Title != null)
                            {
                                chart.PrimaryCategoryAxis.Title = chartModel.PrimaryXAxis.Title;
                            }
                            // Visible is treated as true unless explicitly false.
                            chart.PrimaryCategoryAxis.Visible = chartModel.PrimaryXAxis.Visible != false;

                            if (chartModel.PrimaryXAxis.MajorGridLines != null)
                            {
                                // Gridlines are turned on when their model width is above 0.
                                chart.PrimaryCategoryAxis.HasMajorGridLines = chartModel.PrimaryXAxis.MajorGridLines.Width > 0;
                            }
                            if (chartModel.PrimaryXAxis.MinorGridLines != null)
                            {
                                chart.PrimaryCategoryAxis.HasMinorGridLines = chartModel.PrimaryXAxis.MinorGridLines.Width > 0;
                            }
                            if (chartModel.PrimaryXAxis.LabelStyle != null)
                            {
                                // A label size of exactly "0px" hides tick labels; any other size
                                // puts them next to the axis.
                                chart.PrimaryCategoryAxis.TickLabelPosition = chartModel.PrimaryXAxis.LabelStyle.Size == "0px" ? ExcelTickLabelPosition.TickLabelPosition_None : ExcelTickLabelPosition.TickLabelPosition_NextToAxis;
                            }
                            if (chartModel.PrimaryXAxis.MajorTickLines != null)
                            {
                                // A major tick width of 0 removes tick marks; anything else draws
                                // them outside.
                                chart.PrimaryCategoryAxis.MajorTickMark = (chartModel.PrimaryXAxis.MajorTickLines.Width == 0) ? ExcelTickMark.TickMark_None : ExcelTickMark.TickMark_Outside;
                            }
                        }

                        if (chartModel.PrimaryYAxis != null)
                        {
                            if (chartModel.PrimaryYAxis.Title != null)
                            {
                                // Same rules as the category axis, applied to the value axis.
                                chart.PrimaryValueAxis.Title = chartModel.PrimaryYAxis.Title;
                            }
                            chart.PrimaryValueAxis.Visible = chartModel.PrimaryYAxis.Visible != false;

                            if (chartModel.PrimaryYAxis.MajorGridLines != null)
                            {
                                chart.PrimaryValueAxis.HasMajorGridLines = chartModel.PrimaryYAxis.MajorGridLines.Width > 0;
                            }
                            if (chartModel.PrimaryYAxis.MinorGridLines != null)
                            {
                                chart.PrimaryValueAxis.HasMinorGridLines = chartModel.PrimaryYAxis.MinorGridLines.Width > 0;
                            }
                            if (chartModel.PrimaryYAxis.LabelStyle != null)
                            {
                                chart.PrimaryValueAxis.TickLabelPosition = chartModel.PrimaryYAxis.LabelStyle.Size == "0px" ? ExcelTickLabelPosition.TickLabelPosition_None : ExcelTickLabelPosition.TickLabelPosition_NextToAxis;
                            }
                            if (chartModel.PrimaryYAxis.MajorTickLines != null)
                            {
                                chart.PrimaryValueAxis.MajorTickMark = (chartModel.PrimaryYAxis.MajorTickLines.Width == 0) ? ExcelTickMark.TickMark_None : ExcelTickMark.TickMark_Outside;
                            }
                        }

                        if (chartModel.LegendSettings != null)
                        {
                            // Position is mapped from the client enum; the legend is shown unless
                            // Visible is explicitly false.
                            chart.Legend.Position = GetLegendPosition(chartModel.LegendSettings.Position);
                            chart.HasLegend = chartModel.LegendSettings.Visible != false;
                        }
                        else
                        {
                            // Without legend settings the legend is placed at the bottom.
                            chart.Legend.Position = ExcelLegendPosition.Bottom;
                        }

                        if (chartModel.DataLabelSettings != null || markerVisible)
                        {
                            // Data labels and markers are set on each series' default data point,
                            // so they apply to every point of that series.
                            for (int ser = 0; ser < chart.Series.Count; ser++)
                            {
                                if (chartModel.DataLabelSettings != null)
                                {
                                    // Labels are configured unless Visible is explicitly false.
                                    if (!(chartModel.DataLabelSettings.Visible == false))
                                    {
                                        // Area charts keep their default label position; every
                                        // other type gets a mapped position.
                                        if (!(chartModel.Type.ToString().Contains("Area")))
                                        {
                                            chart.Series[ser].DataPoints.DefaultDataPoint.DataLabels.Position = GetDataLabelPosition(chartModel.DataLabelSettings.Position, chartModel.Type);
                                        }

                                        // Values are shown unless the label position is the enum's
                                        // zero value.
                                        chart.Series[ser].DataPoints.DefaultDataPoint.DataLabels.IsValue = chartModel.DataLabelSettings.Position != 0;
                                    }
                                }
                                if (markerVisible)
                                {
                                    var serieFormat = chart.Series[ser].SerieFormat;
                                    // Marker size is truncated to an integer; shapes without a
                                    // mapping keep the chart's default marker.
                                    serieFormat.MarkerSize = (int)chartModel.MarkerSettings.Size;
                                    if (chartModel.MarkerSettings.Shape == SpreadsheetChartShape.Diamond)
                                        serieFormat.MarkerStyle = ExcelChartMarkerType.Diamond;
                                    else if (chartModel.MarkerSettings.Shape == SpreadsheetChartShape.Triangle)
                                        serieFormat.MarkerStyle = ExcelChartMarkerType.Triangle;
                                    else if (chartModel.MarkerSettings.Shape == SpreadsheetChartShape.Plus)
                                        serieFormat.MarkerStyle = ExcelChartMarkerType.PlusSign;
                                    else if (chartModel.MarkerSettings.Shape == SpreadsheetChartShape.Circle)
                                        serieFormat.MarkerStyle = ExcelChartMarkerType.Circle;
                                    // Fill is applied only when a fill color exists and IsFilled
                                    // is not explicitly false; the border color sets the marker
                                    // outline.
                                    if (chartModel.MarkerSettings.Fill != null && chartModel.MarkerSettings.IsFilled != false)
                                        serieFormat.MarkerBackgroundColor = ExtractColor(chartModel.MarkerSettings.Fill);
                                    if (chartModel.MarkerSettings.Border != null && !string.IsNullOrEmpty(chartModel.MarkerSettings.Border.Color))
                                        serieFormat.MarkerForegroundColor = ExtractColor(chartModel.MarkerSettings.Border.Color);
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Maps a client label position to an XlsIO one, depending on chart type. Doughnut charts
        /// always get Automatic. Line-family and Scatter charts put Top and Outer above points and
        /// Bottom below; Pie maps Bottom to Automatic; others use Inside, InsideBase or Outside;
        /// Middle and unmatched positions give Center.
        /// </summary>
        private static ExcelDataLabelPosition GetDataLabelPosition(SpreadsheetChartLabelPosition position, SpreadsheetChartType chartType)
        {
            // Any type whose name contains "Line", e.g. StackingLine100, counts as a line chart
            // here, along with Scatter.
            bool isLineChart = chartType.ToString().Contains("Line") || chartType == SpreadsheetChartType.Scatter;
            ExcelDataLabelPosition labelPosition = ExcelDataLabelPosition.Center;

            if (chartType == SpreadsheetChartType.Doughnut)
            {
                labelPosition = ExcelDataLabelPosition.Automatic;
                return labelPosition;
            }

            switch (position)
            {
                case SpreadsheetChartLabelPosition.Middle:
                    labelPosition = ExcelDataLabelPosition.Center;
                    break;
                case SpreadsheetChartLabelPosition.Top:
                    labelPosition = isLineChart ? ExcelDataLabelPosition.Above : ExcelDataLabelPosition.Inside;
                    break;
                case SpreadsheetChartLabelPosition.Bottom:
                    labelPosition = isLineChart ? ExcelDataLabelPosition.Below : chartType == SpreadsheetChartType.Pie ? ExcelDataLabelPosition.Automatic : ExcelDataLabelPosition.InsideBase;
                    break;
                case SpreadsheetChartLabelPosition.Outer:
                    labelPosition = isLineChart ? ExcelDataLabelPosition.Above : ExcelDataLabelPosition.Outside;
                    break;
            }
            return labelPosition;
        }

        /// <summary>
        /// Direct mapping of the four sides; an unlisted value falls back to Bottom.
        /// </summary>
        private static ExcelLegendPosition GetLegendPosition(SpreadsheetLegendPosition position)
        {
            var excelPosition = ExcelLegendPosition.Bottom;
            switch (position)
            {
                case SpreadsheetLegendPosition.Top:
                    excelPosition = ExcelLegendPosition.Top;
                    break;
                case SpreadsheetLegendPosition.Left:
                    excelPosition = ExcelLegendPosition.Left;
                    break;
                case SpreadsheetLegendPosition.Bottom:
                    excelPosition = ExcelLegendPosition.Bottom;
                    break;
                case SpreadsheetLegendPosition.Right:
                    excelPosition = ExcelLegendPosition.Right;
                    break;
            }
            return excelPosition;
        }

        /// <summary>
        /// Maps client chart types to XlsIO types. Line variants switch to their marker versions
        /// when markerVisible is set, Scatter always uses markers, and any unlisted type falls back
        /// to a clustered column.
        /// </summary>
        private static ExcelChartType GetChartType(SpreadsheetChartType type, bool markerVisible)
        {
            var chartType = ExcelChartType.Column_Clustered;
            switch (type)
            {
                case SpreadsheetChartType.Column:
                    chartType = ExcelChartType.Column_Clustered;
                    break;
                case SpreadsheetChartType.StackingColumn:
                    chartType = ExcelChartType.Column_Stacked;
                    break;
                case SpreadsheetChartType.StackingColumn100:
                    chartType = ExcelChartType.Column_Stacked_100;
                    break;
                case SpreadsheetChartType.Line:
                    chartType = markerVisible ? ExcelChartType.Line_Markers : ExcelChartType.Line;
                    break;
                case SpreadsheetChartType.StackingLine:
                    chartType = markerVisible ? ExcelChartType.Line_Markers_Stacked : ExcelChartType.Line_Stacked;
                    break;
                case SpreadsheetChartType.StackingLine100:
                    chartType = markerVisible ? ExcelChartType.Line_Markers_Stacked_100 : ExcelChartType.Line_Stacked_100;
                    break;
                case SpreadsheetChartType.Bar:
                    chartType = ExcelChartType.Bar_Clustered;
                    break;
                case SpreadsheetChartType.StackingBar:
                    chartType = ExcelChartType.Bar_Stacked;
                    break;
                case SpreadsheetChartType.StackingBar100:
                    chartType = ExcelChartType.Bar_Stacked_100;
                    break;
                case SpreadsheetChartType.Area:
                    chartType = ExcelChartType.Area;
                    break;
                case SpreadsheetChartType.StackingArea:
                    chartType = ExcelChartType.Area_Stacked;
                    break;
                case SpreadsheetChartType.StackingArea100:
                    chartType = ExcelChartType.Area_Stacked_100;
                    break;
                case SpreadsheetChartType.Scatter:
                    chartType = ExcelChartType.Scatter_Markers;
                    break;
                case SpreadsheetChartType.Pie:
                    chartType = ExcelChartType.Pie;
                    break;
                case SpreadsheetChartType.Doughnut:
                    chartType = ExcelChartType.Doughnut;
                    break;
                default:
                   chartType = ExcelChartType.Column_Clustered;
                    break;
            }
            return chartType;
        }
        /// <summary>
        /// Applies every filter entry that belongs to this sheet, then any sort entries for it.
        /// Uses the worksheet field, which ProcessSheet left pointing at this sheet's index.
        /// </summary>
        private void UpdateFilter(int index)
        {
            var filterCount = spreadData.FilterCollection.Count;
            SpreadsheetFilterCollectionModel filter;
            var isXls = saveSettings.SaveType == SaveType.Xls;
            for (int indx = 0; indx < filterCount; indx++)
            {
                if (spreadData.FilterCollection[indx].sheetIndex == index)
                {
                    filter = spreadData.FilterCollection[indx];
                    // For XLS, a filter starting beyond the format's last row or column is
                    // skipped; one that only ends beyond it is clamped, so "A1:C70000" becomes
                    // "A1:C65536".
                    if (isXls)
                    {
                        int[] filterIndexes = GetRangeIndexes(filter.filterRange);
                        if (filterIndexes[0] > 65535 || filterIndexes[1] > 255)
                            continue;
                        if (filterIndexes[2] > 65535 || filterIndexes[3] > 255)
                        {
                            filter.filterRange = GetRangeAddress(GetXlsIndexes(filterIndexes));
                        }
                    }
                    // Each entry sets the sheet's single filter range, so a later entry for the
                    // same sheet replaces an earlier range.
                    worksheet.AutoFilters.FilterRange = worksheet.Range[filter.filterRange];
                    // column, dataType, value, criteria and predicates are parallel lists read at
                    // the same position i.
                    for (int i = 0; i < filter.column.Count; i++)
                    {
                        var columnIndex = filter.column[i];
                        var autofilter = worksheet.AutoFilters[columnIndex];
                        if (filter.dataType[i] == "date")
                        {
                            // A date value must read "month/day/year hour:minute:second"; the
                            // parts are reordered into year, month and day for AddDateFilter, and
                            // any other shape adds no date filter.
                            var values = filter.value[i].ToString().Split(' ');

                            if (values.Length == 2)
                            {
                                var dates = values[0].Split('/');
                                var times = values[1].Split(':');
                                if (dates.Length == 3 && times.Length == 3)
                                {
                                    autofilter.AddDateFilter(int.Parse(dates[2]), int.Parse(dates[0]), int.Parse(dates[1]), int.Parse(times[0]), int.Parse(times[1]), int.Parse(times[2]), DateTimeGroupingType.day);
                                }
                            }
                        }
                        else if (filter.dataType[i] == "string")
                        {
                            // Text filters add the value as one of the column's selectable items.
                            autofilter.AddTextFilter(filter.value[i].ToString());
                        }
                        else if (filter.dataType[i] == "custom")
                        {
                            if (filter.predicates != null)
                            {
                                // "or" joins the two conditions with OR; any other predicate,
                                // including an empty one, joins them with AND.
                                if (filter.predicates[i] == "or")
                                {
                                    autofilter.IsAnd = false;
                                }
                                else
                                {
                                    autofilter.IsAnd = true;
                                }
                            }

                            IAutoFilterCondition condition;
                            // The first occurrence of a column index in the list fills the first
                            // condition and any later occurrence the second; column list {2,2}
                            // sets both conditions of column 2.
                            if (filter.column.FindIndex(a => a.Equals(columnIndex)) == i)
                            {
                                condition = autofilter.FirstCondition;
                            }
                            else
                            {
                                condition = autofilter.SecondCondition;
                            }
                            condition.ConditionOperator = GetExcelFilterOperator(filter.criteria[i], condition);
                            // A null value is written as an empty string.
                            condition.String = (filter.value[i] == null ? string.Empty : filter.value[i].ToString());

                        }
                    }
                }
            }
            // Sorting needs an existing filter range; each sort entry for this sheet adds a
            // value-based field in the requested direction and Sort runs after each addition.
            if (spreadData.SortCollection != null && worksheet.AutoFilters.FilterRange != null)
            {
                for (int sortCount = spreadData.SortCollection.Count, j = 0; j < sortCount; j++)
                {
                    var datasorter = worksheet.AutoFilters.DataSorter;
                    if (index == spreadData.SortCollection[j].sheetIndex)
                    {
                        if (spreadData.SortCollection[j].order == "Ascending")
                        {
                            datasorter.SortFields.Add(spreadData.SortCollection[j].columnIndex, SortOn.Values, OrderBy.Ascending);
                        }
                        else
                        {
                            datasorter.SortFields.Add(spreadData.SortCollection[j].columnIndex, SortOn.Values, OrderBy.Descending);
                        }
                        datasorter.Sort();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the condition's operator for the criteria names it knows; an unknown name leaves
        /// the condition's current operator. The operator is returned so the caller can assign it.
        /// </summary>
        private static ExcelFilterCondition GetExcelFilterOperator(string value, IAutoFilterCondition condition)
        {
            switch (value)
            {
                case "startswith":
                    condition.ConditionOperator = ExcelFilterCondition.BeginsWith;
                    break;
                case "lessthan":
                    condition.ConditionOperator = ExcelFilterCondition.Less;
                    break;
                case "endswith":
                    condition.ConditionOperator = ExcelFilterCondition.EndsWith;
                    break;
                case "equal":
                    condition.ConditionOperator = ExcelFilterCondition.Equal;
                    break;
                case "notequal":
                    condition.ConditionOperator = ExcelFilterCondition.NotEqual;
                    break;
                case "greaterthan":
                    condition.ConditionOperator = ExcelFilterCondition.Greater;
                    break;
                case "contains":
                    condition.ConditionOperator = ExcelFilterCondition.Contains;
                    break;
                case "lessthanorequal":
                    condition.ConditionOperator = ExcelFilterCondition.LessOrEqual;
                    break;
                case "greaterthanorequal":
                    condition.ConditionOperator = ExcelFilterCondition.GreaterOrEqual;
                    break;
                case "doesnotstartwith":
                    condition.ConditionOperator = ExcelFilterCondition.DoesNotBeginWith;
                    break;
                case "doesnotcontain":
                    condition.ConditionOperator = ExcelFilterCondition.DoesNotContain;
                    break;
                case "doesnotendwith":
                    condition.ConditionOperator = ExcelFilterCondition.DoesNotEndWith;
                    break;
            }
            return condition.ConditionOperator;
        }

        /// <summary>
        /// Walks the list from last to first, so the last client format is added first; each type
        /// is routed to the ApplyCfRule overload that handles its rule family (value comparisons,
        /// duplicate/unique/average/top-bottom, color scales, data bars and icon sets).
        /// </summary>
        protected void ApplyCFormat(SheetModel sheet, int index)
        {
            var conditionalFormats = sheet.ConditionalFormats;
            for (int i = conditionalFormats.Count - 1; i >= 0; i--)
            {
                var cf = conditionalFormats[i];
                var cFType = cf.Type;
                // The color preset travels as its enum name; the ApplyCfRule overloads lowercase
                // it and match it against names such as "redft".
                var colorType = cf.cFColor.ToString();
                switch (cFType)
                {
                    case SpreadsheetConditionalFormatType.Formula:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelComparisonOperator.None, index);
                        break;
                    case SpreadsheetConditionalFormatType.GreaterThan:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelComparisonOperator.Greater, index);
                        break;
                    case SpreadsheetConditionalFormatType.LessThan:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelComparisonOperator.Less, index);
                        break;
                    case SpreadsheetConditionalFormatType.EqualTo:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelComparisonOperator.Equal, index);
                        break;
                    case SpreadsheetConditionalFormatType.Between:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelComparisonOperator.Between, index);
                        break;
                    case SpreadsheetConditionalFormatType.ContainsText:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelComparisonOperator.ContainsText, index);
                        break;
                    case SpreadsheetConditionalFormatType.Duplicate:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelCFType.Duplicate, index, cFType);
                        break;
                    case SpreadsheetConditionalFormatType.Unique:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelCFType.Unique, index, cFType);
                        break;
                    case SpreadsheetConditionalFormatType.AboveAverage:
                    case SpreadsheetConditionalFormatType.BelowAverage:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelCFType.AboveBelowAverage, index, cFType);
                        break;
                    case SpreadsheetConditionalFormatType.Top10Items:
                    case SpreadsheetConditionalFormatType.Bottom10Items:
                    case SpreadsheetConditionalFormatType.Top10Percentage:
                    case SpreadsheetConditionalFormatType.Bottom10Percentage:
                        this.ApplyCfRule(cf.Value, colorType, cf.Format, cf.Range, ExcelCFType.TopBottom, index, cFType);
                        break;
                    case SpreadsheetConditionalFormatType.GYRColorScale:
                    case SpreadsheetConditionalFormatType.RYGColorScale:
                    case SpreadsheetConditionalFormatType.GWRColorScale:
                    case SpreadsheetConditionalFormatType.RWGColorScale:
                    case SpreadsheetConditionalFormatType.BWRColorScale:
                    case SpreadsheetConditionalFormatType.RWBColorScale:
                    case SpreadsheetConditionalFormatType.WRColorScale:
                    case SpreadsheetConditionalFormatType.RWColorScale:
                    case SpreadsheetConditionalFormatType.GWColorScale:
                    case SpreadsheetConditionalFormatType.WGColorScale:
                    case SpreadsheetConditionalFormatType.GYColorScale:
                    case SpreadsheetConditionalFormatType.YGColorScale:
                        // Color scales pass their type name, from which the letters of the colors
                        // are read.
                        this.ApplyCfRule(cFType.ToString(), cf.Range, index, ExcelCFType.ColorScale);
                        break;

                    case SpreadsheetConditionalFormatType.BlueDataBar:
                    case SpreadsheetConditionalFormatType.GreenDataBar:
                    case SpreadsheetConditionalFormatType.RedDataBar:
                    case SpreadsheetConditionalFormatType.OrangeDataBar:
                    case SpreadsheetConditionalFormatType.LightBlueDataBar:
                    case SpreadsheetConditionalFormatType.PurpleDataBar:
                        this.ApplyCfRule(cFType, cf.Range, ExcelCFType.DataBar, index);
                        break;
                    case SpreadsheetConditionalFormatType.ThreeArrows:
                    case SpreadsheetConditionalFormatType.ThreeArrowsGray:
                    case SpreadsheetConditionalFormatType.FourArrowsGray:
                    case SpreadsheetConditionalFormatType.FourArrows:
                    case SpreadsheetConditionalFormatType.FiveArrowsGray:
                    case SpreadsheetConditionalFormatType.FiveArrows:
                    case SpreadsheetConditionalFormatType.ThreeTrafficLights1:
                    case SpreadsheetConditionalFormatType.ThreeTrafficLights2:
                    case SpreadsheetConditionalFormatType.ThreeSigns:
                    case SpreadsheetConditionalFormatType.FourTrafficLights:
                    case SpreadsheetConditionalFormatType.FourRedToBlack:
                    case SpreadsheetConditionalFormatType.ThreeSymbols:
                    case SpreadsheetConditionalFormatType.ThreeSymbols2:
                    case SpreadsheetConditionalFormatType.ThreeFlags:
                    case SpreadsheetConditionalFormatType.FourRating:
                    case SpreadsheetConditionalFormatType.FiveQuarters:
                    case SpreadsheetConditionalFormatType.FiveRating:
                    case SpreadsheetConditionalFormatType.ThreeTriangles:
                    case SpreadsheetConditionalFormatType.ThreeStars:
                    case SpreadsheetConditionalFormatType.FiveBoxes:
                        this.ApplyCfRule(cFType, cf.Range, ExcelCFType.IconSet, index);
                        break;
                }
            }
        }

        private static string GetCultureBasedNumber(string cfVal)
        {
            // Runs only when the current culture's decimal separator differs from the invariant
            // "."; then a value that parses as an invariant number has its "." replaced, so "1.5"
            // becomes "1,5" under a comma-decimal culture. Non-numeric text is returned unchanged.
            if (CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                if (!(string.IsNullOrEmpty(cfVal)))
                {
                    if ((cfVal.Contains(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator)
                        && (double.TryParse(cfVal, NumberStyles.Number, CultureInfo.InvariantCulture, out double cfNum))))
                    {
                        cfVal = cfVal.Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    }
                }
            }
            return cfVal;
        }

        /// <summary>
        /// Adds one comparison, formula or contains-text rule to all comma-separated ranges.
        /// Formula rules take the first value as is; comparison values that are not numbers are
        /// quoted, with inner quotes doubled; contains-text sets the rule's Text. Formatting is
        /// applied only for one of the five preset color names.
        /// </summary>
        protected void ApplyCfRule(string input, string color, CfFormatModel format, string range, ExcelComparisonOperator op, int index)
        {
            worksheet = workbook.Worksheets[index];
            // Each comma-separated range joins one ranges collection, so a single rule covers all
            // of them.
            string[] ranges = range.Split(',');
            if (workbook.Version == ExcelVersion.Excel97to2003)
            {
                // For XLS workbooks, addresses past the format's limits are clamped before use.
                ranges = UpdateXLSRange(ranges);
            }

            IRanges rangesCollection = worksheet.CreateRangesCollection();
            string[] cfList = GetCFValue(input);
            string firstValue = string.IsNullOrEmpty(cfList[0]) ? string.Empty : cfList[0];
            string secondValue = cfList.Length > 1 ? (string.IsNullOrEmpty(cfList[1]) ? "" : cfList[1]) : "";
            for (int i = 0; i < ranges.Length; i++)
            {
                rangesCollection.Add(worksheet[ranges[i]]);
            }
            var conditionFormats = rangesCollection.ConditionalFormats;
            conditionFormats.BeginUpdate();
            IConditionalFormat conditionFormat = conditionFormats.AddCondition();
            // Preset names: redt sets only the font color, redf only the fill, and the others
            // both; a color name outside this list leaves the rule without any formatting.
            string[] cfColors = new string[] { "redft", "redf", "yellowft", "greenft", "redt" };
            color = color.ToLower();
            if (op == ExcelComparisonOperator.None)
            {
                conditionFormat.FormatType = ExcelCFType.Formula;
                conditionFormat.FirstFormula = firstValue;
            }
            else if (op != ExcelComparisonOperator.ContainsText)
            {
                if (!string.IsNullOrEmpty(firstValue))
                {
                    if (!(double.TryParse(firstValue, out _)))
                    {
                        // Text operands become string literals: abc"d turns into "abc""d".
                        if (firstValue.Contains("\""))
                        {
                            firstValue = firstValue.Replace("\"", "\"\"");
                        }
                        //Formula should enclose text within double quotes.
                        firstValue = "\"" + firstValue + "\"";
                    }

                    conditionFormat.FirstFormula = firstValue;
                }

                if (!string.IsNullOrEmpty(secondValue))
                {
                    if (!(double.TryParse(secondValue, out _)))
                    {
                        if (secondValue.Contains("\""))
                        {
                            secondValue = secondValue.Replace("\"", "\"\"");
                        }
                        //Formula should enclose text within double quotes.
                        secondValue = "\"" + secondValue + "\"";
                    }
                    conditionFormat.SecondFormula = secondValue;
                }
                conditionFormat.Operator = op;
                conditionFormat.FormatType = ExcelCFType.CellValue;
            }
            else
            {
                conditionFormat.Operator = op;
                conditionFormat.FormatType = ExcelCFType.SpecificText;
                // If both values are present, the second overwrites the first as the rule's Text.
                if (!string.IsNullOrEmpty(firstValue))
                    conditionFormat.Text = firstValue;
                if (!string.IsNullOrEmpty(secondValue))
                    conditionFormat.Text = secondValue;
            }

            if (Array.IndexOf(cfColors, color) >= 0)
            {
                // A missing style, or one whose string form is "{}", uses the preset colors;
                // otherwise the explicit style's colors, bold, italic and underline are applied.
                if (format == null || format.Style == null || format.Style.ToString() == "{}")
                {
                    if (color != "redt")
                        conditionFormat.BackColorRGB = GetCFormatBG(color);

                    if (color != "redf")
                        conditionFormat.FontColorRGB = GetCFormatFC(color);
                }
                else
                {
                    CellStyleModel style = format.Style;
                    if (!string.IsNullOrEmpty(style.Color))
                    {
                        conditionFormat.FontColorRGB = ExtractColor(style.Color);
                    }
                    if (!string.IsNullOrEmpty(style.BackgroundColor))
                    {
                        conditionFormat.BackColorRGB = ExtractColor(style.BackgroundColor);
                    }
                    conditionFormat.IsBold = (style.FontWeight == SpreadsheetFontStyle.Bold);
                    conditionFormat.IsItalic = (style.FontStyle == SpreadsheetFontStyle.Italic);
                    if (!string.IsNullOrEmpty(style.TextDecoration) && style.TextDecoration.ToLower() == "underline")
                    {
                        conditionFormat.Underline = ExcelUnderline.Single;
                    }
                }
            }
            conditionFormats.EndUpdate();
        }

        /// <summary>
        /// Adds duplicate, unique, above/below-average or top/bottom rules to all comma-separated
        /// ranges. Unlike the comparison overload, values are not quoted and formatting is applied
        /// for any color name, not only the presets.
        /// </summary>
        protected void ApplyCfRule(string input, string color, CfFormatModel format, string range, ExcelCFType formula, int index, SpreadsheetConditionalFormatType cFType)
        {
            string[] cfList = GetCFValue(input);
            string firstValue = string.IsNullOrEmpty(cfList[0]) ? string.Empty : cfList[0];
            string secondValue = cfList.Length > 1 ? (string.IsNullOrEmpty(cfList[1]) ? "" : cfList[1]) : "";
            worksheet = workbook.Worksheets[index];
            string[] ranges = range.Split(',');
            if (workbook.Version == ExcelVersion.Excel97to2003)
            {
                ranges = UpdateXLSRange(ranges);
            }
            IRanges rangesCollection = worksheet.CreateRangesCollection();
            for (int i = 0; i < ranges.Length; i++)
            {
                rangesCollection.Add(worksheet[ranges[i]]);
            }
            var conditionFormats = rangesCollection.ConditionalFormats;
            conditionFormats.BeginUpdate();
            IConditionalFormat conditionFormat = conditionFormats.AddCondition();
            string[] cfColors = { "redft", "redf", "yellowft", "greenft", "redt" };

            if (!string.IsNullOrEmpty(firstValue))
                conditionFormat.FirstFormula = firstValue;

            if (!string.IsNullOrEmpty(secondValue))
                conditionFormat.SecondFormula = secondValue;
            // The format type must be set before the AboveBelowAverage or TopBottom sub-objects
            // are configured.
            conditionFormat.FormatType = formula;
            if (conditionFormat.FormatType == ExcelCFType.AboveBelowAverage)
            {
                IAboveBelowAverage con = conditionFormat.AboveBelowAverage;
                con.AverageType = cFType == SpreadsheetConditionalFormatType.AboveAverage ? ExcelCFAverageType.AboveAverage : ExcelCFAverageType.BelowAverage;
            }
            if (conditionFormat.FormatType == ExcelCFType.TopBottom)
            {
                ITopBottom con = conditionFormat.TopBottom;
                // For top/bottom rules the first value must be an integer in the current culture,
                // e.g. "10" sets rank 10; the four client types choose Top or Bottom and item or
                // percent ranking.
                con.Rank = int.Parse(firstValue, CultureInfo.CurrentCulture);
                if (cFType == SpreadsheetConditionalFormatType.Top10Items)
                {
                    con.Type = Syncfusion.XlsIO.ExcelCFTopBottomType.Top;
                    con.Percent = false;
                }
                if (cFType == SpreadsheetConditionalFormatType.Top10Percentage)
                {
                    con.Type = Syncfusion.XlsIO.ExcelCFTopBottomType.Top;
                    con.Percent = true;
                }
                if (cFType == SpreadsheetConditionalFormatType.Bottom10Items)
                {
                    con.Type = Syncfusion.XlsIO.ExcelCFTopBottomType.Bottom;
                    con.Percent = false;
                }
                if (cFType == SpreadsheetConditionalFormatType.Bottom10Percentage)
                {
                    con.Type = Syncfusion.XlsIO.ExcelCFTopBottomType.Bottom;
                    con.Percent = true;
                }
            }
            color = color.ToLower();
            // Without an explicit style, GetCFormatBG and GetCFormatFC give the preset colors,
            // fall back to a "#" color for other names, and use their defaults for anything else.
            if (format == null || format.Style == null || format.Style.ToString() == "{}")
            {
                if (color != "redt")
                {
                    conditionFormat.BackColorRGB = GetCFormatBG(color);
                }


                if (color != "redf")
                {
                    conditionFormat.FontColorRGB = GetCFormatFC(color);
                }
            }
            else
            {
                CellStyleModel style = format.Style;
                if (!string.IsNullOrEmpty(style.Color))
                {
                    conditionFormat.FontColorRGB = ExtractColor(style.Color);
                }
                if (!string.IsNullOrEmpty(style.BackgroundColor))
                {
                    conditionFormat.BackColorRGB = ExtractColor(style.BackgroundColor);
                }
                conditionFormat.IsBold = style.FontWeight == SpreadsheetFontStyle.Bold ? true : false;
                conditionFormat.IsItalic = style.FontStyle == SpreadsheetFontStyle.Italic ? true : false;
                if (!string.IsNullOrEmpty(style.TextDecoration) && style.TextDecoration.ToLower() == "underline")
                {
                    conditionFormat.Underline = ExcelUnderline.Single;
                }
            }
            conditionFormats.EndUpdate();
        }

        /// <summary>
        /// Fill color for a preset name; any other string containing "#" is parsed as an HTML
        /// color, and anything else gets the fallback fill.
        /// </summary>
        private static Syncfusion.Drawing.Color GetCFormatBG(string color)
        {
            switch (color)
            {
                case "redft":
                case "redf":
                    return ColorTranslator.FromHtml("#FFC7CE");
                case "yellowft":
                    return ColorTranslator.FromHtml("#FFEB9C");
                case "greenft":
                    return ColorTranslator.FromHtml("#C6EFCE");
            }

            if (color.IndexOf("#", StringComparison.Ordinal) > -1)
                return ColorTranslator.FromHtml(color);

            return ColorTranslator.FromHtml("#FFC7CE");
        }

        /// <summary>
        /// Font color counterpart of GetCFormatBG, covering redft, redt, yellowft and greenft, with
        /// the same "#" handling and its own fallback.
        /// </summary>
        private static Syncfusion.Drawing.Color GetCFormatFC(string color)
        {
            switch (color)
            {
                case "redft":
                case "redt":
                    return ColorTranslator.FromHtml("#9C0006");
                case "yellowft":
                    return ColorTranslator.FromHtml("#9C6500");
                case "greenft":
                    return ColorTranslator.FromHtml("#006100");
            }

            if (color.IndexOf("#", StringComparison.Ordinal) > -1)
                return ColorTranslator.FromHtml(color);

            return ColorTranslator.FromHtml("#9C0006");
        }

        /// <summary>
        /// Adds a data bar or icon set rule to all ranges; data bars get a flat fill in the color
        /// chosen by GetDataBar, and any other type is handled as an icon set mapped by GetIconSet.
        /// </summary>
        private void ApplyCfRule(SpreadsheetConditionalFormatType type, string range, ExcelCFType excelCFType, int index)
        {
            worksheet = workbook.Worksheets[index];
            string[] ranges = range.Split(',');
            if (workbook.Version == ExcelVersion.Excel97to2003)
            {
                ranges = UpdateXLSRange(ranges);
            }
            IRanges rangesCollection = worksheet.CreateRangesCollection();
            for (int i = 0; i < ranges.Length; i++)
            {
                rangesCollection.Add(worksheet[ranges[i]]);
            }
            var conditionFormats = rangesCollection.ConditionalFormats;
            conditionFormats.BeginUpdate();
            IConditionalFormat conditionFormat = conditionFormats.AddCondition();
            conditionFormat.FormatType = excelCFType;
            if (excelCFType == ExcelCFType.DataBar)
            {
                var con = conditionFormat.DataBar;
                con.BarColor = ColorTranslator.FromHtml(GetDataBar(type));
                con.HasGradientFill = false;
            }
            else
            {
                var con = conditionFormat.IconSet;
                con.IconSet = GetIconSet(type);
            }
            conditionFormats.EndUpdate();
        }

        /// <summary>
        /// One-to-one mapping of client icon set names; an unlisted type falls back to ThreeArrows.
        /// </summary>
        private static ExcelIconSetType GetIconSet(SpreadsheetConditionalFormatType type)
        {
            var iconSetType = ExcelIconSetType.ThreeArrows;
            switch (type)
            {
                case SpreadsheetConditionalFormatType.ThreeArrows:
                    iconSetType = ExcelIconSetType.ThreeArrows;
                    break;
                case SpreadsheetConditionalFormatType.ThreeArrowsGray:
                    iconSetType = ExcelIconSetType.ThreeArrowsGray;
                    break;
                case SpreadsheetConditionalFormatType.ThreeTriangles:
                    iconSetType = ExcelIconSetType.ThreeTriangles;
                    break;
                case SpreadsheetConditionalFormatType.FourArrowsGray:
                    iconSetType = ExcelIconSetType.FourArrowsGray;
                    break;
                case SpreadsheetConditionalFormatType.FourArrows:
                    iconSetType = ExcelIconSetType.FourArrows;
                    break;
                case SpreadsheetConditionalFormatType.FiveArrowsGray:
                    iconSetType = ExcelIconSetType.FiveArrowsGray;
                    break;
                case SpreadsheetConditionalFormatType.FiveArrows:
                    iconSetType = ExcelIconSetType.FiveArrows;
                    break;
                case SpreadsheetConditionalFormatType.ThreeTrafficLights1:
                    iconSetType = ExcelIconSetType.ThreeTrafficLights1;
                    break;
                case SpreadsheetConditionalFormatType.ThreeTrafficLights2:
                    iconSetType = ExcelIconSetType.ThreeTrafficLights2;
                    break;
                case SpreadsheetConditionalFormatType.ThreeSigns:
                    iconSetType = ExcelIconSetType.ThreeSigns;
                    break;
                case SpreadsheetConditionalFormatType.FourTrafficLights:
                    iconSetType = ExcelIconSetType.FourTrafficLights;
                    break;
                case SpreadsheetConditionalFormatType.FourRedToBlack:
                    iconSetType = ExcelIconSetType.FourRedToBlack;
                    break;
                case SpreadsheetConditionalFormatType.ThreeSymbols:
                    iconSetType = ExcelIconSetType.ThreeSymbols;
                    break;
                case SpreadsheetConditionalFormatType.ThreeSymbols2:
                    iconSetType = ExcelIconSetType.ThreeSymbols2;
                    break;
                case SpreadsheetConditionalFormatType.ThreeFlags:
                    iconSetType = ExcelIconSetType.ThreeFlags;
                    break;
                case SpreadsheetConditionalFormatType.ThreeStars:
                    iconSetType = ExcelIconSetType.ThreeStars;
                    break;
                case SpreadsheetConditionalFormatType.FourRating:
                    iconSetType = ExcelIconSetType.FourRating;
                    break;
                case SpreadsheetConditionalFormatType.FiveQuarters:
                    iconSetType = ExcelIconSetType.FiveQuarters;
                    break;
                case SpreadsheetConditionalFormatType.FiveRating:
                    iconSetType = ExcelIconSetType.FiveRating;
                    break;
                case SpreadsheetConditionalFormatType.FiveBoxes:
                    iconSetType = ExcelIconSetType.FiveBoxes;
                    break;
            }
            return iconSetType;
        }

        /// <summary>
        /// Builds a 2- or 3-color scale from the type name: "GYRColorScale" becomes "gyr", whose
        /// length sets the criteria count. The lowest value takes the last letter (r), the middle
        /// percentile the second (y) and the highest the first (g); for "wr" lowest is r and
        /// highest w.
        /// </summary>
        private void ApplyCfRule(string colors, string range, int index, ExcelCFType excelCFType)
        {
            worksheet = workbook.Worksheets[index];
            string[] ranges = range.Split(',');
            if (workbook.Version == ExcelVersion.Excel97to2003)
            {
                ranges = UpdateXLSRange(ranges);
            }
            IRanges rangesCollection = worksheet.CreateRangesCollection();
            for (int i = 0; i < ranges.Length; i++)
            {
                rangesCollection.Add(worksheet[ranges[i]]);
            }
            var conditionFormats = rangesCollection.ConditionalFormats;
            conditionFormats.BeginUpdate();
            IConditionalFormat conditionFormat = conditionFormats.AddCondition();
            conditionFormat.FormatType = excelCFType;
            var con = conditionFormat.ColorScale;
            colors = colors.Replace("ColorScale", "").ToLower();
            con.SetConditionCount(colors.Length);
            con.Criteria[0].FormatColorRGB = ColorTranslator.FromHtml(GetColorScale(colors[colors.Length - 1].ToString()));
            con.Criteria[0].Type = Syncfusion.XlsIO.ConditionValueType.LowestValue;
            con.Criteria[1].FormatColorRGB = ColorTranslator.FromHtml(GetColorScale(colors[colors.Length - 2].ToString()));
            if (colors.Length == 3)
            {
                con.Criteria[1].Type = Syncfusion.XlsIO.ConditionValueType.Percentile;
                con.Criteria[2].FormatColorRGB = ColorTranslator.FromHtml(GetColorScale(colors[0].ToString()));
                con.Criteria[2].Type = Syncfusion.XlsIO.ConditionValueType.HighestValue;
            }
            else
            {
                con.Criteria[1].Type = Syncfusion.XlsIO.ConditionValueType.HighestValue;
            }
            conditionFormats.EndUpdate();
        }

        /// <summary>
        /// Fixed bar color per data bar type; any other type gives an empty string.
        /// </summary>
        private static string GetDataBar(SpreadsheetConditionalFormatType type)
        {
            string color = "";
            switch (type)
            {
                case Syncfusion.EJ2.Spreadsheet.SpreadsheetConditionalFormatType.GreenDataBar:
                    color = "#63be7b";
                    break;
                case Syncfusion.EJ2.Spreadsheet.SpreadsheetConditionalFormatType.RedDataBar:
                    color = "#f8696b";
                    break;
                case Syncfusion.EJ2.Spreadsheet.SpreadsheetConditionalFormatType.BlueDataBar:
                    color = "#5a8ac6";
                    break;
                case Syncfusion.EJ2.Spreadsheet.SpreadsheetConditionalFormatType.OrangeDataBar:
                    color = "#ffb628";
                    break;
                case Syncfusion.EJ2.Spreadsheet.SpreadsheetConditionalFormatType.LightBlueDataBar:
                    color = "#008aef";
                    break;
                case Syncfusion.EJ2.Spreadsheet.SpreadsheetConditionalFormatType.PurpleDataBar:
                    color = "#d6007b";
                    break;
            }
            return color;
        }

        /// <summary>
        /// Maps one color letter of a color-scale name to a fixed HTML color; an unknown letter
        /// gives an empty string.
        /// </summary>
        private static string GetColorScale(string colorChar)
        {
            string color = "";
            switch (colorChar)
            {
                case "g":
                    color = "#63be7b";
                    break;
                case "y":
                    color = "#ffeb84";
                    break;
                case "r":
                    color = "#f8696b";
                    break;
                case "w":
                    color = "#ffffff";
                    break;
                case "b":
                    color = "#5a8ac6";
                    break;
                case "o":
                    color = "#ffb628";
                    break;
                case "lb":
                    color = "#008aef";
                    break;
                case "p":
                    color = "#d6007b";
                    break;
            }
            return color;
        }

        /// <summary>
        /// Splits the input into at most two values, keeping commas inside parentheses with the
        /// first. "SUM(A1,A2),10" accumulates "SUM(A1," then "SUM(A1,A2)," whose parentheses
        /// balance, giving first "SUM(A1,A2)" and second "10". Without "(" in the first part,
        /// "5,10,15" gives "5" and "10,15"; a single value leaves the second empty.
        /// </summary>
        private static string[] GetCFValue(string input)
        {
            string firstValue = "";
            string secondValue = "";
            if (!string.IsNullOrEmpty(input))
            {
                var inputs = input.Split(',');
                if (inputs.Length > 1)
                {
                    if (inputs[0].Split('(').Length > 1)
                    {
                        var inp = "";
                        for (int i = 0; i < inputs.Length; i++)
                        {
                            inp = inp + inputs[i] + ",";
                            // Parentheses balance when the counts of "(" and ")" pieces match;
                            // once the first value is set, everything after accumulates into the
                            // second.
                            if (inp.Split('(').Length == inp.Split(')').Length && firstValue.Length == 0)
                            {
                                firstValue = inp.Substring(0, inp.Length - 1);
                                inp = "";
                            }
                        }
                        if (inp != "")
                        {
                            secondValue = inp.Substring(0, inp.Length - 1);
                        }
                    }
                    else
                    {
                        firstValue = inputs[0];
                        for (int i = 1; i < inputs.Length; i++)
                        {
                            secondValue += (i + 1) == inputs.Length ? inputs[i] : (inputs[i] + ",");
                        }
                    }
                }
                else
                {
                    firstValue = input;
                }
            }
            // Both values pass through culture conversion, so numeric operands match the current
            // decimal separator.
            return new string[] { GetCultureBasedNumber(firstValue), GetCultureBasedNumber(secondValue) };
        }
        /// <summary>
        /// Copies one client validation onto an XlsIO validation: type, operator, both operands,
        /// blank handling and the dropdown arrow.
        /// </summary>
        private static void UpdateCellValidation(IDataValidation dataValidation, ValidationModel validation, string listSeparator, IWorkbook workbook)
        {
            dataValidation.AllowType = ValidationType(validation.Type);

            dataValidation.CompareOperator = ValidationOperator(validation.Operator);
            if (!string.IsNullOrEmpty(validation.Value1))
            {
                if (validation.Type == SpreadsheetValidationType.List)
                {
                    var list = validation.Value1;
                    // A list containing ":" or "=" is a reference, used with any "=" removed, so
                    // "=$A$1:$A$5" becomes "$A$1:$A$5".
                    if (list.Contains(":") || list.Contains("="))
                    {
                        list = list.Replace("=", "");
                        dataValidation.FirstFormula = list;
                    }
                    else
                    {
                        // With a one-character separator other than comma that occurs in the list,
                        // the items are split into ListOfValues, e.g. ";" turns "a;b" into "a" and
                        // "b"; otherwise the text is wrapped in quotes as an inline list formula.
                        if (listSeparator != null && listSeparator != "," && list.Contains(listSeparator) && listSeparator.Length == 1)
                        {
                            dataValidation.ListOfValues = list.Split(new string[] { listSeparator }, StringSplitOptions.None);
                        }
                        else
                        {
                            dataValidation.FirstFormula = "\"" + list + "\"";
                        }
                    }
                }
                else
                {
                    dataValidation.FirstFormula = GetCultureBasedNumber(validation.Value1);
                }
            }
            if (!string.IsNullOrEmpty(validation.Value2))
            {
                dataValidation.SecondFormula = GetCultureBasedNumber(validation.Value2);
            }
            // IgnoreBlank is treated as true unless explicitly false; an explicit false
            // InCellDropDown hides the dropdown arrow.
            dataValidation.IsEmptyCellAllowed = validation.IgnoreBlank == false ? false : true;
            dataValidation.IsSuppressDropDownArrow = validation.InCellDropDown == false ? true : false;
        }

        /// <summary>
        /// Adds each non-empty image of a cell to the sheet. The source may be a data URL (base64
        /// after the first comma), an absolute http or https URL downloaded synchronously, or a
        /// relative file path, which is skipped when GetImageFilePath rejects it.
        /// </summary>
        private void UpdateCellImage(CellModel cell, int index, int rIdx, int cIdx)
        {
            worksheet = workbook.Worksheets[index];
            for (int i = 0; i < cell.Image.Count; i++)
            {
                ImageModel img = cell.Image[i];
                if (img.Src.Length > 0)
                {
                    byte[] imageBytes;
                    if (img.Src.IndexOf("data:image", System.StringComparison.Ordinal) > -1)
                        imageBytes = Convert.FromBase64String(img.Src.Split(new string[] { "," }, StringSplitOptions.None)[1]);
                    else
                    {
                        if (Uri.TryCreate(img.Src, UriKind.Absolute, out Uri imageUri) && (imageUri.Scheme == Uri.UriSchemeHttp || imageUri.Scheme == Uri.UriSchemeHttps))
                        {
                            using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient(CollaborativeEditingHandler.CreateImageHandler()))
                            {
                                imageBytes = client.GetByteArrayAsync(imageUri).GetAwaiter().GetResult();
                            }
                        }
                        else
                        {
                            string imagePath = GetImageFilePath(img.Src);
                            if (imagePath == null)
                            {
                                continue;
                            }
                            imageBytes = System.IO.File.ReadAllBytes(imagePath);
                        }
                    }
                    Stream stream = new System.IO.MemoryStream(imageBytes);
                    // The row and column indexes are used as given, with 0 raised to 1; size and
                    // offsets from the model are rounded to whole numbers afterwards.
                    var pic = worksheet.Pictures.AddPicture(rIdx > 0 ? rIdx : 1, cIdx > 0 ? cIdx : 1, Image.FromStream(stream));
                    pic.Height = (int)Math.Round(img.Height);
                    pic.Width = (int)Math.Round(img.Width);
                    pic.Left = (int)Math.Round(img.Left);
                    pic.Top = (int)Math.Round(img.Top);
                }
            }
        }

        /// <summary>
        /// Resolves src below the base folder and returns null when the result leaves it, so
        /// "../x.png" is rejected. Path.GetFullPath does not expand "~", so both paths are resolved
        /// against the current directory with a literal "~" folder.
        /// </summary>
        private static string GetImageFilePath(string src)
        {
            string basePath = Path.GetFullPath("~/");
            // The trailing separator stops a sibling folder whose name merely begins with the base
            // name from passing the prefix check.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath("~/" + src);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal) ? fullPath : null;
        }

        /// <summary>
        /// Client validation types map to XlsIO data types; List maps to User, Custom to Formula,
        /// and an unlisted type falls back to Integer.
        /// </summary>
        private static ExcelDataType ValidationType(SpreadsheetValidationType type)
        {
            var dataType = ExcelDataType.Integer;
            switch (type)
            {
                case SpreadsheetValidationType.WholeNumber:
                    dataType = ExcelDataType.Integer;
                    break;
                case SpreadsheetValidationType.Decimal:
                    dataType = ExcelDataType.Decimal;
                    break;
                case SpreadsheetValidationType.List:
                    dataType = ExcelDataType.User;
                    break;
                case SpreadsheetValidationType.Date:
                    dataType = ExcelDataType.Date;
                    break;
                case SpreadsheetValidationType.Time:
                    dataType = ExcelDataType.Time;
                    break;
                case SpreadsheetValidationType.TextLength:
                    dataType = ExcelDataType.TextLength;
                    break;
                case SpreadsheetValidationType.Custom:
                    dataType = ExcelDataType.Formula;
                    break;
            }
            return dataType;
        }

        /// <summary>
        /// Direct operator mapping; an unlisted operator falls back to Between.
        /// </summary>
        private static ExcelDataValidationComparisonOperator ValidationOperator(SpreadsheetValidationOperator opr)
        {
            var comparisonOperator = ExcelDataValidationComparisonOperator.Between;
            switch (opr)
            {
                case SpreadsheetValidationOperator.Between:
                    comparisonOperator = ExcelDataValidationComparisonOperator.Between;
                    break;
                case SpreadsheetValidationOperator.NotBetween:
                    comparisonOperator = ExcelDataValidationComparisonOperator.NotBetween;
                    break;
                case SpreadsheetValidationOperator.EqualTo:
                    comparisonOperator = ExcelDataValidationComparisonOperator.Equal;
                    break;
                case SpreadsheetValidationOperator.NotEqualTo:
                    comparisonOperator = ExcelDataValidationComparisonOperator.NotEqual;
                    break;
                case SpreadsheetValidationOperator.GreaterThan:
                    comparisonOperator = Syncfusion.XlsIO.ExcelDataValidationComparisonOperator.Greater;
                    break;
                case SpreadsheetValidationOperator.LessThan:
                    comparisonOperator = Syncfusion.XlsIO.ExcelDataValidationComparisonOperator.Less;
                    break;
                case SpreadsheetValidationOperator.GreaterThanOrEqualTo:
                    comparisonOperator = Syncfusion.XlsIO.ExcelDataValidationComparisonOperator.GreaterOrEqual;
                    break;
                case SpreadsheetValidationOperator.LessThanOrEqualTo:
                    comparisonOperator = Syncfusion.XlsIO.ExcelDataValidationComparisonOperator.LessOrEqual;
                    break;
            }
            return comparisonOperator;
        }

        /// <summary>
        /// Writes the value as a number when it parses as one, else as text. The text format "@"
        /// and the string "NaN" in any case always stay text; with a comma-decimal culture "2.5" is
        /// rewritten to "2,5" and parsed as 2.5.
        /// </summary>
        private static void SetCellValue(IMigrantRange range, CellModel cell)
        {
            if (!(string.IsNullOrEmpty(cell.Value)))
            {
                var val = cell.Value;
                double number = 0;

                if (cell.Format != "@" && !string.Equals(val, "NAN", StringComparison.OrdinalIgnoreCase) && double.TryParse(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator ? val : val.Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out number))
                {
                    range.SetValue(number);
                }
                else
                {
                    range.SetValue(val);
                }
            }
        }

        /// <summary>
        /// Blanks client values in the block a SORT result will spill into: the source range's size
        /// laid out from the formula cell, skipping the formula cell itself. All these cells come
        /// after the formula cell in the row loop, so none of them has been written yet.
        /// </summary>
        private void ClearSortRange(SheetModel sheet, string range, int rIdx, int cIdx)
        {
            int[] rangeIndexes = GetRangeIndexes(range);
            int startRowIndex = rangeIndexes[0];
            int lastRowIndex = rangeIndexes[2];
            int startColIndex = rangeIndexes[1];
            int lastColIndex = rangeIndexes[3];
            // Reversed ranges are normalized first, so "B3:A1" measures the same as "A1:B3".
            if (startRowIndex > lastRowIndex)
            {
                (startRowIndex, lastRowIndex) = (lastRowIndex, startRowIndex);
            }
            if (startColIndex > lastColIndex)
            {
                (startColIndex, lastColIndex) = (lastColIndex, startColIndex);
            }

            int endRow = rIdx + (lastRowIndex - startRowIndex);
            int endCol = cIdx + (lastColIndex - startColIndex);
            // Rows beyond the model and cells beyond a row's cell list are left alone rather than
            // created.
            for (int row = rIdx; row <= endRow && row < sheet.Rows.Count; row++)
            {
                for (int col = cIdx; col <= endCol; col++)
                {
                    if (row == rIdx && col == cIdx)
                    {
                        continue;
                    }
                    RowModel rowModel = sheet.Rows[row];
                    if (rowModel != null && rowModel.Cells != null && col < rowModel.Cells.Count)
                    {
                        CellModel cellModel = rowModel.Cells[col];
                        if (cellModel != null && !string.IsNullOrEmpty(cellModel.Value))
                        {
                            cellModel.Value = null;
                        }
                    }
                }
            }
        }
 
        /// <summary>
        /// Adds a note at the current migrant cell. A string model becomes the note text; a
        /// NoteModel is used directly; any other object is deserialized from its string form, and
        /// only then are visibility and text set from it.
        /// </summary>
        private void UpdateNote(IMigrantRange xlRange, object model)
        {
            var noteRange = xlRange.AddComment();
            if (model.GetType().FullName.Contains("String"))
            {
                noteRange.Text = model.ToString();
            }
            else
            {
                NoteModel note = new NoteModel();
                NoteModel noteModel = model as NoteModel;
                if (noteModel != null)
                {
                    note = noteModel;
                }
                else
                {
                    note = JsonConvert.DeserializeObject<NoteModel>(model.ToString());
                }
                noteRange.Text = note.Text;
                noteRange.IsVisible = note.IsVisible;
            }
        }

        private void UpdateHyperlink(IMigrantRange xlRange, object link)
        {
            var hyperlink = worksheet.HyperLinks.Add(xlRange);
            if (link.GetType().FullName.Contains("String"))
            {
                string address = link.ToString();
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
            else
            {
                var linkModel = JsonConvert.DeserializeObject<hlObject>(link.ToString());
                var address = linkModel.address;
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
        }

        /// <summary>
        /// Copies a client style onto an XlsIO style inside Begin/EndUpdate. Missing font family
        /// and size default to Calibri and 11, a size like "10pt" is parsed in the current culture,
        /// and the shorthand border is applied to all four edges before the per-side borders
        /// override it.
        /// </summary>
        private void UpdateStyles(IStyle cellStyle, CellStyleModel style)
        {
            cellStyle.BeginUpdate();
            if (style.BackgroundColor != null)
            {
                cellStyle.Color = ExtractColor(style.BackgroundColor);
            }
            cellStyle.Font.BeginUpdate();
            if (style.Color != null)
            {
                cellStyle.Font.RGBColor = ExtractColor(style.Color);
            }
            cellStyle.Font.FontName = style.FontFamily == null ? "Calibri" : style.FontFamily;
            cellStyle.Font.Size = style.FontSize == null ? 11.0 : double.Parse(style.FontSize.Replace("pt", ""), CultureInfo.CurrentCulture);
            cellStyle.Font.Bold = style.FontWeight == SpreadsheetFontStyle.Bold;
            cellStyle.Font.Italic = style.FontStyle == SpreadsheetFontStyle.Italic;
            if (style.TextDecoration != null)
            {
                var decoration = style.TextDecoration.ToLower();
                if (decoration == "underline")
                {
                    cellStyle.Font.Underline = ExcelUnderline.Single;
                }
                else if (decoration == "line-through")
                {
                    cellStyle.Font.Strikethrough = true;
                }
                else if (style.TextDecoration == "underline line-through")
                {
                    cellStyle.Font.Underline = ExcelUnderline.Single;
                    cellStyle.Font.Strikethrough = true;
                }
            }
            cellStyle.Font.EndUpdate();
            string indent = style.TextIndent;
            if (!string.IsNullOrEmpty(indent) && style.TextAlign != SpreadsheetTextAlign.Right)
            {
                // Text indent is converted to pixels ("12pt" × 4/3 = 16 px) and divided by three
                // times the font's indent pixel width; with a width of 8 that gives round(16 / 24)
                // = 1 indent level. Right-aligned text gets no indent.
                float lineIndent = 0.0f;
                if (indent.EndsWith("px"))
                {
                    if (float.TryParse(indent.Replace("px", ""), out float val))
                        lineIndent = val;
                }
                else if (indent.EndsWith("pt"))
                {
                    if (float.TryParse(indent.Replace("pt", ""), out float val))
                    {
                        lineIndent = val * 4f / 3f;
                    }
                }
                if (lineIndent > 0)
                {
                    var width = (_workbookUtil.GetIndentPixelWidth(cellStyle.Font) * 3f);
                    if (width > 0)
                        cellStyle.IndentLevel = (int)Math.Round(lineIndent / width);
                }
            }
            if (style.TextAlign != SpreadsheetTextAlign.None)
            {
                switch (style.TextAlign)
                {
                    case SpreadsheetTextAlign.Left:
                        cellStyle.HorizontalAlignment = ExcelHAlign.HAlignLeft;
                        break;
                    case SpreadsheetTextAlign.Center:
                        cellStyle.HorizontalAlignment = ExcelHAlign.HAlignCenter;
                        break;
                    case SpreadsheetTextAlign.Right:
                        cellStyle.HorizontalAlignment = ExcelHAlign.HAlignRight;
                        break;
                }
            }
            // Only Top and Middle are mapped; other vertical alignments keep the style's current
            // value.
            if (style.VerticalAlign != SpreadsheetVerticalAlign.None)
            {
                switch (style.VerticalAlign)
                {
                    case SpreadsheetVerticalAlign.Top:
                        cellStyle.VerticalAlignment = ExcelVAlign.VAlignTop;
                        break;
                    case SpreadsheetVerticalAlign.Middle:
                        cellStyle.VerticalAlignment = ExcelVAlign.VAlignCenter;
                        break;
                }
            }
            if (!string.IsNullOrEmpty(style.Border) && style.Border.ToUpper() != "NONE")
            {
                var borderProps = ProcessBorder(style.Border);
                cellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeBottom].ColorRGB = borderProps.Color;
                cellStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeTop].ColorRGB = borderProps.Color;
                cellStyle.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeLeft].ColorRGB = borderProps.Color;
                cellStyle.Borders[ExcelBordersIndex.EdgeRight].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeRight].ColorRGB = borderProps.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderBottom) && style.BorderBottom.ToUpper() != "NONE")
            {
                var borderProps = ProcessBorder(style.BorderBottom);
                cellStyle.Borders[ExcelBordersIndex.EdgeBottom].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeBottom].ColorRGB = borderProps.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderTop) && style.BorderTop.ToUpper() != "NONE")
            {
                var borderProps = ProcessBorder(style.BorderTop);
                cellStyle.Borders[ExcelBordersIndex.EdgeTop].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeTop].ColorRGB = borderProps.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderLeft) && style.BorderLeft.ToUpper() != "NONE")
            {
                var borderProps = ProcessBorder(style.BorderLeft);
                cellStyle.Borders[ExcelBordersIndex.EdgeLeft].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeLeft].ColorRGB = borderProps.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderRight) && style.BorderRight.ToUpper() != "NONE")
            {
                var borderProps = ProcessBorder(style.BorderRight);
                cellStyle.Borders[ExcelBordersIndex.EdgeRight].LineStyle = borderProps.LineStyle;
                cellStyle.Borders[ExcelBordersIndex.EdgeRight].ColorRGB = borderProps.Color;
            }
            cellStyle.EndUpdate();
        }

        /// <summary>
        /// Parses CSS-like shorthand "width style color" into a line style and color, e.g. "1px
        /// dashed red" gives Dashed and red. Splitting into at most three parts keeps a color such
        /// as "rgb(1, 2, 3)" intact; three parts are required. Solid is Medium at "2px", Thick at
        /// "3px" and Thin otherwise; unknown styles stay Thin.
        /// </summary>
        private static BorderProps ProcessBorder(string borderStyle)
        {
            string[] split = { " ", " ", " " };
            string[] borderProps = borderStyle.Split(split, 3, StringSplitOptions.RemoveEmptyEntries);
            ExcelLineStyle lineStyle = ExcelLineStyle.Thin;
            Color color = ExtractColor(borderProps[2]);
            if (borderProps[1] == "solid")
            {
                if (borderProps[0] == "2px")
                {
                    lineStyle = ExcelLineStyle.Medium;
                }
                else if (borderProps[0] == "3px")
                {
                    lineStyle = ExcelLineStyle.Thick;
                }
            }
            else
            {
                if (borderProps[1] == "dashed")
                {
                    lineStyle = ExcelLineStyle.Dashed;
                }
                else if (borderProps[1] == "dotted")
                {
                    lineStyle = ExcelLineStyle.Dotted;
                }
                else if (borderProps[1] == "double")
                {
                    lineStyle = ExcelLineStyle.Double;
                }
            }
            return new BorderProps
            {
                LineStyle = lineStyle,
                Color = color
            };
        }

        /// <summary>
        /// Re-stores the cell's current text as a number unless the format is text or the value is
        /// "NaN", then sets the number format. Two specific date and time patterns are swapped for
        /// locale-prefixed codes; an unquoted "$" is quoted, so "$#,##0.00" becomes
        /// "\"$\"#,##0.00".
        /// </summary>
        private static void UpdateNumberFormat(IMigrantRange range, string format)
        {
            double number = 0;
            if (format != "@" && !string.Equals(range.Value, "NAN", StringComparison.OrdinalIgnoreCase) && double.TryParse(range.Value.Replace(CultureInfo.InvariantCulture.NumberFormat.CurrencyDecimalSeparator, CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator), out number))
            {
                range.Number = number;
            }
            if (format == "dddd, mmmm dd, yyyy")
            {
                range.NumberFormat = "[$-F800]dddd, mmmm dd, yyyy";
            }
            else if (format == CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern)
            {
                range.NumberFormat = "[$-F400]h:mm:ss AM/PM";
            }
            else if (format.Contains("$") && !format.Contains("\"$\"") && !format.Contains("[$"))
            {
                if (format.Contains("\""))
                {
                    format = format.Replace("$", "\"$\"");
                }
                else
                {
                    format = format.Replace("$", "\"$\"");
                }
                range.NumberFormat = format;
            }
            else
            {
                range.NumberFormat = format;
            }
        }

        /// <summary>
        /// Replaces the sheet's first selection record with one built from the active cell and the
        /// last of any space-separated ranges; the record stores zero-based row and column values.
        /// </summary>
        private void UpdateSelection(string selectedRange, string activeCell)
        {
            var selections = (worksheet as WorksheetImpl).Selections;
            var activeCellRange = (worksheet as WorksheetImpl).GetRangeByString(activeCell, false);
            string[] sRanges = selectedRange.Split(' ');
            if (sRanges.Length > 1)
            {
                selectedRange = sRanges[sRanges.Length - 1];
            }
            var selectedCellRange = (worksheet as WorksheetImpl).GetRangeByString(selectedRange, false);
            var selectionRecord = new Syncfusion.XlsIO.Parser.Biff_Records.SelectionRecord
            {
                ColumnActiveCell = (ushort)(activeCellRange.Column - 1),
                RowActiveCell = (ushort)(activeCellRange.Row - 1)
            };
            selectionRecord.SetSelection(0, new SelectionRecord.TAddr((ushort)(selectedCellRange.Row - 1), (ushort)(selectedCellRange.LastRow - 1),
                    (byte)(selectedCellRange.Column - 1), (byte)(selectedCellRange.LastColumn - 1)));
            selections.RemoveAt(0);
            selections.Add(selectionRecord);
        }

        /// <summary>
        /// The first call creates a one-sheet workbook, sets the custom-formula flag and workbook
        /// protection, renames that sheet and applies the workbook style; every later call only
        /// appends a sheet, named when a name is given.
        /// </summary>
        private void InitializeWorkSheet(string sheetName = "")
        {
            if (workbook == null)
            {
                workbook = application.Workbooks.Create(1);
                if (saveSettings.AllowCustomFormula)
                    workbook.ThrowOnUnknownNames = false;

                // A plain password protects the workbook with a fixed literal; a password that
                // parses as an unsigned 16-bit number is then stored directly as IsPassword.
                if (spreadData.Password != null && spreadData.Password.Length > 0)
                {
                    workbook.Protect(false, true, "password");
                    if (ushort.TryParse(spreadData.Password, out ushort result))
                    {
                        (workbook as WorkbookImpl).Password.IsPassword = result;
                    }
                } else if(spreadData.HashValue != null && spreadData.SaltValue != null)
                {
                    workbook.Protect(false, true, "password");
                    WorkbookImpl workbookImpl = workbook as WorkbookImpl;
                    workbookImpl.Password.IsPassword = 0;
                    workbookImpl.AlgorithmName = "SHA-512";
                    workbookImpl.HashValue = Convert.FromBase64String(spreadData.HashValue);
                    workbookImpl.SaltValue = Convert.FromBase64String(spreadData.SaltValue);
                    if (spreadData.SpinCount > 0)
                    {
                        workbookImpl.SpinCount = (uint)spreadData.SpinCount;
                    }
                    else
                    {
                        workbookImpl.SpinCount = 500;
                    }
                }
                worksheet = workbook.ActiveSheet;
                if (!string.IsNullOrEmpty(sheetName) && sheetName.Length > 0)
                {
                    worksheet.Name = sheetName;
                }
                // Runs once, right after the workbook is created, so the shared Normal style is
                // set before any cell style is built on it.
                UpdateWorkbookProperties();
            }
            else
            {
                if (sheetName.Length > 0)
                {
                    worksheet = workbook.Worksheets.Create(sheetName);
                }
                else
                {
                    worksheet = workbook.Worksheets.Create();
                }
            }
        }

        /// <summary>
        /// Applies the model's workbook-wide style to the Normal style, which every cell starts
        /// from.
        /// </summary>
        private void UpdateWorkbookProperties()
        {
            var style = spreadData.CellStyle;
            if (style != null)
            {
                var normalStyle = workbook.Styles["Normal"];
                UpdateStyles(normalStyle, style);
            }
        }

        /// <summary>
        /// Defines every named range at workbook or sheet scope. RefersTo "=Sheet1!A1:B2" splits
        /// into "=Sheet1" and "A1:B2"; a reference without "!" is taken from the active sheet with
        /// "=" removed; a reference containing commas lists several areas, each with its own sheet
        /// prefix, combined into one ranges collection.
        /// </summary>
        private void ProcessNamedRange()
        {
            if (spreadData.DefinedNames != null)
            {
                IWorksheet nameSheet = null;
                foreach (var name in spreadData.DefinedNames)
                {
                    // Any scope other than "Workbook" is treated as a sheet name whose Names
                    // collection receives the definition.
                    if (name.Scope != "Workbook")
                        nameSheet = workbook.Worksheets[GetSheetIndex(name.Scope)];
                    var reference = name.RefersTo.Split(new string[] { "!" }, StringSplitOptions.None);
                    if (reference.Length < 2)
                    {
                        reference = new string[2] { spreadData.Sheets[spreadData.ActiveSheetIndex].Name, reference[0].Contains("=") ? (reference[0].Split(new string[] { "=" }, StringSplitOptions.None))[1] : reference[0] };
                    }
                    if (reference[1].IndexOf(",", StringComparison.Ordinal) < 0)
                    {
                        // The sheet part keeps whatever follows "=", so "='My Sheet'" becomes "'My
                        // Sheet'" and GetSheetIndex strips the quotes.
                        var sheetName = reference[0].Contains("=") ? (reference[0].Split(new string[] { "=" }, StringSplitOptions.None))[1] : reference[0];
                        if (name.Scope == "Workbook")
                            workbook.Names.Add(name.Name, workbook.Worksheets[GetSheetIndex(sheetName)].Range[reference[1]]);
                        else
                            nameSheet.Names.Add(name.Name, workbook.Worksheets[GetSheetIndex(sheetName)].Range[reference[1]]);
                    }
                    else
                    {
                        IRanges ranges = workbook.Worksheets[GetSheetIndex(reference[0].TrimStart('='))].CreateRangesCollection();
                        var refers = name.RefersTo.Split(new string[] { "," }, StringSplitOptions.None);
                        for (int i = 0; i < refers.Length; i++)
                        {
                            var rng = workbook.Worksheets[GetSheetIndex(refers[i].Split('!')[0].TrimStart('='))].Range[refers[i].Split(new string[] { "!" }, StringSplitOptions.None)[1]];
                            ranges.Add(rng);
                        }
                        if (name.Scope == "Workbook")
                            workbook.Names.Add(name.Name, ranges as IRange);
                        else
                            nameSheet.Names.Add(name.Name, ranges as IRange);
                    }
                }
            }
        }

        /// <summary>
        /// Unquotes and unescapes the name first, so "'Q1''s data'" matches sheet Q1's data; when
        /// no sheet matches, the returned index equals Worksheets.Count.
        /// </summary>
        private int GetSheetIndex(string sheetname)
        {
            sheetname = sheetname.Trim('\'').Replace("''", "'");
            int index = 0, length = workbook.Worksheets.Count;

            for (; index < length; index++)
            {
                if (workbook.Worksheets[index].Name == sheetname)
                {
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Thin wrapper over Newtonsoft.Json deserialization for the two settings strings.
        /// </summary>
        private static T GetDeserializedObject<T>(string JSONData)
        {
            return JsonConvert.DeserializeObject<T>(JSONData);
        }
        /// <summary>
        /// Replaces any extension with one matching SaveType, so "report.xlsx" saved as CSV becomes
        /// "report.csv" and "report" becomes "report.csv"; FileName is used when no name is passed
        /// and must not be null.
        /// </summary>
        private string GetFileNameWithExtension(string filename=null)
        {
            if (string.IsNullOrEmpty(filename))
            {
                filename = saveSettings.FileName;
            }
            var fileExtension = GetFileExtension();
            var idx = filename.LastIndexOf('.');
            if (idx > -1)
            {
                filename = filename.Substring(0, idx);
            }
            return filename + fileExtension;
        }

        /// <summary>
        /// The extension is the SaveType enum name in lowercase, prefixed with a dot.
        /// </summary>
        private string GetFileExtension()
        {
            return "." + saveSettings.SaveType.ToString().ToLower();
        }

        /// <summary>
        /// Converts a one-based column number to letters: 1 is A, 26 is Z, 28 is AB (remainder 1
        /// gives B, then (28 - 2) / 26 = 1 gives A); 0 or less gives an empty string.
        /// </summary>
        private static string ColNameFromIndex(int index)
        {
            var name = "";
            decimal number = index;
            while (number > decimal.Zero)
            {
                var remainder = (number - decimal.One) % new decimal(26);
                var letter = (char)(remainder + new decimal(65));
                name = string.Concat(letter, name);
                number = (number - (remainder + decimal.One)) / new decimal(26);
            }
            return name;
        }

        /// <summary>
        /// Zero-based row and column, so (0, 0) is "A1".
        /// </summary>
        private string GetCellAddress(int rowIndex, int colIndex)
        {
            return ColNameFromIndex(colIndex + 1) + (rowIndex + 1);
        }

        /// <summary>
        /// A two-element array yields a one-cell range such as "A1:A1"; four elements give the full
        /// start and end.
        /// </summary>
        private string GetRangeAddress(int[] range)
        {
            var start = GetCellAddress(range[0], range[1]);
            var end = range.Length > 2 ? GetCellAddress(range[2], range[3]) : start;
            return start + ":" + end;
        }

        /// <summary>
        /// Returns zero-based {startRow, startCol, endRow, endCol}; empty input gives all zeros. A
        /// sheet prefix is dropped, a single cell is doubled into a range, whole columns "A:C"
        /// become "A1:C1" and whole rows "2:5" become "A2:A5".
        /// </summary>
        private int[] GetRangeIndexes(string range) {
            int[] rangeNumbers;
            int[] indexes = new int[4];
            if (!string.IsNullOrEmpty(range))
            {
                range = range.Contains("!") ? range.Split('!')[1] : range;
                range = !(range.Contains(":")) ? range + ":" + range : range;
                // The lookahead only checks that a letter and a digit appear somewhere in the
                // range text.
                Regex letterAndDigit = new Regex("^(?=.*[a-zA-Z])(?=.*\\d)");
                if (!letterAndDigit.IsMatch(range))
                {
                    string[] splittedRanges = range.Split(':');
                    range = !Regex.IsMatch(range, @"\d") ? (splittedRanges[0] + "1:" + splittedRanges[1] + "1") : ("A" + splittedRanges[0] + ":A" + splittedRanges[1]);
                }
                var ranges = range.Split(':');
                rangeNumbers = GetCellIndexes(ranges[0]);
                indexes[0] = rangeNumbers[0];
                indexes[1] = rangeNumbers[1];
                rangeNumbers = GetCellIndexes(ranges[1]);
                indexes[2] = rangeNumbers[0];
                indexes[3] = rangeNumbers[1];
            }
            return indexes;
        }

        /// <summary>
        /// Takes the first digit run as the one-based row and the first run of uppercase letters as
        /// the column, so "$B$12" gives {11, 1}; lowercase letters are not recognized.
        /// </summary>
        private int[] GetCellIndexes(string address)
        {
            var row = int.Parse(Regex.Match(address, @"\d+").Value) - 1;
            var col = GetColumnIndex(Regex.Match(address, "[A-Z]+").Value);
            return new int[] { row, col };
        }

        /// <summary>
        /// Reads letters as base-26 digits with A = 1, then subtracts one: "AB" gives 1 × 26 + 2 =
        /// 28, returned as 27.
        /// </summary>
        private int GetColumnIndex(string column)
        {
            int sum = 0;
            for (int i = 0; i < column.Length; i++)
            {
                char c = column[i];
                sum *= 26;
                sum += (c - 'A') + 1;
            }
            return sum - 1;
        }

        /// <summary>
        /// Clamps each range to XLS limits; the result is always rebuilt in "start:end" form, so
        /// "A1" comes back as "A1:A1".
        /// </summary>
        private string[] UpdateXLSRange(string[] ranges)
        {
            string[] updatedRange = new string[ranges.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                int[] xlsIndexes = GetXlsIndexes(GetRangeIndexes(ranges[i]));
                string address = GetRangeAddress(xlsIndexes);
                updatedRange[i] = ranges[i] != address ? address : ranges[i];
            }
            return updatedRange;
        }
        /// <summary>
        /// Clamps rows to 65535 and columns to 255 (zero-based) in place, modifying the caller's
        /// array as well as returning it.
        /// </summary>
        private static int[] GetXlsIndexes(int[] indexes)
        {
            indexes[0] = Math.Min(indexes[0], 65535);
            indexes[1] = Math.Min(indexes[1], 255);
            if (indexes.Length == 4)
            {
                indexes[2] = Math.Min(indexes[2], 65535);
                indexes[3] = Math.Min(indexes[3], 255);
            }
            return indexes;
        }

        /// <summary>
        /// Accepts "rgb(r, g, b)" and "rgba(r, g, b, a)" text or anything ColorTranslator.FromHtml
        /// parses. The text between "(" and the last character is split on commas; alpha 0.5 gives
        /// (int)(0.5 × 255) = 127. rgb text whose parts don't parse falls through to FromHtml.
        /// </summary>
        private static Color ExtractColor(string color)
        {
            color = color.Trim();
            if (color.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                var inner = color.Substring(color.IndexOf('(') + 1, color.Length - color.IndexOf('(') - 2).Trim();
                if (!string.IsNullOrEmpty(inner))
                {
                    var parts = inner.Split(',');
                    if (parts.Length >= 3
                        && int.TryParse(parts[0].Trim(), out int rgbRed)
                        && int.TryParse(parts[1].Trim(), out int rgbGreen)
                        && int.TryParse(parts[2].Trim(), out int rgbBlue))
                    {
                        // CSS/Canvas has 4 parts: rgba(r, g, b, a) where a is 0-1
                        int alpha = 255;
                        if (parts.Length == 4 && double.TryParse(parts[3].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double alphaFloat))
                        {
                            alpha = (int)(alphaFloat * 255);
                        }
                        return Color.FromArgb(alpha, rgbRed, rgbGreen, rgbBlue);
                    }
                }
            }
            return ColorTranslator.FromHtml(color);
        }

        /// <summary>
        /// Line style and color parsed from one border shorthand by ProcessBorder.
        /// </summary>
        private class BorderProps
        {
            public ExcelLineStyle LineStyle { get; set; }
            public Color Color { get; set; }
        }

        /// <summary>
        /// Deserialization target for hyperlink objects; only their address field is read.
        /// </summary>
        private class hlObject
        {
            public string address { get; set; }
        }
    }
}
