// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>A check box form control.</summary>
    internal partial class CheckBoxShapeImpl : ShapeImpl, ICheckBoxShape
    {
        /// <summary>Makes the control on the sheet.</summary>
        internal CheckBoxShapeImpl(WorksheetImpl sheet)
            : base(sheet, ExcelShapeType.FormControl)
        {
        }

        /// <summary>Gets or sets whether the box is checked.</summary>
        public ExcelCheckState CheckState { get; set; }

        /// <summary>Gets or sets the cell that holds the check state.</summary>
        public IRange LinkedCell { get; set; }

        /// <summary>Gets or sets the caption.</summary>
        public string Text { get; set; }
    }
}
