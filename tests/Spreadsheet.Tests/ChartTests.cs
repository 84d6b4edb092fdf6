using System.IO;
using System.Linq;
using System.Text.Json;
using Newtonsoft.Json;
using Syncfusion.EJ2.Spreadsheet;
using Syncfusion.XlsIO;
using Xunit;
using Xunit.Abstractions;

namespace Spreadsheet.Tests
{
    public class ChartTests
    {
        private readonly ITestOutputHelper output;
        public ChartTests(ITestOutputHelper output) { this.output = output; }
        private readonly IWorkbook book = TestFiles.OpenWithEngine(TestFiles.SmallWorkbook());
        private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

        private void Apply(params string[] operations)
        {
            var action = JsonConvert.DeserializeObject<ActionInfo>(("{'operations':[" + string.Join(",", operations) + "]}").Replace('\'', '"'));
            new CollaborativeEditingHandler(book).UpdateAction(action);
        }

        private JsonElement Opened()
        {
            var stream = new MemoryStream();
            book.SaveAs(stream, ExcelSaveType.SaveAsXLS);
            return TestFiles.Open(stream.ToArray(), "book.xlsx").GetProperty("sheets")[0];
        }

        [Fact]
        public void Explore()
        {
            Apply("{'action':'insertChart','chartArgs':{'id':'c1','type':'StackingColumn','range':'Data!A1:B3','posRange':'Data!D5','height':300,'width':400,'title':'Sales','primaryXAxis':{'title':'Item'},'primaryYAxis':{'title':'Price'},'legendSettings':{'visible':true,'position':'Top'},'dataLabelSettings':{'visible':true,'position':'Outer'}}}",
                "{'action':'insertImage','imageData':'data:image/png;base64," + Png + "','range':'Data!F2','imageArgs':{'id':'img1','currentHeight':40,'currentWidth':50,'currentTop':30,'currentLeft':200}}",
                "{'action':'addComment','address':'Data!A2','comment':{'text':'Check this','author':'Ann','createdTime':'2024-05-01T10:00:00Z','replies':[{'text':'Done','author':'Bob','createdTime':'2024-05-02T10:00:00Z'}]}}");
            output.WriteLine(Opened().ToString());
            Apply("{'action':'chartDesign','chartDesignArgs':{'id':'c1_overlay','chartType':'Line','switchRowColumn':true}}",
                "{'action':'chartRefresh','chartRefreshArgs':{'id':'zz','sheetIdx':0,'prevTop':80,'prevLeft':192,'prevHeight':300,'prevWidth':400,'currentTop':100,'currentLeft':10,'currentHeight':200,'currentWidth':250}}",
                "{'action':'imageRefresh','imageArgs':{'id':'img1','sheetIdx':0,'currentTop':0,'currentLeft':0,'currentHeight':60,'currentWidth':70}}",
                "{'action':'addReply','address':'Data!A2','comment':{'replies':[{'text':'Done','author':'Bob'},{'text':'Thanks','author':'Ann'}]}}",
                "{'action':'resolveComment','address':'Data!A2','comment':{}}",
                "{'action':'editComment','address':'Data!A2','comment':{'text':'Edited','isResolved':true}}");
            var json = TestFiles.Open(TestFiles.Save(TestFiles.Reopen(book)), "x.xlsx");
            var sheet = Opened();
            output.WriteLine(sheet.ToString());
            var saved = Workbook.Save(new SaveSettings { JSONData = "{\"sheets\":[" + sheet.GetRawText() + "]}", FileName = "B", SaveType = SaveType.Xlsx });
            var ms = new MemoryStream(); saved.FileStream.CopyTo(ms);
            output.WriteLine(TestFiles.Open(ms.ToArray(), "b.xlsx").GetProperty("sheets")[0].ToString());
        }
    }
}
