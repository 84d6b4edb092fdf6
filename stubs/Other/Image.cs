// Stand-in for the external spreadsheet library's image: written from the calls that src/ makes, not from the library.
// It holds the picture's bytes.
using System.IO;

namespace Syncfusion.Drawing
{
    /// <summary>A picture's encoded bytes.</summary>
    public partial class Image
    {
        private readonly byte[] data;

        /// <summary>Wraps the encoded bytes of a picture.</summary>
        internal Image(byte[] data)
        {
            this.data = data ?? new byte[0];
        }

        /// <summary>Reads a picture's encoded bytes from the stream (from its current position to its end).</summary>
        public static Image FromStream(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new Image(copy.ToArray());
            }
        }

        /// <summary>Gets the encoded bytes of the picture, as they were stored.</summary>
        public byte[] ImageData
        {
            get { return data; }
        }
    }
}
