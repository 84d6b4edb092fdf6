// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation.Collections
{
    /// <summary>A collection of a sheet's data validation rules.</summary>
    public partial class DataValidationCollection : IEnumerable<IDataValidation>
    {
        private readonly List<IDataValidation> rules;

        /// <summary>Makes a collection of the given rules.</summary>
        internal DataValidationCollection(IEnumerable<IDataValidation> rules)
        {
            this.rules = rules.ToList();
        }

        /// <summary>Gets the number of rules.</summary>
        internal int Count => rules.Count;

        /// <summary>Enumerates the rules.</summary>
        public IEnumerator<IDataValidation> GetEnumerator() => rules.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
