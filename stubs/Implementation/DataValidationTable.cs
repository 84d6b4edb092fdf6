// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Syncfusion.XlsIO.Implementation.Collections;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The data validation rules of a sheet, read from the ClosedXML sheet when it is made.</summary>
    public partial class DataValidationTable : IEnumerable<DataValidationCollection>
    {
        private readonly List<DataValidationCollection> collections = new List<DataValidationCollection>();

        /// <summary>Reads the rules of the sheet that cover at least one cell.</summary>
        internal DataValidationTable(WorksheetImpl sheet)
        {
            var rules = sheet.Sheet.DataValidations
                .Where(v => v.Ranges.Any())
                .Select(v => (IDataValidation)new DataValidationImpl(v))
                .ToList();
            if (rules.Count > 0)
            {
                collections.Add(new DataValidationCollection(rules));
            }
        }

        /// <summary>Gets the number of rule collections (0 when the sheet has no rules).</summary>
        public int Count { get => collections.Count; }

        /// <summary>Enumerates the rule collections.</summary>
        public IEnumerator<DataValidationCollection> GetEnumerator() => collections.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
