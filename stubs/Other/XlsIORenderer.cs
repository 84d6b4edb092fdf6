// Plain stand-in for the PDF renderer of the external spreadsheet library (not a renderer): written from the calls that src/ makes; it writes each sheet's cell text in a grid with PdfSharpCore.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;

namespace Syncfusion.XlsIORenderer
{
    /// <summary>Turns a workbook into a PDF: each visible sheet's used range as rows of cell text.</summary>
    public partial class XlsIORenderer
    {
        private const double Margin = 36;
        private static readonly object FontLock = new object();

        /// <summary>Converts every visible sheet of the workbook into pages of a PDF document.</summary>
        public Syncfusion.Pdf.PdfDocument ConvertToPDF(IWorkbook workbook, XlsIORendererSettings settings)
        {
            UseDejaVuFonts();
            settings = settings ?? new XlsIORendererSettings();
            PdfSharpCore.Pdf.PdfDocument document = new PdfSharpCore.Pdf.PdfDocument();
            foreach (IXLWorksheet sheet in ((WorkbookImpl)workbook).Book.Worksheets)
            {
                if (sheet.Visibility == XLWorksheetVisibility.Visible)
                {
                    RenderSheet(document, sheet, settings);
                }
            }
            if (document.PageCount == 0)
            {
                document.AddPage();
            }
            return new Syncfusion.Pdf.PdfDocument(document);
        }

        /// <summary>Adds the pages of one sheet: its used range split into page-sized blocks of rows and columns (or scaled onto one page).</summary>
        private static void RenderSheet(PdfSharpCore.Pdf.PdfDocument document, IXLWorksheet sheet, XlsIORendererSettings settings)
        {
            bool landscape = sheet.PageSetup.PageOrientation == XLPageOrientation.Landscape;
            bool gridLines = settings.GridLinesSet && sheet.PageSetup.ShowGridlines;
            IXLCell lastCell = sheet.LastCellUsed(XLCellsUsedOptions.Contents);
            List<int> rows = new List<int>();
            List<int> columns = new List<int>();
            if (lastCell != null)
            {
                int lastRow = lastCell.Address.RowNumber;
                int lastColumn = sheet.LastColumnUsed(XLCellsUsedOptions.Contents).ColumnNumber();
                for (int r = 1; r <= lastRow; r++)
                {
                    if (!sheet.Row(r).IsHidden)
                    {
                        rows.Add(r);
                    }
                }
                for (int c = 1; c <= lastColumn; c++)
                {
                    if (!sheet.Column(c).IsHidden)
                    {
                        columns.Add(c);
                    }
                }
            }
            Dictionary<int, double> heights = rows.ToDictionary(r => r, r => sheet.Row(r).Height);
            Dictionary<int, double> widths = columns.ToDictionary(c => c, c => WorksheetHelper.PixelsToPoints(WorksheetHelper.WidthToPixels(sheet.Column(c).Width)));
            PdfPage probe = NewPage(document, landscape);
            double pageWidth = probe.Width.Point - 2 * Margin;
            double pageHeight = probe.Height.Point - 2 * Margin;
            if (rows.Count == 0 || columns.Count == 0)
            {
                return;
            }
            if (settings.FitSheetOnOnePage)
            {
                double scale = Math.Min(1, Math.Min(pageWidth / widths.Values.Sum(), pageHeight / heights.Values.Sum()));
                DrawBlock(probe, sheet, rows, columns, heights, widths, scale, gridLines);
                return;
            }
            List<List<int>> columnBlocks = Split(columns, widths, pageWidth);
            List<List<int>> rowBlocks = Split(rows, heights, pageHeight);
            PdfPage page = probe;
            foreach (List<int> columnBlock in columnBlocks)
            {
                foreach (List<int> rowBlock in rowBlocks)
                {
                    page = page ?? NewPage(document, landscape);
                    DrawBlock(page, sheet, rowBlock, columnBlock, heights, widths, 1, gridLines);
                    page = null;
                }
            }
        }

        /// <summary>Adds an A4 page in the orientation of the sheet's page setup.</summary>
        private static PdfPage NewPage(PdfSharpCore.Pdf.PdfDocument document, bool landscape)
        {
            PdfPage page = document.AddPage();
            page.Size = PdfSharpCore.PageSize.A4;
            page.Orientation = landscape ? PdfSharpCore.PageOrientation.Landscape : PdfSharpCore.PageOrientation.Portrait;
            return page;
        }

        /// <summary>Splits rows or columns into consecutive blocks whose sizes fit in the page length (at least one each).</summary>
        private static List<List<int>> Split(List<int> items, Dictionary<int, double> sizes, double length)
        {
            List<List<int>> blocks = new List<List<int>>();
            List<int> block = new List<int>();
            double used = 0;
            foreach (int item in items)
            {
                if (block.Count > 0 && used + sizes[item] > length)
                {
                    blocks.Add(block);
                    block = new List<int>();
                    used = 0;
                }
                block.Add(item);
                used += sizes[item];
            }
            blocks.Add(block);
            return blocks;
        }

        /// <summary>Draws a block of cells on a page: each cell's display text in its box, and grid lines when asked.</summary>
        private static void DrawBlock(PdfPage page, IXLWorksheet sheet, List<int> rows, List<int> columns,
            Dictionary<int, double> heights, Dictionary<int, double> widths, double scale, bool gridLines)
        {
            using (XGraphics gfx = XGraphics.FromPdfPage(page))
            {
                XPen pen = new XPen(XColors.Gray, 0.5);
                double y = Margin;
                foreach (int r in rows)
                {
                    double height = heights[r] * scale;
                    double x = Margin;
                    foreach (int c in columns)
                    {
                        double width = widths[c] * scale;
                        XRect box = new XRect(x, y, width, height);
                        if (gridLines)
                        {
                            gfx.DrawRectangle(pen, box);
                        }
                        DrawCellText(gfx, sheet.Cell(r, c), box, scale);
                        x += width;
                    }
                    y += height;
                }
            }
        }

        /// <summary>Writes a cell's display text inside its box, clipped to the box, aligned as the cell's style says.</summary>
        private static void DrawCellText(XGraphics gfx, IXLCell cell, XRect box, double scale)
        {
            if (cell.IsEmpty())
            {
                return;
            }
            string text = cell.GetFormattedString();
            if (text.Length == 0)
            {
                return;
            }
            IXLFont style = cell.Style.Font;
            XFont font = new XFont("DejaVu Sans", Math.Max(1, style.FontSize * scale), style.Bold ? XFontStyle.Bold : XFontStyle.Regular);
            XLAlignmentHorizontalValues align = cell.Style.Alignment.Horizontal;
            bool right = align == XLAlignmentHorizontalValues.Right
                || (align == XLAlignmentHorizontalValues.General && (cell.DataType == XLDataType.Number || cell.DataType == XLDataType.DateTime));
            XStringFormat format = right ? XStringFormats.BottomRight
                : align == XLAlignmentHorizontalValues.Center ? XStringFormats.BottomCenter : XStringFormats.BottomLeft;
            XRect inner = new XRect(box.X + 2 * scale, box.Y, Math.Max(0, box.Width - 4 * scale), Math.Max(0, box.Height - 2 * scale));
            XGraphicsState state = gfx.Save();
            gfx.IntersectClip(box);
            gfx.DrawString(text.Replace("\r", "").Replace('\n', ' '), font, XBrushes.Black, inner, format);
            gfx.Restore(state);
        }

        /// <summary>Makes PdfSharpCore take its fonts from the DejaVu files on the machine.</summary>
        private static void UseDejaVuFonts()
        {
            lock (FontLock)
            {
                if (!(GlobalFontSettings.FontResolver is DejaVuFontResolver))
                {
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
                }
            }
        }
    }

    /// <summary>Serves DejaVu Sans (regular and bold) from /usr/share/fonts/truetype/dejavu/ for every font name.</summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";

        /// <summary>Gets the font used when none is named.</summary>
        public string DefaultFontName => "DejaVu Sans";

        /// <summary>Picks the regular or bold face.</summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        /// <summary>Reads the face's font file.</summary>
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Folder + faceName + ".ttf");
        }
    }
}
