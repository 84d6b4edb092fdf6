/*
 * Applies collaborative spreadsheet operations to the shared XlsIO workbook held in the workbook
 * field: duplicating and inserting sheets, inserting, deleting, hiding and showing rows and
 * columns, editing notes and threaded comments, find-and-replace, clearing ranges, and adding,
 * removing and moving pictures. Each Apply method reads one SpreadsheetOperation and picks a
 * target sheet from the first non-null of several sheet-index properties, in an order that differs
 * between methods. Most of them return without any change when an index is out of range or a field
 * they need is missing. Zero-based client indexes become XlsIO's one-based rows and columns by
 * adding one, and addresses go through GetWorksheetAndRangeAddress to get a worksheet and a range
 * address. Remote images are downloaded through a handler that dials only public IP addresses, and
 * later delete and refresh operations find pictures by id or by the nearest position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using Syncfusion.XlsIO;

namespace Syncfusion.EJ2.Spreadsheet
{
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// Copies the sheet at the first non-null of SheetIndex, ActiveSheetIndex and SheetIdx, and
        /// places the copy right after its source. The new name is computed before AddCopy, so the
        /// uniqueness check runs against the sheets that existed before the copy.
        /// </summary>
        private void ApplyDuplicateSheet(SpreadsheetOperation operation)
        {
            // The fallback of -1, rather than the 0 used by other Apply methods, makes a message
            // with no index fail the range check below, so nothing is copied.
            int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? -1;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
            {
                return;
            }
            IWorksheet sourceWorksheet = workbook.Worksheets[sheetIndex];
            string sheetName = GetDuplicateSheetName(sourceWorksheet.Name);
            IWorksheet duplicatedSheet = workbook.Worksheets.AddCopy(sourceWorksheet);
            duplicatedSheet.Name = sheetName;
            // Example: with three sheets and a source index of 2, targetIndex is 3 and the count
            // after the copy is 4, so the copy is moved to position 3.
            int targetIndex = sheetIndex + 1;
            if (targetIndex < workbook.Worksheets.Count)
            {
                duplicatedSheet.Move(targetIndex);
            }
        }

        /// <summary>
        /// Strips a trailing numeric " (n)" suffix to get the base name, then tries " (2)", " (3)"
        /// and so on until a name is free, ignoring case. "Data (2)" gives the base "Data", and if
        /// "Data (2)" already exists the result is "Data (3)". "Q (x)" keeps its suffix because "x"
        /// is not an integer, which gives "Q (x) (2)".
        /// </summary>
        private string GetDuplicateSheetName(string sourceName)
        {
            string baseName = sourceName;
            int lastOpenParen = sourceName.LastIndexOf(" (", StringComparison.Ordinal);
            // Requiring lastOpenParen > 0 needs at least one character before the suffix, so a
            // name such as " (3)" is kept whole as the base.
            if (lastOpenParen > 0 && sourceName.EndsWith(")", StringComparison.Ordinal))
            {
                // Takes the text between " (" and the final ")". Subtracting 3 drops the two
                // opening characters and the closing parenthesis. For "Data (12)", lastOpenParen
                // is 4, so Substring(6, 2) yields "12".
                string suffix = sourceName.Substring(lastOpenParen + 2, sourceName.Length - lastOpenParen - 3);
                if (int.TryParse(suffix, out _))
                {
                    baseName = sourceName.Substring(0, lastOpenParen);
                }
            }
            // Numbering starts at 2 even when the base name itself is free, so a duplicate never
            // takes the source's bare name.
            int counter = 2;
            string name;
            do
            {
                name = $"{baseName} ({counter})";
                counter++;
            } while (WorksheetExists(name));
            return name;
        }

        /// <summary>
        /// Inserts sheets, rows or columns depending on ModelType, and any other ModelType does
        /// nothing. Index is required. A missing, zero or negative ModelCount becomes 1.
        /// </summary>
        private void ApplyInsert(SpreadsheetOperation operation)
        {
            if (string.IsNullOrEmpty(operation.ModelType) || operation.Index == null)
            {
                return;
            }
            int index = (int)operation.Index;
            int count = operation.ModelCount ?? 1;
            if (count <= 0)
            {
                count = 1;
            }
            if (operation.ModelType.Equals("Sheet", StringComparison.OrdinalIgnoreCase))
            {
                // Clamps the sheet position to the range 0 to the current count. With 3 sheets, an
                // index of 99 inserts at 3, the end, and -2 inserts at 0.
                int start = Math.Max(0, Math.Min(index, workbook.Worksheets.Count));
                for (int i = 0; i < count; i++)
                {
                    // Each new sheet gets the lowest free "SheetN" name and is then moved, so the
                    // sheets created in this loop land at start, start+1 and so on, in creation
                    // order.
                    string sheetName = GetUniqueSheetName();
                    IWorksheet worksheet = workbook.Worksheets.Create(sheetName);
                    worksheet.Move(start + i);
                }
                return;
            }
            // Rows and columns prefer ActiveSheetIndex and fall back to sheet 0 when no index is
            // given.
            int sheetIndex = operation.ActiveSheetIndex ?? operation.SheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count || index < 0)
            {
                return;
            }
            IWorksheet activeSheet = workbook.Worksheets[sheetIndex];
            // The client index is zero-based and XlsIO rows and columns are one-based, so an index
            // of 0 inserts at row or column 1.
            int position = index + 1;
            // An InsertType of "Below" or "Right" copies formatting from the row or column before
            // the insertion point. Any other InsertType, or none, uses default formatting.
            ExcelInsertOptions insertOptions = !string.IsNullOrEmpty(operation.InsertType) && (operation.InsertType.Equals("Below", StringComparison.OrdinalIgnoreCase) || operation.InsertType.Equals("Right", StringComparison.OrdinalIgnoreCase)) ? ExcelInsertOptions.FormatAsBefore : ExcelInsertOptions.FormatDefault;
            if (operation.ModelType.Equals("Row", StringComparison.OrdinalIgnoreCase))
            {
                activeSheet.InsertRow(position, count, insertOptions);
            }
            else if (operation.ModelType.Equals("Column", StringComparison.OrdinalIgnoreCase))
            {
                activeSheet.InsertColumn(position, count, insertOptions);
            }
        }

        /// <summary>
        /// Returns the first name from "Sheet1", "Sheet2" and so on that is not in use. With Sheet1
        /// and Sheet3 present it returns Sheet2, so it fills gaps rather than counting past the
        /// highest number.
        /// </summary>
        private string GetUniqueSheetName()
        {
            int counter = 1;
            string name;
            do
            {
                name = "Sheet" + counter.ToString();
                counter++;
            } while (WorksheetExists(name));
            return name;
        }

        /// <summary>
        /// Scans every sheet name with an ordinal, case-insensitive comparison, so "sheet1" counts
        /// as a match for "Sheet1".
        /// </summary>
        private bool WorksheetExists(string sheetName)
        {
            for (int i = 0; i < workbook.Worksheets.Count; i++)
            {
                if (string.Equals(workbook.Worksheets[i].Name, sheetName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the inclusive zero-based range StartIndex..EndIndex of rows or columns on the
        /// target sheet, and ignores a negative or reversed range. Example: StartIndex 2 and
        /// EndIndex 4 give a count of 3, deleted from one-based row 3.
        /// </summary>
        private void ApplyDelete(SpreadsheetOperation operation)
        {
            if (string.IsNullOrEmpty(operation.ModelType) || operation.StartIndex == null || operation.EndIndex == null)
            {
                return;
            }
            int start = (int)operation.StartIndex;
            int end = (int)operation.EndIndex;
            if (start < 0 || end < start)
            {
                return;
            }
            int count = end - start + 1;
            int sheetIndex = operation.ActiveSheetIndex ?? operation.SheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
            {
                return;
            }
            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            int position = start + 1;
            if (operation.ModelType.Equals("Row", StringComparison.OrdinalIgnoreCase))
            {
                // Only the start position is checked against the sheet's last row or column. The
                // count is passed through unchanged.
                if (position <= workbook.MaxRowCount)
                {
                    worksheet.DeleteRow(position, count);
                }
            }
            else if (operation.ModelType.Equals("Column", StringComparison.OrdinalIgnoreCase))
            {
                if (position <= workbook.MaxColumnCount)
                {
                    worksheet.DeleteColumn(position, count);
                }
            }
        }

        /// <summary>
        /// Writes a plain cell note. It reuses the cell's existing comment or creates one, then
        /// overwrites the text and visibility. A null Notes object leaves the cell unchanged, and
        /// null text becomes an empty note.
        /// </summary>
        private void ApplyUpdateNote(SpreadsheetOperation operation)
        {
            GetWorksheetAndRangeAddress(operation, operation.Address, out IWorksheet worksheet, out string rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress) || operation.Notes == null)
            {
                return;
            }
            IRange range = worksheet.Range[rangeAddress];
            IComment comment = range.Comment ?? range.AddComment();
            comment.Text = operation.Notes?.Text ?? string.Empty;
            comment.IsVisible = operation.Notes.IsVisible;
        }

        /// <summary>
        /// Removes the note on the addressed range if it has one. A cell without a note is left as
        /// it is.
        /// </summary>
        private void ApplyDeleteNote(SpreadsheetOperation operation)
        {
            GetWorksheetAndRangeAddress(operation, operation.Address, out IWorksheet worksheet, out string rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
            {
                return;
            }
            IRange range = worksheet.Range[rangeAddress];
            range.Comment?.Remove();
        }

        /// <summary>
        /// Dispatches threaded-comment actions on the addressed range. A delete needs no Comment
        /// payload, but every other action does. "addComment" replaces any existing thread. The
        /// edit, resolve, reopen and reply actions need an existing thread and are dropped when
        /// there is none.
        /// </summary>
        private void ApplyThreadedCommentOperation(SpreadsheetOperation operation)
        {
            GetWorksheetAndRangeAddress(operation, operation.Address, out IWorksheet worksheet, out string rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
            {
                return;
            }
            IRange range = worksheet.Range[rangeAddress];
            IThreadedComment thread = range.ThreadedComment;
            // The delete check comes before the Comment null check, so a delete message without a
            // payload still removes the thread.
            if (operation.Action.Equals("deleteComment", StringComparison.OrdinalIgnoreCase))
            {
                thread?.Delete();
                return;
            }
            if (operation.Comment == null)
            {
                return;
            }
            ThreadedCommentModel comment = operation.Comment;
            if (operation.Action.Equals("addComment", StringComparison.OrdinalIgnoreCase))
            {
                // Deleting first means an add on a cell that already has a thread replaces it,
                // with the payload's replies and resolved state, rather than keeping the old
                // thread.
                thread?.Delete();
                thread = range.AddThreadedComment(comment.Text ?? string.Empty, comment.Author ?? string.Empty, GetCommentTime(comment.CreatedTime));
                ApplyReplies(thread, comment.Replies);
                thread.IsResolved = comment.IsResolved;
                return;
            }
            if (thread == null)
            {
                return;
            }
            // These cases compare Action exactly and are case-sensitive, unlike the add and delete
            // checks above. An action that is not listed falls through with no change.
            switch (operation.Action)
            {
                case "editComment":
                    // An edit also copies the resolved flag from the payload, so the message
                    // carries the full state of the thread.
                    thread.Text = comment.Text ?? string.Empty;
                    thread.IsResolved = comment.IsResolved;
                    return;
                case "resolveComment":
                    thread.IsResolved = true;
                    return;
                case "reopenComment":
                    thread.IsResolved = false;
                    return;
                case "addReply":
                case "editReply":
                case "deleteReply":
                    // Every reply action rebuilds the whole thread from the payload's reply list
                    // rather than changing one reply. The payload must therefore carry the
                    // complete, already updated list of replies.
                    RebuildReplies(range, thread, comment, out thread);
                    return;
            }
        }

        /// <summary>
        /// Keeps the root comment's text, author and creation time, deletes the thread, and
        /// recreates it with the supplied replies and resolved flag. These values are read before
        /// Delete because the replacement is built from them. updatedThread hands the replacement
        /// back to the caller.
        /// </summary>
        private static void RebuildReplies(IRange range, IThreadedComment thread, ThreadedCommentModel comment, out IThreadedComment updatedThread)
        {
            string text = thread.Text;
            string author = thread.Author;
            DateTime createdTime = thread.CreatedTime;
            thread.Delete();
            updatedThread = range.AddThreadedComment(text ?? string.Empty, author ?? string.Empty, createdTime);
            ApplyReplies(updatedThread, comment.Replies);
            updatedThread.IsResolved = comment.IsResolved;
        }

        /// <summary>
        /// Appends replies in list order and skips null entries. A missing text or author becomes
        /// an empty string.
        /// </summary>
        private static void ApplyReplies(IThreadedComment thread, List<ThreadedCommentModel> replies)
        {
            if (thread == null || replies == null)
            {
                return;
            }
            foreach (ThreadedCommentModel reply in replies)
            {
                if (reply == null)
                {
                    continue;
                }
                thread.AddReply(reply.Text ?? string.Empty, reply.Author ?? string.Empty, GetCommentTime(reply.CreatedTime));
            }
        }

        /// <summary>
        /// A default DateTime means no time was sent, so the current local time is used. Otherwise
        /// the value is converted to local time. A value whose Kind is Local stays as it is, and a
        /// Utc or Unspecified value is shifted from UTC.
        /// </summary>
        private static DateTime GetCommentTime(DateTime createdTime)
        {
            return createdTime == default(DateTime) ? DateTime.Now : createdTime.ToLocalTime();
        }

        /// <summary>
        /// Sets the visibility of every row or column in the inclusive zero-based range
        /// StartIndex..EndIndex. Hide true hides them and false shows them. IsCol true selects
        /// columns, while false or null selects rows.
        /// </summary>
        private void ApplyHideShow(SpreadsheetOperation operation)
        {
            if (operation.StartIndex == null || operation.EndIndex == null || operation.Hide == null)
            {
                return;
            }
            int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
            {
                return;
            }
            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            int start = (int)operation.StartIndex;
            int end = (int)operation.EndIndex;
            bool visible = !operation.Hide.Value;
            if (start < 0 || end < start)
            {
                return;
            }
            if (operation.IsCol == true)
            {
                for (int col = start; col <= end; col++)
                {
                    // One-based conversion. Indexes beyond the sheet's last row or column are
                    // skipped individually, not rejected as a whole.
                    int displayIndex = col + 1;
                    if (displayIndex <= workbook.MaxColumnCount)
                    {
                        worksheet.ShowColumn(displayIndex, visible);
                    }
                }
            }
            else
            {
                for (int row = start; row <= end; row++)
                {
                    // Row 0 maps to one-based row 1. Rows past MaxRowCount are skipped one at a
                    // time, the same way as the columns above.
                    int displayIndex = row + 1;
                    if (displayIndex <= workbook.MaxRowCount)
                    {
                        worksheet.ShowRow(displayIndex, visible);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces text in one addressed cell using CompareValue, ReplaceValue and the case and
        /// whole-cell flags. The cell is written only when its text changed, so a cell with no
        /// match keeps its value and type.
        /// </summary>
        private void ApplyReplace(SpreadsheetOperation operation)
        {
            if (operation == null || string.IsNullOrEmpty(operation.Address) || string.IsNullOrEmpty(operation.CompareValue))
            {
                return;
            }
            GetWorksheetAndRangeAddress(operation, operation.Address, out IWorksheet worksheet, out string rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
            {
                return;
            }
            IRange range = worksheet.Range[rangeAddress];
            // The displayed text is what gets searched, so a formula cell is matched on the result
            // it shows. When that text changes, it is written back as plain text.
            string currentValue = range.DisplayText ?? range.Text ?? string.Empty;
            bool matchCase = operation.ReplaceArgs?.IsCSen ?? false;
            bool matchEntireCell = operation.ReplaceArgs?.IsEMatch ?? false;
            string replacedValue = ReplaceCellText(currentValue, operation.CompareValue, operation.ReplaceValue, matchCase, matchEntireCell);
            if (!string.Equals(currentValue, replacedValue, StringComparison.Ordinal))
            {
                range.Text = replacedValue;
            }
        }

        /// <summary>
        /// Applies the same single-occurrence replacement to each address in AddressCollection,
        /// skipping addresses that are empty or do not resolve. The search and replace values come
        /// from ReplaceArgs, unlike ApplyReplace, which uses CompareValue and ReplaceValue.
        /// </summary>
        private void ApplyReplaceAll(SpreadsheetOperation operation)
        {
            if (operation?.ReplaceArgs == null || operation.ReplaceArgs.AddressCollection == null || operation.ReplaceArgs.AddressCollection.Count == 0 || string.IsNullOrEmpty(operation.ReplaceArgs.Value))
            {
                return;
            }
            string searchValue = operation.ReplaceArgs.Value;
            string replaceValue = operation.ReplaceArgs.ReplaceValue ?? string.Empty;
            bool matchCase = operation.ReplaceArgs.IsCSen;
            bool matchEntireCell = operation.ReplaceArgs.IsEMatch;
            foreach (string address in operation.ReplaceArgs.AddressCollection)
            {
                if (string.IsNullOrEmpty(address))
                {
                    continue;
                }
                GetWorksheetAndRangeAddress(operation, address, out IWorksheet worksheet, out string rangeAddress);
                if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
                {
                    continue;
                }
                IRange range = worksheet.Range[rangeAddress];
                string currentValue = range.DisplayText ?? range.Text ?? string.Empty;
                string replacedValue = ReplaceCellText(currentValue, searchValue, replaceValue, matchCase, matchEntireCell);
                if (!string.Equals(currentValue, replacedValue, StringComparison.Ordinal))
                {
                    range.Text = replacedValue;
                }
            }
        }

        /// <summary>
        /// Replaces only the first occurrence. In whole-cell mode the entire value is swapped only
        /// when it equals searchValue. Example: for "abcabc" with search "BC", replace "X" and no
        /// match case, the index is 1 and the result is "aXabc".
        /// </summary>
        private static string ReplaceCellText(string cellValue, string searchValue, string replaceValue, bool matchCase, bool matchEntireCell)
        {
            // An empty cell or an empty search returns the input unchanged, so an empty search
            // never matches.
            if (string.IsNullOrEmpty(cellValue) || string.IsNullOrEmpty(searchValue))
            {
                return cellValue;
            }
            replaceValue = replaceValue ?? string.Empty;
            StringComparison comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            if (matchEntireCell)
            {
                return string.Equals(cellValue, searchValue, comparison) ? replaceValue : cellValue;
            }
            int index = cellValue.IndexOf(searchValue, comparison);
            if (index < 0)
            {
                return cellValue;
            }
            return cellValue.Substring(0, index) + replaceValue + cellValue.Substring(index + searchValue.Length);
        }

        /// <summary>
        /// Runs XlsIO's FindAll on one worksheet, with flags built from the case and whole-cell
        /// settings. It searches formulas when SearchBy is "formula" and text otherwise. Each cell
        /// it finds gets its entire value set to replaceValue, not just the matched part.
        /// </summary>
        private static void ExecuteWorkbookReplace(IWorksheet worksheet, SpreadsheetFindOptions replaceArgs)
        {
            string searchValue = replaceArgs.Value;
            string replaceValue = replaceArgs.ReplaceValue ?? string.Empty;
            ExcelFindOptions findOptions = ExcelFindOptions.None;
            if (replaceArgs.IsCSen)
            {
                findOptions |= ExcelFindOptions.MatchCase;
            }
            if (replaceArgs.IsEMatch)
            {
                findOptions |= ExcelFindOptions.MatchEntireCellContent;
            }
            ExcelFindType findType = replaceArgs.SearchBy?.Equals("formula", StringComparison.OrdinalIgnoreCase) == true ? ExcelFindType.Formula : ExcelFindType.Text;
            IRange[] ranges = worksheet.FindAll(searchValue, findType, findOptions);
            // A null result means there were no matches.
            if (ranges == null)
            {
                return;
            }
            foreach (IRange range in ranges)
            {
                if (range != null)
                {
                    range.Value2 = replaceValue;
                }
            }
        }

        /// <summary>
        /// Clears either an explicit Range or, when IsSelectAll is set, the used range of the
        /// target sheet. With neither, nothing happens. ClearType picks contents, formats or
        /// hyperlinks, each by either of two spellings. Any other value, including none, clears
        /// everything and also deletes threaded comments cell by cell.
        /// </summary>
        private void ApplyClear(SpreadsheetOperation operation)
        {
            int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
            {
                return;
            }
            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            IRange range;
            if (!string.IsNullOrEmpty(operation.Range))
            {
                // An explicit Range replaces the sheet chosen above, because the worksheet now
                // comes from resolving the address.
                GetWorksheetAndRangeAddress(operation, operation.Range, out worksheet, out string rangeAddress);
                if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
                {
                    return;
                }
                range = worksheet.Range[rangeAddress];
            }
            else if (operation.IsSelectAll == true)
            {
                range = worksheet.UsedRange;
            }
            else
            {
                return;
            }
            if (range == null)
            {
                return;
            }
            string clearType = operation.ClearType ?? string.Empty;
            if (clearType.Equals("Clear Contents", StringComparison.OrdinalIgnoreCase) || clearType.Equals("Content", StringComparison.OrdinalIgnoreCase))
            {
                range.Clear(ExcelClearOptions.ClearContent);
            }
            else if (clearType.Equals("Clear Formats", StringComparison.OrdinalIgnoreCase) || clearType.Equals("Format", StringComparison.OrdinalIgnoreCase))
            {
                range.Clear(ExcelClearOptions.ClearFormat);
            }
            else if (clearType.Equals("Clear Hyperlinks", StringComparison.OrdinalIgnoreCase) || clearType.Equals("Hyperlink", StringComparison.OrdinalIgnoreCase))
            {
                RemoveHyperlinks(range);
            }
            else
            {
                range.Clear(ExcelClearOptions.ClearAll);
                // Threaded comments are removed in a separate pass over every cell of the cleared
                // rectangle. For A1:B2 that is four cells.
                for (int row = range.Row; row <= range.LastRow; row++)
                {
                    for (int col = range.Column; col <= range.LastColumn; col++)
                    {
                        worksheet[row, col].ThreadedComment?.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Removes from the last index down, so each removal does not shift the indexes that are
        /// still to be visited.
        /// </summary>
        private static void RemoveHyperlinks(IRange range)
        {
            for (int i = range.Hyperlinks.Count - 1; i >= 0; i--)
            {
                range.Hyperlinks.RemoveAt(i);
            }
        }

        /// <summary>
        /// Gets image bytes from a data URL or downloads them from an http or https URL. It then
        /// adds them as a picture anchored at a cell and names it with the image id, which later
        /// delete and refresh operations use to find it. Any other form of ImageData, or a missing
        /// id or sheet, adds nothing.
        /// </summary>
        private void ApplyInsertImage(SpreadsheetOperation operation)
        {
            if (string.IsNullOrEmpty(operation.ImageData))
            {
                return;
            }
            string imageId = operation.ImageArgs != null ? operation.ImageArgs.Id : operation.Id;
            if (string.IsNullOrEmpty(imageId))
            {
                return;
            }
            IWorksheet worksheet = null;
            // The anchor defaults to one-based cell A1 when neither Range nor current indexes are
            // given.
            int row = 1;
            int column = 1;
            if (!string.IsNullOrEmpty(operation.Range))
            {
                GetWorksheetAndRangeAddress(operation, operation.Range, out worksheet, out string rangeAddress);
                if (worksheet != null && !string.IsNullOrEmpty(rangeAddress))
                {
                    IRange range = worksheet.Range[rangeAddress];
                    row = range.Row;
                    column = range.Column;
                }
            }
            if (worksheet == null)
            {
                // The sheet index is used only when Range is absent or does not resolve, and
                // ImageArgs.SheetIdx takes precedence.
                int sheetIndex = operation.ImageArgs?.SheetIdx ?? operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
                if (sheetIndex >= 0 && sheetIndex < workbook.Worksheets.Count)
                {
                    worksheet = workbook.Worksheets[sheetIndex];
                }
            }
            if (worksheet == null)
            {
                return;
            }
            // Explicit zero-based current indexes override the anchor from Range. Row 4 and column
            // 2 become one-based 5 and 3.
            if (operation.ImageArgs != null && operation.ImageArgs.CurrentRowIdx != null && operation.ImageArgs.CurrentColIdx != null)
            {
                row = (int)operation.ImageArgs.CurrentRowIdx + 1;
                column = (int)operation.ImageArgs.CurrentColIdx + 1;
            }
            byte[] bytes;
            if (operation.ImageData.IndexOf("data:image", StringComparison.Ordinal) > -1)
            {
                // The text after the first comma of the data URL is decoded as base64.
                bytes = Convert.FromBase64String(operation.ImageData.Split(new[] { "," }, StringSplitOptions.None)[1]);
            }
            else if (operation.ImageData.Contains("http"))
            {
                // Only absolute http or https URLs are fetched. Other strings that merely contain
                // "http" add nothing.
                if (!Uri.TryCreate(operation.ImageData, UriKind.Absolute, out Uri imageUri) || (imageUri.Scheme != Uri.UriSchemeHttp && imageUri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }
                // The handler from CreateImageHandler decides which addresses the download may
                // connect to. The call blocks until the download finishes.
                using (HttpClient client = new HttpClient(CreateImageHandler()))
                {
                    bytes = client.GetByteArrayAsync(imageUri).GetAwaiter().GetResult();
                }
            }
            else
            {
                return;
            }
            MemoryStream stream = new MemoryStream(bytes);
            // The picture is added at the anchor cell first, and the stored size and offsets are
            // applied afterwards.
            IPictureShape picture = worksheet.Pictures.AddPicture(row, column, stream);
            // The id is stored both as the name and as the alternative text, and FindPictureById
            // matches either one.
            picture.Name = imageId;
            picture.AlternativeText = imageId;
            double height = operation.ImageArgs?.CurrentHeight ?? operation.ImageHeight ?? 0;
            double width = operation.ImageArgs?.CurrentWidth ?? operation.ImageWidth ?? 0;
            double top = operation.ImageArgs?.CurrentTop ?? 0;
            double left = operation.ImageArgs?.CurrentLeft ?? 0;
            // A size or offset that is zero or negative is skipped, leaving what AddPicture set.
            // Values are rounded, so 120.6 becomes 121.
            if (height > 0)
                picture.Height = (int)Math.Round(height);
            if (width > 0)
                picture.Width = (int)Math.Round(width);
            if (top > 0)
                picture.Top = (int)Math.Round(top);
            if (left > 0)
                picture.Left = (int)Math.Round(left);
        }

        /// <summary>
        /// Builds the socket handler for image downloads. It uses no proxy and a custom connect
        /// step that resolves the host itself and connects only to addresses IsPublicAddress
        /// accepts. A URL naming a loopback or private-network host therefore fails to connect. The
        /// check runs on the addresses actually dialled, so a name that resolves to both private
        /// and public addresses can only reach the public ones.
        /// </summary>
        internal static SocketsHttpHandler CreateImageHandler()
        {
            return new SocketsHttpHandler
            {
                UseProxy = false,
                ConnectCallback = async (context, cancellationToken) =>
                {
                    // Every resolved address is tried in order. A connect failure on one address
                    // disposes the socket and the next address is tried.
                    IPAddress[] addresses = await Dns.GetHostAddressesAsync(context.DnsEndPoint.Host, cancellationToken);
                    foreach (IPAddress address in addresses)
                    {
                        // A non-public address is skipped without any connection attempt.
                        if (!IsPublicAddress(address))
                        {
                            continue;
                        }
                        // NoDelay turns off Nagle batching on the socket.
                        Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                        try
                        {
                            await socket.ConnectAsync(new IPEndPoint(address, context.DnsEndPoint.Port), cancellationToken);
                            // The NetworkStream owns the socket, so disposing the stream also
                            // closes the socket.
                            return new NetworkStream(socket, true);
                        }
                        catch
                        {
                            socket.Dispose();
                        }
                    }
                    // This is reached when no resolved public address connects, or when the host
                    // resolves to nothing. The request then fails instead of connecting.
                    throw new HttpRequestException("The image host does not resolve to a public address that connects.");
                }
            };
        }

        private static bool IsPublicAddress(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            if (IPAddress.IsLoopback(address) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any) || address.Equals(IPAddress.None))
            {
                return false;
            }
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
            {
                byte first = address.GetAddressBytes()[0];
                // For IPv6 it rejects link-local, site-local, multicast and the fc00::/7
                // unique-local block. Masking the first byte with 0xFE maps both 0xFC and 0xFD to
                // 0xFC.
                return !(address.IsIPv6LinkLocal || address.IsIPv6SiteLocal || address.IsIPv6Multicast || (first & 0xFE) == 0xFC);
            }
            byte[] b = address.GetAddressBytes();
            return !(b[0] == 0 || b[0] == 10 || b[0] == 127 || b[0] >= 224
                || (b[0] == 100 && b[1] >= 64 && b[1] <= 127)
                || (b[0] == 169 && b[1] == 254)
                || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
                || (b[0] == 192 && b[1] == 168));
        }

        /// <summary>
        /// Finds the picture to remove by id first, then by nearest position. If both fail, the
        /// sheet has exactly one picture and no position was sent, it takes that picture. A sheet
        /// without pictures is left alone.
        /// </summary>
        private void ApplyDeleteImage(SpreadsheetOperation operation)
        {
            IWorksheet worksheet = null;
            if (!string.IsNullOrEmpty(operation.Address))
            {
                // Only the worksheet is needed from the address, so the range part is discarded.
                GetWorksheetAndRangeAddress(operation, operation.Address, out worksheet, out _);
            }
            if (worksheet == null)
            {
                int sheetIndex = operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
                if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
                {
                    return;
                }
                worksheet = workbook.Worksheets[sheetIndex];
            }
            if (worksheet.Pictures.Count == 0)
            {
                return;
            }
            IPictureShape picture = FindPictureById(worksheet, operation.Id);
            if (picture == null)
            {
                picture = FindPictureByPosition(worksheet, operation);
            }
            // When the id fails and the operation gives no position, a sheet with a single picture
            // removes that picture anyway. A position that matches nothing removes nothing.
            if (picture == null && worksheet.Pictures.Count == 1 && (operation.ImageTop == null || operation.ImageLeft == null))
            {
                picture = worksheet.Pictures[0];
            }
            if (picture == null)
                return;
            picture.Remove();
        }

        private static IPictureShape FindPictureById(IWorksheet worksheet, string imageId)
        {
            if (string.IsNullOrEmpty(imageId))
            {
                return null;
            }
            // Scans from the last index back, so when ids are duplicated the picture with the
            // highest index wins.
            for (int i = worksheet.Pictures.Count - 1; i >= 0; i--)
            {
                IPictureShape picture = worksheet.Pictures[i];
                if (string.Equals(picture.Name, imageId, StringComparison.OrdinalIgnoreCase) || string.Equals(picture.AlternativeText, imageId, StringComparison.OrdinalIgnoreCase))
                {
                    return picture;
                }
            }
            return null;
        }

        /// <summary>
        /// Scores each picture by the sum of the absolute differences in top and left, plus height
        /// and width when they are given, and keeps the lowest score. A match needs a total of 8 or
        /// less. Example: a picture at top 100, left 50 scores 5 against a request of 103, 52 and
        /// matches, but scores 10 against 110, 60 and does not.
        /// </summary>
        private static IPictureShape FindPictureByPosition(IWorksheet worksheet, SpreadsheetOperation operation)
        {
            if (operation.ImageTop == null || operation.ImageLeft == null)
            {
                return null;
            }
            IPictureShape bestMatch = null;
            double bestScore = double.MaxValue;
            for (int i = worksheet.Pictures.Count - 1; i >= 0; i--)
            {
                IPictureShape picture = worksheet.Pictures[i];
                double score = Math.Abs(picture.Top - operation.ImageTop.Value) + Math.Abs(picture.Left - operation.ImageLeft.Value);
                if (operation.ImageHeight != null)
                {
                    score += Math.Abs(picture.Height - operation.ImageHeight.Value);
                }
                if (operation.ImageWidth != null)
                {
                    score += Math.Abs(picture.Width - operation.ImageWidth.Value);
                }
                // Strict less-than keeps the first minimum found, so on a tie the picture with the
                // highest index wins.
                if (score < bestScore)
                {
                    bestScore = score;
                    bestMatch = picture;
                }
            }
            return bestScore <= 8 ? bestMatch : null;
        }

        /// <summary>
        /// Moves or resizes an existing picture to the Current values in ImageArgs. The picture is
        /// looked up by id, then by the closest match to the Prev values, then as the only picture
        /// on the sheet.
        /// </summary>
        private void ApplyImageRefresh(SpreadsheetOperation operation)
        {
            if (operation == null || operation.ImageArgs == null)
            {
                return;
            }
            SpreadsheetImageRefreshArgs imageArgs = operation.ImageArgs;
            int sheetIndex = imageArgs.SheetIdx ?? operation.SheetIndex ?? operation.ActiveSheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
            {
                return;
            }
            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            if (worksheet.Pictures.Count == 0)
            {
                return;
            }
            IPictureShape picture = FindPictureById(worksheet, imageArgs.Id);
            if (picture == null)
            {
                picture = FindPictureByRefreshFallback(worksheet, imageArgs);
            }
            if (picture == null && worksheet.Pictures.Count == 1)
            {
                picture = worksheet.Pictures[0];
            }
            if (picture == null)
            {
                return;
            }
            // Height and width must be positive to be applied. Top and left are applied whenever
            // present, including 0, so a picture can be moved to the edge of the sheet.
            if (imageArgs.CurrentHeight.HasValue && imageArgs.CurrentHeight.Value > 0)
            {
                picture.Height = (int)Math.Round(imageArgs.CurrentHeight.Value);
            }
            if (imageArgs.CurrentWidth.HasValue && imageArgs.CurrentWidth.Value > 0)
            {
                picture.Width = (int)Math.Round(imageArgs.CurrentWidth.Value);
            }
            if (imageArgs.CurrentTop.HasValue)
            {
                picture.Top = (int)Math.Round(imageArgs.CurrentTop.Value);
            }
            if (imageArgs.CurrentLeft.HasValue)
            {
                picture.Left = (int)Math.Round(imageArgs.CurrentLeft.Value);
            }
        }

        /// <summary>
        /// Uses the same scoring and threshold of 8 as FindPictureByPosition, but compares against
        /// the previous top, left, height and width. The server's picture still has its geometry
        /// from before the change, so those are the values that match it.
        /// </summary>
        private static IPictureShape FindPictureByRefreshFallback(IWorksheet worksheet, SpreadsheetImageRefreshArgs imageArgs)
        {
            if (worksheet == null || imageArgs == null || worksheet.Pictures.Count == 0)
            {
                return null;
            }
            if (imageArgs.PrevTop == null || imageArgs.PrevLeft == null)
            {
                return null;
            }
            IPictureShape bestMatch = null;
            double bestScore = double.MaxValue;
            for (int i = worksheet.Pictures.Count - 1; i >= 0; i--)
            {
                IPictureShape picture = worksheet.Pictures[i];
                double score = Math.Abs(picture.Top - imageArgs.PrevTop.Value) + Math.Abs(picture.Left - imageArgs.PrevLeft.Value);
                if (imageArgs.PrevHeight.HasValue)
                {
                    score += Math.Abs(picture.Height - imageArgs.PrevHeight.Value);
                }
                if (imageArgs.PrevWidth.HasValue)
                {
                    score += Math.Abs(picture.Width - imageArgs.PrevWidth.Value);
                }
                if (score < bestScore)
                {
                    bestScore = score;
                    bestMatch = picture;
                }
            }
            return bestScore <= 8 ? bestMatch : null;
        }
    }
}
