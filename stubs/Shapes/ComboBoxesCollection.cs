// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The combo boxes of a worksheet.</summary>
    internal partial class ComboBoxesCollection : FormControlsCollection<ComboBoxShapeImpl>, IComboBoxes
    {
        /// <summary>Makes the collection of the sheet.</summary>
        internal ComboBoxesCollection(WorksheetImpl sheet)
            : base(sheet)
        {
        }

        /// <summary>Adds a control with its top-left corner at the one-based cell, with the size in pixels.</summary>
        public IComboBoxShape AddComboBox(int row, int column, int height, int width)
        {
            return Add(new ComboBoxShapeImpl(Sheet), row, column, height, width);
        }

        /// <summary>Gets the control at the zero-based index.</summary>
        public IComboBoxShape this[int index]
        {
            get { return Item(index); }
        }
    }
}
