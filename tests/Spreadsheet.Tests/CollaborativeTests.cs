/*
 * Drives the cell, format, structure and sheet operations a client sends through UpdateAction,
 * then checks what reached the xlsx by reopening the saved file with ClosedXML. Each test applies
 * a batch of single-quoted operation JSON to a freshly opened small workbook. Saved and Data
 * reopen the workbook each time they are called, so a test can apply more operations and check
 * again. Operation indexes are zero-based while ClosedXML rows and columns are one-based, so index
 * 1 in a resize is row 2. In the sample data, Data!A1:B3 holds Item/Price, Pen/12.5 and Book/30
 * under a bold header, B4 sums B2:B3, and Notes!A1 holds second.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using ClosedXML.Excel;
using Syncfusion.EJ2.Spreadsheet;
using Syncfusion.XlsIO;
using Xunit;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// UpdateAction on TestFiles.SmallWorkbook (sheets Data and Notes) opened by the stand-in, with operations
    /// as a client sends them, checked on the saved file reopened with ClosedXML.
    /// </summary>
    public class CollaborativeTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so operations from one test never reach
        /// another.
        /// </summary>
        private readonly IWorkbook book = TestFiles.OpenWithEngine(TestFiles.SmallWorkbook());

        private void Apply(params string[] operations) => TestFiles.Apply(book, operations);

        private XLWorkbook Saved() => TestFiles.Reopen(book);

        private IXLWorksheet Data() => Saved().Worksheet("Data");

        /// <summary>
        /// Returns cell texts in row-major order, so A1:B2 reads A1, B1, A2, B2.
        /// </summary>
        private static string[] Texts(IXLWorksheet sheet, string range) => sheet.Range(range).Cells().Select(c => c.GetString()).ToArray();

        [Fact]
        public void CellSaveWritesFormulaRichTextAndValueAndCellDeleteClearsContent()
        {
            // A formula takes precedence over the value given with it. Rich-text runs with
            // verticalAlign Sub and Super become subscript and superscript and the rest baseline,
            // so H2O3 reads as H, subscript 2, O, superscript 3.
            Apply("{'action':'cellSave','address':'C2','formula':'=B2*2','value':'ignored'}",
                "{'action':'cellSave','address':'C3','richText':[{'text':'H'},{'text':'2','style':{'verticalAlign':'Sub'}},{'text':'O'},{'text':'3','style':{'verticalAlign':'Super'}}]}",
                "{'action':'cellSave','address':'D3','value':'plain'}",
                "{'action':'cellDelete','address':'A2'}");
            var data = Data();
            // FormulaA1 holds the formula without its leading '='.
            Assert.Equal("B2*2", data.Cell("C2").FormulaA1);
            var rich = data.Cell("C3").GetRichText();
            Assert.Equal("H2O3", rich.Text);
            Assert.Equal(new[] { XLFontVerticalTextAlignmentValues.Baseline, XLFontVerticalTextAlignmentValues.Subscript, XLFontVerticalTextAlignmentValues.Baseline, XLFontVerticalTextAlignmentValues.Superscript },
                rich.Select(r => r.VerticalAlignment));
            Assert.Equal(("plain", ""), (data.Cell("D3").GetString(), data.Cell("A2").GetString()));
        }

        [Fact]
        public void FormatSetsFontColourBordersAlignmentAndIndentAndNumberFormatWrapLock()
        {
            Apply("{'action':'format','range':'A2:B2','style':{'backgroundColor':'#FFFF00','color':'#FF0000','fontFamily':'Arial','fontSize':'14pt','fontWeight':'Bold','fontStyle':'Italic'," +
                    "'textDecoration':'underline line-through','textAlign':'Left','verticalAlign':'Top','textIndent':'15pt','border':'1px solid #000000','borderBottom':'2px dashed #0000FF'}}",
                "{'action':'numberFormat','range':'B2','format':'$#,##0.00'}",
                "{'action':'wrap','address':'A3','wrap':true}",
                "{'action':'lockCells','range':'A3','isLocked':false}");
            var sheet = Data();
            var style = sheet.Cell("A2").Style;
            Assert.Equal((XLColor.FromHtml("#FFFF00"), XLColor.FromHtml("#FF0000")), (style.Fill.BackgroundColor, style.Font.FontColor));
            Assert.Equal(("Arial", 14.0), (style.Font.FontName, style.Font.FontSize));
            // The single textDecoration value 'underline line-through' sets both strikethrough
            // and, on the next line, a single underline.
            Assert.True(style.Font.Bold && style.Font.Italic && style.Font.Strikethrough);
            Assert.Equal(XLFontUnderlineValues.Single, style.Font.Underline);
            // The textIndent of 15pt comes back as indent level 2.
            Assert.Equal((XLAlignmentHorizontalValues.Left, XLAlignmentVerticalValues.Top, 2), (style.Alignment.Horizontal, style.Alignment.Vertical, style.Alignment.Indent));
            // The border shorthand gives every side 1px solid, which is Thin. borderBottom then
            // overrides only the bottom, with 2px dashed in blue.
            Assert.Equal((XLBorderStyleValues.Thin, XLBorderStyleValues.Dashed), (style.Border.TopBorder, style.Border.BottomBorder));
            Assert.Equal(XLColor.FromHtml("#0000FF"), style.Border.BottomBorderColor);
            // The literal dollar sign is saved inside quotes.
            Assert.Equal("\"$\"#,##0.00", sheet.Cell("B2").Style.NumberFormat.Format);
            Assert.True(sheet.Cell("A3").Style.Alignment.WrapText);
            Assert.False(sheet.Cell("A3").Style.Protection.Locked);
        }

        [Fact]
        public void ConditionalFormatAddsEachKindWithPresetColoursAndClearCFRemovesThem()
        {
            // Seven formats go in, and clearCF on C1:C3 removes the Duplicate one, leaving six.
            // Each remaining kind appears once, so Of can pick it by type.
            Apply("{'action':'conditionalFormat','conditionalFormat':{'type':'Between','value':'20,40','range':'B2:B3','cFColor':'YellowFT'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'ContainsText','value':'en','range':'A2:A3','cFColor':'RedT'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'Bottom10Percentage','value':'5','range':'B2:B3','cFColor':'RedF'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'GYRColorScale','range':'B2:B4'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'PurpleDataBar','range':'B2:B4'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'ThreeFlags','range':'B2:B4'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'Duplicate','range':'C1:C3'}}",
                "{'action':'clearCF','selectedRange':'C1:C3'}");
            var formats = Data().ConditionalFormats.ToList();
            IXLConditionalFormat Of(XLConditionalFormatType type) => formats.Single(f => f.ConditionalFormatType == type);
            Assert.Equal(6, formats.Count);
            var between = Of(XLConditionalFormatType.CellIs);
            // ClosedXML keys Values from 1, so [1] and [2] are the bounds split from '20,40'.
            Assert.Equal((XLCFOperator.Between, "20", "40"), (between.Operator, between.Values[1].Value, between.Values[2].Value));
            // The preset suffix FT sets fill and text, T text only and F fill only. So YellowFT
            // sets both colours here, RedT below sets only the font, and RedF only the fill.
            Assert.Equal((XLColor.FromHtml("#FFEB9C"), XLColor.FromHtml("#9C6500")), (between.Style.Fill.BackgroundColor, between.Style.Font.FontColor));
            var text = Of(XLConditionalFormatType.ContainsText).Style;
            Assert.Equal((XLColor.FromHtml("#9C0006"), false), (text.Font.FontColor, text.Fill.BackgroundColor == XLColor.FromHtml("#FFC7CE")));
            var bottom = Of(XLConditionalFormatType.Top10);
            // Bottom10Percentage is saved as a Top10 rule with Bottom and Percent both set and 5
            // as its rank.
            Assert.Equal(("5", true, true), (bottom.Values[1].Value, bottom.Bottom, bottom.Percent));
            Assert.Equal(XLColor.FromHtml("#FFC7CE"), bottom.Style.Fill.BackgroundColor);
            var scale = Of(XLConditionalFormatType.ColorScale);
            // The GYR scale's colours are red, yellow and green, in that order.
            Assert.Equal(new[] { "#F8696B", "#FFEB84", "#63BE7B" }.Select(XLColor.FromHtml), scale.Colors.Values);
            Assert.Equal((XLColor.FromHtml("#D6007B"), XLIconSetStyle.ThreeFlags), (Of(XLConditionalFormatType.DataBar).Colors[1], Of(XLConditionalFormatType.IconSet).IconSetStyle));
        }

        [Fact]
        public void ValidationAddsListAndNumberRulesAndRemoveValidationDropsOne()
        {
            // List values are saved as one quoted string with the in-cell dropdown and
            // ignore-blanks on. The whole-number rule over B6:B7 also covers B7, and its
            // ignoreBlank of false is kept.
            Apply("{'action':'validation','range':'A6','validation':{'type':'List','value1':'a,b,c'}}",
                "{'action':'validation','range':'B6:B7','validation':{'type':'WholeNumber','operator':'Between','value1':'1','value2':'10','ignoreBlank':false}}",
                "{'action':'validation','range':'C6','validation':{'type':'Decimal','operator':'GreaterThan','value1':'2.5'}}",
                "{'action':'removeValidation','range':'C6'}");
            var sheet = Data();
            var list = sheet.Cell("A6").GetDataValidation();
            Assert.Equal((XLAllowedValues.List, "\"a,b,c\"", true, true), (list.AllowedValues, list.Value, list.InCellDropdown, list.IgnoreBlanks));
            var number = sheet.Cell("B7").GetDataValidation();
            Assert.Equal((XLAllowedValues.WholeNumber, "1", "10", false), (number.AllowedValues, number.MinValue, number.MaxValue, number.IgnoreBlanks));
            Assert.False(sheet.Cell("C6").HasDataValidation);
        }

        [Fact]
        public void MergeAllHorizontallyAndVerticallyAndUnmerge()
        {
            // mergeRange is zero-based [startRow, startColumn, endRow, endColumn], so [5,0,6,1] is
            // A6:B7. Horizontally makes one merge per row (A9:B9 and A10:B10), and Vertically one
            // per column (A12:A13 and B12:B13). The unmerge of D1:E2 removes the sheet's own merge
            // there, so only the five new ranges remain.
            Apply("{'action':'cellSave','address':'B7','value':'x'}",
                "{'action':'merge','merge':true,'mergeType':'All','mergeRange':[5,0,6,1]}",
                "{'action':'merge','merge':true,'mergeType':'Horizontally','mergeRange':[8,0,9,1]}",
                "{'action':'merge','merge':true,'mergeType':'Vertically','mergeCollection':[[11,0,12,1]]}",
                "{'action':'merge','merge':false,'mergeRange':[0,3,1,4]}");
            var sheet = Data();
            Assert.Equal(new[] { "A10:B10", "A12:A13", "A6:B7", "A9:B9", "B12:B13" }, sheet.MergedRanges.Select(r => r.RangeAddress.ToString()).OrderBy(a => a));
            // B7 was given a value first; merging clears it because it is not the top-left cell of
            // A6:B7.
            Assert.True(sheet.Cell("B7").IsEmpty());
        }

        [Fact]
        public void ResizeSetsWidthAndHeightHidesAtZeroAndResizeToFitFitsTheText()
        {
            // Width '120' is in pixels and ClosedXML stores character widths; width × 7 + 5 turns
            // it back into about 120. Height '40px' is saved as 30 points (40 × 0.75). A size of 0
            // hides the column or row, and resizeToFit widens column C past 15 to fit the long
            // text in C1.
            Apply("{'action':'cellSave','address':'C1','value':'a rather long piece of text'}",
                "{'action':'resize','index':0,'isCol':true,'width':'120'}",
                "{'action':'resize','index':1,'height':'40px'}",
                "{'action':'resize','index':1,'isCol':true,'width':'0'}",
                "{'action':'resize','index':2,'height':'0'}",
                "{'action':'resizeToFit','index':2,'isCol':true}");
            var sheet = Data();
            Assert.Equal(120, sheet.Column(1).Width * 7 + 5, 0);
            Assert.Equal(30, sheet.Row(2).Height);
            Assert.True(sheet.Column(2).IsHidden && sheet.Row(3).IsHidden && sheet.Column(3).Width > 15);
        }

        [Fact]
        public void HideShowHidesAndShowsRowsAndColumns()
        {
            // startIndex and endIndex are zero-based and inclusive: rows 2 and 3 are hidden, then
            // row 3 is shown again, and columns A and B are hidden. Index 9 lies past the used
            // cells, yet it still hides row 10 and column J.
            Apply("{'action':'hideShow','startIndex':1,'endIndex':2,'hide':true}",
                "{'action':'hideShow','startIndex':0,'endIndex':1,'hide':true,'isCol':true}",
                "{'action':'hideShow','startIndex':2,'endIndex':2,'hide':false}",
                "{'action':'hideShow','startIndex':9,'endIndex':9,'hide':true}",
                "{'action':'hideShow','startIndex':9,'endIndex':9,'hide':true,'isCol':true}");
            var sheet = Data();
            Assert.Equal((true, false), (sheet.Row(2).IsHidden, sheet.Row(3).IsHidden));
            Assert.True(sheet.Column(1).IsHidden && sheet.Column(2).IsHidden);
            Assert.True(sheet.Row(10).IsHidden && sheet.Column(10).IsHidden);
        }

        [Fact]
        public void SheetOperationsRenameHideShowRemoveMoveDuplicateAndInsert()
        {
            // From Data, Notes, the rename gives Data, Remarks, and the copy 'Data (2)' goes right
            // after its source. Two new sheets go in at index 3. Moving index 2 (Remarks) to the
            // front gives Remarks, Data, Data (2), Sheet1 and one more. After the hides and the
            // show only Data is hidden, and removeSheet drops index 4.
            Apply("{'action':'renameSheet','sheetIndex':1,'value':'Remarks'}",
                "{'action':'duplicateSheet','sheetIndex':0}",
                "{'action':'insert','modelType':'Sheet','index':3,'modelCount':2}",
                "{'action':'moveSheet','sheetIndexes':[2],'position':0}",
                "{'action':'hideSheet','sheetIndex':1}",
                "{'action':'hideSheet','sheetIndex':3}",
                "{'action':'showSheet','sheetIndex':3}",
                "{'action':'removeSheet','sheetIndex':4}");
            var saved = Saved();
            Assert.Equal(new[] { "Remarks", "Data", "Data (2)", "Sheet1" }, saved.Worksheets.Select(s => s.Name));
            Assert.Equal((XLWorksheetVisibility.Hidden, XLWorksheetVisibility.Visible), (saved.Worksheet("Data").Visibility, saved.Worksheet("Sheet1").Visibility));
            // The copy keeps its source's formula in B4.
            Assert.Equal("SUM(B2:B3)", saved.Worksheet("Data (2)").Cell("B4").FormulaA1);
        }

        [Fact]
        public void InsertAndDeleteOfRowsAndColumnsKeepFormulasOnTheirCells()
        {
            // Two rows go in at index 1 and take the header's bold, moving Pen to row 4 and the
            // sum to row 6 as SUM(B4:B5). The new column A shifts the sum to C6 = SUM(C4:C5).
            // Deleting row 1 brings Pen to B3 and the sum to C5 = SUM(C3:C4), and deleting column
            // D touches none of these.
            Apply("{'action':'insert','modelType':'Row','index':1,'modelCount':2,'insertType':'Below'}",
                "{'action':'insert','modelType':'Column','index':0}",
                "{'action':'delete','modelType':'Row','startIndex':0,'endIndex':0}",
                "{'action':'delete','modelType':'Column','startIndex':3,'endIndex':3}",
                "{'action':'resize','index':9,'height':'0'}",
                "{'action':'delete','modelType':'Row','startIndex':7,'endIndex':7}");
            var sheet = Data();
            Assert.Equal(("Pen", false), (sheet.Cell("B3").GetString(), sheet.Cell("B3").Style.Font.Bold));
            Assert.True(sheet.Cell("B1").Style.Font.Bold && sheet.Cell("B2").Style.Font.Bold);
            Assert.Equal("SUM(C3:C4)", sheet.Cell("C5").FormulaA1);
            // The row hidden at index 9 (row 10) moves up to row 9 when row 8 is deleted.
            Assert.Equal((true, false), (sheet.Row(9).IsHidden, sheet.Row(10).IsHidden));
        }

        [Fact]
        public void HyperlinkAddsUrlAndSheetLinksAndRemoveHyperlinkDropsOne()
        {
            // displayText replaces the cell text, while a sheet address becomes an internal link
            // and A3 keeps its text, Book. The URL is read back as an absolute URI and gains a
            // trailing slash.
            Apply("{'action':'hyperlink','address':'A2','hyperlink':{'address':'https://example.com'},'displayText':'Site'}",
                "{'action':'hyperlink','address':'A3','hyperlink':{'address':'Notes!A1'}}",
                "{'action':'hyperlink','address':'B3','hyperlink':{'address':'http://b.example'}}",
                "{'action':'removeHyperlink','address':'B3'}");
            var sheet = Data();
            Assert.Equal(("Site", "https://example.com/"), (sheet.Cell("A2").GetString(), sheet.Cell("A2").GetHyperlink().ExternalAddress.ToString()));
            Assert.Equal(("Book", "Notes!A1"), (sheet.Cell("A3").GetString(), sheet.Cell("A3").GetHyperlink().InternalAddress));
            Assert.False(sheet.Cell("B3").HasHyperlink);
        }

        [Fact]
        public void NotesAreAddedEditedAndDeleted()
        {
            Apply("{'action':'addNote','address':'A2','notes':{'text':'first','isVisible':true}}",
                "{'action':'addNote','address':'B2','notes':{'text':'other'}}",
                "{'action':'editNote','address':'A2','notes':{'text':'changed'}}",
                "{'action':'deleteNote','address':'B2'}");
            var sheet = Data();
            // After editNote with no isVisible, the note is saved hidden even though addNote asked
            // for it to be visible.
            Assert.Equal(("changed", false), (sheet.Cell("A2").GetComment().Text, sheet.Cell("A2").GetComment().Visible));
            Assert.False(sheet.Cell("B2").HasComment);
        }

        [Fact]
        public void ReplaceChangesOneCellAndReplaceAllEachListedCell()
        {
            // Replace ignores case by default, so EN in Pen gives Pin. With isCSen true, book does
            // not match Book. replaceAll changes only the listed cells: Item has no o, and
            // Notes!A1 second becomes sec0nd.
            Apply("{'action':'replace','address':'A2','compareValue':'EN','replaceValue':'in'}",
                "{'action':'replace','address':'A3','compareValue':'book','replaceValue':'x','replaceArgs':{'isCSen':true}}",
                "{'action':'replaceAll','replaceArgs':{'value':'o','replaceValue':'0','addressCollection':['Data!A1','Notes!A1']}}");
            var saved = Saved();
            Assert.Equal(new[] { "Item", "Pin", "Book" }, Texts(saved.Worksheet("Data"), "A1:A3"));
            Assert.Equal("sec0nd", saved.Worksheet("Notes").Cell("A1").GetString());
        }

        [Fact]
        public void ClearRemovesContentsFormatsHyperlinksOrAll()
        {
            // Each clear type removes one thing and keeps the rest. Clear Contents keeps B2's
            // bold, Clear Formats keeps A1's text and Clear Hyperlinks keeps A3's text. Clear All
            // removes both the text and the bold from B3.
            Apply("{'action':'hyperlink','address':'A3','hyperlink':{'address':'https://example.com'}}",
                "{'action':'format','range':'B2:B3','style':{'fontWeight':'Bold'}}",
                "{'action':'clear','range':'B2','clearType':'Clear Contents'}",
                "{'action':'clear','range':'A1','clearType':'Clear Formats'}",
                "{'action':'clear','range':'A3','clearType':'Clear Hyperlinks'}",
                "{'action':'clear','range':'B3','clearType':'Clear All'}");
            var sheet = Data();
            Assert.True(sheet.Cell("B2").IsEmpty() && sheet.Cell("B2").Style.Font.Bold);
            Assert.Equal(("Item", false), (sheet.Cell("A1").GetString(), sheet.Cell("A1").Style.Font.Bold));
            Assert.Equal(("Book", false), (sheet.Cell("A3").GetString(), sheet.Cell("A3").HasHyperlink));
            Assert.True(sheet.Cell("B3").IsEmpty() && !sheet.Cell("B3").Style.Font.Bold);
        }

        [Fact]
        public void AddDefinedNameAddsWorkbookSheetAndMultiAreaNames()
        {
            // Plain references are saved as absolute ones, and a scope naming a sheet makes the
            // name local to that sheet. A comma-separated refersTo stays one multi-area name. A
            // scope naming no existing sheet drops the name.
            Apply("{'action':'addDefinedName','definedName':{'name':'Prices','refersTo':'=Data!B2:B3'}}",
                "{'action':'addDefinedName','definedName':{'name':'Local','refersTo':'=Notes!A1','scope':'Notes'}}",
                "{'action':'addDefinedName','definedName':{'name':'Parts','refersTo':'=Data!A1,Data!B2'}}",
                "{'action':'addDefinedName','definedName':{'name':'Lost','refersTo':'=A1','scope':'Nowhere'}}");
            var saved = Saved();
            Assert.Equal("Data!$B$2:$B$3", saved.DefinedName("Prices").RefersTo);
            Assert.Equal(("Notes!$A$1", "Data!$A$1,Data!$B$2"), (saved.Worksheet("Notes").DefinedName("Local").RefersTo, saved.DefinedName("Parts").RefersTo));
            Assert.False(saved.DefinedNames.Contains("Lost"));
        }

        [Fact]
        public void AutofillFillsSeriesCopiesCellsAndFormatsWithOrWithoutValues()
        {
            // Columns F, G and H each get 1 and 2 in rows 1 and 2, then F1:I2 is made bold and I3
            // is given a value before the four fills run.
            Apply(new[] { "F", "G", "H" }.SelectMany(c => new[] { "{'action':'cellSave','address':'" + c + "1','value':'1'}", "{'action':'cellSave','address':'" + c + "2','value':'2'}" })
                .Concat(new[] { "{'action':'format','range':'F1:I2','style':{'fontWeight':'Bold'}}", "{'action':'cellSave','address':'I3','value':'kept'}",
                "{'action':'autofill','dataRange':'F1:F2','fillRange':'F3:F5','fillType':'FillSeries'}",
                "{'action':'autofill','dataRange':'G1:G2','fillRange':'G3:G5','fillType':'CopyCells'}",
                "{'action':'autofill','dataRange':'H1:H2','fillRange':'H3:H4','fillType':'FillWithoutFormatting'}",
                "{'action':'autofill','dataRange':'I2','fillRange':'I3','fillType':'FillFormattingOnly','previousCellDetails':[{'rowIndex':2,'colIndex':8,'value':'kept'}]}" }).ToArray());
            var sheet = Data();
            // FillSeries carries the step of 1 on to 3, 4 and 5, while CopyCells repeats 1, 2, 1.
            Assert.Equal(new[] { "3", "4", "5", "1", "2", "1" }, Texts(sheet, "F3:F5").Concat(Texts(sheet, "G3:G5")));
            Assert.True(sheet.Cell("F5").Style.Font.Bold);
            // FillWithoutFormatting gives H4 the value 4 without the bold of H1:H2.
            Assert.Equal(("4", false), (sheet.Cell("H4").GetString(), sheet.Cell("H4").Style.Font.Bold));
            // FillFormattingOnly brings I2's bold to I3 and keeps I3's value. previousCellDetails
            // lists that value at zero-based row 2, column 8, which is I3.
            Assert.Equal(("kept", true), (sheet.Cell("I3").GetString(), sheet.Cell("I3").Style.Font.Bold));
        }

        [Fact]
        public void ClipboardPastesEachTypeCutsAndPastesExternalCells()
        {
            // A plain paste copies values and formats. Values pastes B4's result 42.5 (12.5 + 30)
            // without its formula, Formulas shifts SUM(B2:B3) one column to SUM(H2:H3), and
            // Formats brings only the bold. Cuts empty their source, even when the target overlaps
            // it. External cells are placed relative to the first one listed: (4,0) lands on J2,
            // so (5,1) lands on K3.
            Apply("{'action':'clipboard','copiedRange':'A1:B2','pastedRange':'G1'}",
                "{'action':'clipboard','copiedRange':'B4','pastedRange':'G4','pasteType':'Values'}",
                "{'action':'clipboard','copiedRange':'B4','pastedRange':'H4','pasteType':'Formulas'}",
                "{'action':'clipboard','copiedRange':'A1','pastedRange':'I1','pasteType':'Formats'}",
                "{'action':'clipboard','copiedRange':'A3','pastedRange':'Notes!C1','copiedInfo':{'isCut':true}}",
                "{'action':'clipboard','copiedRange':'Notes!A1:A2','pastedRange':'Notes!A2','copiedInfo':{'isCut':true}}",
                "{'action':'clipboard','pastedRange':'J2','isExternalPaste':true,'pastedCellDetails':[{'rowIndex':4,'colIndex':0,'value':'ext','style':{'fontStyle':'Italic'}},{'rowIndex':5,'colIndex':1,'formula':'=1+1'}]}");
            var saved = Saved();
            var sheet = saved.Worksheet("Data");
            Assert.Equal(new[] { "Item", "Price", "Pen", "12.5" }, Texts(sheet, "G1:H2"));
            Assert.True(sheet.Cell("G1").Style.Font.Bold);
            Assert.Equal((42.5, false), (sheet.Cell("G4").GetDouble(), sheet.Cell("G4").HasFormula));
            Assert.Equal("SUM(H2:H3)", sheet.Cell("H4").FormulaA1);
            Assert.True(sheet.Cell("I1").IsEmpty() && sheet.Cell("I1").Style.Font.Bold);
            Assert.Equal(("", "Book"), (sheet.Cell("A3").GetString(), saved.Worksheet("Notes").Cell("C1").GetString()));
            Assert.Equal(new[] { "", "second" }, Texts(saved.Worksheet("Notes"), "A1:A2"));
            Assert.Equal(("ext", true, "1+1"), (sheet.Cell("J2").GetString(), sheet.Cell("J2").Style.Font.Italic, sheet.Cell("K3").FormulaA1));
        }

        [Fact]
        public void ProtectSheetWithPasswordAndSettingsAndProtectWorkbook()
        {
            // formatCells, insertLink and selectCells become FormatCells, InsertHyperlinks and
            // SelectLockedCells. SelectUnlockedCells is masked out before the comparison, so it
            // may or may not be set. Notes is protected and then unprotected, so it ends
            // unprotected.
            Apply("{'action':'protectSheet','protectSheetArgs':{'sheetIndex':0,'isProtected':true,'password':'pw','protectSettings':{'formatCells':true,'insertLink':true,'selectCells':true}}}",
                "{'action':'protectSheet','protectSheetArgs':{'sheetIndex':1,'isProtected':true}}",
                "{'action':'protectSheet','protectSheetArgs':{'sheetIndex':1,'isProtected':false}}",
                "{'action':'protectWorkbook','isProtected':true,'password':'book'}");
            var saved = Saved();
            var protection = saved.Worksheet("Data").Protection;
            Assert.True(protection.IsProtected && protection.IsPasswordProtected && saved.IsProtected);
            Assert.Equal(XLSheetProtectionElements.FormatCells | XLSheetProtectionElements.InsertHyperlinks | XLSheetProtectionElements.SelectLockedCells,
                protection.AllowedElements & ~XLSheetProtectionElements.SelectUnlockedCells);
            Assert.False(saved.Worksheet("Notes").Protection.IsProtected);
        }

        [Fact]
        public void SortingOrdersWithHeaderAndCaseSensitive()
        {
            // Sorting descending on B puts Book (30) above Pen (12.5) and keeps the header row in
            // place. The case-sensitive ascending sort with no header puts lower case first: a, b,
            // B.
            Apply("{'action':'sorting','range':'A1:B3','sortOptions':{'sortDescriptors':[{'field':'B','order':'Descending'}]}}",
                "{'action':'cellSave','address':'A8','value':'b'}", "{'action':'cellSave','address':'A9','value':'B'}", "{'action':'cellSave','address':'A10','value':'a'}",
                "{'action':'sorting','range':'A8:A10','sortOptions':{'sortDescriptors':[{'field':'A'}],'containsHeader':false,'caseSensitive':true}}");
            var sheet = Data();
            Assert.Equal(new[] { "Item", "Price", "Book", "30", "Pen", "12.5" }, Texts(sheet, "A1:B3"));
            Assert.Equal(new[] { "a", "b", "B" }, Texts(sheet, "A8:A10"));
        }

        [Fact]
        public void FilterHidesRowsAndIsRemoved()
        {
            // Only Pen matches the filter, so row 3 (Book) is hidden and row 2 stays shown.
            Apply("{'action':'filter','range':'A1:B3','predicates':[{'field':'A','operator':'equal','value':'Pen','type':'string'}]}");
            var sheet = Data();
            Assert.Equal(("A1:B3", false, true), (sheet.AutoFilter.Range.RangeAddress.ToString(), sheet.Row(2).IsHidden, sheet.Row(3).IsHidden));
            // Data() is called again to reopen the workbook after this second apply.
            Apply("{'action':'filter','isFilterRemoved':true}");
            Assert.False(Data().AutoFilter.IsEnabled);
        }

        [Fact]
        public void GridLinesHeadersAndFreezePanesChangeTheView()
        {
            // gridLines with sheetIndex 1 reaches Notes, while headers has no index and reaches
            // Data. Freezing at row 2, column 1 splits the view there.
            Apply("{'action':'gridLines','sheetIndex':1,'isShow':false}", "{'action':'headers','isShow':false}", "{'action':'freezePanes','row':2,'column':1}");
            var saved = Saved();
            var data = saved.Worksheet("Data");
            Assert.Equal((false, true, false), (saved.Worksheet("Notes").ShowGridLines, data.ShowGridLines, data.ShowRowColHeaders));
            Assert.Equal((2, 1), (data.SheetView.SplitRow, data.SheetView.SplitColumn));
            // Freezing at 0,0 removes the split.
            Apply("{'action':'freezePanes','row':0,'column':0}");
            Assert.Equal(0, Data().SheetView.SplitRow);
        }

        [Fact]
        public void SheetIndexIsTakenInTheOrderEachOperationReadsIt()
        {
            // Address operations: SheetIndex, ActiveSheetIndex, SheetIdx; cellDelete: ActiveSheetIndex first;
            // conditional formats: SheetIdx first; a sheet named in the address wins.
            Apply("{'action':'cellSave','address':'C1','sheetIndex':1,'activeSheetIndex':0,'value':'s1'}",
                "{'action':'cellSave','address':'D1','activeSheetIndex':1,'sheetIdx':0,'value':'a1'}",
                "{'action':'cellSave','address':'data!C2','sheetIndex':1,'value':'named'}",
                "{'action':'cellDelete','address':'A1','activeSheetIndex':1,'sheetIndex':0}",
                "{'action':'conditionalFormat','sheetIdx':1,'conditionalFormat':{'type':'Duplicate','range':'A1:A2'}}");
            var saved = Saved();
            var notes = saved.Worksheet("Notes");
            // Notes!A1 held second. The cellDelete read activeSheetIndex 1 first and cleared that
            // cell, while Data!A1 still reads Item.
            Assert.Equal(new[] { "", "", "s1", "a1" }, Texts(notes, "A1:D1"));
            Assert.Equal(new[] { "Item", "named" }, Texts(saved.Worksheet("Data"), "A1").Concat(Texts(saved.Worksheet("Data"), "C2")));
            Assert.Single(notes.ConditionalFormats);
        }

        [Fact]
        public void AddressesAreNormalisedAndUnknownSheetNamesFallBackToTheIndex()
        {
            // The quoted sheet name is unquoted and the reversed C3:B2 is read as B2:C3, so D3
            // stays outside it. Missing names no sheet, so sheetIndex 1 decides and the value
            // lands on Notes!E5.
            Apply("{'action':'format','range':'\\u0027Notes\\u0027!C3:B2','style':{'fontWeight':'Bold'}}",
                "{'action':'cellSave','address':'Missing!E5','sheetIndex':1,'value':'fallback'}");
            var notes = Saved().Worksheet("Notes");
            Assert.Equal((true, true, false), (notes.Cell("B2").Style.Font.Bold, notes.Cell("C3").Style.Font.Bold, notes.Cell("D3").Style.Font.Bold));
            Assert.Equal("fallback", notes.Cell("E5").GetString());
        }

        [Theory]
        [InlineData("rgb(0, 128, 255)", 0, 128, 255)]
        [InlineData("rgba(10,0,255,0.5)", 10, 0, 255)]
        public void ColoursAreReadFromRgbAndRgba(string colour, int r, int g, int b)
        {
            // The stand-in stores cell colours opaque: only red, green and blue are compared.
            Apply("{'action':'format','range':'A2','style':{'color':'" + colour + "'}}");
            // Checked on the open workbook through its cell style, not on the saved file.
            var color = ((IExtendedFormat)book.Worksheets[0].Range["A2"].CellStyle).Font.RGBColor;
            Assert.Equal((r, g, b), ((int)color.R, (int)color.G, (int)color.B));
        }

        [Fact]
        public void HarmlessMistakesLeaveTheWorkbookAsItWasAndTheBatchGoesOn()
        {
            // The batch has an empty address, sheet indexes 7 and 5 past the two sheets, and -1
            // before them. It also has gridLines and renameSheet on sheet index 2, which does not
            // exist. Each of these is skipped, and the final cellSave still lands in A4.
            Apply("{'action':'cellSave','address':'','value':'none'}",
                "{'action':'cellSave','address':'A1','sheetIndex':7,'value':'none'}",
                "{'action':'format','range':'A2','sheetIndex':-1,'style':{'fontWeight':'Bold'}}",
                "{'action':'merge','sheetIndex':5,'merge':true,'mergeRange':[5,0,6,1]}",
                "{'action':'gridLines','sheetIndex':2,'isShow':false}",
                "{'action':'renameSheet','sheetIndex':2,'value':'Gone'}",
                "{'action':'cellSave','address':'A4','value':'applied'}");
            var saved = Saved();
            var sheet = saved.Worksheet("Data");
            Assert.Equal(new[] { "Item", "Pen", "Book", "applied" }, Texts(sheet, "A1:A4"));
            // A2 stays plain, the sheet keeps the one merged range it had, and gridlines stay on.
            Assert.Equal((false, 1, true), (sheet.Cell("A2").Style.Font.Bold, sheet.MergedRanges.Count, sheet.ShowGridLines));
            Assert.Equal(new[] { "Data", "Notes" }, saved.Worksheets.Select(s => s.Name));

            // A cellDelete with such a mistake is skipped too, and the rest of its batch is applied.
            Apply("{'action':'cellDelete','address':'A1','activeSheetIndex':9}", "{'action':'cellSave','address':'A5','value':'after'}");
            Apply("{'action':'cellDelete','address':''}", "{'action':'cellSave','address':'A6','value':'after'}");
            // A1 still reads Item, so the cellDelete with activeSheetIndex 9 did not fall back to
            // another sheet.
            Assert.Equal(new[] { "Item", "Pen", "Book", "applied", "after", "after" }, Texts(Data(), "A1:A6"));
        }

        [Fact]
        public void RuleWhoseLastCellsAreRemovedOrClearedLeavesTheSavedSheet()
        {
            // Both rules lose all their cells: C6:C7 to removeValidation and D6 to Clear All.
            Apply("{'action':'validation','range':'C6:C7','validation':{'type':'Decimal','operator':'GreaterThan','value1':'2.5'}}",
                "{'action':'validation','range':'D6','validation':{'type':'List','value1':'a,b'}}",
                "{'action':'removeValidation','range':'C6:C7'}",
                "{'action':'clear','range':'D6','clearType':'Clear All'}");
            // The check reads the raw part xl/worksheets/sheet1.xml from the saved zip, because
            // only the XML shows whether a validation element with no cells is still written.
            using var zip = new ZipArchive(new MemoryStream(TestFiles.Save(book)));
            using var sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open());
            Assert.DoesNotContain("dataValidation", sheet.ReadToEnd());
        }
    }
}
