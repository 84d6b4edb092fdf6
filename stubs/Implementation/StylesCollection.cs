// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// The workbook's named styles. "Normal" is the workbook's default style (ClosedXML's workbook
    /// and sheet styles); ClosedXML holds no other named styles, so the others are kept in memory.
    /// </summary>
    internal partial class StylesCollection : IStyles
    {
        private const string NormalName = "Normal";
        private readonly XLWorkbook book;
        private readonly Dictionary<string, StyleImpl> styles = new Dictionary<string, StyleImpl>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The named styles of <paramref name="book"/>.</summary>
        internal StylesCollection(XLWorkbook book)
        {
            this.book = book;
            styles[NormalName] = new StyleImpl(book, () => book.Style, WriteNormal, ReplaceNormal);
        }

        /// <summary>Adds a named style, which starts from the Normal style (or gives the one of that name already there).</summary>
        public IStyle Add(string name)
        {
            if (!styles.TryGetValue(name, out StyleImpl style))
            {
                style = StyleImpl.Detached(book);
                style.CopyFrom(styles[NormalName]);
                styles[name] = style;
            }
            return style;
        }

        /// <summary>Gets a named style.</summary>
        public IStyle this[string name]
        {
            get
            {
                if (!styles.TryGetValue(name, out StyleImpl style))
                {
                    throw new KeyNotFoundException("The workbook has no style named '" + name + "'.");
                }
                return style;
            }
        }

        // The Normal style is the workbook's style, which new sheets start from, and the style of
        // every sheet already there.
        private void WriteNormal(Action<IXLStyle> apply)
        {
            apply(book.Style);
            foreach (IXLWorksheet sheet in book.Worksheets)
            {
                apply(sheet.Style);
            }
        }

        private void ReplaceNormal(IXLStyle style)
        {
            book.Style = style;
            foreach (IXLWorksheet sheet in book.Worksheets)
            {
                sheet.Style = style;
            }
        }
    }
}
