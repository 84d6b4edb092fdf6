// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The text of one cell with a font for each part of it (ClosedXML rich text).</summary>
    public partial class RangeRichTextString : IRichTextString
    {
        /// <summary>The rich text of <paramref name="cell"/>.</summary>
        internal RangeRichTextString(IXLCell cell)
        {
            Cell = cell;
        }

        /// <summary>Gets the cell that holds the text.</summary>
        internal IXLCell Cell { get; }

        /// <summary>Gives the characters <paramref name="startIndex"/> to <paramref name="endIndex"/> (both included) the settings of <paramref name="font"/>.</summary>
        public void SetFont(int startIndex, int endIndex, IFont font)
        {
            string text = Text;
            int start = Math.Max(0, startIndex);
            int end = Math.Min(endIndex, text.Length - 1);
            if (font == null || start > end)
            {
                return;
            }
            // Every font is the stand-in's own (cells' fonts and IWorkbook.CreateFont's).
            IXLFormattedText<IXLRichText> part = Cell.GetRichText().Substring(start, end - start + 1);
            foreach (IXLRichString run in part)
            {
                ((FontImpl)font).ApplyTo(run);
            }
        }

        /// <summary>Gets the cell's text, or sets it as plain text (dropping the fonts of its parts).</summary>
        public string Text
        {
            get
            {
                if (Cell.HasRichText)
                {
                    return Cell.GetRichText().Text;
                }
                return Cell.GetFormattedString();
            }
            set
            {
                Cell.SetValue(value ?? string.Empty);
            }
        }
    }
}
