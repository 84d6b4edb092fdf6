// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation.Collections
{
    /// <summary>The stored settings of one row.</summary>
    public partial class RowStorage
    {
        private readonly bool isBadFontHeight;

        /// <summary>Creates the row settings; customHeight tells whether the row's height differs from the sheet's default.</summary>
        internal RowStorage(bool customHeight)
        {
            isBadFontHeight = customHeight;
        }

        /// <summary>Gets whether the row has a custom height that differs from the sheet's default height.</summary>
        public bool IsBadFontHeight
        {
            get
            {
                return isBadFontHeight;
            }
        }
    }
}
