// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A hyperlink of a cell: a URL, or a place in this workbook.</summary>
    internal partial class HyperLinkImpl : IHyperLink
    {
        private readonly WorksheetImpl sheet;
        private readonly XLHyperlink link;
        private ExcelHyperLinkType type;

        /// <summary>Wraps the ClosedXML hyperlink <paramref name="link"/> of a cell of <paramref name="sheet"/>.</summary>
        internal HyperLinkImpl(WorksheetImpl sheet, XLHyperlink link)
        {
            this.sheet = sheet;
            this.link = link;
            type = link.IsExternal ? ExcelHyperLinkType.Url : ExcelHyperLinkType.Workbook;
        }

        /// <summary>Gets or sets the target: the URL, or the place in this workbook such as "Sheet1!A1".</summary>
        public string Address
        {
            get { return link.IsExternal ? link.ExternalAddress?.OriginalString : link.InternalAddress; }
            set
            {
                if (type == ExcelHyperLinkType.Url)
                {
                    link.ExternalAddress = new Uri(value ?? string.Empty, UriKind.RelativeOrAbsolute);
                }
                else
                {
                    link.InternalAddress = value ?? string.Empty;
                }
            }
        }

        /// <summary>Gets the cell the hyperlink is on.</summary>
        public IRange Range
        {
            get
            {
                IXLCell cell = link.Cell;
                if (cell == null)
                {
                    return null;
                }
                int row = cell.Address.RowNumber, column = cell.Address.ColumnNumber;
                return new RangeImpl(sheet, row, column, row, column);
            }
        }

        /// <summary>Gets or sets the kind of target; changing it moves a target already set to the new kind.</summary>
        public ExcelHyperLinkType Type
        {
            get { return type; }
            set
            {
                string address = Address;
                type = value;
                if (!string.IsNullOrEmpty(address))
                {
                    Address = address;
                }
            }
        }
    }
}
