// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO
{
    /// <summary>The entry point that owns one application and the workbooks it opens or creates.</summary>
    public partial class ExcelEngine : IDisposable
    {
        private readonly ApplicationImpl application = new ApplicationImpl();

        /// <summary>Releases the engine's list of workbooks. The workbook objects stay readable for callers that still hold them.</summary>
        public void Dispose()
        {
            application.WorkbookList.Release();
        }

        /// <summary>Gets the application of this engine.</summary>
        public IApplication Excel
        {
            get
            {
                return application;
            }
        }
    }
}
