// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>Defined names over ClosedXML's: a workbook's collection lists its own names and then each sheet's, a sheet's lists the names scoped to it.</summary>
    internal partial class NamesCollection : INames
    {
        private readonly WorkbookImpl workbook;
        private readonly WorksheetImpl sheet;

        /// <summary>Creates the names of a workbook (sheet null) or of one sheet.</summary>
        internal NamesCollection(WorkbookImpl workbook, WorksheetImpl sheet)
        {
            this.workbook = workbook;
            this.sheet = sheet;
        }

        /// <summary>Gets the name at the zero-based index.</summary>
        public IName this[int index]
        {
            get
            {
                return All().ElementAt(index);
            }
        }

        /// <summary>Adds a name (or finds the existing one) that refers to nothing until RefersToRange is set.</summary>
        public IName Add(string name)
        {
            IXLDefinedNames names = OwnNames();
            if (!names.TryGetValue(name, out IXLDefinedName definedName))
            {
                definedName = names.Add(name, "#REF!");
            }

            return new NameImpl(workbook, definedName, sheet?.Name);
        }

        /// <summary>Adds a name that refers to the range (every area of it); an existing name of that scope is pointed at the range.</summary>
        public IName Add(string name, IRange namedRange)
        {
            IName result = Add(name);
            result.RefersToRange = namedRange;
            return result;
        }

        /// <summary>Gets the number of names.</summary>
        public int Count
        {
            get
            {
                return All().Count();
            }
        }

        private IXLDefinedNames OwnNames()
        {
            return sheet == null ? workbook.Book.DefinedNames : sheet.Sheet.DefinedNames;
        }

        private IEnumerable<NameImpl> All()
        {
            if (sheet != null)
            {
                return sheet.Sheet.DefinedNames.Select(n => new NameImpl(workbook, n, sheet.Name));
            }

            IEnumerable<NameImpl> result = workbook.Book.DefinedNames.Select(n => new NameImpl(workbook, n, null));
            for (int i = 1; i <= workbook.Book.Worksheets.Count; i++)
            {
                IXLWorksheet scope = workbook.Book.Worksheets.Worksheet(i);
                result = result.Concat(scope.DefinedNames.Select(n => new NameImpl(workbook, n, scope.Name)));
            }

            return result;
        }
    }
}
