// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// Sorts the rows of a range by its keys. The sort of an auto filter counts key columns from the filter range's
    /// first column and keeps its first key as the filter's saved sort state; a sorter made by the workbook counts key
    /// columns from the sheet's first column (column A is 0). Both start at 0.
    /// </summary>
    internal partial class DataSorter : IDataSort
    {
        private readonly AutoFiltersCollection filter;
        private readonly SortFieldsCollection fields = new SortFieldsCollection();
        private IRange sortRange;

        /// <summary>A sorter of an auto filter (with its saved sort state), or with null a sorter of its own.</summary>
        internal DataSorter(AutoFiltersCollection filter)
        {
            this.filter = filter;
            HasHeader = filter != null;
            if (filter?.FilterArea != null && filter.Filter.Sorted)
            {
                fields.Add(filter.Filter.SortColumn - 1, SortOn.Values, filter.Filter.SortOrder == XLSortOrder.Descending ? OrderBy.Descending : OrderBy.Ascending);
            }
        }

        /// <summary>Gets or sets whether the range's first row is a header that stays in place.</summary>
        public bool HasHeader { get; set; }

        /// <summary>Gets or sets whether text is compared with case.</summary>
        public bool IsCaseSensitive { get; set; }

        /// <summary>Gets the keys of the sort.</summary>
        public ISortFields SortFields { get => fields; }

        /// <summary>Gets or sets the sorted range (an auto filter's sort defaults to the filter range); setting it starts a sort with no keys.</summary>
        public IRange SortRange
        {
            get => sortRange ?? filter?.FilterRange;
            set
            {
                sortRange = value;
                fields.Clear();
            }
        }

        /// <summary>Sorts the rows of the range (below the header) by the keys, in the ClosedXML sheet.</summary>
        public void Sort()
        {
            if (!(SortRange is RangeImpl range) || range.Areas.Count == 0)
            {
                return;
            }
            IXLRange area = range.Areas[0];
            int firstRow = HasHeader ? 2 : 1;
            if (firstRow > area.RowCount())
            {
                return;
            }
            IXLRange rows = area.Range(firstRow, 1, area.RowCount(), area.ColumnCount());
            rows.SortColumns.Clear();
            SortFieldImpl primary = null;
            foreach (SortFieldImpl field in fields.Fields)
            {
                int column = filter != null ? field.Key + 1 : field.Key + 2 - area.RangeAddress.FirstAddress.ColumnNumber;
                if (column < 1 || column > area.ColumnCount())
                {
                    continue;
                }
                primary ??= field;
                rows.SortColumns.Add(column, Order(field), true, IsCaseSensitive);
            }
            if (primary == null)
            {
                return;
            }
            IXLRange filterArea = filter?.FilterArea;
            if (filterArea != null && filterArea.RangeAddress.ToString() == area.RangeAddress.ToString())
            {
                // Keeps the first key as the filter's sort state, which ClosedXML saves; the full sort follows.
                filter.Filter.Sort(primary.Key + 1, Order(primary), IsCaseSensitive, true);
            }
            rows.Sort();
            if (filterArea != null)
            {
                // Rows hidden by the filter are hidden again for the values now in them.
                filter.Filter.Reapply();
            }
        }

        private static XLSortOrder Order(SortFieldImpl field)
        {
            return field.Order == OrderBy.Descending ? XLSortOrder.Descending : XLSortOrder.Ascending;
        }
    }
}
