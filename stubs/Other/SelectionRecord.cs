// Stand-in for the external spreadsheet library's selection record: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Parser.Biff_Records
{
    /// <summary>A sheet's selected range and active cell.</summary>
    public class SelectionRecord
    {
        private TAddr[] addr = new TAddr[] { new TAddr(0, 0, 0, 0) };

        /// <summary>Gets the selected areas.</summary>
        public TAddr[] Addr => addr;

        /// <summary>Gets or sets the active cell's zero-based column.</summary>
        public ushort ColumnActiveCell { get; set; }

        /// <summary>Gets or sets the active cell's zero-based row.</summary>
        public ushort RowActiveCell { get; set; }

        /// <summary>Sets the selected area at the given index.</summary>
        public void SetSelection(int index, TAddr addr)
        {
            if (index >= this.addr.Length)
            {
                System.Array.Resize(ref this.addr, index + 1);
            }

            this.addr[index] = addr;
        }

        /// <summary>One selected area, zero-based.</summary>
        public struct TAddr
        {
            public ushort m_usFirstRow;
            public ushort m_usLastRow;
            public byte m_FirstCol;
            public byte m_LastCol;

            public TAddr(ushort firstRow, ushort lastRow, byte firstCol, byte lastCol)
            {
                m_usFirstRow = firstRow;
                m_usLastRow = lastRow;
                m_FirstCol = firstCol;
                m_LastCol = lastCol;
            }
        }
    }
}
