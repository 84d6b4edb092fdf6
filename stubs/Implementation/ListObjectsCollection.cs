// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Linq;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The tables of a sheet, held by ClosedXML.</summary>
    internal partial class ListObjectsCollection : IListObjects
    {
        private readonly WorksheetImpl sheet;

        /// <summary>Creates the tables collection of a sheet.</summary>
        internal ListObjectsCollection(WorksheetImpl sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>Gets the number of tables.</summary>
        public int Count
        {
            get
            {
                return sheet.Sheet.Tables.Count();
            }
        }

        /// <summary>Gets the table at the zero-based index.</summary>
        public IListObject this[int index]
        {
            get
            {
                return new ListObjectImpl(sheet, sheet.Sheet.Tables.ElementAt(index));
            }
        }
    }
}
