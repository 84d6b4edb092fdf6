// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>An option (radio) button form control.</summary>
    internal partial class OptionButtonShapeImpl : ShapeImpl, IOptionButtonShape
    {
        /// <summary>Makes the control on the sheet.</summary>
        internal OptionButtonShapeImpl(WorksheetImpl sheet)
            : base(sheet, ExcelShapeType.FormControl)
        {
        }

        /// <summary>Gets or sets whether the button is selected.</summary>
        public ExcelCheckState CheckState { get; set; }

        /// <summary>Gets or sets the cell that holds the selection.</summary>
        public IRange LinkedCell { get; set; }

        /// <summary>Gets or sets the caption.</summary>
        public string Text { get; set; }
    }
}
