// Stand-in for the external spreadsheet library's image: written from the calls that src/ makes, not from the library.
// It holds the picture's bytes and, for PNG, JPEG and GIF, its pixel size read from the file header.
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
            ReadSize();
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

        /// <summary>Gets the pixel width read from the header, or 0 when the format is not known.</summary>
        internal int Width { get; private set; }

        /// <summary>Gets the pixel height read from the header, or 0 when the format is not known.</summary>
        internal int Height { get; private set; }

        private void ReadSize()
        {
            byte[] d = data;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                Width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                Height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
            }
            else if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
            {
                Width = d[6] | (d[7] << 8);
                Height = d[8] | (d[9] << 8);
            }
            else if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                // Walks the JPEG segments to the first start-of-frame marker, which holds the size.
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    byte marker = d[i + 1];
                    int length = (d[i + 2] << 8) | d[i + 3];
                    bool isFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (isFrame)
                    {
                        Height = (d[i + 5] << 8) | d[i + 6];
                        Width = (d[i + 7] << 8) | d[i + 8];
                        return;
                    }
                    i += 2 + length;
                }
            }
        }
    }
}
