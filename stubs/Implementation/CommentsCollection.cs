// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The notes of a sheet as they are when the collection is first read, in row and then column order.</summary>
    internal partial class CommentsCollection : IComments
    {
        private readonly WorksheetImpl sheet;
        private List<IXLCell> cells;

        /// <summary>The notes of <paramref name="sheet"/>.</summary>
        internal CommentsCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        // The cells with notes, found once per collection: finding them walks every used cell.
        private List<IXLCell> Cells()
        {
            if (cells == null)
            {
                cells = sheet.Sheet.CellsUsed(XLCellsUsedOptions.Comments)
                    .Where(c => c.HasComment)
                    .OrderBy(c => c.Address.RowNumber)
                    .ThenBy(c => c.Address.ColumnNumber)
                    .ToList();
            }
            return cells;
        }

        /// <summary>Gets the number of notes.</summary>
        public int Count
        {
            get { return Cells().Count; }
        }

        /// <summary>Gets a note by position.</summary>
        public ICommentShape this[int index]
        {
            get { return new CommentShapeImpl(Cells()[index]); }
        }
    }
}
