using System.IO;
using ClosedXML.Excel;
using Syncfusion.EJ2.Spreadsheet;
using Xunit;

namespace Spreadsheet.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SaveOfOpenedJsonGivesXlsxWithTheSameValues()
        {
            string json = TestFiles.Open(TestFiles.SmallWorkbook(), "Book1.xlsx").GetRawText();
            var result = Workbook.Save(new SaveSettings { JSONData = json, FileName = "Book1", SaveType = SaveType.Xlsx });
            Assert.Equal("Book1.xlsx", result.FileDownloadName);
            using var book = new XLWorkbook(result.FileStream);
            var data = book.Worksheet("Data");
            Assert.Equal("Pen", data.Cell("A2").GetString());
            Assert.Equal(12.5, data.Cell("B2").GetDouble());
            Assert.Equal("SUM(B2:B3)", data.Cell("B4").FormulaA1);
            Assert.True(data.Cell("A1").Style.Font.Bold);
            Assert.True(data.Cell("D1").IsMerged());
            Assert.Equal("second", book.Worksheet("Notes").Cell("A1").GetString());
        }
    }
}
