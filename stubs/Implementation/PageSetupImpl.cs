// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The print settings of a sheet, held by the ClosedXML sheet's page setup.</summary>
    internal partial class PageSetupImpl : IPageSetup
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Creates the page setup of a sheet.</summary>
        internal PageSetupImpl(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Gets or sets the page orientation.</summary>
        public ExcelPageOrientation Orientation
        {
            get
            {
                return sheet.Sheet.PageSetup.PageOrientation == XLPageOrientation.Landscape ? ExcelPageOrientation.Landscape : ExcelPageOrientation.Portrait;
            }
            set
            {
                sheet.Sheet.PageSetup.PageOrientation = value == ExcelPageOrientation.Landscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
            }
        }

        /// <summary>Gets or sets whether grid lines are printed.</summary>
        public bool PrintGridlines
        {
            get
            {
                return sheet.Sheet.PageSetup.ShowGridlines;
            }
            set
            {
                sheet.Sheet.PageSetup.ShowGridlines = value;
            }
        }
    }
}
