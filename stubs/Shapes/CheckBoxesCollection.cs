// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
using System.Linq;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The check boxes of a worksheet.</summary>
    public partial class CheckBoxesCollection : ICheckBoxes
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Makes the collection of the sheet.</summary>
        internal CheckBoxesCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Adds a control with its top-left corner at the one-based cell, with the size in pixels.</summary>
        public ICheckBoxShape AddCheckBox(int row, int column, int height, int width)
        {
            CheckBoxShapeImpl shape = new CheckBoxShapeImpl(sheet);
            shape.PlaceAt(row, column);
            shape.Height = height;
            shape.Width = width;
            sheet.ShapeList.Add(shape);
            return shape;
        }

        /// <summary>Gets the number of controls.</summary>
        public int Count
        {
            get { return sheet.ShapeList.OfType<CheckBoxShapeImpl>().Count(); }
        }

        /// <summary>Gets the control at the zero-based index.</summary>
        public ICheckBoxShape this[int index]
        {
            get { return sheet.ShapeList.OfType<CheckBoxShapeImpl>().ElementAt(index); }
        }
    }
}
