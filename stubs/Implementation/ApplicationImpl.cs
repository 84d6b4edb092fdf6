// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The application: default file version, the workbooks collection and unit conversion.</summary>
    internal partial class ApplicationImpl : IApplication
    {
        /// <summary>Creates an application with an empty workbooks collection.</summary>
        internal ApplicationImpl()
        {
            WorkbookList = new WorkbooksCollection(this);
        }

        /// <summary>Gets the workbooks collection as its concrete type.</summary>
        internal WorkbooksCollection WorkbookList { get; }

        /// <summary>Gets this application.</summary>
        public IApplication Application
        {
            get
            {
                return this;
            }
        }

        /// <summary>Converts between points and pixels at 96 dpi (1 pixel = 0.75 point).</summary>
        public double ConvertUnits(double value, MeasureUnits from, MeasureUnits to)
        {
            if (from == to)
            {
                return value;
            }

            return from == MeasureUnits.Point ? WorksheetHelper.PointsToPixels(value) : WorksheetHelper.PixelsToPoints(value);
        }

        /// <summary>Gets or sets the file version given to workbooks created or opened after it is set.</summary>
        public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Excel2016;

        /// <summary>Gets the workbooks collection.</summary>
        public IWorkbooks Workbooks
        {
            get
            {
                return WorkbookList;
            }
        }
    }
}
