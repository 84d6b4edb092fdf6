// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One key of a sort: a column and an order.</summary>
    internal partial class SortFieldImpl : ISortField
    {
        internal SortFieldImpl(int key, OrderBy order)
        {
            Key = key;
            Order = order;
        }

        /// <summary>Gets the sorted column, counted from 0 (see DataSorter for where counting starts).</summary>
        public int Key { get; }

        /// <summary>Gets the order.</summary>
        public OrderBy Order { get; }
    }
}
