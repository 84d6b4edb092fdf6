/*
 * Tests for saving a workbook described as spreadsheet JSON through Workbook.Save to Xlsx, Xls,
 * Csv and Pdf. Each test builds the JSON inline or loads a fixture and saves it. It then reads the
 * result back with ClosedXML, NPOI, PdfSharpCore or the raw zip parts and checks that values,
 * formulas, styles, layout, validation, conditional formats, links, protection and filters came
 * through. The private helpers at the end wrap the save call and turn the output bytes into a
 * readable workbook, raw part text, range strings or hex colours for comparison.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Syncfusion.EJ2.Spreadsheet;
using Xunit;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// xUnit runs test classes of one collection one after another instead of in parallel, so these
    /// saves never overlap with other tests in WorkbookInstanceCollection.
    /// </summary>
    [Collection(nameof(WorkbookInstanceCollection))]
    public class SaveTests
    {
        /// <summary>
        /// The smallest workbook used here: one sheet "S" whose first row holds the text "a" in A1
        /// and the number "1" in B1, so every format has a known first line or first cells to
        /// check.
        /// </summary>
        private const string TwoCells = """{"sheets": [{"name": "S", "rows": [{"cells": [{"value": "a"}, {"value": "1"}]}]}]}""";

        [Fact]
        public void SaveOfOpenedJsonGivesXlsxWithTheSameValues()
        {
            // Takes the JSON text of the opened fixture workbook, so a file opened and then saved
            // unchanged must keep its values, formula, bold header, merge and second sheet.
            string json = TestFiles.Open(TestFiles.SmallWorkbook(), "Book1.xlsx").GetRawText();
            var result = Workbook.Save(new SaveSettings { JSONData = json, FileName = "Book1", SaveType = SaveType.Xlsx });
            Assert.Equal("Book1.xlsx", result.FileDownloadName);
            // ClosedXML reads the returned stream directly, so FileStream must be positioned at
            // the start of a complete xlsx package.
            using var book = new XLWorkbook(result.FileStream);
            var data = book.Worksheet("Data");
            Assert.Equal("Pen", data.Cell("A2").GetString());
            Assert.Equal(12.5, data.Cell("B2").GetDouble());
            Assert.Equal("SUM(B2:B3)", data.Cell("B4").FormulaA1);
            Assert.True(data.Cell("A1").Style.Font.Bold);
            Assert.True(data.Cell("D1").IsMerged());
            Assert.Equal("second", book.Worksheet("Notes").Cell("A1").GetString());
        }

        /// <summary>
        /// Each case pairs a save type with the download name, MIME type and leading characters
        /// that file type must start with; "PK" is the zip signature of an xlsx package and "a,1"
        /// is TwoCells' first CSV row.
        /// </summary>
        [Theory]
        [InlineData(SaveType.Xlsx, "Book.xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "PK")]
        [InlineData(SaveType.Xls, "Book.xls", "application/vnd.ms-excel", "\u00D0\u00CF\u0011\u00E0")]
        [InlineData(SaveType.Csv, "Book.csv", "text/csv", "a,1")]
        [InlineData(SaveType.Pdf, "Book.pdf", "application/pdf", "%PDF")]
        public void SaveGivesTheFileOfTheSaveTypeNamedWithItsExtension(SaveType type, string name, string contentType, string start)
        {
            // FileName is given as "Book.xlsx" for every type, so the expected names show that the
            // extension is replaced by the one for the save type rather than appended.
            var result = Workbook.Save(new SaveSettings { JSONData = TwoCells, FileName = "Book.xlsx", SaveType = type });
            Assert.Equal((name, contentType), (result.FileDownloadName, result.ContentType));
            var bytes = new MemoryStream();
            result.FileStream.CopyTo(bytes);
            // Latin1 maps each byte to exactly one character, so a binary signature can be
            // compared as a string of the same length.
            Assert.Equal(start, Encoding.Latin1.GetString(bytes.ToArray(), 0, start.Length));
        }

        [Fact]
        public void SaveAsStringGivesDataUriAndAsStreamGivesTheFileBytes()
        {
            // With string as the type argument, Save returns a data URI whose base64 payload
            // follows the first comma.
            string uri = Workbook.Save<string>(new SaveSettings { JSONData = TwoCells, FileName = "B", SaveType = SaveType.Csv });
            Assert.StartsWith("data:text/csv;base64,", uri);
            // The decoded CSV may start with a UTF-8 byte order mark, which is trimmed before the
            // first row is compared.
            Assert.StartsWith("a,1", Encoding.UTF8.GetString(Convert.FromBase64String(uri.Substring(uri.IndexOf(',') + 1))).TrimStart('\uFEFF'));

            // One settings object serves both calls, checking that Save<Stream> and
            // Save<MemoryStream> each return a readable xlsx stream.
            var settings = new SaveSettings { JSONData = TwoCells, FileName = "B", SaveType = SaveType.Xlsx };
            using (var book = new XLWorkbook(Workbook.Save<Stream>(settings)))
            {
                Assert.Equal("a", book.Worksheet("S").Cell("A1").GetString());
            }
            using (var book = new XLWorkbook(Workbook.Save<MemoryStream>(settings)))
            {
                Assert.Equal(1, book.Worksheet("S").Cell("B1").GetDouble());
            }
        }

        [Fact]
        public void SavedXlsxKeepsSheetSettingsSizesAndMerges()
        {
            // The JSON mixes pixel sizes, a reversed selection, a null row, cell and sheet merges,
            // hidden sheets and a top-left cell on the last sheet.
            using var book = SaveXlsx("""
                {"activeSheetIndex": 3, "sheets": [
                 {"name": "Main", "showGridLines": false, "showHeaders": false, "standardHeight": 25, "frozenRows": 1, "frozenColumns": 2,
                  "paneTopLeftCell": "C4", "selectedRange": "C3:B2", "activeCell": "B2",
                  "columns": [{"width": 100}, {"hidden": true}],
                  "rows": [{"height": 30, "cells": [{"value": "x", "colSpan": 2, "rowSpan": 2}]}, null, {"hidden": true}],
                  "mergedCells": [{"address": [4, 0], "rowSpan": 2, "colSpan": 3}]},
                 {"name": "Hidden one", "state": "Hidden"},
                 {"name": "Very", "state": "VeryHidden"},
                 {"name": "Last", "topLeftCell": "D10"}]}
                """);
            // Sheet order in the file follows the JSON array order.
            Assert.Equal(new[] { "Main", "Hidden one", "Very", "Last" }, book.Worksheets.Select(s => s.Name));
            Assert.Equal(new[] { XLWorksheetVisibility.Visible, XLWorksheetVisibility.Hidden, XLWorksheetVisibility.VeryHidden, XLWorksheetVisibility.Visible }, book.Worksheets.Select(s => s.Visibility));
            // activeSheetIndex 3 is zero-based, so the fourth sheet, "Last", must be the active
            // tab.
            Assert.True(book.Worksheet("Last").TabActive);
            Assert.Equal("D10", book.Worksheet("Last").SheetView.TopLeftCellAddress.ToString());
            var main = book.Worksheet("Main");
            Assert.False(main.ShowGridLines);
            Assert.False(main.ShowRowColHeaders);
            // Heights are given in pixels and saved in points at three quarters: standardHeight 25
            // becomes 18.75, and row height 30 becomes 22.5 further down.
            Assert.Equal(18.75, main.RowHeight);
            // frozenRows 1 and frozenColumns 2 become the split row and column of the frozen pane.
            Assert.Equal((1, 2), (main.SheetView.SplitRow, main.SheetView.SplitColumn));
            // The selection "C3:B2" is written corner-reversed and comes back normalized as
            // "B2:C3".
            Assert.Equal("B2:C3", main.SelectedRanges.Single().RangeAddress.ToString());
            // Excel stores column width in character units; multiplying by 7 and adding 5 turns it
            // back into about 100 pixels, the width given.
            Assert.Equal(100, Math.Round(main.Column(1).Width * 7 + 5));
            Assert.True(main.Column(2).IsHidden);
            Assert.Equal(22.5, main.Row(1).Height);
            // The null entry still takes row index 1, so the hidden third JSON row is row 3 in the
            // sheet.
            Assert.True(main.Row(3).IsHidden);
            // The cell's rowSpan 2 and colSpan 2 at A1 give A1:B2; the sheet merge at zero-based
            // address [4, 0] spanning 2 rows and 3 columns gives A5:C6.
            Assert.Equal(new[] { "A1:B2", "A5:C6" }, main.MergedRanges.Select(r => r.RangeAddress.ToString()).OrderBy(a => a));
        }

        [Fact]
        public void SavedXlsxKeepsValuesFormulasFormatsAndStyles()
        {
            // The workbook cellStyle sets a default font, and the rows cover text, currency, date,
            // boolean, plain and array formulas, rich text and border shorthands.
            using var book = SaveXlsx("""
                {"cellStyle": {"fontFamily": "Arial", "fontSize": "10pt"}, "sheets": [{"name": "S",
                 "columns": [null, null, null, {"isLocked": false}],
                 "rows": [
                  {"cells": [{"value": "Item", "style": {"fontWeight": "Bold", "fontStyle": "Italic", "textDecoration": "underline", "color": "#FF0000", "backgroundColor": "#FFFF00", "fontFamily": "Georgia", "fontSize": "14pt"}},
                             {"value": "12.5", "format": "$#,##0.00", "style": {"border": "2px solid #0000FF", "textAlign": "Center", "verticalAlign": "Middle"}},
                             {"value": "Strike", "wrap": true, "isLocked": false, "style": {"textDecoration": "line-through", "textIndent": "16pt", "borderBottom": "1px dashed #00FF00"}},
                             {"value": "plain"}]},
                  {"cells": [{"value": "45000", "format": "m/d/yyyy"}, {"value": "TRUE"}, {"value": "42.5", "formula": "=SUM(B1:B1)"}, {"value": "b", "formula": "=UNIQUE(A1:A2)"}]},
                  {"cells": [{"value": "rich", "richText": [{"text": "ri", "style": {"fontWeight": "Bold"}}, {"text": "ch", "style": {"color": "#00FF00"}}]}, null, {"value": "Item", "formula": "=SORT(A1:B1)"}, null, {"value": "b", "formula": "=SORT(A1:A2)"}]}]}]}
                """);
            var sheet = book.Worksheet("S");
            // "45000" with a date format is saved as a date, and "TRUE" as a boolean rather than
            // text.
            Assert.Equal((XLDataType.Text, XLDataType.Number, XLDataType.DateTime, XLDataType.Boolean), (sheet.Cell("A1").DataType, sheet.Cell("B1").DataType, sheet.Cell("A2").DataType, sheet.Cell("B2").DataType));
            // The dollar sign of the given format is written quoted as a literal.
            Assert.Equal("\"$\"#,##0.00", sheet.Cell("B1").Style.NumberFormat.Format);
            Assert.Equal("m/d/yyyy", sheet.Cell("A2").Style.NumberFormat.Format);
            Assert.Equal("SUM(B1:B1)", sheet.Cell("C2").FormulaA1);
            // UNIQUE and SORT spill results, so they are saved as array formulas with the prefixes
            // Excel uses for newer functions.
            Assert.True(sheet.Cell("D2").HasArrayFormula);
            Assert.Equal("_xlfn.UNIQUE(A1:A2)", sheet.Cell("D2").FormulaA1);
            Assert.True(sheet.Cell("C3").HasArrayFormula);
            Assert.Equal("_xlfn._xlws.SORT(A1:B1)", sheet.Cell("C3").FormulaA1);
            // A source of more rows than are left below the formula stays a formula too.
            Assert.Equal("_xlfn._xlws.SORT(A1:A2)", sheet.Cell("E3").FormulaA1);

            var a1 = sheet.Cell("A1").Style;
            Assert.Equal(("Georgia", 14.0, true, true, XLFontUnderlineValues.Single), (a1.Font.FontName, a1.Font.FontSize, a1.Font.Bold, a1.Font.Italic, a1.Font.Underline));
            Assert.Equal((XLColor.FromHtml("#FF0000"), XLColor.FromHtml("#FFFF00")), (a1.Font.FontColor, a1.Fill.BackgroundColor));
            var b1 = sheet.Cell("B1").Style;
            // A 2px solid border maps to the Medium border style on every side, with the given
            // colour.
            Assert.Equal((XLBorderStyleValues.Medium, XLColor.FromHtml("#0000FF"), XLBorderStyleValues.Medium), (b1.Border.TopBorder, b1.Border.LeftBorderColor, b1.Border.BottomBorder));
            Assert.Equal((XLAlignmentHorizontalValues.Center, XLAlignmentVerticalValues.Center), (b1.Alignment.Horizontal, b1.Alignment.Vertical));
            var c1 = sheet.Cell("C1").Style;
            Assert.Equal((true, true, false, XLBorderStyleValues.Dashed), (c1.Font.Strikethrough, c1.Alignment.WrapText, c1.Protection.Locked, c1.Border.BottomBorder));
            // textIndent 16pt only has to produce some positive indent level, since the conversion
            // to indent steps isn't fixed by this test.
            Assert.True(c1.Alignment.Indent > 0);
            // Each richText run becomes one run of the cell's rich text, keeping its own style.
            Assert.Equal(new[] { "ri", "ch" }, sheet.Cell("A3").GetRichText().Select(t => t.Text));
            Assert.True(sheet.Cell("A3").GetRichText().First().Bold);
            // The workbook's default style reaches unstyled cells, also in a column with its own (unlocked) style.
            Assert.Equal(("Arial", 10.0), (sheet.Cell("A2").Style.Font.FontName, sheet.Cell("A2").Style.Font.FontSize));
            Assert.Equal(("Arial", false), (sheet.Cell("D1").Style.Font.FontName, sheet.Cell("D1").Style.Protection.Locked));
        }

        /// <summary>
        /// Unknown function FOO is dropped to its value unless custom formulas are allowed; an
        /// unbalanced "=SUM(1" falls back to its value even when they are.
        /// </summary>
        [Theory]
        [InlineData("=FOO(1)", false, null)]
        [InlineData("=FOO(1)", true, "FOO(1)")]
        [InlineData("=SUM(1", true, null)]
        public void FormulaThatCantBeKeptIsSavedAsItsValue(string formula, bool allowCustomFormula, string saved)
        {
            // The quoted placeholder "F" is swapped for the formula under test, so only that JSON
            // string changes.
            string json = """{"sheets": [{"name": "S", "rows": [{"cells": [{"value": "7", "formula": "F"}]}]}]}""".Replace("\"F\"", "\"" + formula + "\"");
            using var book = SaveXlsx(json, allowCustomFormula);
            var cell = book.Worksheet("S").Cell("A1");
            // A null expectation means the cell must hold no formula at all.
            Assert.Equal(saved, cell.HasFormula ? cell.FormulaA1 : null);
            if (saved == null)
            {
                // When the formula is dropped, the cell keeps its stored value 7 as a number.
                Assert.Equal(7, cell.GetDouble());
            }
        }

        [Fact]
        public void SavedXlsxKeepsDataValidation()
        {
            // Validation is given three ways: on a whole column, on a single cell and as a
            // sheet-level rule over a range.
            using var book = SaveXlsx("""
                {"sheets": [{"name": "S",
                 "columns": [null, {"validation": {"type": "WholeNumber", "operator": "Between", "value1": "1", "value2": "10"}}],
                 "rows": [{"cells": [{"value": "b", "validation": {"type": "List", "value1": "a,b,c", "inCellDropDown": true}}]}],
                 "validations": [{"type": "Decimal", "operator": "GreaterThan", "value1": "0", "ignoreBlank": false, "range": ["C1:C3"]}]}]}
                """);
            // Each rule uses a different allowed-values kind, so keying by it gives exactly one
            // entry per rule without collisions.
            var rules = book.Worksheet("S").DataValidations.ToDictionary(v => v.AllowedValues);
            // A cell rule covers just that cell, "A1:A1", and a list source is written as one
            // quoted string.
            Assert.Equal(("A1:A1", "\"a,b,c\"", true), (Ranges(rules[XLAllowedValues.List]), rules[XLAllowedValues.List].Value, rules[XLAllowedValues.List].InCellDropdown));
            var column = rules[XLAllowedValues.WholeNumber];
            // A column-level rule covers the full column "B:B", with value1 and value2 as minimum
            // and maximum.
            Assert.Equal(("B:B", XLOperator.Between, "1", "10"), (Ranges(column), column.Operator, column.MinValue, column.MaxValue));
            var range = rules[XLAllowedValues.Decimal];
            // ignoreBlank false must reach the file, since blanks are ignored by default.
            Assert.Equal(("C1:C3", XLOperator.GreaterThan, "0", false), (Ranges(range), range.Operator, range.MinValue, range.IgnoreBlanks));
        }

        /// <summary>
        /// Each case gives a rule and the expected kind, first value, fill colour and font colour;
        /// null means the value or colour isn't checked or the fill must be empty.
        /// </summary>
        [Theory]
        [InlineData("""{"type": "GreaterThan", "value": "20", "cFColor": "RedFT"}""", XLConditionalFormatType.CellIs, "20", "#FFC7CE", "#9C0006")]
        [InlineData("""{"type": "Between", "value": "1,20", "cFColor": "YellowFT"}""", XLConditionalFormatType.CellIs, "1", "#FFEB9C", "#9C6500")]
        [InlineData("""{"type": "EqualTo", "value": "Pen", "cFColor": "RedT"}""", XLConditionalFormatType.CellIs, "\"Pen\"", null, "#9C0006")]
        [InlineData("""{"type": "ContainsText", "value": "oo", "cFColor": "RedF"}""", XLConditionalFormatType.ContainsText, "oo", "#FFC7CE", null)]
        [InlineData("""{"type": "Formula", "value": "=A1>10", "cFColor": "RedFT", "format": {"style": {"color": "#123456"}}}""", XLConditionalFormatType.Expression, "A1>10", null, "#123456")]
        [InlineData("""{"type": "Duplicate", "cFColor": "GreenFT"}""", XLConditionalFormatType.IsDuplicate, null, "#C6EFCE", "#006100")]
        [InlineData("""{"type": "Unique", "cFColor": "GreenFT"}""", XLConditionalFormatType.IsUnique, null, "#C6EFCE", "#006100")]
        [InlineData("""{"type": "AboveAverage", "cFColor": "RedFT"}""", XLConditionalFormatType.Expression, "A1>AVERAGE($A$1:$A$3)", "#FFC7CE", "#9C0006")]
        [InlineData("""{"type": "Bottom10Percentage", "value": "10", "cFColor": "RedF", "format": {"style": {"backgroundColor": "#654321"}}}""", XLConditionalFormatType.Top10, "10", "#654321", null)]
        [InlineData("""{"type": "GYRColorScale"}""", XLConditionalFormatType.ColorScale, null, null, null)]
        [InlineData("""{"type": "BlueDataBar"}""", XLConditionalFormatType.DataBar, null, null, null)]
        [InlineData("""{"type": "ThreeArrows"}""", XLConditionalFormatType.IconSet, null, null, null)]
        public void SavedXlsxKeepsEachKindOfConditionalFormat(string rule, XLConditionalFormatType type, string value, string fill, string font)
        {
            // The rule's opening "{\"type\"" gets a range of A1:A3 in front of it, and the result
            // replaces the only capital R in the template.
            string json = """{"sheets": [{"name": "S", "rows": [{"cells": [{"value": "5"}]}], "conditionalFormats": [R]}]}""".Replace("R", rule.Replace("{\"type\"", "{\"range\": \"A1:A3\", \"type\""));
            using var book = SaveXlsx(json);
            var format = book.Worksheet("S").ConditionalFormats.Single();
            Assert.Equal(("A1:A3", type), (format.Range.RangeAddress.ToString(), format.ConditionalFormatType));
            if (value != null)
            {
                // ClosedXML numbers conditional format values from 1, so Values[1] is the first
                // value.
                Assert.Equal(value, format.Values[1].Value);
            }
            // The Color helper gives "none" when no explicit colour is set, so a null fill means
            // no fill.
            Assert.Equal(fill ?? "none", Color(format.Style.Fill.BackgroundColor));
            if (font != null)
            {
                Assert.Equal(font, Color(format.Style.Font.FontColor));
            }
            else
            {
                // Without an expected font colour, the rule must not carry the red text colour
                // used by the preset colour schemes.
                Assert.NotEqual("#9C0006", Color(format.Style.Font.FontColor));
            }
            if (type == XLConditionalFormatType.ColorScale)
            {
                // The three colours of the green-yellow-red scale, read low to high.
                Assert.Equal(new[] { "#F8696B", "#FFEB84", "#63BE7B" }, format.Colors.Values.Select(c => Color(c)));
            }
            if (type == XLConditionalFormatType.IconSet)
            {
                Assert.Equal(XLIconSetStyle.ThreeArrows, format.IconSetStyle);
            }
            if (type == XLConditionalFormatType.Top10)
            {
                // Bottom10Percentage is a Top10 rule flagged both as bottom and as percent.
                Assert.Equal((true, true), (format.Bottom, format.Percent));
            }
        }

        [Fact]
        public void SavedXlsxKeepsLinksNotesImagesAndNames()
        {
            // $$ makes the raw string interpolate only doubled braces, so the image data URI is
            // inserted while single JSON braces stay literal.
            using var book = SaveXlsx($$"""
                {"definedNames": [{"name": "Prices", "refersTo": "=S!$B$1:$B$2", "scope": "Workbook"},
                                  {"name": "Local", "refersTo": "=S!A1", "scope": "T"},
                                  {"name": "Both", "refersTo": "=S!$A$1:$A$2,T!$C$1:$C$2", "scope": "Workbook"}],
                 "sheets": [{"name": "S",
                  "rows": [{"cells": [{"value": "site", "hyperlink": "https://example.com"}, {"value": "1", "notes": "cell note"},
                                      {"image": [{"src": "{{TestFiles.PngDataUri}}", "height": 20, "width": 30, "top": 0, "left": 0}]}]}],
                  "hyperLinks": [{"address": "T!A1", "range": [3, 3]}],
                  "notes": [{"text": "shown note", "isVisible": true, "address": [4, 4]}],
                  "imageColl": [{"src": "{{TestFiles.PngDataUri}}", "height": 10, "width": 12, "top": 40, "left": 10, "address": [2, 0]}],
                  "formControls": [{"type": "CheckBox", "rowIndex": 5, "colIndex": 1, "height": 20, "width": 60, "text": "Done", "value": "Checked"}]},
                 {"name": "T"}]}
                """);
            var sheet = book.Worksheet("S");
            // A cell hyperlink to a URL becomes an external link, while the sheet-level link at
            // zero-based [3, 3] lands on D4 as an internal address.
            Assert.Equal(new Uri("https://example.com"), sheet.Cell("A1").GetHyperlink().ExternalAddress);
            Assert.Equal("T!A1", sheet.Cell("D4").GetHyperlink().InternalAddress);
            // A cell note is hidden by default; the sheet note at [4, 4] lands on E5 and keeps
            // isVisible.
            Assert.Equal(("cell note", false), (sheet.Cell("B1").GetComment().Text, sheet.Cell("B1").GetComment().Visible));
            Assert.Equal(("shown note", true), (sheet.Cell("E5").GetComment().Text, sheet.Cell("E5").GetComment().Visible));
            // Sorting by width descending puts the 30x20 cell image before the 12x10 image from
            // imageColl.
            Assert.Equal(new[] { (30, 20), (12, 10) }, sheet.Pictures.Select(p => (p.Width, p.Height)).OrderByDescending(p => p.Item1));
            Assert.Equal("S!$B$1:$B$2", book.DefinedNames.Single(n => n.Name == "Prices").RefersTo);
            Assert.Equal("S!$A$1:$A$2,T!$C$1:$C$2", book.DefinedNames.Single(n => n.Name == "Both").RefersTo);
            // The name scoped to "T" is defined on sheet T, and its relative reference A1 is saved
            // as absolute $A$1.
            Assert.Equal("S!$A$1", book.Worksheet("T").DefinedNames.Single().RefersTo);
        }

        [Fact]
        public void ImageOfALocalAddressIsNotFetched()
        {
            // A local listener serves the image; the task it returns as served completes only if a
            // request arrives.
            var (listener, url, served) = TestFiles.Serve(TestFiles.Png);
            using (listener)
            {
                string json = """{"sheets": [{"name": "S", "rows": [{"cells": [{"image": [{"src": "URLa.png", "height": 20, "width": 30}]}]}]}]}""";
                // Saving must fail with an HTTP error for this local image URL rather than embed
                // the served bytes.
                Assert.Throws<System.Net.Http.HttpRequestException>(() => SaveXlsx(json.Replace("URL", url)).Dispose());
                // The listener never completed a request, so the save refused the local address
                // before any request reached the listener.
                Assert.False(served.IsCompleted);
            }
        }

        [Fact]
        public void SavedXlsxKeepsSheetAndWorkbookProtection()
        {
            // Sheet P is protected with a plain password and chosen permissions; sheet H carries a
            // ready hash, salt and spin count and no permissions.
            using var book = SaveXlsx("""
                {"password": "52227", "sheets": [
                 {"name": "P", "isProtected": true, "password": "pw", "protectSettings": {"selectCells": true, "formatCells": true, "formatColumns": true, "insertLink": true}},
                 {"name": "H", "isProtected": true, "protectSettings": {}, "hashValue": "AAECAwQFBgcICQoLDA0ODw==", "saltValue": "EBESExQVFhcYGRobHB0eHw==", "spinCount": 1000}]}
                """, out byte[] bytes);
            var p = book.Worksheet("P").Protection;
            Assert.True(p.IsPasswordProtected);
            // selectCells maps to SelectEverything, and the other three flags map to their own
            // elements.
            Assert.Equal(XLSheetProtectionElements.FormatCells | XLSheetProtectionElements.FormatColumns | XLSheetProtectionElements.InsertHyperlinks | XLSheetProtectionElements.SelectEverything, p.AllowedElements);
            Assert.Equal(XLSheetProtectionElements.None, book.Worksheet("H").Protection.AllowedElements);
            // The given hash, salt and spin count must be written into the sheet's XML unchanged,
            // which ClosedXML's model doesn't expose.
            Assert.Contains("hashValue=\"AAECAwQFBgcICQoLDA0ODw==\" saltValue=\"EBESExQVFhcYGRobHB0eHw==\" spinCount=\"1000\"", Part(bytes, "xl/worksheets/sheet2.xml"));
            Assert.True(book.IsProtected);

            SaveXlsx("""{"hashValue": "AAECAwQFBgcICQoLDA0ODw==", "saltValue": "EBESExQVFhcYGRobHB0eHw==", "sheets": [{"name": "S"}]}""", out bytes).Dispose();
            // When only workbook hash and salt are given, the file gets them as given with a spin
            // count of 500.
            Assert.Contains("workbookHashValue=\"AAECAwQFBgcICQoLDA0ODw==\" workbookSaltValue=\"EBESExQVFhcYGRobHB0eHw==\" workbookSpinCount=\"500\"", Part(bytes, "xl/workbook.xml"));
        }

        /// <summary>
        /// Each case filters rows 2 to 5 after the saved sort, which orders data by Num descending:
        /// z 4, x 3, y 2, x 1; equal "x" leaves 3 then 1, Num between 1 and 4 leaves 3 then 2, and
        /// the date matches the two rows holding 45293.
        /// </summary>
        [Theory]
        [InlineData("""{"column": [0], "criteria": ["equal"], "value": ["x"], "dataType": ["string"]}""", "x,x", "3,1")]
        [InlineData("""{"column": [1, 1], "criteria": ["greaterthan", "lessthan"], "value": [1, 4], "dataType": ["custom", "custom"], "predicates": ["and", "and"]}""", "x,y", "3,2")]
        [InlineData("""{"column": [2], "criteria": ["equal"], "value": ["1/2/2024 00:00:00"], "dataType": ["date"]}""", "x,y", "3,2")]
        public void SavedXlsxKeepsFilterAndSort(string filter, string shownKeys, string shownNumbers)
        {
            // Each filter string has one opening brace, so this Replace adds the sheet index and
            // filter range to that filter object only.
            string json = """
                {"filterCollection": [F], "sortCollection": [{"sheetIndex": 0, "columnIndex": 1, "order": "Descending", "sortRange": "A1:C5"}],
                 "sheets": [{"name": "S", "rows": [{"cells": [{"value": "Key"}, {"value": "Num"}, {"value": "Day"}]},
                  {"cells": [{"value": "x"}, {"value": "1"}, {"value": "45292", "format": "m/d/yyyy"}]},
                  {"cells": [{"value": "y"}, {"value": "2"}, {"value": "45293", "format": "m/d/yyyy"}]},
                  {"cells": [{"value": "x"}, {"value": "3"}, {"value": "45293", "format": "m/d/yyyy"}]},
                  {"cells": [{"value": "z"}, {"value": "4"}, {"value": "45294", "format": "m/d/yyyy"}]}]}]}
                """.Replace("[F]", "[" + filter.Replace("{", "{\"sheetIndex\": 0, \"filterRange\": \"A1:C5\", ") + "]");
            using var book = SaveXlsx(json);
            var sheet = book.Worksheet("S");
            Assert.Equal("A1:C5", sheet.AutoFilter.Range.RangeAddress.ToString());
            // Enumerable.Range(2, 4) checks sheet rows 2 to 5, the data rows under the header.
            var shown = Enumerable.Range(2, 4).Where(r => !sheet.Row(r).IsHidden).ToArray();
            Assert.Equal(shownKeys, string.Join(",", shown.Select(r => sheet.Cell(r, 1).GetString())));
            Assert.Equal(shownNumbers, string.Join(",", shown.Select(r => sheet.Cell(r, 2).GetString())));
        }

        [Fact]
        public void CsvHasTheCellsWithTheListSeparator()
        {
            // The listSeparator key is put at the front of TwoCells' root object.
            string json = TwoCells.Replace("{\"sheets\"", "{\"listSeparator\": \";\", \"sheets\"");
            string csv = Encoding.UTF8.GetString(SaveBytes(json, SaveType.Csv)).TrimStart('\uFEFF');
            // A BOM is trimmed and a trailing carriage return dropped, so only the separator
            // between the two cells is compared.
            Assert.Equal("a;1", csv.Split('\n')[0].TrimEnd('\r'));
        }

        [Fact]
        public void PdfHasTheOrientationAskedAndEachSheetOnOnePageWhenAsked()
        {
            // Sixty rows make the first sheet longer than one page, so fitSheetOnOnePage is what
            // keeps it to a single page.
            string rows = string.Join(",", Enumerable.Range(1, 60).Select(i => "{\"cells\": [{\"value\": \"row " + i + "\"}]}"));
            string json = "{\"sheets\": [{\"name\": \"Long\", \"rows\": [" + rows + "]}, {\"name\": \"Short\", \"rows\": [{\"cells\": [{\"value\": \"s\"}]}]}]}";
            using var pdf = PdfSharpCore.Pdf.IO.PdfReader.Open(new MemoryStream(SaveBytes(json, SaveType.Pdf, """{"orientation": "Landscape", "fitSheetOnOnePage": true}""")), PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import);
            // Two pages means one per sheet.
            Assert.Equal(2, pdf.PageCount);
            // Landscape is checked as every page being wider than it is tall.
            Assert.All(pdf.Pages.Cast<PdfSharpCore.Pdf.PdfPage>(), page => Assert.True(page.Width.Point > page.Height.Point));
        }

        [Fact]
        public void FormulasOfNewerExcelFunctionsStayFormulas()
        {
            using var book = SaveXlsx("""
                {"sheets": [{"name": "S", "rows": [{"cells": [{"value": "a"}, {"value": "2"}]}, {"cells": [{"value": "b"}, {"value": "5"}]},
                 {"cells": [{"value": "b", "formula": "=FILTER(A1:A2,B1:B2>3)"}, {"value": "3", "formula": "=DAYS(B2,B1)"}, {"value": "a", "formula": "=XLOOKUP(2,B1:B2,A1:A2)"},
                            {"value": "big", "formula": "=IFS(B2>3,\"big\",TRUE,\"small\")"}, {"value": "a,b", "formula": "=TEXTJOIN(\",\",TRUE,A1:A2)"},
                            {"value": "two", "formula": "=_xlfn.SWITCH(B1,2,\"two\",\"other\")"}, {"value": "1", "formula": "=sequence(2)"},
                            {"value": "a", "formula": "=VSTACK(A1,A2)"}, {"value": "a", "formula": "=_xlfn.TEXTBEFORE(A1,\"x\")"}]}]}]}
                """);
            // Each stays a formula, stored with the prefix that Excel gives it in files.
            Assert.Equal(new[] { "_xlfn._xlws.FILTER(A1:A2,B1:B2>3)", "_xlfn.DAYS(B2,B1)", "_xlfn.XLOOKUP(2,B1:B2,A1:A2)", "_xlfn.IFS(B2>3,\"big\",TRUE,\"small\")",
                "_xlfn.TEXTJOIN(\",\",TRUE,A1:A2)", "_xlfn.SWITCH(B1,2,\"two\",\"other\")", "_xlfn.SEQUENCE(2)", "_xlfn.VSTACK(A1,A2)", "_xlfn.TEXTBEFORE(A1,\"x\")" },
                book.Worksheet("S").Row(3).Cells(1, 9).Select(c => c.FormulaA1));
        }

        /// <summary>
        /// Every save here uses the file name "Book" and passes PDF layout and the custom-formula
        /// flag through unchanged.
        /// </summary>
        private static byte[] SaveBytes(string json, SaveType type, string pdfLayout = null, bool allowCustomFormula = false)
        {
            return TestFiles.SaveBytes(new SaveSettings { JSONData = json, FileName = "Book", SaveType = type, PdfLayoutSettings = pdfLayout, AllowCustomFormula = allowCustomFormula });
        }

        private static XLWorkbook SaveXlsx(string json, bool allowCustomFormula = false)
        {
            return SaveXlsx(json, out _, allowCustomFormula);
        }

        /// <summary>
        /// Returns the raw bytes as well, so tests can read package parts that the ClosedXML model
        /// doesn't expose.
        /// </summary>
        private static XLWorkbook SaveXlsx(string json, out byte[] bytes, bool allowCustomFormula = false)
        {
            bytes = SaveBytes(json, SaveType.Xlsx, null, allowCustomFormula);
            return new XLWorkbook(new MemoryStream(bytes));
        }

        /// <summary>
        /// Joins all ranges a validation rule covers with spaces, giving "A1:A1" for a single cell.
        /// </summary>
        private static string Ranges(IXLDataValidation validation)
        {
            return string.Join(" ", validation.Ranges.Select(r => r.RangeAddress.ToString()));
        }

        /// <summary>
        /// An xlsx file is a zip package, so a part such as "xl/workbook.xml" is read as text
        /// straight from its entry.
        /// </summary>
        private static string Part(byte[] xlsx, string name)
        {
            using var zip = new ZipArchive(new MemoryStream(xlsx));
            using var reader = new StreamReader(zip.GetEntry(name).Open());
            return reader.ReadToEnd();
        }

        private static string Color(XLColor color)
        {
            // ToArgb formatted as X8 gives eight hex digits with alpha first; Substring(2) drops
            // the alpha, so opaque red becomes "#FF0000".
            return color.ColorType == XLColorType.Color ? "#" + color.Color.ToArgb().ToString("X8").Substring(2) : "none";
        }

        [Fact]
        public void SavedXlsKeepsStylesNamesAndFormulasOverNames()
        {
            // Checks the Xls path with a workbook-level name used inside a formula, plus font,
            // fill, border and alignment styles.
            byte[] bytes = SaveBytes("""
                {"definedNames": [{"name": "PriceList", "refersTo": "=S!$B$1:$B$2", "scope": "Workbook"}], "sheets": [{"name": "S", "rows": [
                  {"cells": [{"value": "Item", "style": {"fontWeight": "Bold", "fontStyle": "Italic", "color": "#FF0000", "backgroundColor": "#123456", "fontFamily": "Georgia"}},
                             {"value": "12.5", "style": {"borderBottom": "2px solid #0000FF", "textAlign": "Center", "verticalAlign": "Top"}}]},
                  {"cells": [{"value": "Total", "wrap": true}, {"value": "30"}, {"value": "42.5", "formula": "=SUM(PriceList)"}]}]}]}
                """, SaveType.Xls);
            using var xls = new NPOI.HSSF.UserModel.HSSFWorkbook(new MemoryStream(bytes));
            // Xls cells store colour palette indexes, so each index is looked up in the workbook
            // palette to compare the actual RGB hex.
            string Rgb(short index) => Convert.ToHexString(xls.GetCustomPalette().GetColor(index).RGB);
            var sheet = xls.GetSheet("S");
            var a1 = sheet.GetRow(0).GetCell(0).CellStyle;
            var font = a1.GetFont(xls);
            Assert.Equal(("Georgia", true, true), (font.FontName, font.IsBold, font.IsItalic));
            Assert.Equal(("FF0000", "123456"), (Rgb(font.Color), Rgb(a1.FillForegroundColor)));
            var b1 = sheet.GetRow(0).GetCell(1).CellStyle;
            // As in xlsx, a 2px solid border comes out as Medium.
            Assert.Equal((NPOI.SS.UserModel.BorderStyle.Medium, "0000FF"), (b1.BorderBottom, Rgb(b1.BottomBorderColor)));
            Assert.Equal((NPOI.SS.UserModel.HorizontalAlignment.Center, NPOI.SS.UserModel.VerticalAlignment.Top), (b1.Alignment, b1.VerticalAlignment));
            Assert.True(sheet.GetRow(1).GetCell(0).CellStyle.WrapText);
            Assert.Equal("S!$B$1:$B$2", xls.GetName("PriceList").RefersToFormula);
            // The formula keeps the defined name as written and also stores its given value 42.5
            // as the cached result.
            Assert.Equal(("SUM(PriceList)", 42.5), (sheet.GetRow(1).GetCell(2).CellFormula, sheet.GetRow(1).GetCell(2).NumericCellValue));
        }
    }
}
