// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The sheets of a workbook, in tab order; one WorksheetImpl is kept per ClosedXML sheet for the life of the workbook.</summary>
    internal partial class WorksheetsCollection : IWorksheets
    {
        private readonly WorkbookImpl workbook;
        private readonly Dictionary<IXLWorksheet, WorksheetImpl> sheets = new Dictionary<IXLWorksheet, WorksheetImpl>();

        /// <summary>Creates the collection of a workbook.</summary>
        internal WorksheetsCollection(WorkbookImpl workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>Copies a sheet to the end of the workbook and returns the copy.</summary>
        public IWorksheet AddCopy(IWorksheet sheet)
        {
            var source = (WorksheetImpl)sheet;
            string name = source.Name;
            for (int n = 2; workbook.Book.Worksheets.Contains(name); n++)
            {
                string suffix = " (" + n + ")";
                name = source.Name.Substring(0, Math.Min(source.Name.Length, 31 - suffix.Length)) + suffix;
            }

            IXLWorksheet copy = source.Sheet.CopyTo(name);
            copy.Position = workbook.Book.Worksheets.Count;
            copy.TabActive = false;
            copy.TabSelected = false;
            WorksheetImpl result = Wrap(copy);
            result.CopyStateFrom(source);
            return result;
        }

        /// <summary>Gets the number of sheets.</summary>
        public int Count
        {
            get
            {
                return workbook.Book.Worksheets.Count;
            }
        }

        /// <summary>Adds a sheet with the next free default name at the end.</summary>
        public IWorksheet Create()
        {
            return Wrap(workbook.Book.Worksheets.Add());
        }

        /// <summary>Adds a sheet with the given name at the end.</summary>
        public IWorksheet Create(string name)
        {
            return Wrap(workbook.Book.Worksheets.Add(name));
        }

        /// <summary>Removes the sheet at the zero-based index.</summary>
        public void Remove(int index)
        {
            IXLWorksheet sheet = workbook.Book.Worksheets.Worksheet(index + 1);
            bool wasActive = sheet.TabActive;
            sheets.Remove(sheet);
            sheet.Delete();
            if (wasActive && workbook.Book.Worksheets.Count > 0)
            {
                workbook.Book.Worksheets.Worksheet(Math.Min(index, workbook.Book.Worksheets.Count - 1) + 1).SetTabActive();
            }
        }

        /// <summary>Gets the sheet at the zero-based index.</summary>
        public IWorksheet this[int index]
        {
            get
            {
                return Wrap(workbook.Book.Worksheets.Worksheet(index + 1));
            }
        }

        /// <summary>Gets the one WorksheetImpl of a ClosedXML sheet of this workbook, creating it the first time.</summary>
        internal WorksheetImpl Wrap(IXLWorksheet sheet)
        {
            if (!sheets.TryGetValue(sheet, out WorksheetImpl result))
            {
                result = new WorksheetImpl(workbook, sheet);
                sheets.Add(sheet, result);
            }

            return result;
        }
    }
}
