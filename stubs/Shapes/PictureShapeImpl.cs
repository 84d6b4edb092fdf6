// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// A picture is ClosedXML's picture (IXLPicture); this class reads and moves it.
using System;
using System.Drawing;
using System.Linq;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using Image = Syncfusion.Drawing.Image;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>A picture on a worksheet, held by ClosedXML.</summary>
    internal partial class PictureShapeImpl : ShapeImpl, IPictureShape
    {
        private string nameOverride;

        /// <summary>Wraps a ClosedXML picture of the sheet.</summary>
        internal PictureShapeImpl(WorksheetImpl sheet, IXLPicture picture)
            : base(sheet, ExcelShapeType.Picture)
        {
            XLPicture = picture;
        }

        /// <summary>Gets the ClosedXML picture.</summary>
        internal IXLPicture XLPicture { get; }

        /// <summary>Gets the picture's image with its stored bytes.</summary>
        public Image Picture
        {
            get { return new Image(XLPicture.ImageStream.ToArray()); }
        }

        internal override double TopPixels
        {
            get
            {
                if (XLPicture.Placement == XLPicturePlacement.FreeFloating)
                {
                    return XLPicture.Top;
                }
                return Offset(Worksheet.Sheet, XLPicture.TopLeftCell.Address.RowNumber, true) + XLPicture.GetOffset(XLMarkerPosition.TopLeft).Y;
            }
            set { MoveTo(value, LeftPixels); }
        }

        internal override double LeftPixels
        {
            get
            {
                if (XLPicture.Placement == XLPicturePlacement.FreeFloating)
                {
                    return XLPicture.Left;
                }
                return Offset(Worksheet.Sheet, XLPicture.TopLeftCell.Address.ColumnNumber, false) + XLPicture.GetOffset(XLMarkerPosition.TopLeft).X;
            }
            set { MoveTo(TopPixels, value); }
        }

        /// <summary>Gets the one-based column of the picture's anchor cell as ClosedXML holds it; for a free-floating picture, the cell under its left edge.</summary>
        public override int LeftColumn
        {
            get { return XLPicture.Placement == XLPicturePlacement.FreeFloating ? base.LeftColumn : XLPicture.TopLeftCell.Address.ColumnNumber; }
        }

        /// <summary>Gets the one-based row of the picture's anchor cell as ClosedXML holds it; for a free-floating picture, the cell under its top edge.</summary>
        public override int TopRow
        {
            get { return XLPicture.Placement == XLPicturePlacement.FreeFloating ? base.TopRow : XLPicture.TopLeftCell.Address.RowNumber; }
        }

        internal override double WidthPixels
        {
            get { return XLPicture.Width; }
            set { XLPicture.Width = Math.Max(1, (int)Math.Round(value)); }
        }

        internal override double HeightPixels
        {
            get { return XLPicture.Height; }
            set { XLPicture.Height = Math.Max(1, (int)Math.Round(value)); }
        }

        /// <summary>
        /// The name is ClosedXML's picture name. ClosedXML keeps names unique on a sheet, so a name that
        /// another picture already has is kept on the stand-in instead.
        /// </summary>
        internal override string StoredName
        {
            get { return nameOverride ?? XLPicture.Name; }
            set
            {
                bool taken = string.IsNullOrEmpty(value) || Worksheet.Sheet.Pictures.Any(p => p != XLPicture && string.Equals(p.Name, value, StringComparison.OrdinalIgnoreCase));
                if (taken)
                {
                    nameOverride = value;
                }
                else
                {
                    XLPicture.Name = value;
                    nameOverride = null;
                }
            }
        }

        /// <summary>Removes the picture from the sheet and from ClosedXML.</summary>
        public override void Remove()
        {
            XLPicture.Delete();
            base.Remove();
        }

        /// <summary>Anchors the picture to the cell under the pixel position, with the rest as an offset in that cell.</summary>
        private void MoveTo(double top, double left)
        {
            IXLWorksheet sheet = Worksheet.Sheet;
            int row = CellAt(sheet, Math.Max(0, top), true, out double rowOffset);
            int column = CellAt(sheet, Math.Max(0, left), false, out double columnOffset);
            XLPicture.MoveTo(sheet.Cell(row, column), new Point((int)Math.Round(columnOffset), (int)Math.Round(rowOffset)));
        }
    }
}
