// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Syncfusion.Drawing;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using Syncfusion.XlsIO.Implementation.Charts;
using Syncfusion.XlsIO.Implementation.Collections;
using Syncfusion.XlsIO.Implementation.Shapes;
using Syncfusion.XlsIO.Interfaces;
using Syncfusion.XlsIO.Parser.Biff_Records;
using Syncfusion.XlsIO.Parser.Biff_Records.Formula;
using Syncfusion.Pdf;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The keys of a sort, the first one first.</summary>
    public partial class SortFieldsCollection : ISortFields
    {
        private readonly List<SortFieldImpl> fields = new List<SortFieldImpl>();

        /// <summary>Adds a key after the existing ones.</summary>
        public ISortField Add(int key, SortOn sortBasedOn, OrderBy orderBy)
        {
            var field = new SortFieldImpl(key, sortBasedOn, orderBy);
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
