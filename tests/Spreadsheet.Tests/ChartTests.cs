/*
 * Runs chart, picture and threaded-comment operations end to end on a freshly opened small
 * workbook. Each test sends client operation JSON through Apply, saves the workbook, reads it back
 * through Workbook.Open and checks the JSON of its first sheet. The last two tests go the other
 * way: they save client JSON with Workbook.Save and reopen the bytes. Positions come back in
 * pixels. In these tests a row is 20 pixels and a column 64, so cell D5 sits at top 80, left 192.
 * Addresses in the returned JSON are zero-based [row,column] pairs.
 */
using System;
using System.Linq;
using System.Text.Json;
using Syncfusion.EJ2.Spreadsheet;
using Syncfusion.XlsIO;
using Xunit;
using static Spreadsheet.Tests.TestFiles;

namespace Spreadsheet.Tests
{
    /// <summary>
    /// Charts, pictures and threaded comments: UpdateAction on TestFiles.SmallWorkbook (Data!A1:B3 holds a header row
    /// and a label column) opened by the stand-in, the workbook saved and read back through Workbook.Open, and
    /// Workbook.Save of the client's JSON.
    /// </summary>
    [Collection(nameof(WorkbookInstanceCollection))]
    public class ChartTests
    {
        /// <summary>
        /// The shared chart is a Column chart over Data!A1:B3, anchored at D5, 300 by 400 pixels
        /// and titled First. Tests make a second chart from it by swapping the id, the title and
        /// the anchor. Its anchor D20 puts that chart's top at 19 × 20 = 380 pixels.
        /// </summary>
        private const string Chart = "{'action':'insertChart','chartArgs':{'id':'c1','type':'Column','range':'Data!A1:B3','posRange':'Data!D5','title':'First','height':300,'width':400}}";

        /// <summary>
        /// A thread on A2 with one reply, each with an ISO creation time. Summary renders it as the
        /// root's author and text followed by the reply in brackets.
        /// </summary>
        private const string Thread = "{'action':'addComment','address':'Data!A2','comment':{'text':'Check','author':'Ann','createdTime':'2024-05-01T10:00:00Z','replies':[{'text':'Done','author':'Bob','createdTime':'2024-05-02T10:00:00Z'}]}}";

        /// <summary>
        /// xUnit makes a new class instance for every test, so each test starts from an untouched
        /// copy of the small workbook and no operations carry over.
        /// </summary>
        private readonly IWorkbook book = TestFiles.OpenWithEngine(TestFiles.SmallWorkbook());

        private void Apply(params string[] operations) => TestFiles.Apply(book, operations);

        // The workbook saved as a host saves it, then opened by Workbook.Open: the JSON of its first sheet.
        private JsonElement Opened() => Open(Save(book), "Book.xlsx").GetProperty("sheets")[0];

        // The opened sheet's charts, or none.
        private JsonElement[] Charts() => Opened().TryGetProperty("chartColl", out var charts) ? charts.EnumerateArray().ToArray() : new JsonElement[0];

        // The JSON saved by Workbook.Save as xlsx, then opened by Workbook.Open: the JSON of its first sheet.
        private static JsonElement SavedAndOpened(string json)
        {
            // Operations are written with single quotes. Swapping every ' for a double quote makes
            // the text valid JSON before Workbook.Save reads it, so text values here cannot
            // contain apostrophes.
            byte[] bytes = SaveBytes(new SaveSettings { JSONData = json.Replace('\'', '"'), FileName = "Book", SaveType = SaveType.Xlsx });
            return Open(bytes, "Book.xlsx").GetProperty("sheets")[0];
        }

        /// <summary>
        /// Reads top, left, height and width in that fixed order and gives 0 for any the JSON
        /// leaves out. The expected arrays such as {80, 192, 300, 400} rely on this order.
        /// </summary>
        private static double[] Box(JsonElement element) => new[] { "top", "left", "height", "width" }.Select(n => element.TryGetProperty(n, out var v) ? v.GetDouble() : 0).ToArray();

        // A thread as text: author: text, resolved mark, then the replies.
        private static string Summary(JsonElement comment)
        {
            // A missing replies list becomes an empty string, which is why a thread without
            // replies renders as "author: text []".
            string replies = comment.TryGetProperty("replies", out var list) ? string.Join(" | ", list.EnumerateArray().Select(r => Text(r, "author") + ": " + Text(r, "text"))) : "";
            // The resolved mark is added only when isResolved reads back as the text true.
            return Text(comment, "author") + ": " + Text(comment, "text") + (Text(comment, "isResolved") == "true" ? " (resolved)" : "") + " [" + replies + "]";
        }

        [Fact]
        public void ChartImageAndThreadAddedByUpdateActionComeBackThroughOpen()
        {
            // The chart is anchored at D5, the picture at F2 and the thread at A2. The assertions
            // below check these three places as pixels and as zero-based addresses.
            Apply("{'action':'insertChart','chartArgs':{'id':'c1','type':'StackingColumn','range':'Data!A1:B3','posRange':'Data!D5','height':300.7,'width':400,'title':'Sales'," +
                    "'primaryXAxis':{'title':'Item'},'primaryYAxis':{'title':'Price'},'legendSettings':{'visible':true,'position':'Top'}}}",
                "{'action':'insertImage','imageData':'" + PngDataUri + "','range':'Data!F2','imageArgs':{'id':'img1','currentHeight':40,'currentWidth':50}}",
                Thread);
            var sheet = Opened();

            var chart = sheet.GetProperty("chartColl")[0];
            Assert.Equal(("StackingColumn", "Data!A1:B3", "Sales"), (Text(chart, "type"), Text(chart, "range"), Text(chart, "title")));
            // Top 80 and left 192 are D5's corner: four 20-pixel rows and three 64-pixel columns.
            // The requested height of 300.7 comes back as 300, so the fraction is dropped rather
            // than rounded up.
            Assert.Equal(new double[] { 80, 192, 300, 400 }, Box(chart));
            // Zero-based row 4, column 3 is D5.
            Assert.Equal("[4,3]", Text(chart, "address"));
            Assert.Equal(("Item", "Price"), (Text(chart.GetProperty("primaryXAxis"), "title"), Text(chart.GetProperty("primaryYAxis"), "title")));
            Assert.Equal("Top", Text(chart.GetProperty("legendSettings"), "position"));

            var image = sheet.GetProperty("imageColl")[0];
            // F2 lies one row down (20 pixels) and five columns across (5 × 64 = 320). The height
            // and width are the currentHeight and currentWidth given on insert.
            Assert.Equal(new double[] { 20, 320, 40, 50 }, Box(image));
            Assert.Equal("[1,5]", Text(image, "address"));
            // src is a data URI. The part after its comma must be the same PNG bytes in base64
            // that were inserted.
            Assert.Equal(Convert.ToBase64String(Png), Text(image, "src").Split(',')[1]);

            var comment = sheet.GetProperty("comments")[0];
            Assert.Equal("Ann: Check [Bob: Done]", Summary(comment));
            Assert.Equal("[1,0]", Text(comment, "address"));
            // The reply's time is compared in UTC, so the check does not depend on the test
            // machine's time zone.
            Assert.Equal(new DateTime(2024, 5, 2, 10, 0, 0, DateTimeKind.Utc), comment.GetProperty("replies")[0].GetProperty("createdTime").GetDateTime().ToUniversalTime());
        }

        [Theory]
        [InlineData("Column", false)]
        [InlineData("StackingColumn", false)]
        [InlineData("StackingColumn100", false)]
        [InlineData("Bar", false)]
        [InlineData("StackingBar", false)]
        [InlineData("StackingBar100", false)]
        [InlineData("Line", false)]
        [InlineData("Line", true)]
        [InlineData("StackingLine", false)]
        [InlineData("StackingLine", true)]
        [InlineData("StackingLine100", false)]
        [InlineData("StackingLine100", true)]
        [InlineData("Area", false)]
        [InlineData("StackingArea", false)]
        [InlineData("StackingArea100", false)]
        [InlineData("Pie", false)]
        [InlineData("Doughnut", false)]
        [InlineData("Scatter", false)]
        [InlineData("Scatter", true)]
        public void InsertChartKeepsEachTypeThroughSaveAndOpen(string type, bool markers)
        {
            // Marker settings are added only on the rows that ask for them. Scatter with markers
            // is one of those rows, yet by the check below its markers do not come back.
            string markerSettings = markers ? ",'markerSettings':{'visible':true,'shape':'Diamond','size':7}" : "";
            Apply("{'action':'insertChart','chartArgs':{'id':'c1','type':'" + type + "','range':'Data!A1:B3'" + markerSettings + "}}");
            var chart = Charts().Single();
            Assert.Equal(type, Text(chart, "type"));
            // Markers come back for line types only.
            Assert.Equal(markers && type.Contains("Line"), chart.TryGetProperty("markerSettings", out _));
        }

        [Fact]
        public void InsertChartAppliesLabelsMarkersAxesAndSeriesInRows()
        {
            // The chart asks for series in rows, a hidden legend, top data labels, coloured
            // triangle markers and a hidden X axis. The X axis keeps its gridlines but has no tick
            // lines, and the Y axis has 0px labels and zero-width gridlines.
            Apply("{'action':'insertChart','chartArgs':{'id':'c1','type':'Line','range':'Data!A1:B3','isSeriesInRows':true,'legendSettings':{'visible':false}," +
                "'dataLabelSettings':{'visible':true,'position':'Top'},'markerSettings':{'visible':true,'shape':'Triangle','size':9,'fill':'#FF0000','border':{'color':'#0000FF'}}," +
                "'primaryXAxis':{'visible':false,'majorGridLines':{'width':1},'majorTickLines':{'width':0}},'primaryYAxis':{'labelStyle':{'size':'0px'},'majorGridLines':{'width':0}}}}");
            var chart = Charts().Single();
            Assert.Equal(("Data!A1:B3", "true"), (Text(chart, "range"), Text(chart, "isSeriesInRows")));
            Assert.Equal("false", Text(chart.GetProperty("legendSettings"), "visible"));
            Assert.Equal("Top", Text(chart.GetProperty("dataLabelSettings"), "position"));
            var marker = chart.GetProperty("markerSettings");
            Assert.Equal(("Triangle", "9", "#FF0000", "#0000FF"), (Text(marker, "shape"), Text(marker, "size"), Text(marker, "fill"), Text(marker.GetProperty("border"), "color")));
            var x = chart.GetProperty("primaryXAxis");
            // A tick-line width of 0 on the X axis is kept as 0. This differs from the Y axis,
            // where a gridline width of 0 drops the entry.
            Assert.Equal(("false", "1", "0"), (Text(x, "visible"), Text(x.GetProperty("majorGridLines"), "width"), Text(x.GetProperty("majorTickLines"), "width")));
            var y = chart.GetProperty("primaryYAxis");
            Assert.Equal("0px", Text(y.GetProperty("labelStyle"), "size"));
            // A gridline width of 0 means no gridlines, so the Y axis comes back without a
            // majorGridLines entry.
            Assert.False(y.TryGetProperty("majorGridLines", out _));
        }

        [Fact]
        public void InsertChartPutsTopAndBottomLabelsOfColumnsBarsAndPiesWhereTheTypeAllows()
        {
            // Adds three copies of the shared chart as Column, StackingBar and Pie. Zip pairs each
            // type with its label position: Top, Bottom and Bottom.
            Apply(new[] { "Column", "StackingBar", "Pie" }.Zip(new[] { "Top", "Bottom", "Bottom" }, (type, position) =>
                Chart.Replace("'Column'", "'" + type + "'").Replace("'title'", "'dataLabelSettings':{'visible':true,'position':'" + position + "'},'title'")).ToArray());
            var charts = book.Worksheets[0].Charts;
            // Checked on the open workbook, not on a saved copy. Top on a column becomes Inside
            // and Bottom on a stacked bar becomes InsideBase. Bottom on a pie becomes Automatic.
            Assert.Equal(new[] { ExcelDataLabelPosition.Inside, ExcelDataLabelPosition.InsideBase, ExcelDataLabelPosition.Automatic },
                Enumerable.Range(0, 3).Select(i => charts[i].Series[0].DataPoints.DefaultDataPoint.DataLabels.Position));
        }

        [Theory]
        [InlineData("'id':'C2'", "First")]
        [InlineData("'id':'other','top':82,'left':190,'height':301,'width':402", "Second")]
        [InlineData("'id':'other','top':95,'left':192", "First,Second")]
        [InlineData("'id':'other','posRange':'Notes!A1'", "First,Second")]
        public void DeleteChartFindsTheChartByIdThenByPosition(string args, string left)
        {
            // This makes two charts: First at D5 (top 80, left 192) and Second at D20 (top 380),
            // both 300 by 400.
            Apply(Chart, Chart.Replace("'c1'", "'c2'").Replace("First", "Second").Replace("D5", "D20"));
            // The id is matched without regard to case, so C2 finds c2. Failing that, the place is
            // compared: 82/190 is 2 pixels off First's corner and deletes it, while 95/192 is 15
            // pixels off and deletes nothing. A posRange on another sheet matches neither chart.
            Apply("{'action':'deleteChart','chartArgs':{" + args + "}}");
            Assert.Equal(left, string.Join(",", Charts().Select(c => Text(c, "title"))));
        }

        [Fact]
        public void DeleteChartRemovesTheOnlyChartWhenNothingMatches()
        {
            // With one chart and no position to compare, that chart is the one deleted even though
            // its id does not match.
            Apply(Chart, "{'action':'deleteChart','chartArgs':{'id':'other'}}");
            Assert.Empty(Charts());
        }

        [Fact]
        public void DeleteKeepsTheOnlyChartAndPictureWhenNeitherIdNorPlaceMatches()
        {
            // Here positions are given and match nothing: 300/10 against the chart's 80/192, and
            // 200/128 against the picture's 40/128. So both stay, unlike the case above where no
            // position was given.
            Apply(Chart, "{'action':'insertImage','imageData':'" + PngDataUri + "','imageArgs':{'id':'img1','currentTop':40,'currentLeft':128,'currentHeight':10,'currentWidth':10}}",
                "{'action':'deleteChart','chartArgs':{'id':'other','top':300,'left':10}}",
                "{'action':'deleteImage','id':'other','imageTop':200,'imageLeft':128}");
            var sheet = Opened();
            Assert.Equal((1, 1), (sheet.GetProperty("chartColl").GetArrayLength(), sheet.GetProperty("imageColl").GetArrayLength()));
        }

        [Theory]
        [InlineData("'id':'c1'")]
        [InlineData("'id':'other','prevTop':84,'prevLeft':190,'prevHeight':300,'prevWidth':400")]
        public void ChartRefreshMovesAndResizesTheChartFoundByIdOrPreviousPlace(string find)
        {
            Apply(Chart, Chart.Replace("'c1'", "'c2'").Replace("First", "Second").Replace("D5", "D20"));
            // A currentWidth of 0 keeps the chart's 400 and currentLeft 10.6 is rounded to 11. The
            // second row finds First by prevTop 84 and prevLeft 190, which are 4 and 2 pixels off
            // its 80/192.
            Apply("{'action':'chartRefresh','chartRefreshArgs':{" + find + ",'sheetIdx':0,'currentTop':0,'currentLeft':10.6,'currentHeight':150,'currentWidth':0}}");
            var chart = Charts().Single(c => Text(c, "title") == "First");
            Assert.Equal(new double[] { 0, 11, 150, 400 }, Box(chart));
            // Top 0 and left 11 lie inside the first row and column, so the anchor becomes [0,0].
            Assert.Equal("[0,0]", Text(chart, "address"));
        }

        [Theory]
        [InlineData("'chartType':'StackingBar','switchRowColumn':true", "StackingBar", "true")]
        [InlineData("'chartType':'barstacked100'", "StackingBar100", null)]
        [InlineData("'chartType':'unknown','switchRowColumn':false", "Column", null)]
        public void ChartDesignChangesTypeAndSwitchesRowsAndColumns(string args, string type, string inRows)
        {
            // The id ' C1_overlay ' still finds c1, so surrounding spaces, the _overlay suffix and
            // letter case are ignored.
            Apply(Chart, "{'action':'chartDesign','chartDesignArgs':{'id':' C1_overlay '," + args + "}}");
            var chart = Charts().Single();
            // isSeriesInRows is absent (null) unless switchRowColumn was true. barstacked100 maps
            // to StackingBar100, and an unknown name leaves the chart a Column.
            Assert.Equal((type, "Data!A1:B3", inRows), (Text(chart, "type"), Text(chart, "range"), Text(chart, "isSeriesInRows")));
        }

        [Theory]
        [InlineData("{'action':'deleteImage','id':'IMG1'}", 1)]
        [InlineData("{'action':'deleteImage','id':'other','imageTop':44,'imageLeft':130}", 1)]
        [InlineData("{'action':'deleteImage','id':'other','imageTop':60,'imageLeft':130}", 2)]
        public void DeleteImageFindsThePictureByIdThenByPosition(string operation, int left)
        {
            // This makes img1 at 40/128 and img2 at 200/128, both 10 by 10 pixels.
            Apply("{'action':'insertImage','imageData':'" + PngDataUri + "','imageArgs':{'id':'img1','currentTop':40,'currentLeft':128,'currentHeight':10,'currentWidth':10}}",
                "{'action':'insertImage','imageData':'" + PngDataUri + "','imageArgs':{'id':'img2','currentTop':200,'currentLeft':128,'currentHeight':10,'currentWidth':10}}",
                operation);
            // IMG1 finds img1 without regard to case. Position 44/130 is 4 and 2 pixels off img1
            // and deletes it, while 60/130 is 20 pixels off and deletes nothing.
            Assert.Equal(left, Opened().GetProperty("imageColl").GetArrayLength());
        }

        [Theory]
        [InlineData("'id':'img1'")]
        [InlineData("'id':'other','prevTop':40,'prevLeft':130")]
        public void ImageRefreshMovesAndResizesThePicture(string find)
        {
            // A currentWidth of 0 keeps the picture's width of 10, while top, left and height take
            // 100, 70 and 30. The second row finds img1 by prevTop 40 and prevLeft 130, which is 2
            // pixels off its left.
            Apply("{'action':'insertImage','imageData':'" + PngDataUri + "','imageArgs':{'id':'img1','currentTop':40,'currentLeft':128,'currentHeight':10,'currentWidth':10}}",
                "{'action':'insertImage','imageData':'" + PngDataUri + "','imageArgs':{'id':'img2','currentTop':200,'currentLeft':128,'currentHeight':10,'currentWidth':10}}",
                "{'action':'imageRefresh','imageArgs':{" + find + ",'sheetIdx':0,'currentTop':100,'currentLeft':70,'currentHeight':30,'currentWidth':0}}");
            // The moved picture is picked by its new height of 30, since the other one keeps 10.
            var image = Opened().GetProperty("imageColl").EnumerateArray().Single(i => Box(i)[2] == 30);
            Assert.Equal(new double[] { 100, 70, 30, 10 }, Box(image));
        }

        [Fact]
        public void InsertImageWithoutADataUriOrIdAddsNothing()
        {
            // The first insert has no imageArgs id, and the second has an id but no data URI.
            // Neither adds a picture, so the sheet JSON has no imageColl at all.
            Apply("{'action':'insertImage','imageData':'" + PngDataUri + "'}",
                "{'action':'insertImage','imageData':'not an image','imageArgs':{'id':'img1'}}");
            Assert.False(Opened().TryGetProperty("imageColl", out _));
        }

        [Theory]
        [InlineData("{'action':'editComment','address':'Data!A2','comment':{'text':'Changed'}}", "Ann: Changed [Bob: Done]")]
        [InlineData("{'action':'resolveComment','address':'Data!A2','comment':{}}", "Ann: Check (resolved) [Bob: Done]")]
        [InlineData("{'action':'resolveComment','address':'Data!A2','comment':{}},{'action':'reopenComment','address':'Data!A2','comment':{}}", "Ann: Check [Bob: Done]")]
        [InlineData("{'action':'editReply','address':'Data!A2','comment':{'isResolved':true,'replies':[{'text':'Not yet','author':'Bob'}]}}", "Ann: Check (resolved) [Bob: Not yet]")]
        [InlineData("{'action':'addComment','address':'Data!A2','comment':{'text':'New','author':'Cy'}}", "Cy: New []")]
        [InlineData("{'action':'deleteComment','address':'Data!A2'}", null)]
        [InlineData("{'action':'addReply','address':'Data!B2','comment':{'replies':[{'text':'x','author':'y'}]}}", "Ann: Check [Bob: Done]")]
        public void CommentActionsChangeTheThread(string operation, string expected)
        {
            Apply(Thread);
            Apply(operation);
            var sheet = Opened();
            // An edit changes only the root text, resolve adds the mark and reopen removes it.
            // editReply replaces the replies and can resolve the thread, and addComment on A2
            // replaces the whole thread. deleteComment leaves no comments list (null), and
            // addReply on B2, which has no thread, changes nothing.
            Assert.Equal(expected, sheet.TryGetProperty("comments", out var comments) ? Summary(comments.EnumerateArray().Single()) : null);
        }

        [Fact]
        public void SaveWritesChartsAndThreadsOfTheJsonThatOpenReadsBack()
        {
            // The Pie chart sits in a cell's own chart array and the StackingBar in the sheet's
            // chartColl; both must come back. The cell also carries a comment while the sheet has
            // a comments list.
            var sheet = SavedAndOpened("{'sheets':[{'name':'Data','rows':[{'cells':[{'value':'Item'},{'value':'Q1'},{'value':'Q2'}]},{'cells':[{'value':'Pen'},{'value':'3'},{'value':'4'}]}," +
                "{'cells':[{'value':'Ink','comment':{'text':'cell note','author':'Dee'},'chart':[{'type':'Pie','range':'Data!A1:B3','top':200,'left':20,'height':100,'width':120,'title':'Share'}]},{'value':'5'},{'value':'6'}]}]," +
                "'chartColl':[{'type':'StackingBar','range':'Data!A1:C3','address':[4,1],'top':80,'left':64,'height':250,'width':350,'isSeriesInRows':true,'title':'Bars'," +
                "'primaryXAxis':{'title':'Items'},'legendSettings':{'position':'Right'},'dataLabelSettings':{'visible':true,'position':'Middle'}}]," +
                "'comments':[{'text':'Look','author':'Ann','isResolved':true,'address':[1,1],'replies':[{'text':'Seen','author':'Bob'}]}]}]}");

            var charts = sheet.GetProperty("chartColl").EnumerateArray().ToArray();
            var bars = charts.Single(c => Text(c, "title") == "Bars");
            Assert.Equal(("StackingBar", "Data!A1:C3", "true"), (Text(bars, "type"), Text(bars, "range"), Text(bars, "isSeriesInRows")));
            // The saved box comes back unchanged. Address [4,1] is B5, whose corner is 80/64: four
            // 20-pixel rows and one 64-pixel column.
            Assert.Equal(new double[] { 80, 64, 250, 350 }, Box(bars));
            Assert.Equal(("Items", "Right", "Middle"), (Text(bars.GetProperty("primaryXAxis"), "title"), Text(bars.GetProperty("legendSettings"), "position"), Text(bars.GetProperty("dataLabelSettings"), "position")));
            var pie = charts.Single(c => Text(c, "title") == "Share");
            Assert.Equal(("Pie", "Data!A1:B3"), (Text(pie, "type"), Text(pie, "range")));
            // The pie's 200/20 is not on a cell corner, and it is still kept exactly as given.
            Assert.Equal(new double[] { 200, 20, 100, 120 }, Box(pie));

            // A cell's comment is written only when the sheet has no comment list.
            Assert.Equal("Ann: Look (resolved) [Bob: Seen]", Summary(sheet.GetProperty("comments").EnumerateArray().Single()));
            // The address comes from the sheet list's zero-based [1,1], not from the cell that
            // held the other comment.
            Assert.Equal("[1,1]", Text(sheet.GetProperty("comments")[0], "address"));
        }

        [Fact]
        public void SaveWritesACellsThreadWhenTheSheetHasNoCommentList()
        {
            // The first cell of the row is empty, so the commented cell is B1 and comes back as
            // [0,1].
            var sheet = SavedAndOpened("{'sheets':[{'name':'S','rows':[{'cells':[{},{'value':'x','comment':{'text':'cell note','author':'Dee','replies':[{'text':'ok','author':'Eve'}]}}]}]}]}");
            var comment = sheet.GetProperty("comments").EnumerateArray().Single();
            Assert.Equal(("Dee: cell note [Eve: ok]", "[0,1]"), (Summary(comment), Text(comment, "address")));
        }
    }
}
