// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A sheet's auto filter: its range, one filter per column of the range, and its sort.</summary>
    internal partial class AutoFiltersCollection : IAutoFilters
    {
        private readonly WorksheetImpl sheet;
        private readonly Dictionary<int, AutoFilterImpl> columns = new Dictionary<int, AutoFilterImpl>();
        private DataSorter sorter;

        internal AutoFiltersCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Gets the ClosedXML auto filter of the sheet.</summary>
        internal IXLAutoFilter Filter => sheet.Sheet.AutoFilter;

        /// <summary>Gets the ClosedXML range of the filter, or null when the sheet has none.</summary>
        internal IXLRange FilterArea => Filter.IsEnabled ? Filter.Range : null;

        /// <summary>Gets the number of columns of the filter range.</summary>
        public int Count { get => FilterArea?.ColumnCount() ?? 0; }

        /// <summary>Gets the sort of the filter range (its keys are columns counted from the range's first column, from 0).</summary>
        public IDataSort DataSorter { get => sorter ??= new DataSorter(this); }

        /// <summary>Gets or sets the filter range; setting it starts a new filter without criteria (null removes the filter).</summary>
        public IRange FilterRange
        {
            get
            {
                IXLRange area = FilterArea;
                if (area == null)
                {
                    return null;
                }
                return new RangeImpl(sheet, area.RangeAddress);
            }
            set
            {
                if (Filter.IsEnabled)
                {
                    // Shows the rows that the old criteria hid.
                    Filter.Clear();
                }
                ColumnTable().Clear();
                columns.Clear();
                sorter = null;
                if (value is RangeImpl range && range.Areas.Count > 0)
                {
                    range.Areas[0].SetAutoFilter();
                }
            }
        }

        /// <summary>Gets the filter of a column of the filter range (0 is the range's first column).</summary>
        public IAutoFilter this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                if (!columns.TryGetValue(index, out AutoFilterImpl filter))
                {
                    filter = new AutoFilterImpl(this, index);
                    columns[index] = filter;
                }
                return filter;
            }
        }

        /// <summary>
        /// Gets ClosedXML's table of filtered columns (keyed by column number in the range, from 1). ClosedXML does not
        /// expose it, but asking it for a column adds an empty one, which it then cannot save.
        /// </summary>
        internal IDictionary ColumnTable()
        {
            var field = Filter.GetType().GetField("_columns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            return (IDictionary)field.GetValue(Filter);
        }

        /// <summary>Reads a property of one of ClosedXML's filter items, which it does not expose.</summary>
        internal static object ItemProperty(object item, string name)
        {
            return item.GetType().GetProperty(name).GetValue(item);
        }
    }
}
