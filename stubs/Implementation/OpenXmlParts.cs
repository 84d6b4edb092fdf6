// Stand-in for the external spreadsheet library: the parts that ClosedXML does not hold (charts, threaded comments),
// written to and read from the xlsx package with DocumentFormat.OpenXml. Written from the calls that src/ makes.
using System;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Reads and writes the charts and threaded comments of a workbook's sheets in an xlsx package.</summary>
    internal static class OpenXmlParts
    {
        /// <summary>Reads the charts and threaded comments of the xlsx bytes into the opened workbook's sheets.</summary>
        internal static void Read(WorkbookImpl workbook, byte[] xlsx) => throw new NotImplementedException();

        /// <summary>Writes the workbook's charts and threaded comments into the xlsx bytes that ClosedXML saved, and returns the new bytes.</summary>
        internal static byte[] Write(WorkbookImpl workbook, byte[] xlsx) => throw new NotImplementedException();
    }
}
