/*
 * Rebases the positions carried by a local spreadsheet operation against one preceding remote
 * change, and removes local operations that the remote change makes obsolete. The structural
 * change is read from the preceding action by TryGetStructuralChange as a sheet, an axis (row or
 * column), a kind (insert or delete), a start index and a count. The Transform methods apply it to
 * addresses, numeric rectangles, column letters and index lists. Each returns whether it altered
 * anything, and some also set an out flag asking the caller to drop the whole operation.
 * TransformStructuralTarget rebases the target's own inserts and deletes. The Resolve methods drop
 * target operations that clash with a remote sheet removal or a remote note or comment action on
 * the same cell. Lists are edited in place and walked from the end, so RemoveAt never skips an
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.EJ2.Spreadsheet;

namespace Syncfusion.EJ2.Spreadsheet
{
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// Rebases the Range address of each conditional format against one structural row or
        /// column change and reports whether the list was altered. A null or empty list, and
        /// entries with no range, are left as they are.
        /// </summary>
        private static bool TransformConditionalFormatCollection(List<ConditionalFormatModel> formats, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            if (formats == null || formats.Count == 0)
            {
                return false;
            }
            bool changed = false;
            // Walks backwards so that RemoveAt at index i leaves the entries still to be visited,
            // all below i, where they are.
            for (int i = formats.Count - 1; i >= 0; i--)
            {
                ConditionalFormatModel format = formats[i];
                if (format == null || string.IsNullOrEmpty(format.Range)) { continue; }
                string transformed = TransformReference(format.Range, isRow, isInsert, structIndex, structCount);
                // For a non-empty range, a null result is how TransformReference reports that the
                // cells are gone, so the format has nothing left to apply to and is removed.
                if (transformed == null)
                {
                    formats.RemoveAt(i);
                    changed = true;
                }
                else if (transformed != format.Range)
                {
                    format.Range = transformed;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Rebases the single merge range and the list of merge ranges carried by a merge
        /// operation, both in [startRow, startCol, endRow, endCol] form. removeOperation is raised
        /// when MergeRange is wholly deleted, or when the list ends up empty while MergeRange is
        /// null, leaving nothing to merge.
        /// </summary>
        private static bool TransformMergeOperation(SpreadsheetOperation operation, bool isRow, bool isInsert, int structIndex, int structCount, out bool removeOperation)
        {
            removeOperation = false;
            bool changed = false;
            // Arrays shorter than four entries do not describe a complete rectangle and are left
            // untouched.
            if (operation.MergeRange != null && operation.MergeRange.Length >= 4)
            {
                int[] transformed = TransformNumericRange(operation.MergeRange, isRow, isInsert, structIndex, structCount);
                // Deleting the main range ends the operation at once; MergeCollection is not
                // processed in that case.
                if (transformed == null)
                {
                    removeOperation = true;
                    return true;
                }
                // TransformNumericRange builds a new array, so equality is checked by value before
                // the field is replaced; otherwise every call would look like a change.
                if (!operation.MergeRange.SequenceEqual(transformed))
                {
                    operation.MergeRange = transformed;
                    changed = true;
                }
            }
            if (operation.MergeCollection != null)
            {
                // Walks backwards so deleted ranges can be removed without disturbing the indexes
                // still to be visited.
                for (int i = operation.MergeCollection.Count - 1; i >= 0; i--)
                {
                    int[] mergeRange = operation.MergeCollection[i];
                    if (mergeRange == null || mergeRange.Length < 4) { continue; }
                    int[] transformed = TransformNumericRange(mergeRange, isRow, isInsert, structIndex, structCount);
                    if (transformed == null)
                    {
                        operation.MergeCollection.RemoveAt(i);
                        changed = true;
                    }
                    else if (!mergeRange.SequenceEqual(transformed))
                    {
                        operation.MergeCollection[i] = transformed;
                        changed = true;
                    }
                }
                // This also fires when the list arrived already empty and MergeRange is null.
                if (operation.MergeCollection.Count == 0 && operation.MergeRange == null)
                {
                    removeOperation = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Transforms a numeric range [startRow, startCol, endRow, endCol] along the structural axis.
        /// Returns null when the range is entirely covered by a deleted row/column.
        /// </summary>
        private static int[] TransformNumericRange(
            int[] range,
            bool isRow,
            bool isInsert,
            int structIndex,
            int structCount)
        {
            // A null or incomplete array is passed back as is, which callers see as no change
            // rather than as a deletion.
            if (range == null || range.Length < 4)
            {
                return range;
            }

            int startRow = range[0];
            int startCol = range[1];
            int endRow = range[2];
            int endCol = range[3];

            // Only the pair of indexes on the structural axis is shifted, through ref parameters;
            // the other axis is copied unchanged. A null result from ShiftRangeAxis is treated as
            // deletion of the whole range.
            if (isRow)
            {
                if (ShiftRangeAxis(ref startRow, ref endRow, isInsert, structIndex, structCount) == null)
                {
                    return null;
                }
            }
            else
            {
                if (ShiftRangeAxis(ref startCol, ref endCol, isInsert, structIndex, structCount) == null)
                {
                    return null;
                }
            }

            // A fresh array is built, so the caller's input array is never modified and can still
            // be compared with the result.
            return new[] { startRow, startCol, endRow, endCol };
        }

        /// <summary>
        /// Transforms the copy source and paste target fields carried by a clipboard operation.
        /// </summary>
        private static bool TransformClipboardOperation(
            SpreadsheetOperation op,
            int precedingSheet,
            bool isRow,
            bool isInsert,
            int structIndex,
            int structCount,
            out bool removeOperation)
        {
            // removeOperation is raised when the copy source is deleted, which returns at once, or
            // when a non-null paste target is deleted. The return value reports whether any field
            // was rewritten.
            removeOperation = false;
            bool changed = false;

            if (op == null)
            {
                return false;
            }

            // Copy source sheet: if it matches the rebased sheet, transform copy range(s).
            bool isCopySheet =
                op.CopySheetIndex.HasValue && op.CopySheetIndex.Value == precedingSheet;
            // The copy and paste sides are checked separately because they can sit on different
            // sheets; only a side on the sheet of the structural change is rebased.
            bool copyRemoved = false;
            if (isCopySheet)
            {
                // A deleted copy source leaves nothing to paste, so the whole operation is dropped
                // without touching the paste side.
                changed |= TransformCopiedInfoRange(op, isRow, isInsert, structIndex, structCount, out copyRemoved);
                if (copyRemoved)
                {
                    removeOperation = true;
                    return true;
                }
            }

            // The paste sheet falls back to SheetIndex, then SheetIdx, and finally -1 when
            // PasteSheetIndex is absent.
            bool isPasteSheet =
                (op.PasteSheetIndex ?? (op.SheetIndex ?? op.SheetIdx ?? -1)) == precedingSheet;
            bool pastedRemoved = false;
            if (isPasteSheet)
            {
                string transformedPastedRange = TransformReference(op.PastedRange, isRow, isInsert, structIndex, structCount);
                // The null check on PastedRange separates a real deletion from a missing range,
                // which TransformReference hands back as null unchanged.
                if (transformedPastedRange == null && op.PastedRange != null)
                {
                    pastedRemoved = true;
                }
                else if (transformedPastedRange != op.PastedRange)
                {
                    op.PastedRange = transformedPastedRange;
                    changed = true;
                }
                // The cell details of an external paste carry their own row and column positions,
                // so they are shifted or removed by the same change, even when the pasted range
                // itself was deleted.
                if (op.IsExternalPaste == true && op.PastedCellDetails != null && op.PastedCellDetails.Count > 0)
                {
                    changed |= TransformCellDetailPositions(op.PastedCellDetails, isRow, isInsert, structIndex, structCount);
                }
            }
            // A deleted paste target drops the operation only after the updates above have already
            // been written.
            if (copyRemoved || pastedRemoved)
            {
                removeOperation = true;
            }
            return changed;
        }

        /// <summary>
        /// Transforms the copied address range and the numeric range of the carried copied info.
        /// </summary>
        private static bool TransformCopiedInfoRange(SpreadsheetOperation operation, bool isRow, bool isInsert, int structIndex, int structCount, out bool rangeDeleted)
        {
            // The address string is handled before the numeric CopiedInfo range. Deletion of
            // either one sets rangeDeleted and returns at once, leaving the other as it was.
            rangeDeleted = false;
            bool changed = false;
            if (operation == null)
            {
                return false;
            }

            if (!string.IsNullOrEmpty(operation.CopiedRange))
            {
                string before = operation.CopiedRange;
                string after = TransformReference(before, isRow, isInsert, structIndex, structCount);
                if (after == null)
                {
                    rangeDeleted = true;
                    return true;
                }
                if (!string.Equals(after, before, StringComparison.Ordinal))
                {
                    operation.CopiedRange = after;
                    changed = true;
                }
            }

            // CopiedInfo.Range uses the [startRow, startCol, endRow, endCol] layout that
            // TransformNumericRange expects; shorter arrays are skipped.
            if (operation.CopiedInfo?.Range != null && operation.CopiedInfo.Range.Length >= 4)
            {
                int[] beforeRange = operation.CopiedInfo.Range;
                int[] afterRange = TransformNumericRange(beforeRange, isRow, isInsert, structIndex, structCount);
                if (afterRange == null)
                {
                    rangeDeleted = true;
                    return true;
                }
                if (!beforeRange.SequenceEqual(afterRange))
                {
                    operation.CopiedInfo.Range = afterRange;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Transforms fill-handle operations. The fill range and data range are
        /// addresses; previous cell details row/col indices are rebased through the same
        /// structural axis.
        /// </summary>
        private static bool TransformAutoFillOperation(SpreadsheetOperation op, bool isRow, bool isInsert, int structIndex, int structCount, out bool removeOperation)
        {
            // FillRange is rebased before DataRange. If FillRange is deleted, the method returns
            // without touching DataRange or the previous cell details.
            removeOperation = false;
            bool changed = false;
            if (op == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(op.FillRange))
            {
                string transformedFillRange = TransformReference(op.FillRange, isRow, isInsert, structIndex, structCount);
                if (transformedFillRange == null)
                {
                    removeOperation = true;
                    return true;
                }
                if (transformedFillRange != op.FillRange)
                {
                    op.FillRange = transformedFillRange;
                    changed = true;
                }
            }
            if (!string.IsNullOrEmpty(op.DataRange))
            {
                string transformedDataRange = TransformReference(op.DataRange, isRow, isInsert, structIndex, structCount);
                // A deleted source range leaves the fill without data, so the operation is dropped
                // as well.
                if (transformedDataRange == null)
                {
                    removeOperation = true;
                    return true;
                }
                if (transformedDataRange != op.DataRange)
                {
                    op.DataRange = transformedDataRange;
                    changed = true;
                }
            }
            // Previous cell details are shifted, and entries inside a deleted band are removed, so
            // their positions agree with the rebased ranges.
            if (op.PreviousCellDetails != null && op.PreviousCellDetails.Count > 0)
            {
                changed |= TransformCellDetailPositions(op.PreviousCellDetails, isRow, isInsert, structIndex, structCount);
            }
            return changed;
        }

        /// <summary>
        /// Rebases a sort operation's Range and, for column changes only, the column letters in its
        /// sort descriptors. A deleted range, or a descriptor list left empty, raises
        /// removeOperation. A row change never touches the descriptors because their fields name
        /// columns.
        /// </summary>
        private static bool TransformSortingOperation(
            SpreadsheetOperation operation,
            bool isRow,
            bool isInsert,
            int structIndex,
            int structCount,
            out bool removeOperation)
        {
            removeOperation = false;
            if (operation == null)
            {
                return false;
            }
            bool changed = false;

            if (!string.IsNullOrEmpty(operation.Range))
            {
                string before = operation.Range;
                string after = TransformReference(before, isRow, isInsert, structIndex, structCount);
                if (after == null)
                {
                    removeOperation = true;
                    return true;
                }
                if (!string.Equals(after, before, StringComparison.Ordinal))
                {
                    operation.Range = after;
                    changed = true;
                }
            }

            // Column-axis sort descriptors: field is a column letter (e.g. "B").
            if (!isRow && operation.SortOptions?.SortDescriptors != null)
            {
                List<SpreadsheetSortDescriptor> descriptors = operation.SortOptions.SortDescriptors;
                // Descriptors whose column was deleted are removed; walking backwards keeps the
                // remaining indexes valid.
                for (int i = descriptors.Count - 1; i >= 0; i--)
                {
                    SpreadsheetSortDescriptor descriptor = descriptors[i];
                    if (descriptor == null || string.IsNullOrWhiteSpace(descriptor.Field)) { continue; }
                    string transformedField = TransformColumnField(descriptor.Field, isInsert, structIndex, structCount);
                    if (transformedField == null)
                    {
                        descriptors.RemoveAt(i);
                        changed = true;
                    }
                    else if (!string.Equals(transformedField, descriptor.Field, StringComparison.Ordinal))
                    {
                        descriptor.Field = transformedField;
                        changed = true;
                    }
                }
                // Unlike the filter case, an empty list here drops the operation even if it was
                // already empty before any removal.
                if (descriptors.Count == 0)
                {
                    removeOperation = true;
                    return true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Rebases a filter operation's Range and, on the column axis, the column letter of each
        /// predicate. A deleted range drops the whole operation.
        /// </summary>
        private static bool TransformFilterOperation(
            SpreadsheetOperation operation,
            bool isRow,
            bool isInsert,
            int structIndex,
            int structCount,
            out bool removeOperation)
        {
            removeOperation = false;
            if (operation == null)
            {
                return false;
            }
            bool changed = false;

            if (!string.IsNullOrEmpty(operation.Range))
            {
                string before = operation.Range;
                string after = TransformReference(before, isRow, isInsert, structIndex, structCount);
                if (after == null)
                {
                    removeOperation = true;
                    return true;
                }
                if (!string.Equals(after, before, StringComparison.Ordinal))
                {
                    operation.Range = after;
                    changed = true;
                }
            }

            // Column-axis predicates (field is a column letter). When the predicate's
            // column is the one being deleted, drop the predicate; otherwise rebase it.
            if (!isRow && operation.Predicates != null)
            {
                List<SpreadsheetFilterPredicate> predicates = operation.Predicates;
                // The count before removals is kept, so an operation that started with no
                // predicates is not dropped below.
                int predicateCount = predicates.Count;
                for (int i = predicates.Count - 1; i >= 0; i--)
                {
                    SpreadsheetFilterPredicate pred = predicates[i];
                    // Blank fields are skipped, and TransformColumnField leaves fields that are
                    // not plain letters as they are.
                    if (pred == null || string.IsNullOrWhiteSpace(pred.Field)) { continue; }
                    string transformedField = TransformColumnField(pred.Field, isInsert, structIndex, structCount);
                    if (transformedField == null)
                    {
                        predicates.RemoveAt(i);
                        changed = true;
                    }
                    else if (!string.Equals(transformedField, pred.Field, StringComparison.Ordinal))
                    {
                        pred.Field = transformedField;
                        changed = true;
                    }
                }
                // If the last predicate was deleted, the filter has no active criteria,
                // so the operation is dropped.
                if (predicates.Count == 0 && predicateCount > 0)
                {
                    removeOperation = true;
                    return true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Rebases a column-letter field (e.g. predicate.field) by a structural change along
        /// the column axis. Returns null when the column was deleted so the caller can drop
        /// the entry. Field strings are case-tolerant.
        /// </summary>
        private static string TransformColumnField(string field, bool isInsert, int structIndex, int structCount)
        {
            // Blank input comes back unchanged. So does any field that, after trimming, is not
            // made only of letters, such as one holding a digit or a dollar sign.
            if (string.IsNullOrWhiteSpace(field))
            {
                return field;
            }
            string trimmed = field.Trim();
            if (!System.Text.RegularExpressions.Regex.IsMatch(trimmed, "^[A-Za-z]+$"))
            {
                return field;
            }
            // Worked example in the index space of ColLetterToIndex, with structIndex 2 and
            // structCount 2. Index 1 is returned as given. An insert turns index 2 into 4. A
            // delete returns null for index 2 or 3 and turns index 5 into 3.
            int idx = ColLetterToIndex(trimmed);
            if (idx < structIndex)
            {
                // The original, untrimmed string is returned when nothing moves, so callers
                // comparing ordinally see no change.
                return field;
            }
            if (isInsert)
            {
                idx = idx + structCount;
                // When a shift happens, the result is rebuilt by ColIndexToLetters from the new
                // index rather than copied from the input text.
                return ColIndexToLetters(idx);
            }
            int structEnd = structIndex + structCount - 1;
            if (idx <= structEnd)
            {
                return null;
            }
            idx = idx - structCount;
            return ColIndexToLetters(idx);
        }

        /// <summary>
        /// Rebases SpreadsheetPastedCell positional entries (rowIndex / colIndex).
        /// Returns true if any position was shifted or removed.
        /// </summary>
        private static bool TransformCellDetailPositions(
            List<SpreadsheetPastedCell> cellDetails,
            bool isRow,
            bool isInsert,
            int structIndex,
            int structCount)
        {
            // Only the coordinate on the structural axis is read and written: RowIndex for row
            // changes, ColIndex for column changes.
            if (cellDetails == null || cellDetails.Count == 0)
            {
                return false;
            }
            bool changed = false;
            // Last position inside a deleted band. With structIndex 3 and structCount 2 the band
            // is 3 to 4, so a delete removes position 4 and turns 6 into 4, while an insert would
            // turn 6 into 8.
            int structEnd = structIndex + structCount - 1;
            for (int i = cellDetails.Count - 1; i >= 0; i--)
            {
                SpreadsheetPastedCell cellInfo = cellDetails[i];
                if (cellInfo == null) { continue; }
                int pos = isRow ? cellInfo.RowIndex : cellInfo.ColIndex;
                // Entries before the change keep their place and do not count as a change.
                if (pos < structIndex)
                {
                    continue;
                }
                if (isInsert)
                {
                    pos += structCount;
                }
                else
                {
                    if (pos <= structEnd)
                    {
                        cellDetails.RemoveAt(i);
                        changed = true;
                        continue;
                    }
                    pos -= structCount;
                }
                if (isRow)
                {
                    cellInfo.RowIndex = pos;
                }
                else
                {
                    cellInfo.ColIndex = pos;
                }
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// An operation on a sheet is obsolete once a preceding remote <c>removeSheet</c> has
        /// erased that sheet. A <c>moveSheet</c> whose target sheet was removed is dropped too.
        /// </summary>
        private static bool ResolveSheetOperationConflict(ActionInfo target, ActionInfo preceding)
        {
            // Only target operations whose action is in SheetTargetActions and that carry a
            // SheetId are considered, and sheets are matched by SheetId rather than by index.
            bool changed = false;
            for (int j = target.Operations.Count - 1; j >= 0; j--)
            {
                SpreadsheetOperation operation = target.Operations[j];
                if (operation == null
                    || !SheetTargetActions.Contains(operation.Action ?? string.Empty)
                    || !operation.SheetId.HasValue)
                {
                    continue;
                }

                // Each target operation is compared with every removeSheet in the preceding
                // action. The first match removes it, and break leaves the inner loop so index j
                // is never removed twice.
                foreach (SpreadsheetOperation removal in preceding.Operations)
                {
                    if (removal == null
                        || !string.Equals(removal.Action, "removeSheet", StringComparison.Ordinal)
                        || !removal.SheetId.HasValue)
                    {
                        continue;
                    }
                    bool sourceRemoved = operation.SheetId.Value == removal.SheetId.Value;
                    // A moveSheet is also obsolete when the sheet named by its TargetSheetId was
                    // removed, even if its own sheet survives.
                    bool targetRemoved = string.Equals(operation.Action, "moveSheet", StringComparison.Ordinal)
                        && operation.TargetSheetId.HasValue
                        && operation.TargetSheetId.Value == removal.SheetId.Value;
                    if (!sourceRemoved && !targetRemoved)
                    {
                        continue;
                    }
                    target.Operations.RemoveAt(j);
                    changed = true;
                    break;
                }
            }

            return changed;
        }

        /// <summary>
        /// Plain notes and threaded comments cannot coexist on a cell, so the later concurrent
        /// annotation for the same cell is dropped. This keeps the existing annotation untouched.
        /// </summary>
        private static bool ResolveAnnotationConflict(ActionInfo target, ActionInfo preceding)
        {
            bool changed = false;
            // Only addNote and addComment targets are examined, walking backwards so removals do
            // not disturb the indexes still to be visited.
            for (int j = target.Operations.Count - 1; j >= 0; j--)
            {
                SpreadsheetOperation operation = target.Operations[j];
                if (operation == null)
                {
                    continue;
                }
                bool targetIsAddNote = string.Equals(operation.Action, "addNote", StringComparison.Ordinal);
                bool targetIsAddComment = string.Equals(operation.Action, "addComment", StringComparison.Ordinal);
                if (!targetIsAddNote && !targetIsAddComment)
                {
                    continue;
                }

                foreach (SpreadsheetOperation precedingOp in preceding.Operations)
                {
                    if (precedingOp == null)
                    {
                        continue;
                    }
                    bool precedingIsAddNote = string.Equals(precedingOp.Action, "addNote", StringComparison.Ordinal);
                    bool precedingIsAddComment = string.Equals(precedingOp.Action, "addComment", StringComparison.Ordinal);
                    // Cross-flavor only: note-vs-note / comment-vs-comment updates remain applicable.
                    if (!(targetIsAddNote && precedingIsAddComment) && !(targetIsAddComment && precedingIsAddNote))
                    {
                        continue;
                    }
                    // Both operations must name the same sheet and the same single cell; ranges
                    // spanning several cells never match.
                    if (!IsSameCell(operation, precedingOp))
                    {
                        continue;
                    }
                    target.Operations.RemoveAt(j);
                    changed = true;
                    break;
                }
            }

            return changed;
        }

        /// <summary>
        /// A concurrent note or comment delete on the same cell wins over operations
        /// that depend on that annotation.
        /// </summary>
        private static bool ResolveAnnotationDeletionConflict(ActionInfo target, ActionInfo preceding)
        {
            // Example: a preceding deleteNote at a cell removes a target operation on that cell
            // only if the target's action is in NoteDependentActions, while a deleteComment checks
            // CommentDependentActions instead. Operations on other cells, or of unrelated kinds,
            // stay.
            bool changed = false;
            for (int j = target.Operations.Count - 1; j >= 0; j--)
            {
                SpreadsheetOperation operation = target.Operations[j];
                if (operation == null)
                {
                    continue;
                }
                // A null action becomes empty, so the set lookups below always get a non-null key.
                string targetAction = operation.Action ?? string.Empty;
                foreach (SpreadsheetOperation deletion in preceding.Operations)
                {
                    if (deletion == null)
                    {
                        continue;
                    }
                    string precedingAction = deletion.Action ?? string.Empty;
                    bool isNoteDeletion = string.Equals(precedingAction, "deleteNote", StringComparison.Ordinal);
                    bool isCommentDeletion = string.Equals(precedingAction, "deleteComment", StringComparison.Ordinal);
                    if (!isNoteDeletion && !isCommentDeletion)
                    {
                        continue;
                    }
                    if (!IsSameCell(operation, deletion))
                    {
                        continue;
                    }
                    bool dependsOnAnnotation = isNoteDeletion
                        ? IsNoteDependentAction(targetAction)
                        : IsCommentDependentAction(targetAction);
                    if (!dependsOnAnnotation)
                    {
                        continue;
                    }
                    target.Operations.RemoveAt(j);
                    changed = true;
                    break;
                }
            }

            return changed;
        }

        /// <summary>
        /// Threaded-comment status conflict: if the comment was resolved while another
        /// user is concurrently adding/editing/deleting a reply or editing the comment,
        /// the received resolved state wins.
        /// </summary>
        private static bool ResolveCommentStateConflict(ActionInfo target, ActionInfo preceding)
        {
            // The preceding operation must be a resolveComment on the same single cell. Target
            // reply actions and editComment on that cell are then dropped, while other target
            // actions on it remain.
            bool changed = false;
            for (int j = target.Operations.Count - 1; j >= 0; j--)
            {
                SpreadsheetOperation operation = target.Operations[j];
                if (operation == null)
                {
                    continue;
                }
                string targetAction = operation.Action ?? string.Empty;
                foreach (SpreadsheetOperation precedingOp in preceding.Operations)
                {
                    if (precedingOp == null || !string.Equals(precedingOp.Action, "resolveComment", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    if (!IsSameCell(operation, precedingOp))
                    {
                        continue;
                    }
                    // Actions outside this list, including addComment and deleteComment, survive a
                    // concurrent resolve.
                    bool replyDependent = string.Equals(targetAction, "addReply", StringComparison.Ordinal)
                        || string.Equals(targetAction, "editReply", StringComparison.Ordinal)
                        || string.Equals(targetAction, "deleteReply", StringComparison.Ordinal)
                        || string.Equals(targetAction, "editComment", StringComparison.Ordinal);
                    if (!replyDependent)
                    {
                        continue;
                    }
                    target.Operations.RemoveAt(j);
                    changed = true;
                    break;
                }
            }

            return changed;
        }

        /// <summary>
        /// True only when both operations give a sheet through SheetIndex or else SheetIdx, the two
        /// sheets are equal, and both addresses resolve to one and the same cell. Unlike
        /// IsSameSheet, ActiveSheetIndex is not consulted.
        /// </summary>
        private static bool IsSameCell(SpreadsheetOperation first, SpreadsheetOperation second)
        {
            int? firstSheet = first.SheetIndex ?? first.SheetIdx;
            int? secondSheet = second.SheetIndex ?? second.SheetIdx;
            if (!firstSheet.HasValue || !secondSheet.HasValue || firstSheet.Value != secondSheet.Value)
            {
                return false;
            }
            // An address that is empty, cannot be parsed, or spans more than one cell makes the
            // result false.
            return TryGetSingleCellPosition(first.Address, out int firstRow, out int firstColumn)
                && TryGetSingleCellPosition(second.Address, out int secondRow, out int secondColumn)
                && firstRow == secondRow && firstColumn == secondColumn;
        }

        /// <summary>
        /// Extracts a single cell's (row, column) position; rejects ranges whose endpoints differ.
        /// </summary>
        private static bool TryGetSingleCellPosition(string address, out int row, out int column)
        {
            // Both outputs stay -1 whenever false is returned before parsing.
            row = -1;
            column = -1;
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            string cell = address;
            // For a range, both ends are stripped of any sheet prefix up to the last '!' and
            // compared as text. So "B2:B2" and "Sheet1!B2:B2" both reduce to B2, while "B2:C3" is
            // rejected.
            int colonIndex = cell.IndexOf(':');
            if (colonIndex >= 0)
            {
                string startRef = cell.Substring(0, colonIndex);
                string endRef = cell.Substring(colonIndex + 1);
                string startCell = startRef.Substring(startRef.LastIndexOf('!') + 1);
                string endCell = endRef.Substring(endRef.LastIndexOf('!') + 1);
                if (!string.Equals(startCell, endCell, StringComparison.Ordinal))
                {
                    return false;
                }
                cell = startRef;
            }
            // The sheet prefix produced by the parse is discarded; only row and column are
            // returned.
            return TryParseCellAddress(cell, out _, out row, out column);
        }

        /// <summary>
        /// Membership test against NoteDependentActions; the one caller here always passes a
        /// non-null action.
        /// </summary>
        private static bool IsNoteDependentAction(string action)
        {
            return NoteDependentActions.Contains(action);
        }

        /// <summary>
        /// Membership test against CommentDependentActions, used when the preceding deletion
        /// removed a threaded comment.
        /// </summary>
        private static bool IsCommentDependentAction(string action)
        {
            return CommentDependentActions.Contains(action);
        }

        /// <summary>
        /// Resolves the operation's sheet from SheetIndex, then SheetIdx, then ActiveSheetIndex. An
        /// operation with none of them never matches.
        /// </summary>
        private static bool IsSameSheet(SpreadsheetOperation operation, int precedingSheet)
        {
            int? sheetIndex = operation.SheetIndex ?? operation.SheetIdx ?? operation.ActiveSheetIndex;
            return sheetIndex.HasValue && sheetIndex.Value == precedingSheet;
        }

        /// <summary>
        /// Extracts the (sheetIndex, isRow, isInsert, index, count) tuple from a preceding
        /// insert/delete structural ActionInfo.
        /// </summary>
        private static bool TryGetStructuralChange(ActionInfo preceding, out int sheetIndex, out bool isRow, out bool isInsert, out int index, out int count)
        {
            // Outputs start at -1 for sheet and index and 0 for count. The first insert or delete
            // of a Row or Column that has a known sheet and index is reported, and later
            // structural operations in the same action are ignored.
            sheetIndex = -1;
            isRow = false;
            isInsert = false;
            index = -1;
            count = 0;
            if (preceding?.Operations == null)
            {
                return false;
            }

            foreach (SpreadsheetOperation precedingOp in preceding.Operations)
            {
                if (precedingOp == null)
                {
                    continue;
                }
                string action = precedingOp.Action ?? string.Empty;
                if (!string.Equals(action, "insert", StringComparison.Ordinal) && !string.Equals(action, "delete", StringComparison.Ordinal))
                {
                    continue;
                }
                string structType = precedingOp.ModelType ?? string.Empty;
                if (!string.Equals(structType, "Row", StringComparison.Ordinal) && !string.Equals(structType, "Column", StringComparison.Ordinal))
                {
                    continue;
                }
                // Structural operations take their sheet from ActiveSheetIndex first, then
                // SheetIndex, then SheetIdx.
                int? activeSheet = precedingOp.ActiveSheetIndex ?? precedingOp.SheetIndex ?? precedingOp.SheetIdx;
                if (!activeSheet.HasValue)
                {
                    continue;
                }

                sheetIndex = activeSheet.Value;
                isRow = string.Equals(structType, "Row", StringComparison.Ordinal);
                isInsert = string.Equals(action, "insert", StringComparison.Ordinal);

                // Inserts are described by Index and ModelCount, and deletes by StartIndex and
                // EndIndex, so each kind reads a different pair of fields.
                if (isInsert)
                {
                    if (!precedingOp.Index.HasValue)
                    {
                        continue;
                    }
                    // A missing or non-positive model count counts as a single row/column.
                    index = precedingOp.Index.Value;
                    count = (precedingOp.ModelCount.HasValue && precedingOp.ModelCount.Value > 0) ? precedingOp.ModelCount.Value : 1;
                }
                else
                {
                    if (!precedingOp.StartIndex.HasValue)
                    {
                        continue;
                    }
                    int start = precedingOp.StartIndex.Value;
                    int end = precedingOp.EndIndex ?? start;
                    index = start;
                    // Example: StartIndex 3 with EndIndex 5 gives index 3 and count 3. A missing
                    // EndIndex, or one below StartIndex, gives a count of 1.
                    count = end >= start ? (end - start + 1) : 1;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebases the start/end indexes and hidden indexes of a hide/show operation
        /// along the structural axis when the operation's axis matches it.
        /// </summary>
        private static bool TransformHideShowOperation(
            SpreadsheetOperation operation,
            bool structuralIsRow,
            bool structuralIsInsert,
            int structIndex,
            int structCount,
            out bool removeOperation)
        {
            // An operation without StartIndex cannot be placed and is left alone.
            removeOperation = false;
            if (operation == null || !operation.StartIndex.HasValue)
            {
                return false;
            }
            // IsCol decides the axis, and a missing IsCol counts as rows. A change on the other
            // axis cannot move these rows or columns, so nothing is done.
            bool operationIsRow = !operation.IsCol.GetValueOrDefault();
            if (operationIsRow != structuralIsRow)
            {
                return false;
            }
            int startIndex = operation.StartIndex.Value;
            // A missing EndIndex is treated as a one-item span for the shift but is not written
            // back, so the operation keeps its original shape.
            int endIndex = operation.EndIndex.HasValue ? operation.EndIndex.Value : startIndex;
            // When ShiftRangeAxis signals the span is gone, the operation is removed and
            // HiddenIndexes is not processed.
            if (ShiftRangeAxis(ref startIndex, ref endIndex, structuralIsInsert, structIndex, structCount) == null)
            {
                removeOperation = true;
                return true;
            }
            bool hasEndIndex = operation.EndIndex.HasValue;
            bool changed = operation.StartIndex.Value != startIndex
                || (hasEndIndex && operation.EndIndex.Value != endIndex);
            if (changed)
            {
                operation.StartIndex = startIndex;
                if (hasEndIndex)
                {
                    operation.EndIndex = endIndex;
                }
            }
            if (operation.HiddenIndexes != null)
            {
                // HiddenIndexes lie on the same axis as the span, so the list is shifted by the
                // same change.
                changed |= TransformIndexCollection(operation.HiddenIndexes, structuralIsInsert, structIndex, structCount);
            }
            return changed;
        }

        /// <summary>
        /// Rebases a list of row/column positions along the structural axis. Entries whose
        /// position falls inside a deleted band are removed in-place.
        /// </summary>
        private static bool TransformIndexCollection(List<int> indexes, bool isInsert, int structIndex, int structCount)
        {
            if (indexes == null || indexes.Count == 0)
            {
                return false;
            }
            bool changed = false;
            // Example: [1, 4, 7] with structIndex 3 and structCount 2 becomes [1, 6, 9] for an
            // insert. For a delete the band is 3 to 4, so 4 is removed, 7 becomes 5, and the list
            // ends as [1, 5].
            int structEnd = structIndex + structCount - 1;
            // Walks backwards so removals keep the unvisited positions in place.
            for (int i = indexes.Count - 1; i >= 0; i--)
            {
                int pos = indexes[i];
                if (pos < structIndex)
                {
                    continue;
                }
                if (isInsert)
                {
                    indexes[i] = pos + structCount;
                    changed = true;
                }
                else if (pos <= structEnd)
                {
                    indexes.RemoveAt(i);
                    changed = true;
                }
                else
                {
                    indexes[i] = pos - structCount;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Rebases the AddressCollection + AddressSheetIndexes pair carried by a
        /// replaceAll operation. Entries whose sheet matches precedingSheet are
        /// transformed; entries whose cell is deleted are removed in lockstep with
        /// the sheet index so the two lists stay aligned.
        /// </summary>
        private static bool TransformReplaceAllOperation(SpreadsheetOperation operation, int precedingSheet, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            if (operation?.ReplaceArgs == null)
            {
                return false;
            }
            List<string> addresses = operation.ReplaceArgs.AddressCollection;
            List<int> sheetIndexes = operation.ReplaceArgs.AddressSheetIndexes;
            // The two lists are parallel, with entry i of one belonging to entry i of the other.
            // When their lengths differ the pairing is unknown, and nothing is changed.
            if (addresses == null || addresses.Count == 0 || sheetIndexes == null || sheetIndexes.Count != addresses.Count)
            {
                return false;
            }
            bool changed = false;
            for (int i = addresses.Count - 1; i >= 0; i--)
            {
                // Addresses on other sheets are unaffected by the change and kept as they are.
                if (sheetIndexes[i] != precedingSheet)
                {
                    continue;
                }
                string addr = addresses[i];
                if (string.IsNullOrEmpty(addr))
                {
                    continue;
                }
                string transformed = TransformReference(addr, isRow, isInsert, structIndex, structCount);
                if (transformed == null)
                {
                    // Both lists lose entry i together, so they stay aligned.
                    addresses.RemoveAt(i);
                    sheetIndexes.RemoveAt(i);
                    changed = true;
                }
                else if (!string.Equals(transformed, addr, StringComparison.Ordinal))
                {
                    addresses[i] = transformed;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// Applies the preceding remote structural insert/delete to the target's own
        /// insert/delete operations on the same sheet and axis.
        /// </summary>
        private static bool TransformStructuralTarget(ActionInfo target, ActionInfo preceding)
        {
            // Without an insert or delete in the preceding action, there is nothing to rebase
            // against.
            if (!TryGetStructuralChange(preceding, out int precedingSheet, out bool precedingIsRow, out bool precedingIsInsert, out int precedingIndex, out int precedingCount))
            {
                return false;
            }
            bool changed = false;
            for (int j = target.Operations.Count - 1; j >= 0; j--)
            {
                SpreadsheetOperation op = target.Operations[j];
                if (op == null)
                {
                    continue;
                }
                if (!TryGetTargetStructuralChange(op, out int targetSheet, out bool targetIsRow, out bool targetIsInsert, out int targetIndex, out int targetCount))
                {
                    continue;
                }
                // A change on another sheet, or on the other axis, does not move this operation's
                // rows or columns.
                if (targetSheet != precedingSheet || targetIsRow != precedingIsRow)
                {
                    continue;
                }
                // TransformStructuralRange computes the new index and count. removeOp means the
                // target delete's whole span was already deleted remotely.
                bool shifted = TransformStructuralRange(targetIndex, targetCount, targetIsInsert, precedingIndex, precedingCount, precedingIsInsert, out int transformedIndex, out int transformedCount, out bool removeOp);
                if (removeOp)
                {
                    target.Operations.RemoveAt(j);
                    changed = true;
                    continue;
                }
                if (!shifted)
                {
                    continue;
                }
                // Only shifted operations are written back, so unchanged ones keep their fields
                // exactly.
                ApplyTransformedStructuralIndex(op, targetIsInsert, transformedIndex, transformedCount);
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Reads a target operation's (sheet, axis, kind, index, count) structural change.
        /// </summary>
        private static bool TryGetTargetStructuralChange(SpreadsheetOperation operation, out int sheetIndex, out bool isRow, out bool isInsert, out int index, out int count)
        {
            // Mirrors TryGetStructuralChange for a single operation, but returns false instead of
            // skipping when a field is missing. Example for an insert: Index 4 with a ModelCount
            // of 0 or none gives index 4 and count 1.
            sheetIndex = -1;
            isRow = false;
            isInsert = false;
            index = -1;
            count = 0;
            if (operation == null)
            {
                return false;
            }
            string action = operation.Action ?? string.Empty;
            if (!string.Equals(action, "insert", StringComparison.Ordinal) && !string.Equals(action, "delete", StringComparison.Ordinal))
            {
                return false;
            }
            string structType = operation.ModelType ?? string.Empty;
            if (!string.Equals(structType, "Row", StringComparison.Ordinal) && !string.Equals(structType, "Column", StringComparison.Ordinal))
            {
                return false;
            }
            int? activeSheet = operation.ActiveSheetIndex ?? operation.SheetIndex ?? operation.SheetIdx;
            if (!activeSheet.HasValue)
            {
                return false;
            }
            sheetIndex = activeSheet.Value;
            isRow = string.Equals(structType, "Row", StringComparison.Ordinal);
            isInsert = string.Equals(action, "insert", StringComparison.Ordinal);
            if (isInsert)
            {
                if (!operation.Index.HasValue)
                {
                    return false;
                }
                index = operation.Index.Value;
                count = (operation.ModelCount.HasValue && operation.ModelCount.Value > 0) ? operation.ModelCount.Value : 1;
            }
            else
            {
                if (!operation.StartIndex.HasValue)
                {
                    return false;
                }
                int start = operation.StartIndex.Value;
                int end = operation.EndIndex ?? start;
                index = start;
                count = end >= start ? (end - start + 1) : 1;
            }
            return true;
        }

        /// <summary>
        /// Rebases a target structural index/count against a preceding structural change on
        /// the same sheet and axis (an insert shifts downstream indexes; a delete drops the
        /// overlapping part and shifts downstream indexes back).
        /// </summary>
        private static bool TransformStructuralRange(
            int targetIndex,
            int targetCount,
            bool targetIsInsert,
            int precedingIndex,
            int precedingCount,
            bool precedingIsInsert,
            out int transformedIndex,
            out int transformedCount,
            out bool removeOperation)
        {
            // Outputs default to the inputs, so any early return that leaves them alone means no
            // change.
            transformedIndex = targetIndex;
            transformedCount = targetCount;
            removeOperation = false;
            if (precedingIsInsert)
            {
                // Ties go to the preceding change, so a target at the same index as a preceding
                // insert is pushed after it. Example: a preceding insert of 3 at 4 moves a target
                // at 4 to 7 and one at 6 to 9, leaves one at 2, and never changes the count.
                if (targetIndex >= precedingIndex)
                {
                    transformedIndex = targetIndex + precedingCount;
                }
                return transformedIndex != targetIndex;
            }
            // From here on the preceding change is a delete. Example band: precedingIndex 4 and
            // precedingCount 3, so precedingEnd is 6.
            int targetEnd = targetIndex + targetCount - 1;
            int precedingEnd = precedingIndex + precedingCount - 1;
            // A target ending before the band, such as a delete of 2 to 3, is unaffected.
            if (targetEnd < precedingIndex)
            {
                return false;
            }
            // A target wholly after the band moves back by the deleted count, so a delete of 10 to
            // 11 becomes 7 to 8.
            if (targetIndex > precedingEnd)
            {
                transformedIndex = targetIndex - precedingCount;
                return true;
            }
            // A target insert that touches the band moves to the band's start if it began inside
            // it. An insert at 5 becomes 4, while an insert of 2 at 3 stays at 3. Its count is
            // kept.
            if (targetIsInsert)
            {
                transformedIndex = targetIndex < precedingIndex ? targetIndex : precedingIndex;
                return transformedIndex != targetIndex;
            }
            // Both are overlapping deletes, so only the rows or columns not already deleted
            // remain. Example: target 3 to 7 against band 4 to 6 overlaps by 3, leaving count 2 at
            // index 3.
            int overlapStart = Math.Max(targetIndex, precedingIndex);
            int overlapEnd = Math.Min(targetEnd, precedingEnd);
            int overlap = overlapEnd - overlapStart + 1;
            transformedCount = targetCount - overlap;
            // A target lying inside the band, such as 5 to 5, has nothing left and is removed.
            if (transformedCount <= 0)
            {
                removeOperation = true;
                return true;
            }
            // A target that starts inside the band now begins where the band began. For example,
            // target 5 to 8 overlaps 5 to 6, leaving count 2 at index 4.
            if (targetIndex < precedingIndex)
            {
                transformedIndex = targetIndex;
            }
            else
            {
                transformedIndex = precedingIndex;
            }
            return transformedIndex != targetIndex || transformedCount != targetCount;
        }

        /// <summary>
        /// Writes the result back in the fields each kind uses. An insert only gets its Index,
        /// since its count is never altered. A delete gets StartIndex and an EndIndex rebuilt from
        /// the count, so a delete at 4 with count 2 ends at 5.
        /// </summary>
        private static void ApplyTransformedStructuralIndex(SpreadsheetOperation operation, bool isInsert, int transformedIndex, int transformedCount)
        {
            if (isInsert)
            {
                operation.Index = transformedIndex;
            }
            else
            {
                operation.StartIndex = transformedIndex;
                operation.EndIndex = transformedIndex + transformedCount - 1;
            }
        }

        /// <summary>
        /// Rebases a single cell reference along the structural row/column axis.
        /// Returns the address unchanged when the shift does not affect its axis. Returns null
        /// when the cell was inside the deleted band (the caller must drop the cell from its grouping).
        /// </summary>
        private static string ShiftCellAddress(string address, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            if (string.IsNullOrEmpty(address))
            {
                return address;
            }

            // Kept so that unaffected or unparsable input is returned exactly as given.
            string original = address;

            int colonIndex = address.IndexOf(':');
            bool isRange = colonIndex > -1;
            // A range is handled only when both ends name the same cell after any sheet prefix; a
            // real multi-cell range such as "A1:B2" is returned unchanged.
            if (isRange)
            {
                string startRef = address.Substring(0, colonIndex);
                string endRef = address.Substring(colonIndex + 1);

                // Verify both endpoints refer to the same cell before transforming
                string startCell = startRef.Contains("!") ? startRef.Substring(startRef.LastIndexOf('!') + 1) : startRef;
                string endCell = endRef.Contains("!") ? endRef.Substring(endRef.LastIndexOf('!') + 1) : endRef;
                if (!string.Equals(startCell, endCell, StringComparison.Ordinal))
                {
                    return original;
                }

                // The start reference, with its sheet prefix, is what gets parsed and rebuilt.
                address = startRef;
            }

            if (!TryParseCellAddress(address, out string prefix, out int row, out int col))
            {
                return original; // Not a single cell reference
            }

            // Example on the row axis: a parsed row of 6 becomes 8 after an insert of 2 at 4, a
            // delete of 3 at 4 (band 4 to 6) returns null, and a row of 3 is untouched.
            if (isRow)
            {
                if (row < structIndex)
                {
                    return original;
                }
                if (isInsert)
                {
                    row += structCount;
                }
                else
                {
                    int structEnd = structIndex + structCount - 1;
                    if (row <= structEnd)
                    {
                        return null;
                    }
                    row -= structCount;
                }

                address = BuildCellAddress(prefix, row, col);
            }
            else
            {
                // The column branch applies the same rules to the parsed column and leaves the row
                // alone.
                if (col < structIndex)
                {
                    return original;
                }
                if (isInsert)
                {
                    col += structCount;
                }
                else
                {
                    int structEnd = structIndex + structCount - 1;
                    if (col <= structEnd)
                    {
                        return null;
                    }
                    col -= structCount;
                }

                address = BuildCellAddress(prefix, row, col);
            }

            // Rebuild range string if it was originally a range
            if (isRange)
            {
                // The end part is the rebuilt address after its last '!', so it repeats the
                // shifted cell without any sheet prefix the start may carry.
                string endCell = address.Substring(address.LastIndexOf('!') + 1);
                return address + ":" + endCell;
            }

            return address;
        }

        /// <summary>
        /// Rebases a cell, range, whole-column or whole-row reference along the structural
        /// axis. Returns null when the reference is invalidated by a deletion.
        /// </summary>
        private static string TransformReference(string reference, bool isRow, bool isInsert, int structIndex, int structCount)
        {
            // Null or empty input is returned as is, so callers may read null as deletion only for
            // non-empty references.
            if (string.IsNullOrEmpty(reference))
            {
                return reference;
            }

            // Whole-column refs "A:A" (possibly cross-sheet "'Sheet'!A:A"). Delegated first
            // so the cell / range branches below cannot misparse the colon.
            bool wholeColumnTransformed = TryTransformWholeColumnRange(
                reference, isRow, isInsert, structIndex, structCount, out string wholeColumnResult);
            if (wholeColumnTransformed)
            {
                return wholeColumnResult;
            }

            // Whole-row refs "1:1" (possibly cross-sheet "'Jul 1'!1:1"), handled before the
            // cell / range parse for the same reason.
            bool wholeRowTransformed = TryTransformWholeRowRange(
                reference, isRow, isInsert, structIndex, structCount, out string wholeRowResult);
            if (wholeRowTransformed)
            {
                return wholeRowResult;
            }

            // Anything left that contains a colon is an ordinary range handled by ShiftRange;
            // anything else is treated as a single cell.
            return reference.IndexOf(':') >= 0
                ? ShiftRange(reference, isRow, isInsert, structIndex, structCount)
                : ShiftCellAddress(reference, isRow, isInsert, structIndex, structCount);
        }
    }
}
