// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
// The pictures of a sheet are ClosedXML's pictures.
using System.IO;
using System.Linq;
using ClosedXML.Excel.Drawings;
using Image = Syncfusion.Drawing.Image;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The pictures of a worksheet.</summary>
    internal partial class PicturesCollection : IPictures
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Makes the picture collection of the sheet.</summary>
        internal PicturesCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Adds the image with its top-left corner at the one-based cell.</summary>
        public IPictureShape AddPicture(int topRow, int leftColumn, Image image)
        {
            return AddPicture(topRow, leftColumn, new MemoryStream(image.ImageData));
        }

        /// <summary>Adds the image read from the stream, with its top-left corner at the one-based cell.</summary>
        public IPictureShape AddPicture(int topRow, int leftColumn, Stream stream)
        {
            IXLPicture picture = sheet.Sheet.AddPicture(stream);
            picture.MoveTo(sheet.Sheet.Cell(topRow < 1 ? 1 : topRow, leftColumn < 1 ? 1 : leftColumn));
            // The sheet's shape list takes in the new ClosedXML picture when it is next read.
            return sheet.ShapeList.OfType<PictureShapeImpl>().First(p => p.XLPicture == picture);
        }

        /// <summary>Gets the number of pictures.</summary>
        public int Count
        {
            get { return sheet.ShapeList.OfType<PictureShapeImpl>().Count(); }
        }

        /// <summary>Gets the picture at the zero-based index.</summary>
        public IPictureShape this[int index]
        {
            get { return sheet.ShapeList.OfType<PictureShapeImpl>().ElementAt(index); }
        }
    }
}
