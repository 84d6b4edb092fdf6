// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One point of a colour scale: which value it stands at and its colour.</summary>
    internal partial class ColorConditionValueImpl : IColorConditionValue
    {
        private readonly ConditionalFormatImpl owner;
        private Color formatColor;

        internal ColorConditionValueImpl(ConditionalFormatImpl owner, XLCFContentType contentType, string value, Color color)
        {
            this.owner = owner;
            ContentType = contentType;
            Value = value;
            formatColor = color;
        }

        /// <summary>Gets the ClosedXML kind of the point's value.</summary>
        internal XLCFContentType ContentType { get; private set; }

        /// <summary>Gets the point's value (for a percentile, the percentage).</summary>
        internal string Value { get; private set; }

        /// <summary>Gets or sets the colour at this point.</summary>
        public Color FormatColorRGB
        {
            get => formatColor;
            set
            {
                formatColor = value;
                owner.Changed();
            }
        }

        /// <summary>Gets or sets the value the point stands at: the lowest value, a percentile, or the highest value.</summary>
        public ConditionValueType Type
        {
            get
            {
                switch (ContentType)
                {
                    case XLCFContentType.Minimum: return ConditionValueType.LowestValue;
                    case XLCFContentType.Maximum: return ConditionValueType.HighestValue;
                    default: return ConditionValueType.Percentile;
                }
            }
            set
            {
                switch (value)
                {
                    case ConditionValueType.LowestValue:
                        ContentType = XLCFContentType.Minimum;
                        break;
                    case ConditionValueType.HighestValue:
                        ContentType = XLCFContentType.Maximum;
                        break;
                    default:
                        ContentType = XLCFContentType.Percentile;
                        Value = Value ?? "50";
                        break;
                }
                owner.Changed();
            }
        }
    }
}
