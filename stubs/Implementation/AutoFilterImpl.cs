// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The filter of one column of an auto filter range: up to two conditions, or a list of values and dates.</summary>
    internal partial class AutoFilterImpl : IAutoFilter
    {
        private readonly AutoFiltersCollection owner;
        private readonly int index;
        private readonly AutoFilterConditionImpl first;
        private readonly AutoFilterConditionImpl second;
        private bool isAnd;

        /// <summary>The filter of a column (0 is the filter range's first column), with the conditions the sheet holds.</summary>
        internal AutoFilterImpl(AutoFiltersCollection owner, int index)
        {
            this.owner = owner;
            this.index = index;
            first = new AutoFilterConditionImpl(this);
            second = new AutoFilterConditionImpl(this);
            IXLFilterColumn column = Existing();
            if (column != null && column.FilterType == XLFilterType.Custom)
            {
                List<object> filters = Items(column);
                if (filters.Count > 0)
                {
                    first.Load(filters[0]);
                }
                if (filters.Count > 1)
                {
                    second.Load(filters[1]);
                    isAnd = AutoFiltersCollection.ItemProperty(filters[1], "Connector").ToString() == "And";
                }
            }
        }

        /// <summary>Adds a date (and time) to the column's list of shown values, matched by the given part of the date.</summary>
        public void AddDateFilter(int year, int month, int day, int hour, int minute, int second, DateTimeGroupingType groupingType)
        {
            ResetConditions();
            XLDateTimeGrouping grouping = groupingType == DateTimeGroupingType.year ? XLDateTimeGrouping.Year
                : groupingType == DateTimeGroupingType.month ? XLDateTimeGrouping.Month : XLDateTimeGrouping.Day;
            // ClosedXML matches dates only against date values: numbers shown in a date format become dates (same serial).
            foreach (IXLCell cell in owner.Filter.Range.Column(index + 1).CellsUsed())
            {
                if (cell.DataType == XLDataType.Number && !cell.HasFormula && cell.GetDouble() >= 0 && cell.GetDouble() < 2958466 && NumberFormatImpl.IsDateTime(NumberFormatImpl.CodeOf(cell.Style.NumberFormat)))
                {
                    cell.Value = DateTime.FromOADate(cell.GetDouble());
                }
            }
            owner.Filter.Column(index + 1).AddDateGroupFilter(new DateTime(year, month, day, hour, minute, second), grouping, true);
        }

        /// <summary>Adds a text to the column's list of shown values.</summary>
        public void AddTextFilter(string filter)
        {
            ResetConditions();
            owner.Filter.Column(index + 1).AddFilter(filter ?? string.Empty, true);
        }

        /// <summary>Gets the kind of filter: Custom for conditions, Values for a list of values.</summary>
        public ExcelFilterType FilterType
        {
            get
            {
                IXLFilterColumn column = Existing();
                switch (column?.FilterType)
                {
                    case XLFilterType.Custom: return ExcelFilterType.Custom;
                    case XLFilterType.Regular: return ExcelFilterType.Values;
                    case XLFilterType.TopBottom:
                    case XLFilterType.Dynamic: return ExcelFilterType.DynamicFilter;
                    default: return first.IsUsed || second.IsUsed ? ExcelFilterType.Custom : ExcelFilterType.Values;
                }
            }
        }

        /// <summary>Gets the column's list of shown values and dates (a CombinationFilter).</summary>
        public object FilteredItems
        {
            get
            {
                var items = new List<IMultipleFilter>();
                IXLFilterColumn column = Existing();
                if (column != null && column.FilterType == XLFilterType.Regular)
                {
                    foreach (object item in Items(column))
                    {
                        object value = AutoFiltersCollection.ItemProperty(item, "Value");
                        if (value is DateTime date)
                        {
                            // Hour, minute and second groupings have no value in DateTimeGroupingType and are left out.
                            switch (AutoFiltersCollection.ItemProperty(item, "DateTimeGrouping").ToString())
                            {
                                case "Year": items.Add(new DateTimeFilter(date, DateTimeGroupingType.year)); break;
                                case "Month": items.Add(new DateTimeFilter(date, DateTimeGroupingType.month)); break;
                                case "Day": items.Add(new DateTimeFilter(date, DateTimeGroupingType.day)); break;
                            }
                        }
                        else
                        {
                            items.Add(new TextFilter(Convert.ToString(value, CultureInfo.InvariantCulture)));
                        }
                    }
                }
                return new CombinationFilter(items);
            }
        }

        /// <summary>Gets the first condition of a custom filter.</summary>
        public IAutoFilterCondition FirstCondition { get => first; }

        /// <summary>Gets or sets whether both conditions must hold (else either one).</summary>
        public bool IsAnd
        {
            get => isAnd;
            set
            {
                isAnd = value;
                ApplyConditions();
            }
        }

        /// <summary>Gets whether the column has any criteria.</summary>
        public bool IsFiltered
        {
            get
            {
                IXLFilterColumn column = Existing();
                return column != null && Items(column).Count > 0;
            }
        }

        /// <summary>Gets the second condition of a custom filter.</summary>
        public IAutoFilterCondition SecondCondition { get => second; }

        /// <summary>Writes the used conditions to ClosedXML's filter of the column, replacing its criteria.</summary>
        internal void ApplyConditions()
        {
            IXLFilterColumn existing = Existing();
            bool used = first.IsUsed || second.IsUsed;
            if (!used && (existing == null || existing.FilterType != XLFilterType.Custom))
            {
                return;
            }
            existing?.Clear(true);
            if (!used)
            {
                owner.ColumnTable().Remove(index + 1);
                owner.Filter.Reapply();
                return;
            }
            IXLFilterColumn column = owner.Filter.Column(index + 1);
            if (first.IsUsed && second.IsUsed)
            {
                IXLFilterConnector connector = first.ApplyTo(column);
                second.ApplyTo(isAnd ? connector.And : connector.Or);
            }
            else
            {
                (first.IsUsed ? first : second).ApplyTo(column);
            }
        }

        private void ResetConditions()
        {
            first.Reset();
            second.Reset();
            IXLFilterColumn existing = Existing();
            if (existing != null && existing.FilterType == XLFilterType.Custom)
            {
                existing.Clear(true);
            }
        }

        private IXLFilterColumn Existing()
        {
            return owner.ColumnTable().Contains(index + 1) ? owner.Filter.Column(index + 1) : null;
        }

        private static List<object> Items(IXLFilterColumn column)
        {
            return ((IEnumerable)column).Cast<object>().ToList();
        }
    }
}
