// Plain stand-in for the renderer's PDF document of the external spreadsheet library (not a renderer): written from the calls that src/ makes, holding a PdfSharpCore document.
using System.IO;

namespace Syncfusion.Pdf
{
    /// <summary>A PDF document made by the renderer stand-in; it wraps a PdfSharpCore document.</summary>
    public partial class PdfDocument
    {
        private readonly PdfSharpCore.Pdf.PdfDocument document;

        /// <summary>Wraps a PdfSharpCore document.</summary>
        internal PdfDocument(PdfSharpCore.Pdf.PdfDocument document)
        {
            this.document = document;
        }

        /// <summary>Writes the PDF into the stream and leaves the stream open.</summary>
        public void Save(Stream stream)
        {
            document.Save(stream, false);
        }
    }
}
