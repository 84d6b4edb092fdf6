// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using Syncfusion.XlsIO.Parser.Biff_Records;

namespace Syncfusion.XlsIO.Implementation.Collections
{
    /// <summary>Cell-level records of a sheet; here, the array formulas that cover cells.</summary>
    public partial class CellRecordCollection
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Creates the records of a sheet.</summary>
        internal CellRecordCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Gets the array formula covering the one-based cell, or null when the cell is not in one.</summary>
        public ArrayRecord GetArrayRecord(int row, int column)
        {
            IXLCell cell = sheet.Sheet.Cell(row, column);
            if (!cell.HasArrayFormula || cell.FormulaReference == null)
            {
                return null;
            }

            IXLAddress first = cell.FormulaReference.FirstAddress;
            return new ArrayRecord(first.RowNumber - 1, first.ColumnNumber - 1);
        }
    }
}
