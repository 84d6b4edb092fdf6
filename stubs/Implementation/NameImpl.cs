// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One defined name, held by ClosedXML.</summary>
    internal partial class NameImpl : IName
    {
        private readonly WorkbookImpl workbook;
        private readonly IXLDefinedName definedName;
        private readonly string scopeSheet;

        /// <summary>Wraps a ClosedXML defined name; scopeSheet is the sheet's name for a sheet-scoped name, or null.</summary>
        internal NameImpl(WorkbookImpl workbook, IXLDefinedName definedName, string scopeSheet)
        {
            this.workbook = workbook;
            this.definedName = definedName;
            this.scopeSheet = scopeSheet;
        }

        /// <summary>Gets the name.</summary>
        public string Name
        {
            get
            {
                return definedName.Name;
            }
        }

        /// <summary>Gets what the name refers to, without "=", such as Sheet1!$A$1:$B$2 (areas joined by commas).</summary>
        public string RefersTo
        {
            get
            {
                var ranges = definedName.Ranges.ToList();
                if (ranges.Count > 0)
                {
                    return string.Join(",", ranges.Select(WorksheetHelper.AbsoluteReference));
                }

                return (definedName.RefersTo ?? string.Empty).TrimStart('=');
            }
        }

        /// <summary>Gets "Workbook" for a workbook name, or the sheet's name for a sheet-scoped one.</summary>
        public string Scope
        {
            get
            {
                return scopeSheet ?? "Workbook";
            }
        }

        /// <summary>Gets or sets the range the name refers to (every area of a multi-area range).</summary>
        public IRange RefersToRange
        {
            get
            {
                var areas = definedName.Ranges.ToList();
                if (areas.Count == 0)
                {
                    return null;
                }

                var range = new RangeImpl(workbook.WorksheetList.Wrap(areas[0].Worksheet));
                range.Areas.AddRange(areas);
                return range;
            }
            set
            {
                var range = (RangeImpl)value;
                definedName.SetRefersTo(string.Join(",", range.Areas.Select(WorksheetHelper.AbsoluteReference)));
            }
        }
    }
}
