// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using Image = Syncfusion.Drawing.Image;

namespace Syncfusion.XlsIO.Implementation.Shapes
{
    /// <summary>The fill of a shape that is filled with a picture.</summary>
    internal partial class FillImpl : IFill
    {
        /// <summary>Makes a picture fill with the image.</summary>
        internal FillImpl(Image picture)
        {
            Picture = picture;
            FillType = ExcelFillType.Picture;
        }

        /// <summary>Gets or sets the kind of fill.</summary>
        public ExcelFillType FillType { get; set; }

        /// <summary>Gets the image of a picture fill.</summary>
        public Image Picture { get; }
    }
}
