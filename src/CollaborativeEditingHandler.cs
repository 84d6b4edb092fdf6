/*
 * Applies a batch of spreadsheet edits, received as operation records, to one XlsIO workbook that
 * the handler keeps for its whole life. UpdateAction walks the operations in list order and
 * dispatches each one by its action string. It handles cell saves, wrapping, grid lines, headers,
 * freeze panes, hyperlinks and content clearing inline, and passes every other action to an Apply
 * method. The range-based handlers shown here first resolve a worksheet and a normalized address
 * through GetWorksheetAndRangeAddress, which prefers a sheet name in the address over a sheet
 * index. Style and number-format updates turn CSS-like text for colors, fonts, indents and borders
 * into XlsIO settings.
 */
using System;
using System.Text;
using Syncfusion.Drawing;
using Color = Syncfusion.Drawing.Color;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Handles collaborative editing actions for spreadsheet.
    /// </summary>
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// The workbook that every operation is applied to. The constructor sets it and all
        /// handlers share it; they index its Worksheets collection and create fonts from it.
        /// </summary>
        private Syncfusion.XlsIO.IWorkbook workbook;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollaborativeEditingHandler"/> class.
        /// </summary>
        /// <param name="workbook">The current workbook instance.</param>
        public CollaborativeEditingHandler(Syncfusion.XlsIO.IWorkbook workbook)
        {
            // The dispatch code reads workbook.Worksheets without checking for null, so the
            // handler expects to receive a non-null workbook.
            this.workbook = workbook;
        }

        /// <summary>
        /// Updates the spreadsheet based on a specific collaborative editing action.
        /// </summary>
        /// <param name="action">The action details containing operation type and parameters.</param>
        public void UpdateAction(ActionInfo action)
        {
            // A missing action, or an empty or absent operation list, does nothing and throws
            // nothing.
            if (action == null || action.Operations == null || action.Operations.Count == 0) return;

            // Operations run one after another in list order, so a later entry that targets the
            // same cells overwrites what an earlier entry wrote.
            foreach (SpreadsheetOperation operation in action.Operations)
            {
                // Null entries and entries with no action name are skipped. Action names that
                // match no case fall through the switch and are ignored in the same way.
                if (operation == null || string.IsNullOrEmpty(operation.Action)) continue;

                // A switch on a string compares exactly and is case-sensitive, so "CellSave" would
                // match nothing.
                switch (operation.Action)
                {
                    case "cellSave":
                        {
                            Syncfusion.XlsIO.IWorksheet worksheet;
                            string rangeAddress;
                            // Cell saves read their target from Address, while format and
                            // number-format operations read it from Range.
                            GetWorksheetAndRangeAddress(operation, operation.Address, out worksheet, out rangeAddress);
                            // Here break only leaves the switch, so just this operation is skipped
                            // when no sheet or address resolves.
                            if (worksheet == null || string.IsNullOrEmpty(rangeAddress)) break;

                            Syncfusion.XlsIO.IRange range = worksheet.Range[rangeAddress];
                            // Exactly one kind of content is written, in this order of precedence:
                            // a formula first, then rich text, then a plain value.
                            if (!string.IsNullOrEmpty(operation.Formula))
                            {
                                range.Formula = operation.Formula;
                            }
                            else if (operation.RichText != null && operation.RichText.Count > 0)
                            {
                                // The runs are joined into one string first, so the cell holds its
                                // full text before fonts are applied to character spans inside it.
                                StringBuilder plainText = new StringBuilder();
                                foreach (RichTextModel rt in operation.RichText)
                                {
                                    // Null runs and empty runs add no text. The loop below skips
                                    // the same runs, which keeps its offsets in line with this
                                    // string.
                                    if (rt != null && !string.IsNullOrEmpty(rt.Text))
                                    {
                                        plainText.Append(rt.Text);
                                    }
                                }
                                range.RichText.Text = plainText.ToString();

                                // currentIndex is the zero-based start of the current run within
                                // the joined text.
                                Syncfusion.XlsIO.IRichTextString richTextString = range.RichText;
                                Syncfusion.XlsIO.IFont baseFont = range.CellStyle.Font;
                                int currentIndex = 0;
                                foreach (RichTextModel rt in operation.RichText)
                                {
                                    if (rt == null || string.IsNullOrEmpty(rt.Text)) continue;
                                    
                                    // A run that is neither superscript nor subscript gets the
                                    // cell's own font. A superscript or subscript run gets a new
                                    // workbook font with only that one flag set.
                                    Syncfusion.XlsIO.IFont font = baseFont;
                                    if (rt.Style != null && (rt.Style.VerticalAlign == SpreadsheetVerticalAlign.Super || rt.Style.VerticalAlign == SpreadsheetVerticalAlign.Sub))
                                    {
                                        font = workbook.CreateFont();
                                        if (rt.Style.VerticalAlign == SpreadsheetVerticalAlign.Super)
                                        {
                                            font.Superscript = true;
                                        }
                                        else
                                        {
                                            font.Subscript = true;
                                        }
                                    }

                                    // endIndex is inclusive, which is why one is subtracted. For
                                    // example, the runs "H", "2" and "O" give the spans 0-0, 1-1
                                    // and 2-2.
                                    int endIndex = currentIndex + rt.Text.Length - 1;
                                    richTextString.SetFont(currentIndex, endIndex, font);
                                    currentIndex += rt.Text.Length;
                                }
                            }
                            else
                            {
                                // With no formula and no rich text, the value's string form is
                                // written, and a null value is written as null.
                                range.Value = operation.Value?.ToString();
                            }
                        }
                        break;
                    case "format":
                        ApplyFormat(operation);
                        break;
                    case "numberFormat":
                        ApplyNumberFormat(operation);
                        break;
                    case "conditionalFormat":
                        ApplyConditionalFormat(operation);
                        break;
                    case "clearCF":
                        ApplyClearCF(operation);
                        break;
                    case "wrap":
                        {
                            Syncfusion.XlsIO.IWorksheet worksheet;
                            string rangeAddress;
                            GetWorksheetAndRangeAddress(operation, operation.Address, out worksheet, out rangeAddress);
                            // Wrap must carry a value; if the flag is absent, the cell style is
                            // left unchanged.
                            if (worksheet != null && !string.IsNullOrEmpty(rangeAddress) && operation.Wrap.HasValue)
                            {
                                Syncfusion.XlsIO.IRange range = worksheet.Range[rangeAddress];
                                range.CellStyle.WrapText = operation.Wrap.Value;
                            }
                        }
                        break;
                    case "gridLines":
                        {
                            // The sheet is chosen from SheetIndex, then SheetIdx, and defaults to
                            // the first sheet. If the index is out of range or IsShow has no
                            // value, the operation is ignored.
                            int index = operation.SheetIndex ?? operation.SheetIdx ?? 0;
                            if (index >= 0 && index < workbook.Worksheets.Count && operation.IsShow.HasValue)
                            {
                                workbook.Worksheets[index].IsGridLinesVisible = operation.IsShow.Value;
                            }
                        }
                        break;
                    case "headers":
                        {
                            int index = operation.SheetIndex ?? operation.SheetIdx ?? 0;
                            if (index >= 0 && index < workbook.Worksheets.Count && operation.IsShow.HasValue)
                            {
                                workbook.Worksheets[index].IsRowColumnHeadersVisible = operation.IsShow.Value;
                            }
                        }
                        break;
                    case "freezePanes":
                        {
                            int index = operation.SheetIndex ?? operation.SheetIdx ?? 0;
                            if (index >= 0 && index < workbook.Worksheets.Count)
                            {
                                Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[index];
                                // Row and Column count the frozen rows and columns. Missing values
                                // count as zero, and zero for both means the panes are unfrozen.
                                int row = operation.Row ?? 0;
                                int col = operation.Column ?? 0;

                                if (row > 0 || col > 0)
                                {
                                    // Set Top Left cell before freezing panes
                                    if (operation.TopLeftCell != null)
                                    {
                                        // The worksheet is cast to XlsIO's WorksheetImpl so that
                                        // the address string can be parsed into a range. Only that
                                        // range's row and column are used.
                                        Syncfusion.XlsIO.IRange topLeftRange = (worksheet as Syncfusion.XlsIO.Implementation.WorksheetImpl).GetRangeByString(operation.TopLeftCell, false);
                                        // For example, a TopLeftCell of C5 sets the left visible
                                        // column to 3 and the top visible row to 5.
                                        worksheet.LeftVisibleColumn = topLeftRange.Column;
                                        worksheet.TopVisibleRow = topLeftRange.Row;
                                    }

                                    // The split is placed at the cell just past the frozen area.
                                    // For example, row 2 and column 1 freeze at cell (3, 2), which
                                    // keeps two rows and one column fixed.
                                    worksheet.Range[row + 1, col + 1].FreezePanes();

                                    // Set Pane Top Left cell after freezing panes
                                    if (operation.PaneTopLeftCell != null)
                                    {
                                        Syncfusion.XlsIO.IRange paneRange = (worksheet as Syncfusion.XlsIO.Implementation.WorksheetImpl).GetRangeByString(operation.PaneTopLeftCell, false);
                                        // The pane position is one less than the range's 1-based
                                        // row and column. For example, D10 gives column 3 and row
                                        // 9.
                                        worksheet.FirstVisibleColumn = paneRange.Column - 1;
                                        worksheet.FirstVisibleRow = paneRange.Row - 1;
                                    }
                                }
                                else
                                {
                                    // When both counts are zero, any existing freeze is removed.
                                    worksheet.RemovePanes();
                                }
                            }
                        }
                        break;
                    case "hyperlink":
                        {
                            Syncfusion.XlsIO.IWorksheet worksheet;
                            string rangeAddress;
                            GetWorksheetAndRangeAddress(operation, operation.Address, out worksheet, out rangeAddress);
                            // The operation is ignored unless the worksheet resolves, the address
                            // is non-empty and a Hyperlink model is present.
                            if (worksheet != null && !string.IsNullOrEmpty(rangeAddress) && operation.Hyperlink != null)
                            {
                                Syncfusion.XlsIO.IRange range = worksheet.Range[rangeAddress];
                                string address = operation.Hyperlink.Address;
                                if (!string.IsNullOrEmpty(address))
                                {
                                    // A new hyperlink is added on every call, and no check is made
                                    // for a link already on the range.
                                    Syncfusion.XlsIO.IHyperLink hyperlink = worksheet.HyperLinks.Add(range);
                                    if (address.Contains("http://") || address.Contains("https://") || address.Contains("ftp://"))
                                        hyperlink.Type = Syncfusion.XlsIO.ExcelHyperLinkType.Url;
                                    else
                                        hyperlink.Type = Syncfusion.XlsIO.ExcelHyperLinkType.Workbook;

                                    hyperlink.Address = address;
                                    if (!string.IsNullOrEmpty(operation.DisplayText))
                                    {
                                        // Display text replaces the cell's text only when it is
                                        // supplied; otherwise the cell keeps its current content.
                                        range.Text = operation.DisplayText;
                                    }
                                }
                            }
                        }
                        break;
                    case "removeHyperlink":
                        {
                            Syncfusion.XlsIO.IWorksheet worksheet;
                            string rangeAddress;
                            GetWorksheetAndRangeAddress(operation, operation.Address, out worksheet, out rangeAddress);
                            if (worksheet != null && !string.IsNullOrEmpty(rangeAddress))
                            {
                                Syncfusion.XlsIO.IRange range = worksheet.Range[rangeAddress];
                                // The loop runs backwards so that RemoveAt does not shift the
                                // positions of links that have not been visited yet.
                                for (int i = worksheet.HyperLinks.Count - 1; i >= 0; i--)
                                {
                                    Syncfusion.XlsIO.IHyperLink link = worksheet.HyperLinks[i];
                                    // Links are matched on first row and first column only. For a
                                    // target of A1:B2, only links whose range starts at A1 are
                                    // removed.
                                    if (link.Range.Row == range.Row && link.Range.Column == range.Column)
                                    {
                                        worksheet.HyperLinks.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        break;
                    case "validation":
                        ApplyValidation(operation);
                        break;
                    case "removeValidation":
                        RemoveValidation(operation);
                        break;
                    case "merge":
                        ApplyMerge(operation);
                        break;
                    case "resize":
                    // Both resize actions share one handler, which receives the whole operation.
                    case "resizeToFit":
                        ApplyResize(operation);
                        break;
                    case "renameSheet":
                    case "hideSheet":
                    case "showSheet":
                    case "removeSheet":
                    case "moveSheet":
                        // All five sheet-level actions go to the same handler, which reads the
                        // action name from the operation.
                        ApplySheetOperation(operation);
                        break;
                    case "duplicateSheet":
                        ApplyDuplicateSheet(operation);
                        break;
                    case "insert":
                        ApplyInsert(operation);
                        break;
                    case "delete":
                        ApplyDelete(operation);
                        break;
                    case "cellDelete":
                        {
                            // These breaks skip only this entry, as in the other cases; later
                            // operations in the same batch are still applied.
                            if (string.IsNullOrEmpty(operation.Address)) break;

                            // The index order here differs from the address helper:
                            // ActiveSheetIndex is tried first, then SheetIndex, then SheetIdx,
                            // then 0.
                            int sheetIndex = operation.ActiveSheetIndex ?? operation.SheetIndex ?? operation.SheetIdx ?? 0;
                            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count) break;

                            Syncfusion.XlsIO.IWorksheet worksheet = workbook.Worksheets[sheetIndex];
                            // The address is used as it is, without resolving a sheet name. The
                            // ClearContent option removes values but not formatting.
                            worksheet.Range[operation.Address].Clear(Syncfusion.XlsIO.ExcelClearOptions.ClearContent);
                        }
                        break;
                    case "addNote":
                    case "editNote":
                        // Adding a note and editing a note share one handler.
                        ApplyUpdateNote(operation);
                        break;
                    case "deleteNote":
                        ApplyDeleteNote(operation);
                        break;
                    case "addComment":
                    case "editComment":
                    case "deleteComment":
                    case "resolveComment":
                    case "reopenComment":
                    case "addReply":
                    case "editReply":
                    case "deleteReply":
                        // All threaded-comment and reply actions go to a single handler, which
                        // reads the action name from the operation.
                        ApplyThreadedCommentOperation(operation);
                        break;
                    case "hideShow":
                        ApplyHideShow(operation);
                        break;
                    case "replace":
                        ApplyReplace(operation);
                        break;
                    case "replaceAll":
                        ApplyReplaceAll(operation);
                        break;
                    case "clear":
                        ApplyClear(operation);
                        break;
                    case "insertImage":
                        ApplyInsertImage(operation);
                        break;
                    case "deleteImage":
                        ApplyDeleteImage(operation);
                        break;
                    case "imageRefresh":
                        ApplyImageRefresh(operation);
                        break;
                    case "insertChart":
                        ApplyInsertChart(operation);
                        break;
                    case "deleteChart":
                        ApplyDeleteChart(operation);
                        break;
                    case "chartRefresh":
                        ApplyChartRefresh(operation);
                        break;
                    case "chartDesign":
                        ApplyChartDesign(operation);
                        break;
                    case "addDefinedName":
                        ApplyAddDefinedName(operation);
                        break;
                    case "autofill":
                        ApplyAutoFill(operation);
                        break;
                    case "clipboard":
                        ApplyClipboard(operation);
                        break;
                    case "protectSheet":
                        ApplyProtectSheet(operation);
                        break;
                    case "protectWorkbook":
                        ApplyProtectWorkbook(operation);
                        break;
                    case "lockCells":
                        ApplyLockCells(operation);
                        break;
                    case "sorting":
                        ApplySorting(operation);
                        break;
                    case "filter":
                        ApplyFilter(operation);
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the worksheet and a normalized range address for an operation. Both outputs start
        /// as null and empty so that callers can test them, and an empty input address returns at
        /// once with those values.
        /// </summary>
        private void GetWorksheetAndRangeAddress(SpreadsheetOperation operation, string inputAddress, out Syncfusion.XlsIO.IWorksheet worksheet, out string rangeAddress)
        {
            worksheet = null;
            rangeAddress = string.Empty;

            if (string.IsNullOrEmpty(inputAddress)) return;

            // The fallback order is SheetIndex, then ActiveSheetIndex, then SheetIdx, then 0. This
            // index is used when the address has no sheet name or the name matches no sheet.
            int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
            string address = inputAddress;

            // A sheet-qualified address such as 'Sheet 2'!A1 has its surrounding quotes removed
            // and doubled quotes unescaped, and is matched by name, ignoring case. If no sheet
            // has that name, the index chosen above is used instead. If that index is out of
            // range, the worksheet stays null and the address stays empty.
            if (inputAddress.Contains("!"))
            {
                string[] splitAddress = inputAddress.Split('!');
                string sheetName = splitAddress[0].Trim('\'').Replace("''", "'");
                address = splitAddress[1];

                // The search is linear, and the first matching sheet is used. sheetIndex is also
                // updated to point at that sheet.
                for (int i = 0; i < workbook.Worksheets.Count; i++)
                {
                    if (string.Equals(workbook.Worksheets[i].Name, sheetName, StringComparison.OrdinalIgnoreCase))
                    {
                        worksheet = workbook.Worksheets[i];
                        sheetIndex = i;
                        break;
                    }
                }
            }

            if (worksheet == null)
            {
                if (sheetIndex >= 0 && sheetIndex < workbook.Worksheets.Count)
                {
                    worksheet = workbook.Worksheets[sheetIndex];
                }
                else
                {
                    return;
                }
            }

            // A two-part range is normalized so that its first corner is the top-left one. For
            // example, B5:A1 becomes A1:B5, and so does A5:B1.
            if (address.Contains(":"))
            {
                string[] parts = address.Split(':');
                // An address that splits into more than two parts skips this step and is returned
                // unchanged below.
                if (parts.Length == 2)
                {
                    Syncfusion.XlsIO.IRange range1 = worksheet.Range[parts[0]];
                    Syncfusion.XlsIO.IRange range2 = worksheet.Range[parts[1]];

                    int minRow = Math.Min(range1.Row, range2.Row);
                    int maxRow = Math.Max(range1.Row, range2.Row);
                    int minCol = Math.Min(range1.Column, range2.Column);
                    int maxCol = Math.Max(range1.Column, range2.Column);

                    Syncfusion.XlsIO.IRange startRange = worksheet.Range[minRow, minCol];
                    Syncfusion.XlsIO.IRange endRange = worksheet.Range[maxRow, maxCol];
                    rangeAddress = startRange.AddressLocal + ":" + endRange.AddressLocal;
                    return;
                }
            }
            // Single cells such as C3, and anything else without a colon, pass through unchanged
            // once any sheet name has been removed.
            rangeAddress = address;
        }

        /// <summary>
        /// Format operations take their target from Range. The style model is merged into the whole
        /// range's style, and fields left null or empty in the model keep their current settings.
        /// </summary>
        private void ApplyFormat(SpreadsheetOperation operation)
        {
            Syncfusion.XlsIO.IWorksheet worksheet;
            string rangeAddress;
            GetWorksheetAndRangeAddress(operation, operation.Range, out worksheet, out rangeAddress);

            if (worksheet == null || string.IsNullOrEmpty(rangeAddress) || operation.Style == null) return;

            UpdateStyles(worksheet.Range[rangeAddress].CellStyle, operation.Style);
        }

        private void UpdateStyles(Syncfusion.XlsIO.IStyle cellStyle, CellStyleModel style)
        {
            if (cellStyle == null || style == null) return;

            // The style changes are made inside one BeginUpdate and EndUpdate pair. The font has
            // its own inner pair, which closes before alignment and borders are set.
            cellStyle.BeginUpdate();
            if (style.BackgroundColor != null)
            {
                // The background and text colors accept rgb() or rgba() text, or anything
                // ColorTranslator.FromHtml accepts.
                cellStyle.Color = ExtractColor(style.BackgroundColor);
            }
            
            cellStyle.Font.BeginUpdate();

            if (style.Color != null)
            {
                cellStyle.Font.RGBColor = ExtractColor(style.Color);
            }

            if (!string.IsNullOrEmpty(style.FontFamily))
            {
                cellStyle.Font.FontName = style.FontFamily;
            }

            if (!string.IsNullOrEmpty(style.FontSize))
            {
                // "11pt" becomes 11. The number is parsed with the invariant culture, so "10.5"
                // is 10.5 whatever the server's culture. A value that does not parse throws
                // FormatException.
                cellStyle.Font.Size = double.Parse(style.FontSize.Replace("pt", ""), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Only Bold and Normal change boldness; any other FontWeight leaves it as it is.
            // FontStyle treats italics the same way with Italic and Normal.
            if (style.FontWeight == SpreadsheetFontStyle.Bold)
                cellStyle.Font.Bold = true;
            else if (style.FontWeight == SpreadsheetFontStyle.Normal)
                cellStyle.Font.Bold = false;

            if (style.FontStyle == SpreadsheetFontStyle.Italic)
                cellStyle.Font.Italic = true;
            else if (style.FontStyle == SpreadsheetFontStyle.Normal)
                cellStyle.Font.Italic = false;

            if (style.TextDecoration != null)
            {
                // When a decoration is given, underline and strike-through are both reset from it.
                // "underline line-through" sets both, and "none" clears both. A null decoration
                // leaves both unchanged.
                string decoration = style.TextDecoration.ToLower();
                cellStyle.Font.Underline = decoration.Contains("underline") ? Syncfusion.XlsIO.ExcelUnderline.Single : Syncfusion.XlsIO.ExcelUnderline.None;
                cellStyle.Font.Strikethrough = decoration.Contains("line-through");
            }
            
            cellStyle.Font.EndUpdate();

            // Indent is ignored for right-aligned text.
            if (!string.IsNullOrEmpty(style.TextIndent) && style.TextAlign != SpreadsheetTextAlign.Right)
            {
                string indent = style.TextIndent;
                float value = 0;
                // Pixel values are used as they are. Point values are converted at 4/3 pixels per
                // point. A value with no unit, or one that does not parse, gives 0 and sets no
                // indent.
                if (indent.EndsWith("px")) { float val; if (float.TryParse(indent.Replace("px", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) value = val; }
                else if (indent.EndsWith("pt")) { float val; if (float.TryParse(indent.Replace("pt", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) value = val * 1.3333334f; }
                
                // Each indent level counts as 10 pixels, and Math.Round uses banker's rounding. So
                // 20px gives 2, 15pt (20 px) gives 2, 25px gives 2 and 4px gives 0.
                if (value > 0) cellStyle.IndentLevel = (int)Math.Round(value / 10);
            }

            // Only left, center and right are mapped; any other alignment value leaves the
            // horizontal alignment unchanged.
            if (style.TextAlign == SpreadsheetTextAlign.Left || style.TextAlign == SpreadsheetTextAlign.Center || style.TextAlign == SpreadsheetTextAlign.Right)
            {
                switch (style.TextAlign)
                {
                    case SpreadsheetTextAlign.Left: cellStyle.HorizontalAlignment = Syncfusion.XlsIO.ExcelHAlign.HAlignLeft; break;
                    case SpreadsheetTextAlign.Center: cellStyle.HorizontalAlignment = Syncfusion.XlsIO.ExcelHAlign.HAlignCenter; break;
                    case SpreadsheetTextAlign.Right: cellStyle.HorizontalAlignment = Syncfusion.XlsIO.ExcelHAlign.HAlignRight; break;
                }
            }

            // Only top, middle and bottom are mapped; any other value leaves the vertical
            // alignment unchanged.
            if (style.VerticalAlign == SpreadsheetVerticalAlign.Top || style.VerticalAlign == SpreadsheetVerticalAlign.Middle || style.VerticalAlign == SpreadsheetVerticalAlign.Bottom)
            {
                switch (style.VerticalAlign)
                {
                    case SpreadsheetVerticalAlign.Top: cellStyle.VerticalAlignment = Syncfusion.XlsIO.ExcelVAlign.VAlignTop; break;
                    case SpreadsheetVerticalAlign.Middle: cellStyle.VerticalAlignment = Syncfusion.XlsIO.ExcelVAlign.VAlignCenter; break;
                    case SpreadsheetVerticalAlign.Bottom: cellStyle.VerticalAlignment = Syncfusion.XlsIO.ExcelVAlign.VAlignBottom; break;
                }
            }

            // The Border shorthand sets all four edges first, and then any per-edge value
            // overrides its own edge. An empty value or NONE, in any case, skips the setting and
            // does not remove an existing border.
            if (!string.IsNullOrEmpty(style.Border) && !style.Border.Equals("NONE", StringComparison.OrdinalIgnoreCase))
            {
                BorderProps b = ProcessBorder(style.Border);
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeBottom].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeBottom].ColorRGB = b.Color;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeTop].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeTop].ColorRGB = b.Color;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeLeft].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeLeft].ColorRGB = b.Color;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeRight].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeRight].ColorRGB = b.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderBottom) && !style.BorderBottom.Equals("NONE", StringComparison.OrdinalIgnoreCase))
            {
                BorderProps b = ProcessBorder(style.BorderBottom);
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeBottom].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeBottom].ColorRGB = b.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderTop) && !style.BorderTop.Equals("NONE", StringComparison.OrdinalIgnoreCase))
            {
                BorderProps b = ProcessBorder(style.BorderTop);
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeTop].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeTop].ColorRGB = b.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderLeft) && !style.BorderLeft.Equals("NONE", StringComparison.OrdinalIgnoreCase))
            {
                BorderProps b = ProcessBorder(style.BorderLeft);
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeLeft].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeLeft].ColorRGB = b.Color;
            }
            if (!string.IsNullOrEmpty(style.BorderRight) && !style.BorderRight.Equals("NONE", StringComparison.OrdinalIgnoreCase))
            {
                BorderProps b = ProcessBorder(style.BorderRight);
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeRight].LineStyle = b.LineStyle;
                cellStyle.Borders[Syncfusion.XlsIO.ExcelBordersIndex.EdgeRight].ColorRGB = b.Color;
            }
            cellStyle.EndUpdate();
        }

        private static BorderProps ProcessBorder(string borderStyle)
        {
            // The text is split into at most three parts: width, style, and the remainder as the
            // color. This keeps a color with spaces, such as rgb(0, 0, 0), in one piece.
            string[] parts = borderStyle.Split(new[] { " " }, 3, StringSplitOptions.RemoveEmptyEntries);
            Syncfusion.XlsIO.ExcelLineStyle lineStyle = Syncfusion.XlsIO.ExcelLineStyle.Thin;
            // If no color part is given, the border is black.
            Color color = parts.Length > 2 ? ExtractColor(parts[2]) : Color.Black;

            // For example, "2px solid rgb(255, 0, 0)" gives a Medium red line. For solid lines,
            // 3px gives Thick and any other width gives Thin.
            if (parts.Length > 1 && parts[1] == "solid")
            {
                if (parts[0] == "2px") lineStyle = Syncfusion.XlsIO.ExcelLineStyle.Medium;
                else if (parts[0] == "3px") lineStyle = Syncfusion.XlsIO.ExcelLineStyle.Thick;
            }
            else if (parts.Length > 1)
            {
                // The style words are compared case-sensitively. Any style other than dashed,
                // dotted or double stays Thin.
                if (parts[1] == "dashed") lineStyle = Syncfusion.XlsIO.ExcelLineStyle.Dashed;
                else if (parts[1] == "dotted") lineStyle = Syncfusion.XlsIO.ExcelLineStyle.Dotted;
                else if (parts[1] == "double") lineStyle = Syncfusion.XlsIO.ExcelLineStyle.Double;
            }
            return new BorderProps
            {
                LineStyle = lineStyle,
                Color = color
            };
        }

        /// <summary>
        /// Parses rgb() and rgba() text; anything else, such as #FF0000 or a color name, is passed
        /// to ColorTranslator.FromHtml. For rgb forms, the numbers are read from just after the
        /// first '(' up to, but not including, the last character.
        /// </summary>
        private static Color ExtractColor(string color)
        {
            color = color.Trim();
            if (color.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                string joinedValues = color.Substring(color.IndexOf('(') + 1, (color.Length - color.IndexOf('(')) - 2).Trim();
                if (!string.IsNullOrEmpty(joinedValues))
                {
                    string[] rgbValues = joinedValues.Split(',');
                    int r, g, b;
                    if (rgbValues.Length >= 3 && int.TryParse(rgbValues[0].Trim(), out r) && 
                        int.TryParse(rgbValues[1].Trim(), out g) && int.TryParse(rgbValues[2].Trim(), out b))
                    {
                        int a = 255;
                        double alpha;
                        // The fourth value is alpha on a 0-1 scale, parsed with the invariant
                        // culture. With only three values, alpha stays 255, which is fully opaque.
                        if (rgbValues.Length == 4 && double.TryParse(rgbValues[3].Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out alpha))
                        {
                            // Alpha is scaled and then truncated. For example, rgba(0, 128, 255,
                            // 0.5) gives alpha 127.
                            a = (int)(alpha * 255);
                        }
                        return Color.FromArgb(a, r, g, b);
                    }
                }
            }
            return ColorTranslator.FromHtml(color);
        }

        /// <summary>
        /// A line style paired with its color, as produced by ProcessBorder and copied onto each
        /// edge.
        /// </summary>
        private struct BorderProps
        {
            public Syncfusion.XlsIO.ExcelLineStyle LineStyle;
            public Color Color;
        }

        private void ApplyNumberFormat(SpreadsheetOperation operation)
        {
            Syncfusion.XlsIO.IWorksheet worksheet;
            string rangeAddress;
            GetWorksheetAndRangeAddress(operation, operation.Range, out worksheet, out rangeAddress);
            // The target comes from Range, and a missing or empty format does nothing.
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress) || string.IsNullOrEmpty(operation.Format)) return;

            Syncfusion.XlsIO.IRange range = worksheet.Range[rangeAddress];
            if (operation.Format == "dddd, mmmm dd, yyyy")
            {
                // This one long-date pattern is stored with the fixed prefix shown here instead of
                // being written as received.
                range.NumberFormat = "[$-F800]dddd, mmmm dd, yyyy";
            }
            else if (operation.Format.Contains("$") && !operation.Format.Contains("\"$\"") && !operation.Format.Contains("[$"))
            {
                // A bare $ is quoted as literal text, so $#,##0.00 becomes "$"#,##0.00. Formats
                // that already quote $ or use a [$ block pass through unchanged.
                range.NumberFormat = operation.Format.Replace("$", "\"$\"");
            }
            else
            {
                range.NumberFormat = operation.Format;
            }
        }
    }
}
