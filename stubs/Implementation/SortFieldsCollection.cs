// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The keys of a sort, the first one first.</summary>
    internal partial class SortFieldsCollection : ISortFields
    {
        private readonly List<SortFieldImpl> fields = new List<SortFieldImpl>();

        /// <summary>Adds a key after the existing ones; a column is always sorted on its values, the only kind of key there is.</summary>
        public ISortField Add(int key, SortOn sortBasedOn, OrderBy orderBy)
        {
            var field = new SortFieldImpl(key, orderBy);
            fields.Add(field);
            return field;
        }

        /// <summary>Gets the number of keys.</summary>
        public int Count { get => fields.Count; }

        /// <summary>Gets a key by its position.</summary>
        public ISortField this[int index] { get => fields[index]; }

        /// <summary>Removes all keys.</summary>
        internal void Clear()
        {
            fields.Clear();
        }

        /// <summary>Gets the keys.</summary>
        internal IEnumerable<SortFieldImpl> Fields => fields;
    }
}
