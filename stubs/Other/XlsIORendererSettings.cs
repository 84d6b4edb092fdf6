// Plain stand-in for the renderer settings of the external spreadsheet library (not a renderer): written from the calls that src/ makes.
namespace Syncfusion.XlsIORenderer
{
    /// <summary>The options of a PDF conversion.</summary>
    public partial class XlsIORendererSettings
    {
        private GridLinesDisplayStyle displayGridLines;
        private LayoutOptions layoutOptions;

        /// <summary>Whether DisplayGridLines was set: then the sheets whose page setup prints grid lines get them.</summary>
        internal bool GridLinesSet { get; private set; }

        /// <summary>Whether LayoutOptions was set.</summary>
        internal bool LayoutSet { get; private set; }

        /// <summary>Gets or sets how grid lines are drawn; once set, each sheet's printed grid lines are drawn.</summary>
        public GridLinesDisplayStyle DisplayGridLines
        {
            get => displayGridLines;
            set
            {
                displayGridLines = value;
                GridLinesSet = true;
            }
        }

        /// <summary>Gets or sets the page layout; FitSheetOnOnePage scales each sheet down to one page.</summary>
        public LayoutOptions LayoutOptions
        {
            get => layoutOptions;
            set
            {
                layoutOptions = value;
                LayoutSet = true;
            }
        }

        /// <summary>Whether each sheet is scaled down to fit on one page.</summary>
        internal bool FitSheetOnOnePage => LayoutSet && layoutOptions == LayoutOptions.FitSheetOnOnePage;
    }
}
