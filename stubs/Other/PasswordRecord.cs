// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Parser.Biff_Records
{
    /// <summary>The workbook's legacy 16-bit protection password value (0 when there is none).</summary>
    public partial class PasswordRecord
    {
        /// <summary>Makes the record of a workbook without a legacy password.</summary>
        internal PasswordRecord()
        {
        }

        /// <summary>Gets or sets the legacy 16-bit password value; 0 means no legacy password.</summary>
        public ushort IsPassword { get; set; }
    }
}
