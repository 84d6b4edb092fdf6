// Stand-in for the external spreadsheet library's colour translator: written from the calls that src/ makes, not from the library.
namespace Syncfusion.Drawing
{
    /// <summary>Turns HTML colour text into colours.</summary>
    public static class ColorTranslator
    {
        /// <summary>Reads "#RRGGBB", "#RGB" or a colour name.</summary>
        public static Color FromHtml(string htmlColor) => new Color(System.Drawing.ColorTranslator.FromHtml(htmlColor));
    }
}
