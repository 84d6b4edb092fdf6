// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// Base of pictures, charts and form controls. Positions are pixels from the sheet's top-left corner.
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>A shape on a worksheet: its name, alternative text, position and size in pixels.</summary>
    public partial class ShapeImpl : IShape
    {
        private double top;
        private double left;
        private double width;
        private double height;
        private string name;
        private string alternativeText;
        private int anchorRow;
        private int anchorColumn;

        /// <summary>Makes a shape on the sheet, of the given kind.</summary>
        internal ShapeImpl(WorksheetImpl sheet, ExcelShapeType shapeType)
        {
            Worksheet = sheet;
            ShapeType = shapeType;
        }

        /// <summary>Gets the sheet the shape is on.</summary>
        internal WorksheetImpl Worksheet { get; }

        /// <summary>Gets or sets the pixel distance from the sheet's top edge to the shape's top edge.</summary>
        internal virtual double TopPixels
        {
            get { return top; }
            set { top = value; anchorRow = 0; }
        }

        /// <summary>Gets or sets the pixel distance from the sheet's left edge to the shape's left edge.</summary>
        internal virtual double LeftPixels
        {
            get { return left; }
            set { left = value; anchorColumn = 0; }
        }

        /// <summary>Gets or sets the width in pixels.</summary>
        internal virtual double WidthPixels
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>Gets or sets the height in pixels.</summary>
        internal virtual double HeightPixels
        {
            get { return height; }
            set { height = value; }
        }

        /// <summary>Gets or sets the shape's name, kept on the stand-in.</summary>
        internal virtual string StoredName
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>Gets or sets the alternative text.</summary>
        public string AlternativeText
        {
            get { return alternativeText; }
            set { alternativeText = value; }
        }

        /// <summary>Gets the shape's fill: set for shapes filled with a picture, else null.</summary>
        public IFill Fill { get; internal set; }

        /// <summary>Gets the height in pixels.</summary>
        public double HeightDouble
        {
            get { return HeightPixels; }
        }

        /// <summary>Gets whether the shape is shown.</summary>
        public bool IsShapeVisible { get; internal set; } = true;

        /// <summary>Gets the one-based column of the shape's anchor cell: the one kept from the file, else the cell under its top-left corner.</summary>
        public virtual int LeftColumn
        {
            get { return anchorColumn > 0 ? anchorColumn : CellAt(LeftPixels, false); }
        }

        /// <summary>Gets the left position in pixels.</summary>
        public double LeftDouble
        {
            get { return LeftPixels; }
        }

        /// <summary>Gets the kind of shape.</summary>
        public ExcelShapeType ShapeType { get; }

        /// <summary>Gets the top position in pixels.</summary>
        public double TopDouble
        {
            get { return TopPixels; }
        }

        /// <summary>Gets the one-based row of the shape's anchor cell: the one kept from the file, else the cell under its top-left corner.</summary>
        public virtual int TopRow
        {
            get { return anchorRow > 0 ? anchorRow : CellAt(TopPixels, true); }
        }

        /// <summary>Gets the width in pixels.</summary>
        public double WidthDouble
        {
            get { return WidthPixels; }
        }

        /// <summary>Gets or sets the height in whole pixels.</summary>
        public int Height
        {
            get { return (int)Math.Round(HeightPixels); }
            set { HeightPixels = value; }
        }

        /// <summary>Gets or sets the left position in whole pixels.</summary>
        public int Left
        {
            get { return (int)Math.Round(LeftPixels); }
            set { LeftPixels = value; }
        }

        /// <summary>Gets or sets the name.</summary>
        public string Name
        {
            get { return StoredName; }
            set { StoredName = value; }
        }

        /// <summary>Removes the shape from its sheet.</summary>
        public virtual void Remove()
        {
            Worksheet.ShapeList.Remove(this);
        }

        /// <summary>Gets or sets the top position in whole pixels.</summary>
        public int Top
        {
            get { return (int)Math.Round(TopPixels); }
            set { TopPixels = value; }
        }

        /// <summary>Gets or sets the width in whole pixels.</summary>
        public int Width
        {
            get { return (int)Math.Round(WidthPixels); }
            set { WidthPixels = value; }
        }

        /// <summary>Moves the shape's top-left corner to the top-left corner of the given one-based cell.</summary>
        internal void PlaceAt(int row, int column)
        {
            TopPixels = Offset(Worksheet.Sheet, Math.Max(row, 1), true);
            LeftPixels = Offset(Worksheet.Sheet, Math.Max(column, 1), false);
        }

        /// <summary>
        /// Keeps the one-based cell that the file anchors the shape to, until the shape is moved: a hidden row or
        /// column takes no pixels, so the pixel position can't tell an anchor on it from one on the next.
        /// </summary>
        internal void KeepAnchor(int row, int column)
        {
            anchorRow = row;
            anchorColumn = column;
        }

        /// <summary>Gets the one-based row (or column) under the pixel position.</summary>
        private int CellAt(double position, bool isRow)
        {
            return CellAt(Worksheet.Sheet, position, isRow, out _);
        }

        /// <summary>
        /// Gets the one-based row (or column) under the pixel position, and the pixel offset inside it.
        /// Hidden rows and columns take no room.
        /// </summary>
        internal static int CellAt(IXLWorksheet sheet, double position, bool isRow, out double offset)
        {
            Dictionary<int, double> sizes = DefinedSizes(sheet, isRow);
            double standard = StandardSize(sheet, isRow);
            int max = isRow ? 1048576 : 16384;
            int index = 1;
            double start = 0;
            while (index < max)
            {
                double size = sizes.TryGetValue(index, out double s) ? s : standard;
                if (position < start + size)
                {
                    break;
                }
                start += size;
                index++;
            }
            offset = Math.Max(0, position - start);
            return index;
        }

        /// <summary>Gets the pixel distance from the sheet's edge to the start of the one-based row (or column).</summary>
        internal static double Offset(IXLWorksheet sheet, int index, bool isRow)
        {
            Dictionary<int, double> sizes = DefinedSizes(sheet, isRow);
            double standard = StandardSize(sheet, isRow);
            double start = 0;
            for (int i = 1; i < index; i++)
            {
                start += sizes.TryGetValue(i, out double s) ? s : standard;
            }
            return start;
        }

        /// <summary>Gets the pixel size of the rows (or columns) that the sheet defines; other ones have the standard size.</summary>
        private static Dictionary<int, double> DefinedSizes(IXLWorksheet sheet, bool isRow)
        {
            // Rows() and Columns() list only the rows and columns that exist, so nothing is created here.
            Dictionary<int, double> sizes = new Dictionary<int, double>();
            if (isRow)
            {
                foreach (IXLRow row in sheet.Rows())
                {
                    sizes[row.RowNumber()] = row.IsHidden ? 0 : RowPixels(row.Height);
                }
            }
            else
            {
                foreach (IXLColumn column in sheet.Columns())
                {
                    sizes[column.ColumnNumber()] = column.IsHidden ? 0 : WorksheetHelper.WidthToPixels(column.Width);
                }
            }
            return sizes;
        }

        private static double StandardSize(IXLWorksheet sheet, bool isRow)
        {
            return isRow ? RowPixels(sheet.RowHeight) : WorksheetHelper.WidthToPixels(sheet.ColumnWidth);
        }

        /// <summary>Converts a row height in points to whole pixels.</summary>
        private static double RowPixels(double points)
        {
            return Math.Round(WorksheetHelper.PointsToPixels(points));
        }
    }
}
