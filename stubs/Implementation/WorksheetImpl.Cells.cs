// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Linq;
using ClosedXML.Excel;
using Syncfusion.XlsIO.Implementation.Collections;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class WorksheetImpl
    {
        private RangeImpl wholeSheet;
        private RangeImpl migrantRange;
        private CellRecordCollection cellRecords;

        /// <summary>Gets the sheet's cell records (array formulas).</summary>
        public CellRecordCollection CellRecords
        {
            get
            {
                if (cellRecords == null)
                {
                    cellRecords = new CellRecordCollection(this);
                }
                return cellRecords;
            }
        }

        /// <summary>Gets the sheet's notes.</summary>
        public IComments Comments
        {
            get { return new CommentsCollection(this); }
        }

        /// <summary>Gets the default style of a column (one-based), which new cells of the column take.</summary>
        public IStyle GetDefaultColumnStyle(int column)
        {
            IXLColumn xlColumn = Sheet.Column(column);
            return new StyleImpl(ParentWorkbook.Book, () => xlColumn.Style, apply => apply(xlColumn.Style), style => xlColumn.Style = style);
        }

        /// <summary>Gets the range of an address such as "A1" or "A1:B2"; with <paramref name="hasFormula"/> the address is taken from formula text and may start with "=".</summary>
        public IRange GetRangeByString(string address, bool hasFormula)
        {
            if (hasFormula && address != null && address.StartsWith("="))
            {
                address = address.Substring(1);
            }
            return RangeImpl.Parse(this, address);
        }

        /// <summary>Gets the sheet's hyperlinks.</summary>
        public IHyperLinks HyperLinks
        {
            get { return new HyperLinksCollection(this, null); }
        }

        /// <summary>Gets one range per merged area.</summary>
        public IRange[] MergedCells
        {
            get
            {
                return Sheet.MergedRanges.Select(m => (IRange)new RangeImpl(this, m.RangeAddress)).ToArray();
            }
        }

        /// <summary>Gets the sheet's one reusable one-cell range (moved with ResetRowColumn).</summary>
        public IMigrantRange MigrantRange
        {
            get
            {
                if (migrantRange == null)
                {
                    migrantRange = new RangeImpl(this, 1, 1, 1, 1);
                }
                return migrantRange;
            }
        }

        /// <summary>Gets one range per column up to the last used column.</summary>
        public IRange[] Columns
        {
            get
            {
                int lastRow = Sheet.LastRowUsed(XLCellsUsedOptions.All)?.RowNumber() ?? 0;
                int lastColumn = Sheet.LastColumnUsed(XLCellsUsedOptions.All)?.ColumnNumber() ?? 0;
                var columns = new IRange[lastColumn];
                for (int i = 0; i < lastColumn; i++)
                {
                    columns[i] = new RangeImpl(this, 1, i + 1, lastRow, i + 1);
                }
                return columns;
            }
        }

        /// <summary>Makes an empty collection of ranges of this sheet.</summary>
        public IRanges CreateRangesCollection()
        {
            return new RangeImpl(this);
        }

        /// <summary>Gets the whole sheet as a range, to be indexed by address or position.</summary>
        public IRange Range
        {
            get
            {
                if (wholeSheet == null)
                {
                    wholeSheet = new RangeImpl(this, 1, 1, 1048576, 16384);
                }
                return wholeSheet;
            }
        }

        /// <summary>Gets one range per row up to the last used row.</summary>
        public IRange[] Rows
        {
            get
            {
                int lastRow = Sheet.LastRowUsed(XLCellsUsedOptions.All)?.RowNumber() ?? 0;
                int lastColumn = Sheet.LastColumnUsed(XLCellsUsedOptions.All)?.ColumnNumber() ?? 0;
                var rows = new IRange[lastRow];
                for (int i = 0; i < lastRow; i++)
                {
                    rows[i] = new RangeImpl(this, i + 1, 1, i + 1, lastColumn);
                }
                return rows;
            }
        }

        /// <summary>Gives a column (one-based) the default style <paramref name="style"/>, which its cells take.</summary>
        public void SetDefaultColumnStyle(int column, IStyle style)
        {
            ((StyleImpl)GetDefaultColumnStyle(column)).CopyFrom(style);
        }

        /// <summary>Gets one cell.</summary>
        public IRange this[int row, int column]
        {
            get { return new RangeImpl(this, row, column, row, column); }
        }

        /// <summary>Gets the range of an address or defined name.</summary>
        public IRange this[string name]
        {
            get { return RangeImpl.Parse(this, name); }
        }
    }
}
