// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The hyperlinks of a sheet, or of the cells of one range, in row and then column order.</summary>
    internal partial class HyperLinksCollection : IHyperLinks
    {
        private readonly WorksheetImpl sheet;
        private readonly RangeImpl within;

        /// <summary>The hyperlinks of <paramref name="sheet"/>, or only those inside <paramref name="within"/> when it is given.</summary>
        internal HyperLinksCollection(WorksheetImpl sheet, RangeImpl within)
        {
            this.sheet = sheet;
            this.within = within;
        }

        private List<XLHyperlink> Links()
        {
            return sheet.Sheet.Hyperlinks
                .Where(h => h.Cell != null && (within == null || within.Contains(h.Cell.Address.RowNumber, h.Cell.Address.ColumnNumber)))
                .OrderBy(h => h.Cell.Address.RowNumber)
                .ThenBy(h => h.Cell.Address.ColumnNumber)
                .ToList();
        }

        /// <summary>Puts a new hyperlink on the first cell of <paramref name="range"/> (replacing one already there); it points at its own cell until its target is set.</summary>
        public IHyperLink Add(IRange range)
        {
            IXLWorksheet target = range is RangeImpl known ? known.Sheet.Sheet : sheet.Sheet;
            IXLCell cell = target.Cell(range.Row, range.Column);
            // Until its target is set, the new link points at its own cell.
            var link = new XLHyperlink(cell);
            cell.SetHyperlink(link);
            return new HyperLinkImpl(range is RangeImpl owner ? owner.Sheet : sheet, link);
        }

        /// <summary>Gets the number of hyperlinks.</summary>
        public int Count
        {
            get { return Links().Count; }
        }

        /// <summary>Removes a hyperlink by position.</summary>
        public void RemoveAt(int index)
        {
            sheet.Sheet.Hyperlinks.Delete(Links()[index]);
        }

        /// <summary>Gets a hyperlink by position.</summary>
        public IHyperLink this[int index]
        {
            get { return new HyperLinkImpl(sheet, Links()[index]); }
        }
    }
}
