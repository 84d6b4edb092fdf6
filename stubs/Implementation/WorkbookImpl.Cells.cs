// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class WorkbookImpl
    {
        private StylesCollection styles;

        /// <summary>
        /// Splits a cell's text into its rich-text runs: returns each run's text and, in
        /// <paramref name="fonts"/>, each run's font. Text without runs (or whose runs do not make up
        /// <paramref name="text"/>) comes back as one run in <paramref name="defaultFont"/>.
        /// </summary>
        public List<string> GetDrawString(string text, RangeRichTextString richText, out List<IFont> fonts, IFont defaultFont)
        {
            var texts = new List<string>();
            fonts = new List<IFont>();
            if (richText != null && richText.Cell.HasRichText)
            {
                IXLRichText runs = richText.Cell.GetRichText();
                if (runs.Text == text)
                {
                    foreach (IXLRichString run in runs)
                    {
                        if (run.Text.Length > 0)
                        {
                            IXLRichString current = run;
                            texts.Add(run.Text);
                            fonts.Add(new FontImpl(Book, () => current, apply => apply(current)));
                        }
                    }
                }
            }
            if (texts.Count == 0)
            {
                texts.Add(text ?? string.Empty);
                fonts.Add(defaultFont);
            }
            return texts;
        }

        /// <summary>Makes a font that belongs to no cell (the default font to start with), to be given to rich text.</summary>
        public IFont CreateFont()
        {
            return FontImpl.Detached(Book);
        }

        /// <summary>Gets the workbook's named styles.</summary>
        public IStyles Styles
        {
            get
            {
                if (styles == null)
                {
                    styles = new StylesCollection(Book);
                }
                return styles;
            }
        }
    }
}
