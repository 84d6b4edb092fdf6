using System.Collections.Generic;
using Newtonsoft.Json;
using Syncfusion.EJ2.Spreadsheet;
using Xunit;

namespace Spreadsheet.Tests
{
    public class TransformTests
    {
        // Structural edits on sheet 0: two rows inserted above row 3, rows 3-4 deleted,
        // two columns inserted before B, columns B:C deleted.
        private const string InsRows = "{'action':'insert','modelType':'Row','index':2,'modelCount':2,'sheetIndex':0}";
        private const string DelRows = "{'action':'delete','modelType':'Row','startIndex':2,'endIndex':3,'sheetIndex':0}";
        private const string InsCols = "{'action':'insert','modelType':'Column','index':1,'modelCount':2,'sheetIndex':0}";
        private const string DelCols = "{'action':'delete','modelType':'Column','startIndex':1,'endIndex':2,'sheetIndex':0}";

        private static List<ActionInfo> Parse(string json) =>
            JsonConvert.DeserializeObject<List<ActionInfo>>(json.Replace('\'', '"'));

        // The earlier action (version 2) was not seen by the sender of the incoming one (sent at version 1).
        private static List<SpreadsheetOperation> Rebase(string earlierOps, string targetOps, bool changed = true)
        {
            var actions = Parse("[{'version':2,'operations':[" + earlierOps + "]},{'version':3,'clientVersion':1,'operations':[" + targetOps + "]}]");
            Assert.Equal(changed, CollaborativeEditingHandler.TransformOperations(actions));
            Assert.Equal(changed, actions[1].IsTransformed);
            return actions[1].Operations;
        }

        [Fact]
        public void ListOfOneComesBackUnchanged()
        {
            var actions = Parse("[{'version':1,'operations':[{'action':'cellSave','address':'A5','sheetIndex':0}]}]");
            Assert.False(CollaborativeEditingHandler.TransformOperations(actions));
            Assert.False(actions[0].IsTransformed);
            Assert.Equal("A5", actions[0].Operations[0].Address);
        }

        [Fact]
        public void EarlierActionsTheSenderHadSeenAreSkipped()
        {
            var actions = Parse("[{'version':2,'operations':[" + InsRows + "]},{'version':3,'clientVersion':2,'operations':[{'action':'cellSave','address':'A5','sheetIndex':0}]}]");
            Assert.False(CollaborativeEditingHandler.TransformOperations(actions));
            Assert.False(actions[1].IsTransformed);
            Assert.Equal("A5", actions[1].Operations[0].Address);
        }

        [Fact]
        public void OnlyUnseenEarlierActionsApplyInTurn()
        {
            var actions = Parse("[{'version':1,'operations':[" + InsRows + "]},{'version':2,'operations':[" + InsRows + "]},{'version':3,'operations':[" + DelRows + "]}," +
                "{'version':4,'clientVersion':1,'operations':[{'action':'cellSave','address':'A5','sheetIndex':0}]}]");
            Assert.True(CollaborativeEditingHandler.TransformOperations(actions));
            Assert.Equal("A5", actions[3].Operations[0].Address);
            Assert.True(actions[3].IsTransformed);
        }

        [Theory]
        [InlineData("{'action':'renameSheet','sheetId':2,'sheetName':'New'}")]
        [InlineData("{'action':'moveSheet','sheetId':1,'targetSheetId':2}")]
        public void OperationOnRemovedSheetIsDropped(string op)
        {
            var ops = Rebase("{'action':'removeSheet','sheetId':2}", op + ",{'action':'hideSheet','sheetId':3}");
            Assert.Equal("hideSheet", Assert.Single(ops).Action);
        }

        [Theory]
        [InlineData("addComment", "addNote", "A1", true)]
        [InlineData("addNote", "addComment", "A1:A1", true)]
        [InlineData("addNote", "addNote", "A1", false)]
        [InlineData("addComment", "addNote", "B1", false)]
        public void NoteAgainstCommentOnTheSameCellIsDropped(string earlier, string incoming, string address, bool dropped)
        {
            var ops = Rebase("{'action':'" + earlier + "','address':'A1','sheetIndex':0}",
                "{'action':'" + incoming + "','address':'" + address + "','sheetIndex':0}", dropped);
            Assert.Equal(dropped ? 0 : 1, ops.Count);
        }

        [Theory]
        [InlineData("deleteNote", "editNote", true)]
        [InlineData("deleteComment", "addReply", true)]
        [InlineData("deleteNote", "addReply", false)]
        public void OperationOnDeletedAnnotationIsDropped(string earlier, string incoming, bool dropped)
        {
            var ops = Rebase("{'action':'" + earlier + "','address':'C3','sheetIndex':0}",
                "{'action':'" + incoming + "','address':'C3','sheetIndex':0}", dropped);
            Assert.Equal(dropped ? 0 : 1, ops.Count);
        }

        [Theory]
        [InlineData("editReply", true)]
        [InlineData("reopenComment", false)]
        public void ReplyToResolvedThreadIsDropped(string incoming, bool dropped)
        {
            var ops = Rebase("{'action':'resolveComment','address':'C3','sheetIdx':1}",
                "{'action':'" + incoming + "','address':'C3','sheetIdx':1}", dropped);
            Assert.Equal(dropped ? 0 : 1, ops.Count);
        }

        // Own inserts and deletes: (kind, index or start, end) before and after, or null when removed.
        [Theory]
        [InlineData(InsRows, "insert", 5, 0, 7, 0)]
        [InlineData(InsRows, "insert", 1, 0, 1, 0)]
        [InlineData(DelRows, "insert", 3, 0, 2, 0)]
        [InlineData(InsRows, "delete", 5, 6, 7, 8)]
        [InlineData(DelRows, "delete", 6, 7, 4, 5)]
        [InlineData(DelRows, "delete", 0, 1, 0, 1)]
        [InlineData(DelRows, "delete", 1, 3, 1, 1)]
        [InlineData(DelRows, "delete", 3, 6, 2, 4)]
        [InlineData(DelRows, "delete", 2, 3, null, null)]
        [InlineData(InsCols, "delete", 5, 6, 5, 6)]
        public void OwnInsertsAndDeletesAreRebased(string earlier, string kind, int from, int to, int? newFrom, int? newTo)
        {
            string op = kind == "insert"
                ? "{'action':'insert','modelType':'Row','index':" + from + ",'sheetIndex':0}"
                : "{'action':'delete','modelType':'Row','startIndex':" + from + ",'endIndex':" + to + ",'sheetIndex':0}";
            bool moved = newFrom != from || (kind == "delete" && newTo != to);
            var ops = Rebase(earlier, op, moved);
            if (newFrom == null)
            {
                Assert.Empty(ops);
                return;
            }
            Assert.Equal(newFrom, kind == "insert" ? ops[0].Index : ops[0].StartIndex);
            if (kind == "delete")
            {
                Assert.Equal(newTo, ops[0].EndIndex);
            }
        }

        // Reference rules, seen through a format's range; null means the operation was removed.
        [Theory]
        [InlineData(InsRows, "A5", "A7")]
        [InlineData(InsRows, "A2", "A2")]
        [InlineData(DelRows, "A3", null)]
        [InlineData(DelRows, "A6", "A4")]
        [InlineData(InsCols, "C1", "E1")]
        [InlineData(InsRows, "Sheet1!A3:B4", "Sheet1!A5:B6")]
        [InlineData(InsRows, "A1:B5", "A1:B7")]
        [InlineData(DelRows, "A1:B2", "A1:B2")]
        [InlineData(DelRows, "A3:B4", null)]
        [InlineData(DelRows, "A3:B8", "A3:B6")]
        [InlineData(DelRows, "A1:B3", "A1:B2")]
        [InlineData(DelRows, "A1:B8", "A1:B6")]
        [InlineData(DelCols, "A1:D1", "A1:B1")]
        [InlineData(InsCols, "'My Sheet'!C:D", "'My Sheet'!E:F")]
        [InlineData(DelCols, "B:C", null)]
        [InlineData(InsRows, "C:D", "C:D")]
        [InlineData(InsRows, "3:4", "5:6")]
        [InlineData(DelRows, "2:5", "2:3")]
        [InlineData(InsCols, "3:4", "3:4")]
        public void ReferencesShiftPastRowAndColumnChanges(string earlier, string range, string expected)
        {
            var ops = Rebase(earlier, "{'action':'format','range':'" + range.Replace("'", "\\u0027") + "','sheetIndex':0}", expected != range);
            if (expected == null)
            {
                Assert.Empty(ops);
                return;
            }
            Assert.Equal(expected, ops[0].Range);
        }

        [Fact]
        public void OperationWhoseRangeWasDeletedIsRemoved()
        {
            var ops = Rebase(DelRows, "{'action':'cellSave','address':'A3','sheetIndex':0},{'action':'wrap','address':'A9','sheetIndex':0},{'action':'cellSave','address':'A3','sheetIndex':1}");
            Assert.Equal(2, ops.Count);
            Assert.Equal("A7", ops[0].Address);
            Assert.Equal("A3", ops[1].Address);
        }

        [Fact]
        public void MergeRangesMove()
        {
            var ops = Rebase(DelRows, "{'action':'merge','merge':true,'mergeRange':[5,0,6,1],'mergeCollection':[[0,0,1,1],[2,0,3,1],[5,0,6,1]],'sheetIndex':0}," +
                "{'action':'merge','merge':true,'mergeCollection':[[2,0,3,1]],'sheetIndex':0}");
            Assert.Equal(new[] { 3, 0, 4, 1 }, Assert.Single(ops).MergeRange);
            Assert.Equal(new[] { new[] { 0, 0, 1, 1 }, new[] { 3, 0, 4, 1 } }, ops[0].MergeCollection);
        }

        [Fact]
        public void AutoFillRangesMove()
        {
            var op = Rebase(InsRows, "{'action':'autofill','dataRange':'A5:A6','fillRange':'A7:A9','previousCellDetails':[{'rowIndex':6,'colIndex':0},{'rowIndex':1,'colIndex':0}],'sheetIndex':0}")[0];
            Assert.Equal("A7:A8", op.DataRange);
            Assert.Equal("A9:A11", op.FillRange);
            Assert.Equal(new[] { 8, 1 }, op.PreviousCellDetails.ConvertAll(c => c.RowIndex));
        }

        [Fact]
        public void ClipboardRangesMoveOnlyOnTheChangedSheet()
        {
            var op = Rebase(InsRows, "{'action':'clipboard','copySheetIndex':0,'copiedRange':'A5:B5','copiedInfo':{'range':[4,0,4,1]},'pasteSheetIndex':1,'pastedRange':'D6'}")[0];
            Assert.Equal("A7:B7", op.CopiedRange);
            Assert.Equal(new[] { 6, 0, 6, 1 }, op.CopiedInfo.Range);
            Assert.Equal("D6", op.PastedRange);
        }

        [Fact]
        public void SortRangeAndFieldsMove()
        {
            var op = Rebase(InsCols, "{'action':'sorting','range':'A1:D5','sortOptions':{'sortDescriptors':[{'field':'C'},{'field':'A'}]},'sheetIndex':0}")[0];
            Assert.Equal("A1:F5", op.Range);
            Assert.Equal(new[] { "E", "A" }, op.SortOptions.SortDescriptors.ConvertAll(d => d.Field));
        }

        [Fact]
        public void FilterRangeMovesAndPredicateOnDeletedColumnIsDropped()
        {
            var op = Rebase(DelCols, "{'action':'filter','range':'A1:D5','predicates':[{'field':'B','value':1},{'field':'D','value':'x'}],'sheetIndex':0}")[0];
            Assert.Equal("A1:B5", op.Range);
            Assert.Equal("B", Assert.Single(op.Predicates).Field);
            var removal = Assert.Single(Rebase(DelCols, "{'action':'filter','range':'A1:D5','isFilterRemoved':true,'predicates':[],'sheetIndex':0}"));
            Assert.Equal("A1:B5", removal.Range);
        }

        [Fact]
        public void HideShowIndexesMoveOnTheSameAxis()
        {
            var ops = Rebase(InsRows, "{'action':'hideShow','hide':true,'startIndex':5,'endIndex':6,'hiddenIndexes':[1,5,6],'sheetIndex':0}," +
                "{'action':'hideShow','hide':true,'isCol':true,'startIndex':5,'endIndex':6,'sheetIndex':0}");
            Assert.Equal((7, 8), (ops[0].StartIndex.Value, ops[0].EndIndex.Value));
            Assert.Equal(new[] { 1, 7, 8 }, ops[0].HiddenIndexes);
            Assert.Equal((5, 6), (ops[1].StartIndex.Value, ops[1].EndIndex.Value));
        }

        [Fact]
        public void ImagePositionsMove()
        {
            var ops = Rebase(InsRows, "{'action':'insertImage','range':'C5','sheetIndex':0}," +
                "{'action':'imageRefresh','imageArgs':{'prevRowIdx':4,'currentRowIdx':1},'sheetIndex':0}");
            Assert.Equal("C7", ops[0].Range);
            Assert.Equal((6, 1), (ops[1].ImageArgs.PrevRowIdx.Value, ops[1].ImageArgs.CurrentRowIdx.Value));
        }

        [Fact]
        public void ConditionalFormatRangesMove()
        {
            var ops = Rebase(InsRows, "{'action':'conditionalFormat','conditionalFormat':{'range':'A5:A6'},'sheetIndex':0}," +
                "{'action':'clearCF','selectedRange':'A1:A9','previousConditionalFormats':[{'range':'B5'}],'sheetIndex':0}");
            Assert.Equal("A7:A8", ops[0].ConditionalFormat.Range);
            Assert.Equal("A1:A11", ops[1].SelectedRange);
            Assert.Equal("B7", ops[1].PreviousConditionalFormats[0].Range);
        }

        [Fact]
        public void ReplaceAllAddressesMoveOnTheirOwnSheet()
        {
            var op = Rebase(DelRows, "{'action':'replaceAll','replaceArgs':{'value':'a','addressCollection':['Sheet1!A5','Sheet2!A5','Sheet1!A3'],'addressSheetIndexes':[0,1,0]}}")[0];
            Assert.Equal(new[] { "Sheet1!A3", "Sheet2!A5" }, op.ReplaceArgs.AddressCollection);
            Assert.Equal(new[] { 0, 1 }, op.ReplaceArgs.AddressSheetIndexes);
        }
    }
}
