// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using ClosedXML.Excel;
using System.Globalization;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>One condition of a column's custom filter: a comparison and a text or number to compare with.</summary>
    internal partial class AutoFilterConditionImpl : IAutoFilterCondition
    {
        private readonly AutoFilterImpl owner;
        private ExcelFilterCondition conditionOperator = ExcelFilterCondition.Equal;
        private ExcelFilterDataType dataType = ExcelFilterDataType.NotUsed;
        private string text;
        private double number;

        internal AutoFilterConditionImpl(AutoFilterImpl owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets whether the condition has a value to compare with.</summary>
        internal bool IsUsed => dataType != ExcelFilterDataType.NotUsed;

        /// <summary>Gets or sets the comparison.</summary>
        public ExcelFilterCondition ConditionOperator
        {
            get => conditionOperator;
            set
            {
                conditionOperator = value;
                owner.ApplyConditions();
            }
        }

        /// <summary>Gets or sets the kind of the compared value: NotUsed until a value is set, then String or FloatingPoint.</summary>
        public ExcelFilterDataType DataType
        {
            get => dataType;
            set
            {
                dataType = value;
                owner.ApplyConditions();
            }
        }

        /// <summary>Gets or sets the number compared with.</summary>
        public double Double
        {
            get => number;
            set
            {
                number = value;
                dataType = ExcelFilterDataType.FloatingPoint;
                owner.ApplyConditions();
            }
        }

        /// <summary>Gets or sets the text compared with (for a number, the number's text).</summary>
        public string String
        {
            get => dataType == ExcelFilterDataType.FloatingPoint ? number.ToString("R", CultureInfo.InvariantCulture) : text;
            set
            {
                text = value;
                dataType = ExcelFilterDataType.String;
                owner.ApplyConditions();
            }
        }

        /// <summary>Makes the condition unused (a list of values replaces the conditions).</summary>
        internal void Reset()
        {
            dataType = ExcelFilterDataType.NotUsed;
            conditionOperator = ExcelFilterCondition.Equal;
            text = null;
        }

        /// <summary>Takes the condition from one of ClosedXML's custom filter items, turning "x*" patterns back into BeginsWith and the like.</summary>
        internal void Load(object item)
        {
            string op = AutoFiltersCollection.ItemProperty(item, "Operator").ToString();
            XLCellValue value = (XLCellValue)AutoFiltersCollection.ItemProperty(item, "CustomValue");
            if (value.IsNumber)
            {
                number = value.GetNumber();
                dataType = ExcelFilterDataType.FloatingPoint;
            }
            else
            {
                text = value.IsBlank ? Convert.ToString(AutoFiltersCollection.ItemProperty(item, "Value"), CultureInfo.InvariantCulture) : value.IsText ? value.GetText() : value.ToString();
                dataType = ExcelFilterDataType.String;
            }
            switch (op)
            {
                case "GreaterThan": conditionOperator = ExcelFilterCondition.Greater; return;
                case "LessThan": conditionOperator = ExcelFilterCondition.Less; return;
                case "EqualOrGreaterThan": conditionOperator = ExcelFilterCondition.GreaterOrEqual; return;
                case "EqualOrLessThan": conditionOperator = ExcelFilterCondition.LessOrEqual; return;
            }
            bool equal = op == "Equal";
            conditionOperator = equal ? ExcelFilterCondition.Equal : ExcelFilterCondition.NotEqual;
            if (dataType != ExcelFilterDataType.String || text == null || text.Length < 2)
            {
                return;
            }
            bool starStart = text.StartsWith("*");
            bool starEnd = text.EndsWith("*");
            if (starStart && starEnd && text.Length > 2)
            {
                text = text.Substring(1, text.Length - 2);
                conditionOperator = equal ? ExcelFilterCondition.Contains : ExcelFilterCondition.DoesNotContain;
            }
            else if (starEnd)
            {
                text = text.Substring(0, text.Length - 1);
                conditionOperator = equal ? ExcelFilterCondition.BeginsWith : ExcelFilterCondition.DoesNotBeginWith;
            }
            else if (starStart)
            {
                text = text.Substring(1);
                conditionOperator = equal ? ExcelFilterCondition.EndsWith : ExcelFilterCondition.DoesNotEndWith;
            }
        }

        /// <summary>Adds the condition as the first criterion of ClosedXML's filter of a column.</summary>
        internal IXLFilterConnector ApplyTo(IXLFilterColumn column)
        {
            switch (conditionOperator)
            {
                case ExcelFilterCondition.BeginsWith: return column.BeginsWith(Pattern(), true);
                case ExcelFilterCondition.DoesNotBeginWith: return column.NotBeginsWith(Pattern(), true);
                case ExcelFilterCondition.EndsWith: return column.EndsWith(Pattern(), true);
                case ExcelFilterCondition.DoesNotEndWith: return column.NotEndsWith(Pattern(), true);
                case ExcelFilterCondition.Contains: return column.Contains(Pattern(), true);
                case ExcelFilterCondition.DoesNotContain: return column.NotContains(Pattern(), true);
                case ExcelFilterCondition.NotEqual: return column.NotEqualTo(Value(), true);
                case ExcelFilterCondition.Greater: return column.GreaterThan(Value(), true);
                case ExcelFilterCondition.GreaterOrEqual: return column.EqualOrGreaterThan(Value(), true);
                case ExcelFilterCondition.Less: return column.LessThan(Value(), true);
                case ExcelFilterCondition.LessOrEqual: return column.EqualOrLessThan(Value(), true);
                default: return column.EqualTo(Value(), true);
            }
        }

        /// <summary>Adds the condition as the second criterion, after And or Or.</summary>
        internal void ApplyTo(IXLCustomFilteredColumn column)
        {
            switch (conditionOperator)
            {
                case ExcelFilterCondition.BeginsWith: column.BeginsWith(Pattern(), true); break;
                case ExcelFilterCondition.DoesNotBeginWith: column.NotBeginsWith(Pattern(), true); break;
                case ExcelFilterCondition.EndsWith: column.EndsWith(Pattern(), true); break;
                case ExcelFilterCondition.DoesNotEndWith: column.NotEndsWith(Pattern(), true); break;
                case ExcelFilterCondition.Contains: column.Contains(Pattern(), true); break;
                case ExcelFilterCondition.DoesNotContain: column.NotContains(Pattern(), true); break;
                case ExcelFilterCondition.NotEqual: column.NotEqualTo(Value(), true); break;
                case ExcelFilterCondition.Greater: column.GreaterThan(Value(), true); break;
                case ExcelFilterCondition.GreaterOrEqual: column.EqualOrGreaterThan(Value(), true); break;
                case ExcelFilterCondition.Less: column.LessThan(Value(), true); break;
                case ExcelFilterCondition.LessOrEqual: column.EqualOrLessThan(Value(), true); break;
                default: column.EqualTo(Value(), true); break;
            }
        }

        private string Pattern()
        {
            return String ?? string.Empty;
        }

        // A text that reads as a number is compared as a number, as the file's filter value would be.
        private XLCellValue Value()
        {
            if (dataType == ExcelFilterDataType.FloatingPoint)
            {
                return number;
            }
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
            {
                return parsed;
            }
            return text ?? string.Empty;
        }
    }
}
