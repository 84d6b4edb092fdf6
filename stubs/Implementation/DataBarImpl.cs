// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The data bar settings of a conditional format rule.</summary>
    internal partial class DataBarImpl : IDataBar
    {
        private readonly ConditionalFormatImpl owner;
        private Color barColor = Color.FromArgb(255, 99, 142, 198);
        private bool hasGradientFill = true;

        internal DataBarImpl(ConditionalFormatImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets or sets the colour of the bars.</summary>
        public Color BarColor
        {
            get => barColor;
            set
            {
                barColor = value;
                owner.Changed();
            }
        }

        /// <summary>Gets or sets whether the bars fade out; ClosedXML does not hold it, so it is kept on this object.</summary>
        public bool HasGradientFill
        {
            get => hasGradientFill;
            set => hasGradientFill = value;
        }

        /// <summary>Takes the bar colour read from the sheet.</summary>
        internal void Load(Color color)
        {
            barColor = color;
        }
    }
}
