// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The top/bottom settings of a conditional format rule.</summary>
    internal partial class TopBottomImpl : ITopBottom
    {
        private readonly ConditionalFormatImpl owner;
        private bool percent;
        private int rank = 10;
        private ExcelCFTopBottomType type = ExcelCFTopBottomType.Top;

        internal TopBottomImpl(ConditionalFormatImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets or sets whether the rank is a percentage of the cells rather than a count.</summary>
        public bool Percent
        {
            get => percent;
            set
            {
                percent = value;
                owner.Changed();
            }
        }

        /// <summary>Gets or sets the number (or percentage) of cells highlighted.</summary>
        public int Rank
        {
            get => rank;
            set
            {
                rank = value;
                owner.Changed();
            }
        }

        /// <summary>Gets or sets whether the highest or the lowest values are highlighted.</summary>
        public ExcelCFTopBottomType Type
        {
            get => type;
            set
            {
                type = value;
                owner.Changed();
            }
        }

        /// <summary>Takes the settings read from the sheet.</summary>
        internal void Load(ExcelCFTopBottomType type, int rank, bool percent)
        {
            this.type = type;
            this.rank = rank;
            this.percent = percent;
        }
    }
}
