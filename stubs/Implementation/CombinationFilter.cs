// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The list of values and dates that a column's filter shows.</summary>
    public partial class CombinationFilter
    {
        private readonly List<IMultipleFilter> items;

        internal CombinationFilter(List<IMultipleFilter> items)
        {
            this.items = items;
        }

        /// <summary>Gets the number of items.</summary>
        public int Count { get => items.Count; }

        /// <summary>Gets an item: a TextFilter or a DateTimeFilter.</summary>
        public IMultipleFilter this[int index] { get => items[index]; }
    }
}
