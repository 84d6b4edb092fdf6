// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The base of a sheet: the hash of its protection password, kept here and written into the saved xlsx.</summary>
    public partial class WorksheetBaseImpl
    {
        /// <summary>Makes the base of a new sheet object.</summary>
        internal WorksheetBaseImpl()
        {
        }

        /// <summary>Gets or sets the hash of the sheet protection password.</summary>
        public byte[] HashValue { get; set; }

        /// <summary>Gets or sets the salt of the sheet protection password hash.</summary>
        public byte[] SaltValue { get; set; }

        /// <summary>Gets or sets the number of hashing rounds of the sheet protection password hash.</summary>
        public uint SpinCount { get; set; }
    }
}
