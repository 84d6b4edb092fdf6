// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>All shapes of a worksheet (pictures, charts and form controls), in the order they were added.</summary>
    internal partial class ShapesCollection : IShapes
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Makes the shape collection of the sheet.</summary>
        internal ShapesCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Gets the number of shapes.</summary>
        public int Count
        {
            get { return sheet.ShapeList.Count; }
        }

        /// <summary>Gets the shape at the zero-based index.</summary>
        public IShape this[int index]
        {
            get { return sheet.ShapeList[index]; }
        }
    }
}
