// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using System.Linq;
using System.Collections.Generic;

namespace Syncfusion.XlsIO.Implementation.Collections
{
    /// <summary>The conditional format rules that share one set of cell ranges.</summary>
    public partial class ConditionalFormats : IConditionalFormats
    {
        private readonly List<ConditionalFormatImpl> rules;
        private int updateDepth;

        /// <summary>Makes the group of the given areas holding the given rules.</summary>
        internal ConditionalFormats(WorksheetImpl sheet, IEnumerable<IXLRange> areas, IEnumerable<ConditionalFormatImpl> rules)
        {
            Sheet = sheet;
            Areas = areas.ToList();
            this.rules = rules.ToList();
        }

        /// <summary>Gets the sheet of the rules.</summary>
        internal WorksheetImpl Sheet { get; }

        /// <summary>Gets the ClosedXML ranges that the rules cover.</summary>
        internal List<IXLRange> Areas { get; }

        /// <summary>Gets whether a batch of changes is open (rules are written to ClosedXML at its end).</summary>
        internal bool Updating => updateDepth > 0;

        /// <summary>Gets the addresses of the covered ranges, like "A1:B3".</summary>
        public string[] CellsList { get => Areas.Select(WorksheetHelper.LocalReference).ToArray(); }

        /// <summary>Gets the number of rules.</summary>
        public int Count { get => rules.Count; }

        /// <summary>Gets a rule by its position.</summary>
        public IConditionalFormat this[int index] { get => rules[index]; }

        /// <summary>Opens a batch of changes: the rules are written to the sheet when the batch ends.</summary>
        public void BeginUpdate()
        {
            updateDepth++;
        }

        /// <summary>Closes a batch of changes and writes the changed rules to the sheet.</summary>
        public void EndUpdate()
        {
            if (updateDepth > 0)
            {
                updateDepth--;
            }
            if (updateDepth == 0)
            {
                foreach (ConditionalFormatImpl rule in rules)
                {
                    rule.Write();
                }
            }
        }

        /// <summary>Adds a new rule over all the ranges of the group.</summary>
        public IConditionalFormat AddCondition()
        {
            var rule = new ConditionalFormatImpl(this);
            rules.Add(rule);
            return rule;
        }
    }
}
