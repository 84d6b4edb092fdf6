// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Form controls are a plain stand-in: they live in memory on the worksheet only and are not written to files.
using System.Linq;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The form controls of one kind on a worksheet (check boxes, combo boxes or option buttons), in the order they were added.</summary>
    internal abstract class FormControlsCollection<TShape> where TShape : ShapeImpl
    {
        /// <summary>Makes the collection of the sheet.</summary>
        protected FormControlsCollection(WorksheetImpl sheet)
        {
            Sheet = sheet;
        }

        /// <summary>Gets the sheet the controls are on.</summary>
        protected WorksheetImpl Sheet { get; }

        /// <summary>Gets the number of controls.</summary>
        public int Count
        {
            get { return Sheet.ShapeList.OfType<TShape>().Count(); }
        }

        /// <summary>Gets the control at the zero-based index.</summary>
        protected TShape Item(int index)
        {
            return Sheet.ShapeList.OfType<TShape>().ElementAt(index);
        }

        /// <summary>Adds a new control with its top-left corner at the one-based cell, with the size in pixels.</summary>
        protected TShape Add(TShape shape, int row, int column, int height, int width)
        {
            shape.PlaceAt(row, column);
            shape.Height = height;
            shape.Width = width;
            Sheet.ShapeList.Add(shape);
            return shape;
        }
    }
}
