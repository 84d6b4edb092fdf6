// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The check boxes of a worksheet.</summary>
    internal partial class CheckBoxesCollection : FormControlsCollection<CheckBoxShapeImpl>, ICheckBoxes
    {
        /// <summary>Makes the collection of the sheet.</summary>
        internal CheckBoxesCollection(WorksheetImpl sheet)
            : base(sheet)
        {
        }

        /// <summary>Adds a control with its top-left corner at the one-based cell, with the size in pixels.</summary>
        public ICheckBoxShape AddCheckBox(int row, int column, int height, int width)
        {
            return Add(new CheckBoxShapeImpl(Sheet), row, column, height, width);
        }

        /// <summary>Gets the control at the zero-based index.</summary>
        public ICheckBoxShape this[int index]
        {
            get { return Item(index); }
        }
    }
}
