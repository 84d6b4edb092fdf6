// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// A range that points into another workbook. src/ only tests a range's type against it: the stand-in reads a
    /// reference into another workbook as no range at all (ChartRanges.Parse gives null), so none is ever made.
    /// </summary>
    public partial class ExternalRange : RangeImpl
    {
        private ExternalRange()
            : base(null)
        {
        }
    }
}
