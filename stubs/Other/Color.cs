// Stand-in for the external spreadsheet library's colour: written from the calls that src/ makes, not from the library.
// It hands on to System.Drawing.Color.
namespace Syncfusion.Drawing
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        private readonly System.Drawing.Color color;

        /// <summary>Wraps a System.Drawing colour.</summary>
        internal Color(System.Drawing.Color color)
        {
            this.color = color;
        }

        /// <summary>Gets the red component.</summary>
        public byte R => color.R;

        /// <summary>Gets the green component.</summary>
        public byte G => color.G;

        /// <summary>Gets the blue component.</summary>
        public byte B => color.B;

        /// <summary>Gets the alpha component.</summary>
        internal byte A => color.A;

        /// <summary>Gets the colour's name: a known colour's name, else its ARGB value in hex.</summary>
        public string Name => color.Name;

        /// <summary>Gets black.</summary>
        public static Color Black => new Color(System.Drawing.Color.Black);

        /// <summary>Makes a colour from its four components.</summary>
        public static Color FromArgb(int alpha, int red, int green, int blue) => new Color(System.Drawing.Color.FromArgb(alpha, red, green, blue));
    }
}
