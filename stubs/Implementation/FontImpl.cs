// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// A font: the font of a style's cells, of one run of rich text, or one made by
    /// IWorkbook.CreateFont that belongs to no cell and keeps its values in memory.
    /// </summary>
    internal partial class FontImpl : IFont
    {
        private readonly XLWorkbook book;
        private readonly Func<IXLFontBase> read;
        private readonly Action<Action<IXLFontBase>> write;

        /// <summary>A font that reads through <paramref name="read"/> and changes through <paramref name="write"/>.</summary>
        internal FontImpl(XLWorkbook book, Func<IXLFontBase> read, Action<Action<IXLFontBase>> write)
        {
            this.book = book;
            this.read = read;
            this.write = write;
        }

        /// <summary>Makes a font that belongs to no cell, starting from the default font.</summary>
        internal static FontImpl Detached(XLWorkbook book)
        {
            IXLStyle style = XLWorkbook.DefaultStyle;
            return new FontImpl(book, () => style.Font, apply => apply(style.Font));
        }

        /// <summary>Writes every setting of this font onto a ClosedXML font (a run of rich text).</summary>
        internal void ApplyTo(IXLFontBase target)
        {
            IXLFontBase source = read();
            target.FontName = source.FontName;
            target.FontSize = source.FontSize;
            target.Bold = source.Bold;
            target.Italic = source.Italic;
            target.Underline = source.Underline;
            target.Strikethrough = source.Strikethrough;
            target.VerticalAlignment = source.VerticalAlignment;
            target.FontColor = source.FontColor;
        }

        /// <summary>Starts a group of changes. Each change is written at once, so nothing is held back.</summary>
        public void BeginUpdate()
        {
        }

        /// <summary>Ends a group of changes. Each change was written at once, so there is nothing to flush.</summary>
        public void EndUpdate()
        {
        }

        /// <summary>Gets or sets bold.</summary>
        public bool Bold
        {
            get { return read().Bold; }
            set { write(f => f.Bold = value); }
        }

        /// <summary>Gets or sets the font name.</summary>
        public string FontName
        {
            get { return read().FontName; }
            set { write(f => f.FontName = value); }
        }

        /// <summary>Gets or sets italic.</summary>
        public bool Italic
        {
            get { return read().Italic; }
            set { write(f => f.Italic = value); }
        }

        /// <summary>Gets or sets the font colour; black when none is set.</summary>
        public Color RGBColor
        {
            get { return XLColorConvert.ToColor(read().FontColor, book, System.Drawing.Color.Black); }
            set
            {
                XLColor color = XLColorConvert.FromColor(value);
                write(f => f.FontColor = color);
            }
        }

        /// <summary>Gets or sets the size in points.</summary>
        public double Size
        {
            get { return read().FontSize; }
            set { write(f => f.FontSize = value); }
        }

        /// <summary>Gets or sets strikethrough.</summary>
        public bool Strikethrough
        {
            get { return read().Strikethrough; }
            set { write(f => f.Strikethrough = value); }
        }

        /// <summary>Gets or sets subscript; clearing it puts the text back on the baseline.</summary>
        public bool Subscript
        {
            get { return read().VerticalAlignment == XLFontVerticalTextAlignmentValues.Subscript; }
            set { SetVerticalAlignment(XLFontVerticalTextAlignmentValues.Subscript, value); }
        }

        /// <summary>Gets or sets superscript; clearing it puts the text back on the baseline.</summary>
        public bool Superscript
        {
            get { return read().VerticalAlignment == XLFontVerticalTextAlignmentValues.Superscript; }
            set { SetVerticalAlignment(XLFontVerticalTextAlignmentValues.Superscript, value); }
        }

        /// <summary>Gets or sets the underline; every kind of underline reads as single.</summary>
        public ExcelUnderline Underline
        {
            get { return read().Underline == XLFontUnderlineValues.None ? ExcelUnderline.None : ExcelUnderline.Single; }
            set
            {
                XLFontUnderlineValues underline = value == ExcelUnderline.Single ? XLFontUnderlineValues.Single : XLFontUnderlineValues.None;
                write(f => f.Underline = underline);
            }
        }

        private void SetVerticalAlignment(XLFontVerticalTextAlignmentValues alignment, bool on)
        {
            write(f =>
            {
                if (on)
                {
                    f.VerticalAlignment = alignment;
                }
                else if (f.VerticalAlignment == alignment)
                {
                    f.VerticalAlignment = XLFontVerticalTextAlignmentValues.Baseline;
                }
            });
        }
    }
}
