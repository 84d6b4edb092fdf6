// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>A drop-down (combo box) form control.</summary>
    internal partial class ComboBoxShapeImpl : ShapeImpl, IComboBoxShape
    {
        /// <summary>Makes the control on the sheet.</summary>
        internal ComboBoxShapeImpl(WorksheetImpl sheet)
            : base(sheet, ExcelShapeType.FormControl)
        {
        }

        /// <summary>Gets or sets the cell that holds the selected index.</summary>
        public IRange LinkedCell { get; set; }

        /// <summary>Gets or sets the range whose cells are the list entries.</summary>
        public IRange ListFillRange { get; set; }

        /// <summary>Gets or sets the one-based index of the selected entry; 0 means nothing is selected.</summary>
        public int SelectedIndex { get; set; }
    }
}
