/*
 * Tests how CollaborativeEditingHandler.TransformOperations rebases the last action of a list
 * against the earlier actions whose version is above that action's clientVersion. Each test builds
 * the list from JSON written with ' for ", calls TransformOperations, and then checks three
 * things: the returned flag, the action's IsTransformed flag, and the operations the action is
 * left with. The cases cover skipped and dropped operations, index shifts from row and column
 * inserts and deletes, and the fields that each kind of operation keeps its cells in.
 */
using System.Collections.Generic;
using Syncfusion.EJ2.Spreadsheet;
using Xunit;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// Not in WorkbookInstanceCollection, because these tests only parse actions and call the
    /// static TransformOperations; they never open or save a workbook.
    /// </summary>
    public class TransformTests
    {
        // Structural edits on sheet 0: two rows inserted above row 3, rows 3-4 deleted,
        // two columns inserted before B, columns B:C deleted.
        private const string InsertedRows = "{'action':'insert','modelType':'Row','index':2,'modelCount':2,'sheetIndex':0}";
        /// <summary>
        /// Zero-based and inclusive, so rows 3-4 are removed and any later row moves up by two: A6
        /// (index 5) becomes A4.
        /// </summary>
        private const string DeletedRows = "{'action':'delete','modelType':'Row','startIndex':2,'endIndex':3,'sheetIndex':0}";
        /// <summary>
        /// Column indexes from 1 upward move right by two: C (index 2) becomes E.
        /// </summary>
        private const string InsertedColumns = "{'action':'insert','modelType':'Column','index':1,'modelCount':2,'sheetIndex':0}";
        /// <summary>
        /// Removes B:C, so D (index 3) moves left by two and becomes B.
        /// </summary>
        private const string DeletedColumns = "{'action':'delete','modelType':'Column','startIndex':1,'endIndex':2,'sheetIndex':0}";

        private static List<ActionInfo> Parse(string json) => TestFiles.FromQuotedJson<List<ActionInfo>>(json);

        // The earlier action (version 2) was not seen by the sender of the incoming one (sent at version 1).
        private static List<SpreadsheetOperation> Rebase(string earlierOperations, string targetOperations, bool changed = true)
        {
            // The earlier action has version 2 and the incoming one has clientVersion 1, so the
            // earlier one counts as unseen and is applied to the incoming operations.
            var actions = Parse("[{'version':2,'operations':[" + earlierOperations + "]},{'version':3,'clientVersion':1,'operations':[" + targetOperations + "]}]");
            // Callers pass changed false when the operations must come back exactly as sent; the
            // return value and IsTransformed must agree.
            Assert.Equal(changed, CollaborativeEditingHandler.TransformOperations(actions));
            Assert.Equal(changed, actions[1].IsTransformed);
            // The incoming action's own list, read after the call, so removals and edits made by
            // TransformOperations show here.
            return actions[1].Operations;
        }

        [Fact]
        public void ListOfOneComesBackUnchanged()
        {
            // With no earlier action there is nothing to rebase against, so the result is false.
            var actions = Parse("[{'version':1,'operations':[{'action':'cellSave','address':'A5','sheetIndex':0}]}]");
            Assert.False(CollaborativeEditingHandler.TransformOperations(actions));
            Assert.False(actions[0].IsTransformed);
            Assert.Equal("A5", actions[0].Operations[0].Address);
        }

        [Fact]
        public void EarlierActionsTheSenderHadSeenAreSkipped()
        {
            // The clientVersion equals the earlier version, so the insert is treated as seen and
            // A5 is left alone.
            var actions = Parse("[{'version':2,'operations':[" + InsertedRows + "]},{'version':3,'clientVersion':2,'operations':[{'action':'cellSave','address':'A5','sheetIndex':0}]}]");
            Assert.False(CollaborativeEditingHandler.TransformOperations(actions));
            Assert.False(actions[1].IsTransformed);
            Assert.Equal("A5", actions[1].Operations[0].Address);
        }

        [Fact]
        public void OnlyUnseenEarlierActionsApplyInTurn()
        {
            // Version 1 is seen and skipped. The version 2 insert moves A5 (index 4) to A7, and
            // the version 3 delete of rows 2-3 moves it back to A5. The text ends where it began,
            // yet the action still reports as transformed.
            var actions = Parse("[{'version':1,'operations':[" + InsertedRows + "]},{'version':2,'operations':[" + InsertedRows + "]},{'version':3,'operations':[" + DeletedRows + "]}," +
                "{'version':4,'clientVersion':1,'operations':[{'action':'cellSave','address':'A5','sheetIndex':0}]}]");
            Assert.True(CollaborativeEditingHandler.TransformOperations(actions));
            Assert.Equal("A5", actions[3].Operations[0].Address);
            Assert.True(actions[3].IsTransformed);
        }

        [Theory]
        [InlineData("{'action':'renameSheet','sheetId':2,'sheetName':'New'}")]
        [InlineData("{'action':'moveSheet','sheetId':1,'targetSheetId':2}")]
        public void OperationOnRemovedSheetIsDropped(string operation)
        {
            // Both renameSheet of sheet 2 and a moveSheet targeting sheet 2 are dropped, while
            // hideSheet on sheet 3 survives.
            var operations = Rebase("{'action':'removeSheet','sheetId':2}", operation + ",{'action':'hideSheet','sheetId':3}");
            Assert.Equal("hideSheet", Assert.Single(operations).Action);
        }

        [Theory]
        [InlineData("addComment", "addNote", "A1", true)]
        [InlineData("addNote", "addComment", "A1:A1", true)]
        [InlineData("addNote", "addNote", "A1", false)]
        [InlineData("addComment", "addNote", "B1", false)]
        public void NoteAgainstCommentOnTheSameCellIsDropped(string earlier, string incoming, string address, bool dropped)
        {
            // A drop happens only when one side is a note and the other a comment on the same
            // cell, with A1:A1 matching A1. Two notes, or different cells, are kept.
            var operations = Rebase("{'action':'" + earlier + "','address':'A1','sheetIndex':0}",
                "{'action':'" + incoming + "','address':'" + address + "','sheetIndex':0}", dropped);
            Assert.Equal(dropped ? 0 : 1, operations.Count);
        }

        [Theory]
        [InlineData("deleteNote", "editNote", true)]
        [InlineData("deleteComment", "addReply", true)]
        [InlineData("deleteNote", "addReply", false)]
        public void OperationOnDeletedAnnotationIsDropped(string earlier, string incoming, bool dropped)
        {
            // deleteNote drops editNote and deleteComment drops addReply, but a deleted note does
            // not drop a reply.
            var operations = Rebase("{'action':'" + earlier + "','address':'C3','sheetIndex':0}",
                "{'action':'" + incoming + "','address':'C3','sheetIndex':0}", dropped);
            Assert.Equal(dropped ? 0 : 1, operations.Count);
        }

        [Theory]
        [InlineData("editReply", true)]
        [InlineData("reopenComment", false)]
        public void ReplyToResolvedThreadIsDropped(string incoming, bool dropped)
        {
            // These operations carry sheetIdx rather than sheetIndex. A resolved thread drops
            // editReply but keeps reopenComment.
            var operations = Rebase("{'action':'resolveComment','address':'C3','sheetIdx':1}",
                "{'action':'" + incoming + "','address':'C3','sheetIdx':1}", dropped);
            Assert.Equal(dropped ? 0 : 1, operations.Count);
        }

        // Own inserts and deletes: (kind, index or start, end) before and after, or null when removed.
        [Theory]
        [InlineData(InsertedRows, "insert", 5, 0, 7, 0)]
        [InlineData(InsertedRows, "insert", 1, 0, 1, 0)]
        [InlineData(DeletedRows, "insert", 3, 0, 2, 0)]
        [InlineData(InsertedRows, "delete", 5, 6, 7, 8)]
        [InlineData(DeletedRows, "delete", 6, 7, 4, 5)]
        [InlineData(DeletedRows, "delete", 0, 1, 0, 1)]
        [InlineData(DeletedRows, "delete", 1, 3, 1, 1)]
        [InlineData(DeletedRows, "delete", 3, 6, 2, 4)]
        [InlineData(DeletedRows, "delete", 2, 3, null, null)]
        [InlineData(InsertedColumns, "delete", 5, 6, 5, 6)]
        public void OwnInsertsAndDeletesAreRebased(string earlier, string kind, int from, int to, int? newFrom, int? newTo)
        {
            // The incoming insert has no modelCount. An insert at 3, inside the deleted rows 2-3,
            // lands at 2. A delete of 1-3 overlapping them shrinks to 1-1, and an exact match
            // (2-3) is removed.
            string operation = kind == "insert"
                ? "{'action':'insert','modelType':'Row','index':" + from + ",'sheetIndex':0}"
                : "{'action':'delete','modelType':'Row','startIndex':" + from + ",'endIndex':" + to + ",'sheetIndex':0}";
            // For inserts only Index is compared, because the end value is unused. A null newFrom
            // always differs from from, so removal counts as changed.
            bool moved = newFrom != from || (kind == "delete" && newTo != to);
            var operations = Rebase(earlier, operation, moved);
            if (newFrom == null)
            {
                Assert.Empty(operations);
                return;
            }
            Assert.Equal(newFrom, kind == "insert" ? operations[0].Index : operations[0].StartIndex);
            if (kind == "delete")
            {
                Assert.Equal(newTo, operations[0].EndIndex);
            }
        }

        // Reference rules, seen through a format's range; null means the operation was removed.
        [Theory]
        [InlineData(InsertedRows, "A5", "A7")]
        [InlineData(InsertedRows, "A2", "A2")]
        [InlineData(DeletedRows, "A3", null)]
        [InlineData(DeletedRows, "A6", "A4")]
        [InlineData(InsertedColumns, "C1", "E1")]
        [InlineData(InsertedRows, "Sheet1!A3:B4", "Sheet1!A5:B6")]
        [InlineData(InsertedRows, "A1:B5", "A1:B7")]
        [InlineData(DeletedRows, "A1:B2", "A1:B2")]
        [InlineData(DeletedRows, "A3:B4", null)]
        [InlineData(DeletedRows, "A3:B8", "A3:B6")]
        [InlineData(DeletedRows, "A1:B3", "A1:B2")]
        [InlineData(DeletedRows, "A1:B8", "A1:B6")]
        [InlineData(DeletedColumns, "A1:D1", "A1:B1")]
        [InlineData(InsertedColumns, "'My Sheet'!C:D", "'My Sheet'!E:F")]
        [InlineData(DeletedColumns, "B:C", null)]
        [InlineData(InsertedRows, "C:D", "C:D")]
        [InlineData(InsertedRows, "3:4", "5:6")]
        [InlineData(DeletedRows, "2:5", "2:3")]
        [InlineData(InsertedColumns, "3:4", "3:4")]
        public void ReferencesShiftPastRowAndColumnChanges(string earlier, string range, string expected)
        {
            var operations = Rebase(earlier, "{'action':'format','range':'" + range.Replace("'", "\\u0027") + "','sheetIndex':0}", expected != range);
            if (expected == null)
            {
                Assert.Empty(operations);
                return;
            }
            Assert.Equal(expected, operations[0].Range);
        }

        [Fact]
        public void OperationWhoseRangeWasDeletedIsRemoved()
        {
            // A3 on sheet 0 falls in the deleted rows and is removed, and A9 moves up to A7. The
            // A3 on sheet 1 is kept because the deletion was on sheet 0.
            var operations = Rebase(DeletedRows, "{'action':'cellSave','address':'A3','sheetIndex':0},{'action':'wrap','address':'A9','sheetIndex':0},{'action':'cellSave','address':'A3','sheetIndex':1}");
            Assert.Equal(2, operations.Count);
            Assert.Equal("A7", operations[0].Address);
            Assert.Equal("A3", operations[1].Address);
        }

        [Fact]
        public void MergeRangesMove()
        {
            // Merge arrays are [startRow, startCol, endRow, endCol]. [5,0,6,1] moves up two to
            // [3,0,4,1], and the fully deleted [2,0,3,1] leaves the collection. The second merge,
            // whose only entry was deleted, is removed entirely.
            var operations = Rebase(DeletedRows, "{'action':'merge','merge':true,'mergeRange':[5,0,6,1],'mergeCollection':[[0,0,1,1],[2,0,3,1],[5,0,6,1]],'sheetIndex':0}," +
                "{'action':'merge','merge':true,'mergeCollection':[[2,0,3,1]],'sheetIndex':0}");
            Assert.Equal(new[] { 3, 0, 4, 1 }, Assert.Single(operations).MergeRange);
            Assert.Equal(new[] { new[] { 0, 0, 1, 1 }, new[] { 3, 0, 4, 1 } }, operations[0].MergeCollection);
        }

        [Fact]
        public void AutoFillRangesMove()
        {
            // Previous cell rows at or past the insert index move (6 to 8), while row 1 stays.
            var operation = Rebase(InsertedRows, "{'action':'autofill','dataRange':'A5:A6','fillRange':'A7:A9','previousCellDetails':[{'rowIndex':6,'colIndex':0},{'rowIndex':1,'colIndex':0}],'sheetIndex':0}")[0];
            Assert.Equal("A7:A8", operation.DataRange);
            Assert.Equal("A9:A11", operation.FillRange);
            Assert.Equal(new[] { 8, 1 }, operation.PreviousCellDetails.ConvertAll(c => c.RowIndex));
        }

        [Fact]
        public void ClipboardRangesMoveOnlyOnTheChangedSheet()
        {
            // Only the copy side is on sheet 0, so copiedInfo's range moves from row 4 to 6. The
            // paste on sheet 1 keeps D6.
            var operation = Rebase(InsertedRows, "{'action':'clipboard','copySheetIndex':0,'copiedRange':'A5:B5','copiedInfo':{'range':[4,0,4,1]},'pasteSheetIndex':1,'pastedRange':'D6'}")[0];
            Assert.Equal("A7:B7", operation.CopiedRange);
            Assert.Equal(new[] { 6, 0, 6, 1 }, operation.CopiedInfo.Range);
            Assert.Equal("D6", operation.PastedRange);
        }

        [Fact]
        public void ClipboardWithoutPastedRangeIsKept()
        {
            // A clipboard operation without a pastedRange is still rebased by its copied range
            // rather than dropped.
            var operation = Assert.Single(Rebase(InsertedRows, "{'action':'clipboard','copySheetIndex':0,'copiedRange':'A5:B5','sheetIndex':0}"));
            Assert.Equal("A7:B7", operation.CopiedRange);
            Assert.Null(operation.PastedRange);
        }

        [Fact]
        public void SortRangeAndFieldsMove()
        {
            // Sort fields are column letters: C (index 2) moves to E, while A, before the insert,
            // stays.
            var operation = Rebase(InsertedColumns, "{'action':'sorting','range':'A1:D5','sortOptions':{'sortDescriptors':[{'field':'C'},{'field':'A'}]},'sheetIndex':0}")[0];
            Assert.Equal("A1:F5", operation.Range);
            Assert.Equal(new[] { "E", "A" }, operation.SortOptions.SortDescriptors.ConvertAll(d => d.Field));
        }

        [Fact]
        public void FilterRangeMovesAndPredicateOnDeletedColumnIsDropped()
        {
            // The predicate on deleted column B is dropped and D becomes B. A filter removal with
            // no predicates is still kept, with its range moved.
            var operation = Rebase(DeletedColumns, "{'action':'filter','range':'A1:D5','predicates':[{'field':'B','value':1},{'field':'D','value':'x'}],'sheetIndex':0}")[0];
            Assert.Equal("A1:B5", operation.Range);
            Assert.Equal("B", Assert.Single(operation.Predicates).Field);
            var removal = Assert.Single(Rebase(DeletedColumns, "{'action':'filter','range':'A1:D5','isFilterRemoved':true,'predicates':[],'sheetIndex':0}"));
            Assert.Equal("A1:B5", removal.Range);
        }

        [Fact]
        public void HideShowIndexesMoveOnTheSameAxis()
        {
            // The row insert moves row indexes 5, 6 to 7, 8 and leaves hidden row 1. The isCol
            // operation is on the other axis and is untouched.
            var operations = Rebase(InsertedRows, "{'action':'hideShow','hide':true,'startIndex':5,'endIndex':6,'hiddenIndexes':[1,5,6],'sheetIndex':0}," +
                "{'action':'hideShow','hide':true,'isCol':true,'startIndex':5,'endIndex':6,'sheetIndex':0}");
            Assert.Equal((7, 8), (operations[0].StartIndex.Value, operations[0].EndIndex.Value));
            Assert.Equal(new[] { 1, 7, 8 }, operations[0].HiddenIndexes);
            Assert.Equal((5, 6), (operations[1].StartIndex.Value, operations[1].EndIndex.Value));
        }

        [Fact]
        public void ImagePositionsMove()
        {
            // Image rows follow the same rule: prevRowIdx 4 becomes 6, and currentRowIdx 1, above
            // the insert, stays.
            var operations = Rebase(InsertedRows, "{'action':'insertImage','range':'C5','sheetIndex':0}," +
                "{'action':'imageRefresh','imageArgs':{'prevRowIdx':4,'currentRowIdx':1},'sheetIndex':0}");
            Assert.Equal("C7", operations[0].Range);
            Assert.Equal((6, 1), (operations[1].ImageArgs.PrevRowIdx.Value, operations[1].ImageArgs.CurrentRowIdx.Value));
        }

        [Fact]
        public void ConditionalFormatRangesMove()
        {
            // A selection spanning the insert grows at its end (A1:A9 to A1:A11). A range wholly
            // below it moves (B5 to B7).
            var operations = Rebase(InsertedRows, "{'action':'conditionalFormat','conditionalFormat':{'range':'A5:A6'},'sheetIndex':0}," +
                "{'action':'clearCF','selectedRange':'A1:A9','previousConditionalFormats':[{'range':'B5'}],'sheetIndex':0}");
            Assert.Equal("A7:A8", operations[0].ConditionalFormat.Range);
            Assert.Equal("A1:A11", operations[1].SelectedRange);
            Assert.Equal("B7", operations[1].PreviousConditionalFormats[0].Range);
        }

        [Fact]
        public void ReplaceAllAddressesMoveOnTheirOwnSheet()
        {
            // There is no sheetIndex here; each address is matched to its own sheet through
            // addressSheetIndexes. Sheet1!A5 becomes A3, Sheet2!A5 stays, and the deleted
            // Sheet1!A3 is dropped together with its index entry.
            var operation = Rebase(DeletedRows, "{'action':'replaceAll','replaceArgs':{'value':'a','addressCollection':['Sheet1!A5','Sheet2!A5','Sheet1!A3'],'addressSheetIndexes':[0,1,0]}}")[0];
            Assert.Equal(new[] { "Sheet1!A3", "Sheet2!A5" }, operation.ReplaceArgs.AddressCollection);
            Assert.Equal(new[] { 0, 1 }, operation.ReplaceArgs.AddressSheetIndexes);
        }
    }
}
