/*
 * Rewrites row and column positions held by remote operations after rows or columns are inserted
 * or deleted. A reference is split into an optional sheet prefix, which is everything up to and
 * including the last '!' and is kept verbatim, and the address text after it. The address text is
 * parsed into zero-based indexes, moved by ShiftRangeAxis and rebuilt in A1 form. The three shapes
 * handled are whole columns ("B:D"), whole rows ("3:5") and cell or cell-range addresses
 * ("B2:D5"). A null result from the range transforms means the whole range fell inside the deleted
 * span. Image positions are shifted separately by TryTransformImagePositionIndex, and static sets
 * group operation action names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Syncfusion.XlsIO;
using Syncfusion.Drawing;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// CollaborativeEditingHandler class handles the collaborative spreadsheet operations.
    /// It processes the remote operation sets and transforms the formula references and other parameters of the cell operations and comments
    /// based on the structure change operations.
    /// </summary>
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// Transforms the image position indexes of an operation after a row or column insertion or deletion.
        /// </summary>
        /// <param name="operation">The remote operation that holds the image arguments.</param>
        /// <param name="isRow">Specifies whether the structure change affects rows.</param>
        /// <param name="isInsert">Specifies whether the structure change is an insertion.</param>
        /// <param name="structIndex">The zero-based row or column index where the change occurred.</param>
        /// <param name="structCount">The number of rows or columns inserted or deleted.</param>
        /// <returns>true when an image index changed; otherwise, false.</returns>
        private static bool TransformImageRefreshOperation(SpreadsheetOperation operation, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            // An operation without image arguments is reported as unchanged.
            if (operation?.ImageArgs == null)
            {
                return false;
            }

            bool isTransformed = false;

            // Only the axis named by the change is touched, so a row change never alters column
            // indexes. The previous and current index are each shifted on their own, and the
            // result is true if either of them moved.
            if (isRow)
            {
                if (TryTransformImagePositionIndex(operation.ImageArgs.PrevRowIdx, isInsert, structIndex, structCount, out int? transformedIndex))
                {
                    operation.ImageArgs.PrevRowIdx = transformedIndex;
                    isTransformed = true;
                }

                if (TryTransformImagePositionIndex(operation.ImageArgs.CurrentRowIdx, isInsert, structIndex, structCount, out transformedIndex))
                {
                    operation.ImageArgs.CurrentRowIdx = transformedIndex;
                    isTransformed = true;
                }
            }
            else
            {
                if (TryTransformImagePositionIndex(operation.ImageArgs.PrevColIdx, isInsert, structIndex, structCount, out int? transformedIndex))
                {
                    operation.ImageArgs.PrevColIdx = transformedIndex;
                    isTransformed = true;
                }

                if (TryTransformImagePositionIndex(operation.ImageArgs.CurrentColIdx, isInsert, structIndex, structCount, out transformedIndex))
                {
                    operation.ImageArgs.CurrentColIdx = transformedIndex;
                    isTransformed = true;
                }
            }

            return isTransformed;
        }

        /// <summary>
        /// Returns true only when the index actually changed. Example for an insert of 2 at index
        /// 3: index 5 becomes 7 and index 2 stays 2. Example for a delete of 2 at index 3, which
        /// removes 3 and 4: index 4 becomes 3 and index 6 becomes 4.
        /// </summary>
        private static bool TryTransformImagePositionIndex(int? index, bool isInsert, int structIndex, int structCount, out int? transformedIndex)
        {
            // Set the output first so every false return hands back the input unchanged, including
            // null.
            transformedIndex = index;

            // Only images starting at or after the changed row/column shift with the operation.
            if (!index.HasValue || index.Value < structIndex)
            {
                return false;
            }

            if (isInsert)
            {
                transformedIndex = index.Value + structCount;
            }
            else
            {
                // deleteEnd is inclusive: deleting 2 at index 3 gives deleteEnd 4.
                int deleteEnd = structIndex + structCount - 1;
                // An image inside the deleted span is not dropped; it moves to the first index of
                // the deletion.
                transformedIndex = index.Value <= deleteEnd ? structIndex : index.Value - structCount;
            }

            // A delete starting exactly at the image's index leaves it at structIndex, so this
            // returns false.
            return transformedIndex != index;
        }

        // Keep any sheet prefix literal so quoted sheet names are still transformed safely.
        private static bool TryTransformWholeColumnRange(string reference, bool isRow, bool isInsert, int structIndex, int structCount, out string transformedReference)
        {
            // Returns true whenever the text has the letters-only "X:Y" shape, even when nothing
            // moves. Returns false for any other shape so the caller can try another form.
            // Example: "Sheet1!B:D" with 2 columns inserted at index 0 maps columns 1..3 to 3..5
            // and gives "Sheet1!D:F".
            transformedReference = reference;

            string sheetPrefix = string.Empty;
            string rangeText = reference;
            // LastIndexOf keeps any earlier '!' inside the sheet name in the prefix; the prefix
            // includes the '!' itself.
            int sheetSeparatorIndex = reference.LastIndexOf('!');

            if (sheetSeparatorIndex >= 0)
            {
                sheetPrefix = reference.Substring(0, sheetSeparatorIndex + 1);
                rangeText = reference.Substring(sheetSeparatorIndex + 1);
            }

            // The pattern is anchored and allows letters only, so "A1:C3" or "$A:$C" do not match
            // here.
            Match match = Regex.Match(rangeText, @"^([A-Za-z]+):([A-Za-z]+)$");

            if (!match.Success)
            {
                return false;
            }

            // A row change cannot move a whole-column range, so the reference is accepted and left
            // as it is.
            if (isRow)
            {
                return true;
            }

            int startCol = ColLetterToIndex(match.Groups[1].Value);
            int endCol = ColLetterToIndex(match.Groups[2].Value);
            string shiftResult = ShiftRangeAxis(ref startCol, ref endCol, isInsert, structIndex, structCount);

            // The output is null when every column of the range was deleted, and the return is
            // still true.
            if (shiftResult == null)
            {
                transformedReference = null;
                return true;
            }

            transformedReference = $"{sheetPrefix}{ColIndexToLetters(startCol)}:{ColIndexToLetters(endCol)}";
            return true;
        }

        /// <summary>
        /// This is the row counterpart of the whole-column transform, for digits-only "N:M" text.
        /// Example: "3:5" with 1 row deleted at index 0 maps zero-based rows 2..4 to 1..3 and gives
        /// "2:4".
        /// </summary>
        private static bool TryTransformWholeRowRange(string reference, bool isRow, bool isInsert, int structIndex, int structCount, out string transformedReference)
        {
            transformedReference = reference;

            string sheetPrefix = string.Empty;
            string rangeText = reference;
            int sheetSeparatorIndex = reference.LastIndexOf('!');

            if (sheetSeparatorIndex >= 0)
            {
                sheetPrefix = reference.Substring(0, sheetSeparatorIndex + 1);
                rangeText = reference.Substring(sheetSeparatorIndex + 1);
            }

            Match match = Regex.Match(rangeText, @"^(\d+):(\d+)$");

            if (!match.Success)
            {
                return false;
            }

            if (!isRow)
            {
                return true;
            }

            // Row numbers in the text are one-based, while indexes passed to ShiftRangeAxis are
            // zero-based.
            int startRow = int.Parse(match.Groups[1].Value) - 1;
            int endRow = int.Parse(match.Groups[2].Value) - 1;
            string shiftResult = ShiftRangeAxis(ref startRow, ref endRow, isInsert, structIndex, structCount);

            if (shiftResult == null)
            {
                transformedReference = null;
                return true;
            }

            // Convert back to one-based row numbers when rebuilding.
            transformedReference = sheetPrefix + (startRow + 1) + ":" + (endRow + 1);
            return true;
        }

        /// <summary>
        /// Handles a single cell or a two-cell range and moves only the axis named by isRow. Text
        /// that does not parse comes back unchanged, and null means the range was deleted. The
        /// result is always written in two-cell form, so "B2" with nothing moved comes back as
        /// "B2:B2".
        /// </summary>
        private static string ShiftRange(string range, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            if (!TryParseRange(range, out string sheetPrefix, out int startRow, out int startCol, out int endRow, out int endCol))
            {
                return range;
            }

            if (isRow)
            {
                string shiftResult = ShiftRangeAxis(ref startRow, ref endRow, isInsert, structIndex, structCount);

                if (shiftResult == null)
                {
                    return null;
                }

                return BuildRangeAddress(sheetPrefix, startRow, startCol, endRow, endCol);
            }

            string shiftResultCol = ShiftRangeAxis(ref startCol, ref endCol, isInsert, structIndex, structCount);

            if (shiftResultCol == null)
            {
                return null;
            }

            return BuildRangeAddress(sheetPrefix, startRow, startCol, endRow, endCol);
        }

        /// <summary>
        /// Moves a span on one axis and returns string.Empty on success or null when the span is
        /// wholly deleted; callers only test for null. For an insert, a span at or after
        /// structIndex moves as a whole, and an insert inside the span widens it. Example: span
        /// 2..5 with 3 inserted at 4 becomes 2..8, and an insert at 6 leaves it unchanged.
        /// </summary>
        private static string ShiftRangeAxis(ref int rangeStart, ref int rangeEnd, bool isInsert, int structIndex, int structCount)
        {
            int axisStart = Math.Min(rangeStart, rangeEnd);
            int axisEnd = Math.Max(rangeStart, rangeEnd);

            if (isInsert)
            {
                if (structIndex <= axisStart)
                {
                    axisStart += structCount;
                    axisEnd += structCount;
                }
                else if (structIndex <= axisEnd)
                {
                    axisEnd += structCount;
                }
            }
            else
            {
                // Delete examples with span 2..8: deleting 3..4 shrinks it to 2..6, and deleting
                // 0..1 shifts it to 0..6. With span 3..8, deleting 1..4 gives 1..4. With span
                // 2..4, deleting 3..6 gives 2..2.
                int deleteEnd = structIndex + structCount - 1;

                if (deleteEnd < axisStart)
                {
                    // deleted axis is entirely before the range: shift the range up
                    axisStart -= structCount;
                    axisEnd -= structCount;
                }
                else if (structIndex > axisEnd)
                {
                    // deleted axis is entirely after the range: the range stays as it is
                }
                else if (structIndex <= axisEnd && structIndex <= axisStart && deleteEnd >= axisEnd)
                {
                    // entire range is within the deleted span: range no longer exists
                    return null;
                }
                else if (structIndex <= axisStart)
                {
                    // deleted axis covers the start of the range: move the start to the
                    // deleted index and shift the end by the deleted count
                    axisStart = structIndex;
                    axisEnd -= structCount;
                }
                else if (deleteEnd >= axisEnd)
                {
                    // deleted axis starts inside the range and covers the end: shrink to start
                    axisEnd = structIndex - 1;
                }
                else
                {
                    // deleted axis is strictly inside the range: shrink the range
                    axisEnd -= structCount;
                }
            }

            // Min and max were used above so reversed input such as "D5:B2" still works; this
            // restores the order the reference was written in.
            if (rangeStart <= rangeEnd)
            {
                rangeStart = axisStart;
                rangeEnd = axisEnd;
            }
            else
            {
                rangeStart = axisEnd;
                rangeEnd = axisStart;
            }

            // An empty string is only a success marker; the shifted values are returned through
            // the ref parameters.
            return string.Empty;
        }

        /// <summary>
        /// On failure every index is -1. A single cell sets the end equal to the start. The text is
        /// split at its first ':', so "A1:B2:C3" leaves "B2:C3" as the end, which then fails to
        /// parse.
        /// </summary>
        private static bool TryParseRange(string range, out string sheetPrefix, out int startRow, out int startCol, out int endRow, out int endCol)
        {
            sheetPrefix = string.Empty;
            startRow = startCol = endRow = endCol = -1;

            if (string.IsNullOrEmpty(range))
            {
                return false;
            }

            // Keep the sheet token untouched.
            string rangeText = range;
            // The sheet prefix is split off once here, so the prefixes found in each cell part are
            // discarded below.
            int sheetSeparatorIndex = rangeText.LastIndexOf('!');

            if (sheetSeparatorIndex >= 0)
            {
                sheetPrefix = rangeText.Substring(0, sheetSeparatorIndex + 1);
                rangeText = rangeText.Substring(sheetSeparatorIndex + 1);
            }

            int colonIndex = rangeText.IndexOf(':');

            if (colonIndex < 0)
            {
                if (!TryParseCellAddress(rangeText, out _, out startRow, out startCol))
                {
                    return false;
                }

                endRow = startRow;
                endCol = startCol;
                return true;
            }

            string startAddress = rangeText.Substring(0, colonIndex);
            string endAddress = rangeText.Substring(colonIndex + 1);

            if (!TryParseCellAddress(startAddress, out _, out startRow, out startCol) ||
                !TryParseCellAddress(endAddress, out _, out endRow, out endCol))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: rows 1..4 and columns 1..3 build "B2:D5". Column indexes below zero are written
        /// as column A by ColIndexToLetters.
        /// </summary>
        private static string BuildRangeAddress(string sheetPrefix, int startRow, int startCol, int endRow, int endCol)
        {
            return sheetPrefix + ColIndexToLetters(startCol) + (startRow + 1) + ":" + ColIndexToLetters(endCol) + (endRow + 1);
        }

        /// <summary>
        /// Reads letters as base-26 digits with no zero, case-insensitively, and returns a
        /// zero-based index. "A" is 0, "Z" is 25, and "AA" is 1*26+1-1 = 26. It does not check its
        /// input; callers first pass it through letters-only patterns.
        /// </summary>
        private static int ColLetterToIndex(string colLetters)
        {
            int cumulAlpha = 0;
            string alphaString = colLetters.ToUpperInvariant();

            for (int i = 0; i < alphaString.Length; i++)
            {
                char ch = alphaString[i];
                cumulAlpha = cumulAlpha * 26 + (ch - 'A' + 1);
            }

            return cumulAlpha - 1;
        }

        /// <summary>
        /// Inverse of ColLetterToIndex, with negative input treated as column A. Trace for 27: col
        /// is 28, then 27 gives 'B' and 27/26 = 1, then 0 gives 'A', so the result is "AB".
        /// </summary>
        private static string ColIndexToLetters(int colIndex)
        {
            if (colIndex < 0)
            {
                colIndex = 0;
            }

            string colStr = string.Empty;
            int col = colIndex + 1;

            while (col > 0)
            {
                // Decrement before taking the remainder because the lettering has no zero digit;
                // without it, 26 would not map to "Z".
                col--;
                char ch = (char)('A' + (col % 26));
                colStr = ch + colStr;
                col /= 26;
            }

            return colStr;
        }

        /// <summary>
        /// Accepts only letters followed by digits, so "$B$2" and "B" fail. Example: "C10" gives
        /// column 2 and row 9.
        /// </summary>
        private static bool TryParseCellAddress(string address, out string sheetPrefix, out int row, out int col)
        {
            sheetPrefix = string.Empty;
            row = -1;
            col = -1;

            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            string addressText = address;
            int sheetSeparatorIndex = addressText.LastIndexOf('!');

            if (sheetSeparatorIndex >= 0)
            {
                sheetPrefix = addressText.Substring(0, sheetSeparatorIndex + 1);
                addressText = addressText.Substring(sheetSeparatorIndex + 1);
            }

            Match match = Regex.Match(addressText, @"^([A-Za-z]+)(\d+)$");

            if (!match.Success)
            {
                return false;
            }

            col = ColLetterToIndex(match.Groups[1].Value);
            row = int.Parse(match.Groups[2].Value) - 1;
            return true;
        }

        /// <summary>
        /// Negative indexes are moved to the first row or column. Example: row -1 with column 2
        /// gives "C1".
        /// </summary>
        private static string BuildCellAddress(string sheetPrefix, int row, int col)
        {
            if (row < 0)
            {
                row = 0;
            }

            if (col < 0)
            {
                col = 0;
            }

            return sheetPrefix + ColIndexToLetters(col) + (row + 1);
        }

        /// <summary>
        /// All action sets compare ordinally and are case-sensitive, so an action spelled
        /// differently from the list is not a member. This set holds cell-level edits: notes,
        /// comments, replies, hyperlinks, wrap, replace and image deletion.
        /// </summary>
        private static readonly HashSet<string> AddressActions = new HashSet<string>(StringComparer.Ordinal)
        {
            "cellSave",
            "cellDelete",
            "addNote",
            "editNote",
            "deleteNote",
            "addComment",
            "editComment",
            "deleteComment",
            "resolveComment",
            "reopenComment",
            "addReply",
            "editReply",
            "deleteReply",
            "hyperlink",
            "removeHyperlink",
            "wrap",
            "replace",
            "deleteImage"
        };

        /// <summary>
        /// Range-level action names; none of these also appear in AddressActions.
        /// </summary>
        private static readonly HashSet<string> RangeActions = new HashSet<string>(StringComparer.Ordinal)
        {
            "format",
            "numberFormat",
            "validation",
            "removeValidation",
            "clear"
        };

        /// <summary>
        /// Sheet-level action names, which share no member with the other sets.
        /// </summary>
        private static readonly HashSet<string> SheetTargetActions = new HashSet<string>(StringComparer.Ordinal)
        {
            "removeSheet",
            "renameSheet",
            "hideSheet",
            "showSheet",
            "duplicateSheet",
            "moveSheet"
        };

        /// <summary>
        /// A subset of AddressActions: deleteNote is in AddressActions but not here.
        /// </summary>
        private static readonly HashSet<string> NoteDependentActions = new HashSet<string>(StringComparer.Ordinal)
        {
            "addNote",
            "editNote"
        };

        /// <summary>
        /// Another subset of AddressActions, holding every comment and reply action except
        /// deleteComment.
        /// </summary>
        private static readonly HashSet<string> CommentDependentActions = new HashSet<string>(StringComparer.Ordinal)
        {
            "addComment",
            "editComment",
            "resolveComment",
            "reopenComment",
            "addReply",
            "editReply",
            "deleteReply"
        };
    }
}
