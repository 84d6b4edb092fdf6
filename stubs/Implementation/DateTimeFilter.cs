// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A date shown by a column's filter, matched by its year, month or day.</summary>
    public partial class DateTimeFilter : IMultipleFilter
    {
        private const ExcelCombinationFilterType DateTimeKind = ExcelCombinationFilterType.DateTimeValue;

        internal DateTimeFilter(DateTime value, DateTimeGroupingType groupingType)
        {
            DateTimeValue = value;
            GroupingType = groupingType;
        }

        /// <summary>Gets the date of this item.</summary>
        public DateTime DateTimeValue { get; }

        /// <summary>Gets the part of the date that cells must match.</summary>
        public DateTimeGroupingType GroupingType { get; }

        /// <summary>Gets the kind of item: a date (not a text value).</summary>
        public ExcelCombinationFilterType CombinationFilterType { get => DateTimeKind; }
    }
}
