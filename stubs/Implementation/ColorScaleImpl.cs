// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Syncfusion.Drawing;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>The colour scale settings of a conditional format rule: its points from the lowest to the highest.</summary>
    internal partial class ColorScaleImpl : IColorScale
    {
        private readonly ConditionalFormatImpl owner;
        private readonly List<IColorConditionValue> criteria = new List<IColorConditionValue>();

        internal ColorScaleImpl(ConditionalFormatImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets the points of the scale, the lowest first.</summary>
        public IList<IColorConditionValue> Criteria { get => criteria; }

        /// <summary>Makes the scale have the given number of points: the lowest value, the 50th percentile between, and the highest value.</summary>
        public void SetConditionCount(int count)
        {
            criteria.Clear();
            for (int i = 0; i < count; i++)
            {
                XLCFContentType type = i == 0 ? XLCFContentType.Minimum : i == count - 1 ? XLCFContentType.Maximum : XLCFContentType.Percentile;
                string value = type == XLCFContentType.Percentile ? (100 * i / (count - 1)).ToString(CultureInfo.InvariantCulture) : null;
                criteria.Add(new ColorConditionValueImpl(owner, type, value, Color.FromArgb(255, 255, 255, 255)));
            }
            owner.Changed();
        }

        /// <summary>Takes the points of a rule read from the sheet.</summary>
        internal void Load(IXLConditionalFormat rule, IXLWorkbook book)
        {
            criteria.Clear();
            foreach (int key in rule.Colors.Keys.OrderBy(k => k))
            {
                XLCFContentType type = rule.ContentTypes.ContainsKey(key) ? rule.ContentTypes[key] : XLCFContentType.Percentile;
                string value = rule.Values.ContainsKey(key) ? rule.Values[key]?.Value : null;
                Color rgb = XLColorConvert.ToColor(rule.Colors[key], book, System.Drawing.Color.Black);
                criteria.Add(new ColorConditionValueImpl(owner, type, value, rgb));
            }
        }

        /// <summary>Writes the points to a new ClosedXML rule.</summary>
        internal void WriteTo(IXLConditionalFormat rule)
        {
            var points = criteria.Cast<ColorConditionValueImpl>().ToList();
            IXLCFColorScaleMid middle = points[0].ContentType == XLCFContentType.Minimum
                ? rule.ColorScale().LowestValue(XLColorConvert.FromColor(points[0].FormatColorRGB))
                : rule.ColorScale().Minimum(points[0].ContentType, points[0].Value ?? "0", XLColorConvert.FromColor(points[0].FormatColorRGB));
            ColorConditionValueImpl last = points[points.Count - 1];
            XLColor lastColor = XLColorConvert.FromColor(last.FormatColorRGB);
            if (points.Count == 3)
            {
                IXLCFColorScaleMax max = middle.Midpoint(points[1].ContentType, points[1].Value ?? "50", XLColorConvert.FromColor(points[1].FormatColorRGB));
                if (last.ContentType == XLCFContentType.Maximum)
                {
                    max.HighestValue(lastColor);
                }
                else
                {
                    max.Maximum(last.ContentType, last.Value ?? "100", lastColor);
                }
            }
            else if (last.ContentType == XLCFContentType.Maximum)
            {
                middle.HighestValue(lastColor);
            }
            else
            {
                middle.Maximum(last.ContentType, last.Value ?? "100", lastColor);
            }
        }
    }
}
