using System.Collections.Generic;
using Syncfusion.XlsIO;
using SkiaSharp;

namespace Syncfusion.EJ2.Spreadsheet
{
    /// <summary>
    /// Class used to store the Workbook Utilities.
    /// </summary>
    public class WorkbookUtil
    {
        /// <summary>
        /// Per instance and unsynchronized, so concurrent calls on one instance need outside
        /// locking.
        /// </summary>
        private Dictionary<string, float> spaceWidthCache = new Dictionary<string, float>();

        /// <summary>
        /// Measures the width of a space character using the specified font settings.
        /// </summary>
        /// <param name="style">
        /// The font style object containing font family, size, bold, and italic properties.
        /// </param>
        /// <returns>
        /// The measured width (in points) of a space character for the given font.
        /// </returns>
        public float GetIndentPixelWidth(IFont style)
        {
            string fontFamily = style.FontName;
            double fontSize = style.Size;
            bool isBold = style.Bold;
            bool isItalic = style.Italic;
            // Equal font settings share one measurement, e.g. "Sans_11_True_False". The size is
            // formatted with the current culture.
            string key = $"{fontFamily}_{fontSize}_{isBold}_{isItalic}";
            if (spaceWidthCache.TryGetValue(key, out var cachedWidth))
                return cachedWidth;
            // The ?? covers a null family lookup. Bold and italic are synthesized (embolden, skew
            // -0.25) instead of choosing a styled face.
            using (var typeface =
                SKTypeface.FromFamilyName(fontFamily)
                ?? SKTypeface.Default)
            using (var font =
                new SKFont
                {
                    Typeface = typeface,
                    Size = (float)fontSize,
                    Embolden = isBold,
                    SkewX = isItalic ? -0.25f : 0
                })
            {
                float spaceWidth = font.MeasureText(" ");
                spaceWidthCache[key] = spaceWidth;
                return spaceWidth;
            }
        }

        /// <summary>
        /// Clears the cached space widths and releases the cache.
        /// </summary>
        public void Clear()
        {
            spaceWidthCache.Clear();
            // Replacing the dictionary also drops its grown capacity.
            spaceWidthCache = new Dictionary<string, float>();
        }
    }
}
