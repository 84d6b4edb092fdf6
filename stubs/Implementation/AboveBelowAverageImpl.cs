// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The above/below average setting of a conditional format rule.</summary>
    internal partial class AboveBelowAverageImpl : IAboveBelowAverage
    {
        private readonly ConditionalFormatImpl owner;
        private ExcelCFAverageType averageType = ExcelCFAverageType.AboveAverage;

        internal AboveBelowAverageImpl(ConditionalFormatImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets or sets whether values above or below the average are highlighted.</summary>
        public ExcelCFAverageType AverageType
        {
            get => averageType;
            set
            {
                averageType = value;
                owner.Changed();
            }
        }

        /// <summary>Takes the setting read from the sheet.</summary>
        internal void Load(ExcelCFAverageType type)
        {
            averageType = type;
        }
    }
}
