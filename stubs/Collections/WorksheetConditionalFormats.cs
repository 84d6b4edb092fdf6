// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using System.Linq;
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation.Collections
{
    /// <summary>The conditional format rules of a sheet, grouped by the ranges they cover.</summary>
    public partial class WorksheetConditionalFormats
    {
        private readonly List<ConditionalFormats> groups = new List<ConditionalFormats>();

        /// <summary>Reads the sheet's ClosedXML rules into groups, in the sheet's order.</summary>
        internal WorksheetConditionalFormats(WorksheetImpl sheet)
        {
            foreach (var group in sheet.Sheet.ConditionalFormats.ToList().GroupBy(RangesKey))
            {
                IXLConditionalFormat first = group.First();
                groups.Add(new ConditionalFormats(sheet, first.Ranges, group.Select(sheet.RuleObject)));
            }
        }

        /// <summary>Gets the number of range groups.</summary>
        public int Count { get => groups.Count; }

        /// <summary>Gets a range group by its position.</summary>
        public ConditionalFormats this[int index] { get => groups[index]; }

        /// <summary>Gets the key that rules covering the same ranges share.</summary>
        internal static string RangesKey(IXLConditionalFormat rule)
        {
            return string.Join(",", rule.Ranges.Select(WorksheetHelper.LocalReference));
        }
    }
}
