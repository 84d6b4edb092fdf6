// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
using Syncfusion.Drawing;
using Syncfusion.XlsIO.Implementation.Collections;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// One conditional format rule. Its settings live on this object and are written to a ClosedXML rule over the
    /// group's ranges whenever they change (or when the group's batch of changes ends); a rule read from the sheet
    /// takes its settings from the ClosedXML rule.
    /// </summary>
    public partial class ConditionalFormatImpl : IConditionalFormat
    {
        private static readonly System.Text.RegularExpressions.Regex AverageFormula =
            new System.Text.RegularExpressions.Regex(@"^\$?[A-Za-z]{1,3}\$?[0-9]+([<>])AVERAGE\(.+\)$");

        private readonly ConditionalFormats group;
        private readonly AboveBelowAverageImpl average;
        private readonly ColorScaleImpl colorScale;
        private readonly DataBarImpl dataBar;
        private readonly IconSetImpl iconSet;
        private readonly TopBottomImpl topBottom;
        private IXLConditionalFormat rule;
        private bool dirty;
        private ExcelCFType formatType = ExcelCFType.CellValue;
        private ExcelComparisonOperator comparison = ExcelComparisonOperator.None;
        private string firstFormula;
        private string secondFormula;
        private string text;
        private Color backColor;
        private Color fontColor;
        private bool backColorSet;
        private bool fontColorSet;
        private bool bold;
        private bool italic;
        private ExcelUnderline underline = ExcelUnderline.None;

        /// <summary>A new rule of a group; it reaches the sheet once its settings make a whole rule.</summary>
        internal ConditionalFormatImpl(ConditionalFormats group)
        {
            this.group = group;
            average = new AboveBelowAverageImpl(this);
            colorScale = new ColorScaleImpl(this);
            dataBar = new DataBarImpl(this);
            iconSet = new IconSetImpl(this);
            topBottom = new TopBottomImpl(this);
        }

        /// <summary>Reads a rule that the sheet holds.</summary>
        internal ConditionalFormatImpl(WorksheetImpl sheet, IXLConditionalFormat rule)
            : this(new ConditionalFormats(sheet, rule.Ranges, Enumerable.Empty<ConditionalFormatImpl>()))
        {
            this.rule = rule;
            Read(sheet.Sheet.Workbook);
        }

        /// <summary>Gets the above/below average settings of an AboveBelowAverage rule.</summary>
        public IAboveBelowAverage AboveBelowAverage { get => average; }

        /// <summary>Gets or sets the fill colour of the highlighted cells.</summary>
        public Color BackColorRGB
        {
            get => backColor;
            set
            {
                backColor = value;
                backColorSet = true;
                Changed();
            }
        }

        /// <summary>Gets the colour scale settings of a ColorScale rule.</summary>
        public IColorScale ColorScale { get => colorScale; }

        /// <summary>Gets the data bar settings of a DataBar rule.</summary>
        public IDataBar DataBar { get => dataBar; }

        /// <summary>Gets or sets the first formula or value (without "="): the compared value, or the formula of a Formula rule.</summary>
        public string FirstFormula
        {
            get => firstFormula;
            set
            {
                firstFormula = WithoutEquals(value);
                Changed();
            }
        }

        /// <summary>Gets or sets the text colour of the highlighted cells.</summary>
        public Color FontColorRGB
        {
            get => fontColor;
            set
            {
                fontColor = value;
                fontColorSet = true;
                Changed();
            }
        }

        /// <summary>Gets or sets the kind of rule.</summary>
        public ExcelCFType FormatType
        {
            get => formatType;
            set
            {
                formatType = value;
                Changed();
            }
        }

        /// <summary>Gets the icon set settings of an IconSet rule.</summary>
        public IIconSet IconSet { get => iconSet; }

        /// <summary>Gets whether the rule sets a fill colour.</summary>
        public bool IsBackgroundColorPresent { get => backColorSet; }

        /// <summary>Gets or sets whether the highlighted text is bold.</summary>
        public bool IsBold
        {
            get => bold;
            set
            {
                bold = value;
                Changed();
            }
        }

        /// <summary>Gets whether the rule sets a text colour.</summary>
        public bool IsFontColorPresent { get => fontColorSet; }

        /// <summary>Gets or sets whether the highlighted text is italic.</summary>
        public bool IsItalic
        {
            get => italic;
            set
            {
                italic = value;
                Changed();
            }
        }

        /// <summary>Gets or sets the comparison of a CellValue rule (ContainsText for a text rule).</summary>
        public ExcelComparisonOperator Operator
        {
            get => comparison;
            set
            {
                comparison = value;
                Changed();
            }
        }

        /// <summary>Gets or sets the second value of a Between rule (without "=").</summary>
        public string SecondFormula
        {
            get => secondFormula;
            set
            {
                secondFormula = WithoutEquals(value);
                Changed();
            }
        }

        /// <summary>Gets or sets the text that a SpecificText rule looks for.</summary>
        public string Text
        {
            get => text;
            set
            {
                text = value;
                Changed();
            }
        }

        /// <summary>Gets the top/bottom settings of a TopBottom rule.</summary>
        public ITopBottom TopBottom { get => topBottom; }

        /// <summary>Gets or sets the underline of the highlighted text.</summary>
        public ExcelUnderline Underline
        {
            get => underline;
            set
            {
                underline = value;
                Changed();
            }
        }

        /// <summary>Notes a change of the settings and writes the rule unless the group's batch of changes is open.</summary>
        internal void Changed()
        {
            dirty = true;
            if (!group.Updating)
            {
                Write();
            }
        }

        /// <summary>Replaces the sheet's ClosedXML rule with one made from the current settings, if they changed.</summary>
        internal void Write()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;
            IXLConditionalFormat old = rule;
            if (old != null)
            {
                group.Sheet.Sheet.ConditionalFormats.Remove(r => ReferenceEquals(r, old));
            }
            rule = IsWhole() ? Build() : null;
            group.Sheet.KeepRuleObject(old, rule, this);
        }

        private bool IsWhole()
        {
            switch (formatType)
            {
                case ExcelCFType.CellValue:
                    if (comparison == ExcelComparisonOperator.ContainsText)
                    {
                        return (text ?? firstFormula) != null;
                    }
                    return comparison != ExcelComparisonOperator.None && firstFormula != null;
                case ExcelCFType.SpecificText:
                    return (text ?? firstFormula) != null;
                case ExcelCFType.Formula:
                    return firstFormula != null;
                case ExcelCFType.ColorScale:
                    return colorScale.Criteria.Count == 2 || colorScale.Criteria.Count == 3;
                case ExcelCFType.NoCondition:
                    return false;
                default:
                    return true;
            }
        }

        private IXLConditionalFormat Build()
        {
            IXLConditionalFormat created = group.Areas[0].AddConditionalFormat();
            foreach (IXLRange area in group.Areas.Skip(1))
            {
                created.Ranges.Add(area);
            }
            IXLStyle style = null;
            switch (formatType)
            {
                case ExcelCFType.CellValue:
                    switch (comparison)
                    {
                        case ExcelComparisonOperator.Between:
                            style = created.WhenBetween(firstFormula, secondFormula ?? firstFormula);
                            break;
                        case ExcelComparisonOperator.Equal:
                            style = created.WhenEquals(firstFormula);
                            break;
                        case ExcelComparisonOperator.Greater:
                            style = created.WhenGreaterThan(firstFormula);
                            break;
                        case ExcelComparisonOperator.Less:
                            style = created.WhenLessThan(firstFormula);
                            break;
                        default:
                            style = created.WhenContains(text ?? firstFormula);
                            break;
                    }
                    break;
                case ExcelCFType.SpecificText:
                    style = created.WhenContains(text ?? firstFormula);
                    break;
                case ExcelCFType.Duplicate:
                    style = created.WhenIsDuplicate();
                    break;
                case ExcelCFType.Unique:
                    style = created.WhenIsUnique();
                    break;
                case ExcelCFType.Formula:
                    style = created.WhenIsTrue(firstFormula);
                    break;
                case ExcelCFType.TopBottom:
                    XLTopBottomType unit = topBottom.Percent ? XLTopBottomType.Percent : XLTopBottomType.Items;
                    style = topBottom.Type == ExcelCFTopBottomType.Top ? created.WhenIsTop(topBottom.Rank, unit) : created.WhenIsBottom(topBottom.Rank, unit);
                    break;
                case ExcelCFType.AboveBelowAverage:
                    // ClosedXML cannot save an above/below average rule, so the stand-in writes the
                    // equivalent formula rule, which Read recognises again.
                    string first = group.Areas[0].RangeAddress.FirstAddress.ToStringRelative();
                    string all = string.Join(",", group.Areas.Select(a => a.RangeAddress.ToStringFixed()));
                    string sign = average.AverageType == ExcelCFAverageType.BelowAverage ? "<" : ">";
                    style = created.WhenIsTrue(first + sign + "AVERAGE(" + all + ")");
                    break;
                case ExcelCFType.ColorScale:
                    colorScale.WriteTo(created);
                    break;
                case ExcelCFType.DataBar:
                    created.DataBar(XLColorConvert.FromColor(dataBar.BarColor), false).LowestValue().HighestValue();
                    break;
                case ExcelCFType.IconSet:
                    iconSet.WriteTo(created);
                    break;
            }
            if (style != null)
            {
                if (backColorSet)
                {
                    style.Fill.SetBackgroundColor(XLColorConvert.FromColor(backColor));
                }
                if (fontColorSet)
                {
                    style.Font.SetFontColor(XLColorConvert.FromColor(fontColor));
                }
                if (bold)
                {
                    style.Font.SetBold(true);
                }
                if (italic)
                {
                    style.Font.SetItalic(true);
                }
                if (underline == ExcelUnderline.Single)
                {
                    style.Font.SetUnderline(XLFontUnderlineValues.Single);
                }
            }
            return created;
        }

        private void Read(IXLWorkbook book)
        {
            XLConditionalFormatType type = rule.ConditionalFormatType;
            bool scale = type == XLConditionalFormatType.ColorScale || type == XLConditionalFormatType.DataBar || type == XLConditionalFormatType.IconSet;
            // The values of scales, bars and icons are their thresholds, not formulas.
            firstFormula = scale ? null : ValueOf(1);
            secondFormula = scale ? null : ValueOf(2);
            switch (type)
            {
                case XLConditionalFormatType.CellIs:
                    formatType = ExcelCFType.CellValue;
                    comparison = ToComparison(rule.Operator);
                    break;
                case XLConditionalFormatType.ContainsText:
                    formatType = ExcelCFType.SpecificText;
                    comparison = ExcelComparisonOperator.ContainsText;
                    text = firstFormula;
                    break;
                case XLConditionalFormatType.NotContainsText:
                case XLConditionalFormatType.StartsWith:
                case XLConditionalFormatType.EndsWith:
                    formatType = ExcelCFType.SpecificText;
                    text = firstFormula;
                    break;
                case XLConditionalFormatType.Expression:
                    var match = AverageFormula.Match(firstFormula ?? string.Empty);
                    formatType = match.Success ? ExcelCFType.AboveBelowAverage : ExcelCFType.Formula;
                    average.Load(match.Success && match.Groups[1].Value == "<" ? ExcelCFAverageType.BelowAverage : ExcelCFAverageType.AboveAverage);
                    break;
                case XLConditionalFormatType.AboveAverage:
                    // ClosedXML reads this rule without its above/below flag and cannot save it: it is
                    // taken as above average and written again in the stand-in's formula form.
                    formatType = ExcelCFType.AboveBelowAverage;
                    average.Load(ExcelCFAverageType.AboveAverage);
                    dirty = true;
                    break;
                case XLConditionalFormatType.Top10:
                    formatType = ExcelCFType.TopBottom;
                    int.TryParse(firstFormula, NumberStyles.Integer, CultureInfo.InvariantCulture, out int rank);
                    topBottom.Load(rule.Bottom ? ExcelCFTopBottomType.Bottom : ExcelCFTopBottomType.Top, rank, rule.Percent);
                    break;
                case XLConditionalFormatType.IsDuplicate:
                    formatType = ExcelCFType.Duplicate;
                    break;
                case XLConditionalFormatType.IsUnique:
                    formatType = ExcelCFType.Unique;
                    break;
                case XLConditionalFormatType.ColorScale:
                    formatType = ExcelCFType.ColorScale;
                    colorScale.Load(rule, book);
                    break;
                case XLConditionalFormatType.DataBar:
                    formatType = ExcelCFType.DataBar;
                    dataBar.Load(XLColorConvert.ToColor(rule.Colors.ContainsKey(1) ? rule.Colors[1] : null, book, System.Drawing.Color.Black));
                    break;
                case XLConditionalFormatType.IconSet:
                    formatType = ExcelCFType.IconSet;
                    iconSet.Load(rule.IconSetStyle);
                    break;
                default:
                    formatType = ExcelCFType.NoCondition;
                    break;
            }

            IXLStyle style = rule.Style;
            backColorSet = style.Fill.PatternType != XLFillPatternValues.None;
            if (backColorSet)
            {
                backColor = XLColorConvert.ToColor(style.Fill.BackgroundColor, book, System.Drawing.Color.Black);
            }
            // ClosedXML reads a rule without a text colour as plain black, so black counts as none.
            XLColor font = style.Font.FontColor;
            fontColorSet = !(font.ColorType == XLColorType.Color && font.Color.ToArgb() == System.Drawing.Color.Black.ToArgb());
            if (fontColorSet)
            {
                fontColor = XLColorConvert.ToColor(font, book, System.Drawing.Color.Black);
            }
            bold = style.Font.Bold;
            italic = style.Font.Italic;
            underline = style.Font.Underline == XLFontUnderlineValues.None ? ExcelUnderline.None : ExcelUnderline.Single;
        }

        private string ValueOf(int key)
        {
            if (!rule.Values.ContainsKey(key) || rule.Values[key] == null)
            {
                return null;
            }
            string value = rule.Values[key].Value;
            return string.IsNullOrEmpty(value) ? null : WithoutEquals(value);
        }

        private static ExcelComparisonOperator ToComparison(XLCFOperator op)
        {
            switch (op)
            {
                case XLCFOperator.Equal: return ExcelComparisonOperator.Equal;
                case XLCFOperator.GreaterThan: return ExcelComparisonOperator.Greater;
                case XLCFOperator.LessThan: return ExcelComparisonOperator.Less;
                case XLCFOperator.Between: return ExcelComparisonOperator.Between;
                case XLCFOperator.Contains: return ExcelComparisonOperator.ContainsText;
                default: return ExcelComparisonOperator.None;
            }
        }

        private static string WithoutEquals(string value)
        {
            return value != null && value.StartsWith("=") ? value.Substring(1) : value;
        }
    }
}
