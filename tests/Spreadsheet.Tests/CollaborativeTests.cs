using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Syncfusion.EJ2.Spreadsheet;
using Syncfusion.XlsIO;
using Xunit;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// UpdateAction on a workbook that the stand-in opened from an xlsx, with operations as a client
    /// sends them, checked on the saved file reopened with ClosedXML.
    /// </summary>
    public class CollaborativeTests
    {
        private readonly IWorkbook book = TestFiles.OpenWithEngine(TestFiles.SmallWorkbook());

        // Applies one batch, written as the JSON of its operations with ' for ".
        private void Apply(params string[] operations)
        {
            var action = JsonConvert.DeserializeObject<ActionInfo>(("{'operations':[" + string.Join(",", operations) + "]}").Replace('\'', '"'));
            new CollaborativeEditingHandler(book).UpdateAction(action);
        }

        private XLWorkbook Saved() => TestFiles.Reopen(book);

        private IXLWorksheet Data() => Saved().Worksheet("Data");

        [Fact]
        public void CellSaveWritesFormulaRichTextAndValueAndCellDeleteClearsContent()
        {
            Apply("{'action':'cellSave','address':'C2','formula':'=B2*2','value':'ignored'}",
                "{'action':'cellSave','address':'C3','richText':[{'text':'H'},{'text':'2','style':{'verticalAlign':'Sub'}},{'text':'O'},{'text':'3','style':{'verticalAlign':'Super'}}]}",
                "{'action':'cellSave','address':'Notes!B1','value':'on second'}",
                "{'action':'cellDelete','address':'A2'}");
            var data = Data();
            Assert.Equal("B2*2", data.Cell("C2").FormulaA1);
            var rich = data.Cell("C3").GetRichText();
            Assert.Equal("H2O3", rich.Text);
            Assert.Equal(XLFontVerticalTextAlignmentValues.Subscript, rich.ElementAt(1).VerticalAlignment);
            Assert.Equal(XLFontVerticalTextAlignmentValues.Baseline, rich.ElementAt(2).VerticalAlignment);
            Assert.Equal(XLFontVerticalTextAlignmentValues.Superscript, rich.ElementAt(3).VerticalAlignment);
            Assert.Equal("on second", data.Workbook.Worksheet("Notes").Cell("B1").GetString());
            Assert.True(data.Cell("A2").IsEmpty());
        }

        [Fact]
        public void FormatSetsFontColourBordersAlignmentAndIndent()
        {
            Apply("{'action':'format','range':'A2:B2','style':{'backgroundColor':'#FFFF00','color':'rgb(255, 0, 0)','fontFamily':'Arial','fontSize':'14pt','fontWeight':'Bold','fontStyle':'Italic','textDecoration':'underline line-through','textAlign':'Left','verticalAlign':'Top','textIndent':'20px','border':'1px solid #000000','borderBottom':'2px solid #0000FF'}}",
                "{'action':'numberFormat','range':'B2','format':'$#,##0.00'}",
                "{'action':'wrap','address':'A3','wrap':true}",
                "{'action':'lockCells','range':'A3','isLocked':false}");
            var cell = Data().Cell("A2");
            Assert.Equal(XLColor.FromArgb(255, 255, 255, 0), cell.Style.Fill.BackgroundColor);
            Assert.Equal(XLColor.FromArgb(255, 255, 0, 0), cell.Style.Font.FontColor);
            Assert.Equal("Arial", cell.Style.Font.FontName);
            Assert.Equal(14, cell.Style.Font.FontSize);
            Assert.True(cell.Style.Font.Bold && cell.Style.Font.Italic && cell.Style.Font.Strikethrough);
            Assert.Equal(XLFontUnderlineValues.Single, cell.Style.Font.Underline);
            Assert.Equal(XLAlignmentHorizontalValues.Left, cell.Style.Alignment.Horizontal);
            Assert.Equal(XLAlignmentVerticalValues.Top, cell.Style.Alignment.Vertical);
            Assert.Equal(2, cell.Style.Alignment.Indent);
            Assert.Equal(XLBorderStyleValues.Thin, cell.Style.Border.TopBorder);
            Assert.Equal(XLBorderStyleValues.Medium, cell.Style.Border.BottomBorder);
            Assert.Equal(XLColor.FromArgb(255, 0, 0, 255), cell.Style.Border.BottomBorderColor);
            var sheet = cell.Worksheet;
            Assert.Equal("\"$\"#,##0.00", sheet.Cell("B2").Style.NumberFormat.Format);
            Assert.True(sheet.Cell("A3").Style.Alignment.WrapText);
            Assert.False(sheet.Cell("A3").Style.Protection.Locked);
        }
            [Fact]
        public void ConditionalFormatAddsEachKindWithPresetColoursAndClearCFRemovesThem()
        {
            Apply("{'action':'conditionalFormat','sheetIdx':0,'conditionalFormat':{'type':'GreaterThan','value':'20','range':'B2:B3','cFColor':'YellowFT'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'ContainsText','value':'en','range':'A2:A3','cFColor':'RedT'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'Top10Items','value':'1','range':'B2:B3','cFColor':'GreenFT'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'GYRColorScale','range':'B2:B4'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'PurpleDataBar','range':'B2:B4'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'ThreeFlags','range':'B2:B4'}}",
                "{'action':'conditionalFormat','conditionalFormat':{'type':'Duplicate','range':'A1:A3'}}",
                "{'action':'clearCF','selectedRange':'A1:A3'}");
            var formats = Data().ConditionalFormats.ToList();
            Assert.Equal(5, formats.Count);
            var greater = formats.Single(f => f.ConditionalFormatType == XLConditionalFormatType.CellIs);
            Assert.Equal(XLCFOperator.GreaterThan, greater.Operator);
            Assert.Equal("20", greater.Values[1].Value);
            Assert.Equal(XLColor.FromHtml("#FFEB9C"), greater.Style.Fill.BackgroundColor);
            Assert.Equal(XLColor.FromHtml("#9C6500"), greater.Style.Font.FontColor);
            var top = formats.Single(f => f.ConditionalFormatType == XLConditionalFormatType.Top10);
            Assert.Equal("1", top.Values[1].Value);
            Assert.Equal(XLColor.FromHtml("#006100"), top.Style.Font.FontColor);
            var scale = formats.Single(f => f.ConditionalFormatType == XLConditionalFormatType.ColorScale);
            Assert.Equal(XLColor.FromHtml("#F8696B"), scale.Colors[1]);
            Assert.Equal(XLColor.FromHtml("#63BE7B"), scale.Colors[3]);
            Assert.Equal(XLColor.FromHtml("#D6007B"), formats.Single(f => f.ConditionalFormatType == XLConditionalFormatType.DataBar).Colors[1]);
            Assert.Equal(XLIconSetStyle.ThreeFlags, formats.Single(f => f.ConditionalFormatType == XLConditionalFormatType.IconSet).IconSetStyle);
            Assert.DoesNotContain(formats, f => f.ConditionalFormatType == XLConditionalFormatType.ContainsText);
        }

        [Fact]
        public void ValidationAddsListAndNumberRulesAndRemoveValidationDropsOne()
        {
            Apply("{'action':'validation','range':'A6','validation':{'type':'List','value1':'a,b,c','inCellDropDown':true}}",
                "{'action':'validation','range':'B6:B7','validation':{'type':'WholeNumber','operator':'Between','value1':'1','value2':'10','ignoreBlank':false}}",
                "{'action':'validation','range':'C6','validation':{'type':'Decimal','operator':'GreaterThan','value1':'2.5'}}",
                "{'action':'removeValidation','range':'C6'}");
            var sheet = Data();
            var list = sheet.Cell("A6").GetDataValidation();
            Assert.Equal(XLAllowedValues.List, list.AllowedValues);
            Assert.Equal("\"a,b,c\"", list.Value);
            Assert.True(list.InCellDropdown);
            var number = sheet.Cell("B7").GetDataValidation();
            Assert.Equal(XLAllowedValues.WholeNumber, number.AllowedValues);
            Assert.Equal(("1", "10"), (number.MinValue, number.MaxValue));
            Assert.False(number.IgnoreBlanks);
            Assert.False(sheet.Cell("C6").HasDataValidation);
        }

        [Fact]
        public void MergeAllHorizontallyAndVerticallyAndUnmerge()
        {
            Apply("{'action':'cellSave','address':'B7','value':'x'}",
                "{'action':'merge','merge':true,'mergeType':'All','mergeRange':[5,0,6,1]}",
                "{'action':'merge','merge':true,'mergeType':'Horizontally','mergeRange':[8,0,9,1]}",
                "{'action':'merge','merge':true,'mergeType':'Vertically','mergeCollection':[[11,0,12,1]]}",
                "{'action':'merge','merge':false,'mergeRange':[0,3,1,4]}");
            var merged = Data().MergedRanges.Select(r => r.RangeAddress.ToString()).OrderBy(a => a).ToList();
            Assert.Equal(new[] { "A10:B10", "A12:A13", "A6:B7", "A9:B9", "B12:B13" }, merged);
            Assert.True(Data().Cell("B7").IsEmpty());
        }

        [Fact]
        public void ResizeSetsWidthAndHeightHidesAtZeroAndResizeToFitFitsTheText()
        {
            Apply("{'action':'cellSave','address':'C1','value':'a rather long piece of text'}",
                "{'action':'resize','index':0,'isCol':true,'width':'120'}",
                "{'action':'resize','index':1,'height':'40'}",
                "{'action':'resize','index':1,'isCol':true,'width':'0'}",
                "{'action':'resize','index':2,'height':'0px'}",
                "{'action':'resizeToFit','index':2,'isCol':true}");
            var sheet = Data();
            Assert.Equal(120, sheet.Column(1).Width * 7 + 5, 0);
            Assert.Equal(30, sheet.Row(2).Height);
            Assert.True(sheet.Column(2).IsHidden);
            Assert.True(sheet.Row(3).IsHidden);
            Assert.True(sheet.Column(3).Width > 15);
        }

        [Fact]
        public void HideShowHidesAndShowsRowsAndColumns()
        {
            Apply("{'action':'hideShow','startIndex':1,'endIndex':2,'hide':true}",
                "{'action':'hideShow','startIndex':0,'endIndex':1,'hide':true,'isCol':true}",
                "{'action':'hideShow','startIndex':2,'endIndex':2,'hide':false}");
            var sheet = Data();
            Assert.True(sheet.Row(2).IsHidden);
            Assert.False(sheet.Row(3).IsHidden);
            Assert.True(sheet.Column(1).IsHidden && sheet.Column(2).IsHidden);
        }

        [Fact]
        public void SheetOperationsRenameHideShowRemoveMoveDuplicateAndInsert()
        {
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
            Assert.Equal(XLWorksheetVisibility.Hidden, saved.Worksheet("Data").Visibility);
            Assert.Equal(XLWorksheetVisibility.Visible, saved.Worksheet("Sheet1").Visibility);
            Assert.Equal("SUM(B2:B3)", saved.Worksheet("Data (2)").Cell("B4").FormulaA1);
        }

        [Fact]
        public void InsertAndDeleteOfRowsAndColumnsKeepFormulasOnTheirCells()
        {
            Apply("{'action':'insert','modelType':'Row','index':1,'modelCount':2}",
                "{'action':'insert','modelType':'Column','index':0,'insertType':'Before'}",
                "{'action':'delete','modelType':'Row','startIndex':0,'endIndex':0}",
                "{'action':'delete','modelType':'Column','startIndex':3,'endIndex':3}");
            var sheet = Data();
            Assert.Equal("Pen", sheet.Cell("B3").GetString());
            Assert.Equal("SUM(C3:C4)", sheet.Cell("C5").FormulaA1);
        }

        [Fact]
        public void HyperlinkAddsUrlAndSheetLinksAndRemoveHyperlinkDropsOne()
        {
            Apply("{'action':'hyperlink','address':'A2','hyperlink':{'address':'https://example.com'},'displayText':'Site'}",
                "{'action':'hyperlink','address':'A3','hyperlink':{'address':'Notes!A1'}}",
                "{'action':'hyperlink','address':'B3','hyperlink':{'address':'http://b.example'}}",
                "{'action':'removeHyperlink','address':'B3'}");
            var sheet = Data();
            Assert.Equal("Site", sheet.Cell("A2").GetString());
            Assert.Equal("https://example.com/", sheet.Cell("A2").GetHyperlink().ExternalAddress.ToString());
            Assert.Equal("Notes!A1", sheet.Cell("A3").GetHyperlink().InternalAddress);
            Assert.Equal("Book", sheet.Cell("A3").GetString());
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
            Assert.Equal("changed", sheet.Cell("A2").GetComment().Text);
            Assert.False(sheet.Cell("A2").GetComment().Visible);
            Assert.False(sheet.Cell("B2").HasComment);
        }

        [Fact]
        public void ReplaceChangesOneCellAndReplaceAllEachListedCell()
        {
            Apply("{'action':'replace','address':'A2','compareValue':'EN','replaceValue':'in','replaceArgs':{'isCSen':false}}",
                "{'action':'replace','address':'A3','compareValue':'book','replaceValue':'x','replaceArgs':{'isCSen':true}}",
                "{'action':'replaceAll','replaceArgs':{'value':'o','replaceValue':'0','addressCollection':['Data!A1','Notes!A1']}}");
            var saved = Saved();
            Assert.Equal("Pin", saved.Worksheet("Data").Cell("A2").GetString());
            Assert.Equal("Book", saved.Worksheet("Data").Cell("A3").GetString());
            Assert.Equal("Item", saved.Worksheet("Data").Cell("A1").GetString());
            Assert.Equal("sec0nd", saved.Worksheet("Notes").Cell("A1").GetString());
        }

        [Fact]
        public void ClearRemovesContentsFormatsHyperlinksOrAll()
        {
            Apply("{'action':'hyperlink','address':'A3','hyperlink':{'address':'https://example.com'}}",
                "{'action':'format','range':'B2:B3','style':{'fontWeight':'Bold'}}",
                "{'action':'clear','range':'B2','clearType':'Clear Contents'}",
                "{'action':'clear','range':'A1','clearType':'Clear Formats'}",
                "{'action':'clear','range':'A3','clearType':'Clear Hyperlinks'}",
                "{'action':'clear','range':'B3','clearType':'Clear All'}");
            var sheet = Data();
            Assert.True(sheet.Cell("B2").IsEmpty() && sheet.Cell("B2").Style.Font.Bold);
            Assert.Equal("Item", sheet.Cell("A1").GetString());
            Assert.False(sheet.Cell("A1").Style.Font.Bold);
            Assert.Equal("Book", sheet.Cell("A3").GetString());
            Assert.False(sheet.Cell("A3").HasHyperlink);
            Assert.True(sheet.Cell("B3").IsEmpty() && !sheet.Cell("B3").Style.Font.Bold);
        }

        [Fact]
        public void AddDefinedNameAddsWorkbookSheetAndMultiAreaNames()
        {
            Apply("{'action':'addDefinedName','definedName':{'name':'Prices','refersTo':'=Data!B2:B3'}}",
                "{'action':'addDefinedName','definedName':{'name':'Local','refersTo':'=Notes!A1','scope':'Notes'}}",
                "{'action':'addDefinedName','definedName':{'name':'Parts','refersTo':'=Data!A1,Data!B2'}}",
                "{'action':'addDefinedName','definedName':{'name':'Lost','refersTo':'=A1','scope':'Nowhere'}}");
            var saved = Saved();
            Assert.Equal("Data!$B$2:$B$3", saved.DefinedName("Prices").RefersTo);
            Assert.Equal("Notes!$A$1", saved.Worksheet("Notes").DefinedName("Local").RefersTo);
            Assert.Equal("Data!$A$1,Data!$B$2", saved.DefinedName("Parts").RefersTo);
            Assert.False(saved.DefinedNames.Contains("Lost"));
        }

        [Fact]
        public void AutofillFillsSeriesCopiesCellsAndFormatsWithOrWithoutValues()
        {
            Apply(new[] { "F", "G", "H" }.SelectMany(c => new[] { "{'action':'cellSave','address':'" + c + "1','value':'1'}", "{'action':'cellSave','address':'" + c + "2','value':'2'}" })
                .Concat(new[] { "{'action':'format','range':'F1:I2','style':{'fontWeight':'Bold'}}", "{'action':'cellSave','address':'I3','value':'kept'}",
                "{'action':'autofill','dataRange':'F1:F2','fillRange':'F3:F5','fillType':'FillSeries'}",
                "{'action':'autofill','dataRange':'G1:G2','fillRange':'G3:G5','fillType':'CopyCells'}",
                "{'action':'autofill','dataRange':'H1:H2','fillRange':'H3:H4','fillType':'FillWithoutFormatting'}",
                "{'action':'autofill','dataRange':'I2','fillRange':'I3','fillType':'FillFormattingOnly','previousCellDetails':[{'rowIndex':2,'colIndex':8,'value':'kept'}]}" }).ToArray());
            var sheet = Data();
            Assert.Equal(new[] { 3.0, 4, 5 }, new[] { 3, 4, 5 }.Select(r => sheet.Cell(r, 6).GetDouble()));
            Assert.True(sheet.Cell("F5").Style.Font.Bold);
            Assert.Equal(new[] { 1.0, 2, 1 }, new[] { 3, 4, 5 }.Select(r => sheet.Cell(r, 7).GetDouble()));
            Assert.Equal(4, sheet.Cell("H4").GetDouble());
            Assert.False(sheet.Cell("H4").Style.Font.Bold);
            Assert.Equal("kept", sheet.Cell("I3").GetString());
            Assert.True(sheet.Cell("I3").Style.Font.Bold);
        }

        [Fact]
        public void ClipboardPastesEachTypeCutsAndPastesExternalCells()
        {
            Apply("{'action':'clipboard','copiedRange':'A1:B2','pastedRange':'G1'}",
                "{'action':'clipboard','copiedRange':'B4','pastedRange':'G4','pasteType':'Values'}",
                "{'action':'clipboard','copiedRange':'B4','pastedRange':'H4','pasteType':'Formulas'}",
                "{'action':'clipboard','copiedRange':'A1','pastedRange':'I1','pasteType':'Formats'}",
                "{'action':'clipboard','copiedRange':'A3','pastedRange':'Notes!C1','copiedInfo':{'isCut':true}}",
                "{'action':'clipboard','pastedRange':'J2','isExternalPaste':true,'pastedCellDetails':[{'rowIndex':4,'colIndex':0,'value':'ext','style':{'fontStyle':'Italic'}},{'rowIndex':5,'colIndex':1,'formula':'=1+1'}]}");
            var saved = Saved();
            var sheet = saved.Worksheet("Data");
            Assert.Equal("Item", sheet.Cell("G1").GetString());
            Assert.True(sheet.Cell("G1").Style.Font.Bold);
            Assert.Equal(12.5, sheet.Cell("H2").GetDouble());
            Assert.Equal(42.5, sheet.Cell("G4").GetDouble());
            Assert.False(sheet.Cell("G4").HasFormula);
            Assert.Equal("SUM(H2:H3)", sheet.Cell("H4").FormulaA1);
            Assert.True(sheet.Cell("I1").IsEmpty() && sheet.Cell("I1").Style.Font.Bold);
            Assert.True(sheet.Cell("A3").IsEmpty());
            Assert.Equal("Book", saved.Worksheet("Notes").Cell("C1").GetString());
            Assert.Equal("ext", sheet.Cell("J2").GetString());
            Assert.True(sheet.Cell("J2").Style.Font.Italic);
            Assert.Equal("1+1", sheet.Cell("K3").FormulaA1);
        }

        [Fact]
        public void ProtectSheetWithPasswordAndSettingsAndProtectWorkbook()
        {
            Apply("{'action':'protectSheet','protectSheetArgs':{'sheetIndex':0,'isProtected':true,'password':'pw','protectSettings':{'formatCells':true,'insertLink':true,'selectCells':true}}}",
                "{'action':'protectSheet','protectSheetArgs':{'sheetIndex':1,'isProtected':true}}",
                "{'action':'protectSheet','protectSheetArgs':{'sheetIndex':1,'isProtected':false}}",
                "{'action':'protectWorkbook','isProtected':true,'password':'book'}");
            var saved = Saved();
            var protection = saved.Worksheet("Data").Protection;
            Assert.True(protection.IsProtected && protection.IsPasswordProtected);
            Assert.True(protection.AllowedElements.HasFlag(XLSheetProtectionElements.FormatCells));
            Assert.True(protection.AllowedElements.HasFlag(XLSheetProtectionElements.InsertHyperlinks));
            Assert.False(protection.AllowedElements.HasFlag(XLSheetProtectionElements.FormatColumns));
            Assert.False(saved.Worksheet("Notes").Protection.IsProtected);
            Assert.True(saved.IsProtected);
        }

        [Fact]
        public void SortingOrdersWithHeaderAndCaseSensitive()
        {
            Apply("{'action':'sorting','range':'A1:B3','sortOptions':{'sortDescriptors':[{'field':'B','order':'Descending'}]}}",
                "{'action':'cellSave','address':'A8','value':'b'}", "{'action':'cellSave','address':'A9','value':'B'}", "{'action':'cellSave','address':'A10','value':'a'}",
                "{'action':'sorting','range':'A8:A10','sortOptions':{'sortDescriptors':[{'field':'A'}],'containsHeader':false,'caseSensitive':true}}");
            var sheet = Data();
            Assert.Equal(new[] { "Item", "Book", "Pen" }, new[] { 1, 2, 3 }.Select(r => sheet.Cell(r, 1).GetString()));
            Assert.Equal(30, sheet.Cell("B2").GetDouble());
            Assert.Equal(new[] { "a", "b", "B" }, new[] { 8, 9, 10 }.Select(r => sheet.Cell(r, 1).GetString()));
        }

        [Fact]
        public void FilterHidesRowsAndIsRemoved()
        {
            Apply("{'action':'filter','range':'A1:B3','predicates':[{'field':'A','operator':'equal','value':'Pen','type':'string'}]}");
            var sheet = Data();
            Assert.True(sheet.AutoFilter.IsEnabled);
            Assert.Equal("A1:B3", sheet.AutoFilter.Range.RangeAddress.ToString());
            Assert.True(sheet.Row(3).IsHidden);
            Apply("{'action':'filter','isFilterRemoved':true}");
            Assert.False(Data().AutoFilter.IsEnabled);
        }

        [Fact]
        public void GridLinesHeadersAndFreezePanesChangeTheView()
        {
            Apply("{'action':'gridLines','sheetIndex':1,'isShow':false}",
                "{'action':'headers','isShow':false}",
                "{'action':'freezePanes','row':2,'column':1}");
            var saved = Saved();
            var view = saved.Worksheet("Data").SheetView;
            Assert.False(saved.Worksheet("Notes").ShowGridLines);
            Assert.True(saved.Worksheet("Data").ShowGridLines);
            Assert.False(saved.Worksheet("Data").ShowRowColHeaders);
            Assert.Equal((2, 1), (view.SplitRow, view.SplitColumn));
            Apply("{'action':'freezePanes','row':0,'column':0}");
            Assert.Equal(0, Data().SheetView.SplitRow);
        }

        [Fact]
        public void SheetIndexIsTakenInTheOrderEachOperationReadsIt()
        {
            // Address operations: SheetIndex, then ActiveSheetIndex; cellDelete: ActiveSheetIndex first;
            // conditional formats: SheetIdx first; a sheet named in the address wins over any index.
            Apply("{'action':'cellSave','address':'C1','sheetIndex':1,'activeSheetIndex':0,'value':'s1'}",
                "{'action':'cellSave','address':'D1','activeSheetIndex':1,'sheetIdx':0,'value':'a1'}",
                "{'action':'cellSave','address':'data!C2','sheetIndex':1,'value':'named'}",
                "{'action':'cellDelete','address':'A1','activeSheetIndex':1,'sheetIndex':0}",
                "{'action':'conditionalFormat','sheetIdx':1,'conditionalFormat':{'type':'Duplicate','range':'A1:A2'}}");
            var saved = Saved();
            var notes = saved.Worksheet("Notes");
            Assert.Equal(("s1", "a1"), (notes.Cell("C1").GetString(), notes.Cell("D1").GetString()));
            Assert.Equal("named", saved.Worksheet("Data").Cell("C2").GetString());
            Assert.True(notes.Cell("A1").IsEmpty());
            Assert.Equal("Item", saved.Worksheet("Data").Cell("A1").GetString());
            Assert.Single(notes.ConditionalFormats);
        }

        [Fact]
        public void AddressesAreNormalisedAndUnknownSheetNamesFallBackToTheIndex()
        {
            Apply("{'action':'format','range':'\\u0027Notes\\u0027!C3:B2','style':{'fontWeight':'Bold'}}",
                "{'action':'cellSave','address':'Missing!E5','sheetIndex':1,'value':'fallback'}");
            var notes = Saved().Worksheet("Notes");
            Assert.True(notes.Cell("B2").Style.Font.Bold && notes.Cell("C3").Style.Font.Bold);
            Assert.False(notes.Cell("D3").Style.Font.Bold);
            Assert.Equal("fallback", notes.Cell("E5").GetString());
        }

        [Theory]
        [InlineData("rgb(0, 128, 255)", 0, 128, 255)]
        [InlineData("rgba(10,0,255,0.5)", 10, 0, 255)]
        [InlineData("#00FF00", 0, 255, 0)]
        [InlineData("red", 255, 0, 0)]
        public void ColoursAreReadFromRgbRgbaHexAndNames(string colour, int r, int g, int b)
        {
            Apply("{'action':'format','range':'A2','style':{'color':'" + colour + "'}}");
            var colorRgb = ((Syncfusion.XlsIO.IExtendedFormat)book.Worksheets[0].Range["A2"].CellStyle).Font.RGBColor;
            Assert.Equal((r, g, b), ((int)colorRgb.R, (int)colorRgb.G, (int)colorRgb.B));
        }

        [Fact]
        public void HarmlessMistakesLeaveTheWorkbookAsItWasAndTheBatchGoesOn()
        {
            Apply("{'action':'cellSave','address':'','value':'none'}",
                "{'action':'cellSave','address':'A1','sheetIndex':7,'value':'none'}",
                "{'action':'format','range':'A2','sheetIndex':-1,'style':{'fontWeight':'Bold'}}",
                "{'action':'merge','sheetIndex':5,'merge':true,'mergeRange':[5,0,6,1]}",
                "{'action':'gridLines','sheetIndex':2,'isShow':false}",
                "{'action':'renameSheet','sheetIndex':2,'value':'Gone'}",
                "{'action':'cellSave','address':'A4','value':'applied'}");
            var saved = Saved();
            var sheet = saved.Worksheet("Data");
            Assert.Equal("Item", sheet.Cell("A1").GetString());
            Assert.False(sheet.Cell("A2").Style.Font.Bold);
            Assert.Single(sheet.MergedRanges);
            Assert.True(sheet.ShowGridLines);
            Assert.Equal(new[] { "Data", "Notes" }, saved.Worksheets.Select(s => s.Name));
            Assert.Equal("applied", sheet.Cell("A4").GetString());
        }
    }
}
