// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The icon set setting of a conditional format rule.</summary>
    internal partial class IconSetImpl : IIconSet
    {
        private readonly ConditionalFormatImpl owner;
        private ExcelIconSetType iconSet = ExcelIconSetType.ThreeTrafficLights1;

        internal IconSetImpl(ConditionalFormatImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets or sets the set of icons shown.</summary>
        public ExcelIconSetType IconSet
        {
            get => iconSet;
            set
            {
                iconSet = value;
                owner.Changed();
            }
        }

        /// <summary>Takes the icon set of a rule read from the sheet.</summary>
        internal void Load(XLIconSetStyle style)
        {
            iconSet = (ExcelIconSetType)Enum.Parse(typeof(ExcelIconSetType), style.ToString());
        }

        /// <summary>
        /// Writes the icon set to a new ClosedXML rule, with the icons splitting the range into equal percentages.
        /// ClosedXML has no three triangles, three stars or five boxes; those are written as the nearest set of the
        /// same size, and the chosen set stays on this object.
        /// </summary>
        internal void WriteTo(IXLConditionalFormat rule)
        {
            XLIconSetStyle style;
            switch (iconSet)
            {
                case ExcelIconSetType.FiveArrows: style = XLIconSetStyle.FiveArrows; break;
                case ExcelIconSetType.FiveArrowsGray: style = XLIconSetStyle.FiveArrowsGray; break;
                case ExcelIconSetType.FiveQuarters: style = XLIconSetStyle.FiveQuarters; break;
                case ExcelIconSetType.FiveRating: style = XLIconSetStyle.FiveRating; break;
                case ExcelIconSetType.FiveBoxes: style = XLIconSetStyle.FiveQuarters; break;
                case ExcelIconSetType.FourArrows: style = XLIconSetStyle.FourArrows; break;
                case ExcelIconSetType.FourArrowsGray: style = XLIconSetStyle.FourArrowsGray; break;
                case ExcelIconSetType.FourRating: style = XLIconSetStyle.FourRating; break;
                case ExcelIconSetType.FourRedToBlack: style = XLIconSetStyle.FourRedToBlack; break;
                case ExcelIconSetType.FourTrafficLights: style = XLIconSetStyle.FourTrafficLights; break;
                case ExcelIconSetType.ThreeArrowsGray: style = XLIconSetStyle.ThreeArrowsGray; break;
                case ExcelIconSetType.ThreeFlags: style = XLIconSetStyle.ThreeFlags; break;
                case ExcelIconSetType.ThreeSigns: style = XLIconSetStyle.ThreeSigns; break;
                case ExcelIconSetType.ThreeSymbols: style = XLIconSetStyle.ThreeSymbols; break;
                case ExcelIconSetType.ThreeSymbols2: style = XLIconSetStyle.ThreeSymbols2; break;
                case ExcelIconSetType.ThreeStars: style = XLIconSetStyle.ThreeSymbols; break;
                case ExcelIconSetType.ThreeTrafficLights1: style = XLIconSetStyle.ThreeTrafficLights1; break;
                case ExcelIconSetType.ThreeTrafficLights2: style = XLIconSetStyle.ThreeTrafficLights2; break;
                case ExcelIconSetType.ThreeTriangles: style = XLIconSetStyle.ThreeArrows; break;
                default: style = XLIconSetStyle.ThreeArrows; break;
            }
            string name = style.ToString();
            int count = name.StartsWith("Five") ? 5 : name.StartsWith("Four") ? 4 : 3;
            IXLCFIconSet icons = rule.IconSet(style, false, false);
            for (int i = 0; i < count; i++)
            {
                icons.AddValue(XLCFIconSetOperator.EqualOrGreaterThan, 100 * i / count, XLCFContentType.Percent);
            }
        }
    }
}
