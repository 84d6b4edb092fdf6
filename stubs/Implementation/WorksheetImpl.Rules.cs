// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using System.Linq;
using System.Collections.Generic;
using Syncfusion.XlsIO.Implementation.Collections;

namespace Syncfusion.XlsIO.Implementation
{
    public partial class WorksheetImpl
    {
        // The stand-in object of each ClosedXML conditional format rule, so that settings ClosedXML does not
        // hold stay with the rule between calls.
        private readonly Dictionary<IXLConditionalFormat, ConditionalFormatImpl> ruleObjects =
            new Dictionary<IXLConditionalFormat, ConditionalFormatImpl>(ReferenceEqualityComparer.Instance);
        private AutoFiltersCollection autoFilters;

        /// <summary>Gets the sheet's conditional format rules, grouped by the ranges they cover.</summary>
        public WorksheetConditionalFormats ConditionalFormats { get => new WorksheetConditionalFormats(this); }

        /// <summary>Gets the sheet's data validation rules.</summary>
        public DataValidationTable DVTable { get => new DataValidationTable(this); }

        /// <summary>Gets the sheet's auto filter.</summary>
        public IAutoFilters AutoFilters { get => autoFilters ??= new AutoFiltersCollection(this); }

        /// <summary>Gets the stand-in object of one of the sheet's ClosedXML conditional format rules.</summary>
        internal ConditionalFormatImpl RuleObject(IXLConditionalFormat rule)
        {
            if (!ruleObjects.TryGetValue(rule, out ConditionalFormatImpl found))
            {
                found = new ConditionalFormatImpl(this, rule);
                ruleObjects[rule] = found;
                // A rule read in a form ClosedXML cannot save is written again at once.
                found.Write();
            }
            return found;
        }

        /// <summary>Records that a stand-in rule object now stands for another ClosedXML rule (or for none).</summary>
        internal void KeepRuleObject(IXLConditionalFormat old, IXLConditionalFormat rule, ConditionalFormatImpl ruleObject)
        {
            if (old != null)
            {
                ruleObjects.Remove(old);
            }
            if (rule != null)
            {
                ruleObjects[rule] = ruleObject;
            }
        }

        /// <summary>Gets the group of rules that cover exactly the given areas (a new group when there are none yet).</summary>
        internal Collections.ConditionalFormats RuleGroup(List<IXLRange> areas)
        {
            string key = string.Join(",", areas.Select(WorksheetHelper.LocalReference));
            var rules = Sheet.ConditionalFormats.ToList()
                .Where(r => WorksheetConditionalFormats.RangesKey(r) == key)
                .Select(RuleObject)
                .ToList();
            return new Collections.ConditionalFormats(this, areas, rules);
        }
    }
}
