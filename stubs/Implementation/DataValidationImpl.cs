// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using Syncfusion.XlsIO.Parser.Biff_Records.Formula;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>A data validation rule, held by a ClosedXML data validation of the sheet.</summary>
    public partial class DataValidationImpl : IDataValidation
    {
        private readonly List<IXLRange> areas;
        private IXLDataValidation validation;
        private string firstText;
        private string secondText;

        /// <summary>Wraps a rule that the sheet already holds.</summary>
        internal DataValidationImpl(IXLDataValidation validation)
        {
            this.validation = validation;
            areas = validation.Ranges.ToList();
        }

        /// <summary>A rule for the areas of a range; the ClosedXML rule is made by the first setter.</summary>
        internal DataValidationImpl(RangeImpl range)
        {
            areas = range.Areas.ToList();
            // A rule that covers exactly these areas is the range's rule; otherwise the first setter makes one.
            string key = Key(areas);
            validation = range.Sheet.Sheet.DataValidations.FirstOrDefault(v => Key(v.Ranges) == key);
        }

        /// <summary>Gets or sets the kind of values allowed; User is a list.</summary>
        public ExcelDataType AllowType
        {
            get
            {
                switch (validation?.AllowedValues)
                {
                    case XLAllowedValues.WholeNumber: return ExcelDataType.Integer;
                    case XLAllowedValues.Decimal: return ExcelDataType.Decimal;
                    case XLAllowedValues.Date: return ExcelDataType.Date;
                    case XLAllowedValues.Time: return ExcelDataType.Time;
                    case XLAllowedValues.TextLength: return ExcelDataType.TextLength;
                    case XLAllowedValues.List: return ExcelDataType.User;
                    case XLAllowedValues.Custom: return ExcelDataType.Formula;
                    default: return ExcelDataType.Any;
                }
            }
            set
            {
                IXLDataValidation target = Target();
                switch (value)
                {
                    case ExcelDataType.Integer: target.AllowedValues = XLAllowedValues.WholeNumber; break;
                    case ExcelDataType.Decimal: target.AllowedValues = XLAllowedValues.Decimal; break;
                    case ExcelDataType.Date: target.AllowedValues = XLAllowedValues.Date; break;
                    case ExcelDataType.Time: target.AllowedValues = XLAllowedValues.Time; break;
                    case ExcelDataType.TextLength: target.AllowedValues = XLAllowedValues.TextLength; break;
                    case ExcelDataType.User: target.AllowedValues = XLAllowedValues.List; break;
                    case ExcelDataType.Formula: target.AllowedValues = XLAllowedValues.Custom; break;
                    default: target.AllowedValues = XLAllowedValues.AnyValue; break;
                }
                // A date or time typed before the kind was known is stored again as a serial number.
                WriteFormulas();
            }
        }

        /// <summary>Gets or sets the comparison between the cell value and the formulas.</summary>
        public ExcelDataValidationComparisonOperator CompareOperator
        {
            get
            {
                switch (validation?.Operator)
                {
                    case XLOperator.EqualTo: return ExcelDataValidationComparisonOperator.Equal;
                    case XLOperator.NotEqualTo: return ExcelDataValidationComparisonOperator.NotEqual;
                    case XLOperator.GreaterThan: return ExcelDataValidationComparisonOperator.Greater;
                    case XLOperator.LessThan: return ExcelDataValidationComparisonOperator.Less;
                    case XLOperator.EqualOrGreaterThan: return ExcelDataValidationComparisonOperator.GreaterOrEqual;
                    case XLOperator.EqualOrLessThan: return ExcelDataValidationComparisonOperator.LessOrEqual;
                    case XLOperator.NotBetween: return ExcelDataValidationComparisonOperator.NotBetween;
                    default: return ExcelDataValidationComparisonOperator.Between;
                }
            }
            set
            {
                IXLDataValidation target = Target();
                switch (value)
                {
                    case ExcelDataValidationComparisonOperator.Equal: target.Operator = XLOperator.EqualTo; break;
                    case ExcelDataValidationComparisonOperator.NotEqual: target.Operator = XLOperator.NotEqualTo; break;
                    case ExcelDataValidationComparisonOperator.Greater: target.Operator = XLOperator.GreaterThan; break;
                    case ExcelDataValidationComparisonOperator.Less: target.Operator = XLOperator.LessThan; break;
                    case ExcelDataValidationComparisonOperator.GreaterOrEqual: target.Operator = XLOperator.EqualOrGreaterThan; break;
                    case ExcelDataValidationComparisonOperator.LessOrEqual: target.Operator = XLOperator.EqualOrLessThan; break;
                    case ExcelDataValidationComparisonOperator.NotBetween: target.Operator = XLOperator.NotBetween; break;
                    default: target.Operator = XLOperator.Between; break;
                }
            }
        }

        /// <summary>Gets the addresses of the cells that the rule covers, like "A1:A5".</summary>
        public string[] DVRanges
        {
            get { return (validation?.Ranges ?? areas).Select(WorksheetHelper.LocalReference).ToArray(); }
        }

        /// <summary>Gets or sets the first formula (a list, a bound or a custom formula), without "=".</summary>
        public string FirstFormula
        {
            get { return Stored(validation?.MinValue); }
            set
            {
                firstText = value;
                Target();
                WriteFormulas();
            }
        }

        /// <summary>Gets the first formula as tokens: one number token when it is a plain number.</summary>
        public Ptg[] FirstFormulaTokens
        {
            get { return Ptg.Parse(FirstFormula); }
        }

        /// <summary>Gets or sets whether blank cells pass the rule.</summary>
        public bool IsEmptyCellAllowed
        {
            get { return validation?.IgnoreBlanks ?? true; }
            set { Target().IgnoreBlanks = value; }
        }

        /// <summary>Gets or sets whether a list rule hides its in-cell drop-down arrow.</summary>
        public bool IsSuppressDropDownArrow
        {
            get { return validation != null && !validation.InCellDropdown; }
            set { Target().InCellDropdown = !value; }
        }

        /// <summary>Gets or sets the items of an inline list; setting it makes the rule a list rule.</summary>
        public string[] ListOfValues
        {
            get
            {
                string formula = FirstFormula;
                if (formula == null || formula.Length < 2 || !formula.StartsWith("\"") || !formula.EndsWith("\""))
                {
                    return Array.Empty<string>();
                }
                return formula.Substring(1, formula.Length - 2).Split(',');
            }
            set
            {
                Target().AllowedValues = XLAllowedValues.List;
                FirstFormula = "\"" + string.Join(",", value ?? Array.Empty<string>()) + "\"";
            }
        }

        /// <summary>Gets or sets the second formula (the upper bound of Between and NotBetween), without "=".</summary>
        public string SecondFormula
        {
            get { return Stored(validation?.MaxValue); }
            set
            {
                secondText = value;
                Target();
                WriteFormulas();
            }
        }

        /// <summary>Gets the second formula as tokens: one number token when it is a plain number.</summary>
        public Ptg[] SecondFormulaTokens
        {
            get { return Ptg.Parse(SecondFormula); }
        }

        /// <summary>Starts a batch of changes: makes the sheet's rule for the range, replacing rules that overlapped it.</summary>
        public void BeginUpdate()
        {
            Target();
        }

        /// <summary>Ends a batch of changes: writes the formulas once more, now that the kind of rule is final.</summary>
        public void EndUpdate()
        {
            WriteFormulas();
        }

        private IXLDataValidation Target()
        {
            if (validation == null)
            {
                validation = areas[0].CreateDataValidation();
                foreach (IXLRange area in areas.Skip(1))
                {
                    validation.AddRange(area);
                }
            }
            return validation;
        }

        private void WriteFormulas()
        {
            if (validation == null)
            {
                return;
            }
            if (firstText != null)
            {
                validation.MinValue = ToFormula(firstText);
            }
            if (secondText != null)
            {
                validation.MaxValue = ToFormula(secondText);
            }
        }

        // Formula text as the file holds it: no "=", numbers with the invariant decimal point,
        // dates and times of date and time rules as serial numbers.
        private string ToFormula(string text)
        {
            string formula = text.StartsWith("=") ? text.Substring(1) : text;
            if (double.TryParse(formula, NumberStyles.Float, CultureInfo.CurrentCulture, out double number))
            {
                return number.ToString("R", CultureInfo.InvariantCulture);
            }
            bool dateRule = validation.AllowedValues == XLAllowedValues.Date || validation.AllowedValues == XLAllowedValues.Time;
            if (dateRule && DateTime.TryParse(formula, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date))
            {
                double serial = validation.AllowedValues == XLAllowedValues.Time ? date.TimeOfDay.TotalDays : date.ToOADate();
                return serial.ToString("R", CultureInfo.InvariantCulture);
            }
            return formula;
        }

        private static string Key(IEnumerable<IXLRange> ranges)
        {
            return string.Join(",", ranges.Select(r => r.RangeAddress.ToString()).OrderBy(a => a, StringComparer.Ordinal));
        }

        private static string Stored(string formula)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return null;
            }
            return formula.StartsWith("=") ? formula.Substring(1) : formula;
        }
    }
}
