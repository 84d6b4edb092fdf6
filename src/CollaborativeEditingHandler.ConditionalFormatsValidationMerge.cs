/*
 * Turns spreadsheet operations into in-place edits of the XlsIO workbook: conditional formats,
 * clearing them, data validation, merging, resizing rows and columns, and moving, removing,
 * renaming, hiding or showing sheets. Each Apply method reads a SpreadsheetOperation and resolves
 * the target sheet and range. It returns without changes when an index is out of range or a
 * required field is missing. Conditional formats and validations are written between BeginUpdate
 * and EndUpdate, with EndUpdate in a finally block, and their values pass through GetCFValue and
 * GetCultureBasedNumber so invariant-culture decimals match the current culture. Small static
 * switch helpers map the operation's enum values onto XlsIO colors, enums and icon sets.
 */
using Syncfusion.XlsIO;
using System.Globalization;
using System.Xml.Serialization;
using Syncfusion.XlsIORenderer;
using System.Text;
using System.Linq;
using System;
using System.Collections.Generic;
using Syncfusion.Drawing;
using Color = Syncfusion.Drawing.Color;

namespace Syncfusion.EJ2.Spreadsheet
{
    public partial class CollaborativeEditingHandler
    {
        /// <summary>
        /// Builds one conditional-format rule and attaches it to every listed area that lies on the
        /// chosen sheet. An operation with no rule or no range, or with an out-of-range sheet,
        /// changes nothing.
        /// </summary>
        private void ApplyConditionalFormat(SpreadsheetOperation operation)
        {
            if (operation.ConditionalFormat == null || string.IsNullOrEmpty(operation.ConditionalFormat.Range))
            {
                return;
            }

            // The sheet comes from SheetIdx first, then SheetIndex, then ActiveSheetIndex, and
            // defaults to the first sheet. ApplyMerge and ApplyResize check SheetIndex before
            // SheetIdx.
            int sheetIndex = operation.SheetIdx ?? operation.SheetIndex ?? operation.ActiveSheetIndex ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count)
            {
                return;
            }

            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            // The range text may list several comma-separated areas, e.g. "A1:A5,C1:C5". Each area
            // is resolved on its own and collected into a single ranges collection, so one rule
            // covers all of them.
            string[] ranges = operation.ConditionalFormat.Range.Split(',');
            IRanges applyRanges = worksheet.CreateRangesCollection();
            for (int i = 0; i < ranges.Length; i++)
            {
                IWorksheet rangeWorksheet;
                string rangeAddress;
                GetWorksheetAndRangeAddress(operation, ranges[i], out rangeWorksheet, out rangeAddress);
                // An area that resolves to a different sheet than the one picked above is skipped,
                // so a rule never spans two sheets.
                if (rangeWorksheet == null || string.IsNullOrEmpty(rangeAddress) || !ReferenceEquals(worksheet, rangeWorksheet))
                {
                    continue;
                }

                applyRanges.Add(rangeWorksheet.Range[rangeAddress]);
            }

            // When every area was skipped, no rule is added.
            if (((IRange)applyRanges).Count == 0)
            {
                return;
            }

            // The rule is added to the combined collection. The finally block closes the update
            // batch even if a branch below throws.
            IConditionalFormats formats = ((IRange)applyRanges).ConditionalFormats;
            ((Syncfusion.XlsIO.Interfaces.IOptimizedUpdate)formats).BeginUpdate();
            try
            {
                IConditionalFormat condition = formats.AddCondition();
                SpreadsheetConditionalFormatType conditionType = operation.ConditionalFormat.Type;
                // The lowercased text of the color value selects the highlight style applied at
                // the end, such as "redft" or a "#rrggbb" code.
                string color = operation.ConditionalFormat.cFColor.ToString().ToLowerInvariant();

                switch (conditionType)
                {
                    case SpreadsheetConditionalFormatType.GreaterThan:
                        ConfigureValueCondition(condition, operation.ConditionalFormat.Value, ExcelComparisonOperator.Greater);
                        break;
                    case SpreadsheetConditionalFormatType.LessThan:
                        ConfigureValueCondition(condition, operation.ConditionalFormat.Value, ExcelComparisonOperator.Less);
                        break;
                    case SpreadsheetConditionalFormatType.EqualTo:
                        ConfigureValueCondition(condition, operation.ConditionalFormat.Value, ExcelComparisonOperator.Equal);
                        break;
                    case SpreadsheetConditionalFormatType.Between:
                        ConfigureValueCondition(condition, operation.ConditionalFormat.Value, ExcelComparisonOperator.Between);
                        break;
                    case SpreadsheetConditionalFormatType.ContainsText:
                        condition.Operator = ExcelComparisonOperator.ContainsText;
                        condition.FormatType = ExcelCFType.SpecificText;
                        // GetCFValue always returns two entries, so index 0 exists. Only the first
                        // entry is used as the search text, and an empty value leaves Text unset.
                        string[] textValues = GetCFValue(operation.ConditionalFormat.Value);
                        if (textValues.Length > 0 && !string.IsNullOrEmpty(textValues[0])) condition.Text = textValues[0];
                        break;
                    case SpreadsheetConditionalFormatType.Duplicate:
                        condition.FormatType = ExcelCFType.Duplicate;
                        break;
                    case SpreadsheetConditionalFormatType.Unique:
                        condition.FormatType = ExcelCFType.Unique;
                        break;
                    case SpreadsheetConditionalFormatType.BelowAverage:
                    case SpreadsheetConditionalFormatType.AboveAverage:
                        condition.FormatType = ExcelCFType.AboveBelowAverage;
                        // Both average types share one XlsIO format type and differ only in
                        // AverageType.
                        condition.AboveBelowAverage.AverageType = conditionType == SpreadsheetConditionalFormatType.AboveAverage ? ExcelCFAverageType.Above : ExcelCFAverageType.Below;
                        break;
                    case SpreadsheetConditionalFormatType.Top10Items:
                    case SpreadsheetConditionalFormatType.Bottom10Items:
                    case SpreadsheetConditionalFormatType.Top10Percentage:
                    case SpreadsheetConditionalFormatType.Bottom10Percentage:
                        condition.FormatType = ExcelCFType.TopBottom;
                        string[] topBottomValues = GetCFValue(operation.ConditionalFormat.Value);
                        int topBottomValue;
                        // The rank comes from the first value. Text that is not a whole number,
                        // including an empty value, falls back to 10, so "5" gives top 5 and ""
                        // gives top 10.
                        condition.TopBottom.Rank = int.TryParse(topBottomValues[0], out topBottomValue) ? topBottomValue : 10;
                        condition.TopBottom.Type = conditionType == SpreadsheetConditionalFormatType.Top10Items || conditionType == SpreadsheetConditionalFormatType.Top10Percentage ? ExcelCFTopBottomType.Top : ExcelCFTopBottomType.Bottom;
                        // Type picks top or bottom, and Percent makes the rank a percentage:
                        // Bottom10Percentage with value "20" means the bottom 20 percent.
                        condition.TopBottom.Percent = conditionType == SpreadsheetConditionalFormatType.Top10Percentage || conditionType == SpreadsheetConditionalFormatType.Bottom10Percentage;
                        break;
                    case SpreadsheetConditionalFormatType.GYRColorScale:
                    case SpreadsheetConditionalFormatType.RYGColorScale:
                    case SpreadsheetConditionalFormatType.GWRColorScale:
                    case SpreadsheetConditionalFormatType.RWGColorScale:
                    case SpreadsheetConditionalFormatType.BWRColorScale:
                    case SpreadsheetConditionalFormatType.RWBColorScale:
                    case SpreadsheetConditionalFormatType.WRColorScale:
                    case SpreadsheetConditionalFormatType.RWColorScale:
                    case SpreadsheetConditionalFormatType.GWColorScale:
                    case SpreadsheetConditionalFormatType.WGColorScale:
                    case SpreadsheetConditionalFormatType.GYColorScale:
                    case SpreadsheetConditionalFormatType.YGColorScale:
                        condition.FormatType = ExcelCFType.ColorScale;
                        // The enum name without "ColorScale" gives one letter per color, with the
                        // highest value's color first. Its length, 2 or 3, sets the number of
                        // criteria.
                        string colorLetters = conditionType.ToString().Replace("ColorScale", "").ToLower();
                        condition.ColorScale.SetConditionCount(colorLetters.Length);
                        // Colors are read from the end of the letters. For "gyr" the lowest value
                        // gets the color for r, the middle percentile point y and the highest g.
                        // For "wr" the lowest gets r and the highest w.
                        condition.ColorScale.Criteria[0].FormatColorRGB = ColorTranslator.FromHtml(GetColorScale(colorLetters[colorLetters.Length - 1].ToString()));
                        condition.ColorScale.Criteria[0].Type = ConditionValueType.LowestValue;
                        condition.ColorScale.Criteria[1].FormatColorRGB = ColorTranslator.FromHtml(GetColorScale(colorLetters[colorLetters.Length - 2].ToString()));
                        if (colorLetters.Length == 3)
                        {
                            condition.ColorScale.Criteria[1].Type = ConditionValueType.Percentile;
                            condition.ColorScale.Criteria[2].FormatColorRGB = ColorTranslator.FromHtml(GetColorScale(colorLetters[0].ToString()));
                            condition.ColorScale.Criteria[2].Type = ConditionValueType.HighestValue;
                        }
                        else
                        {
                            condition.ColorScale.Criteria[1].Type = ConditionValueType.HighestValue;
                        }
                        break;
                    case SpreadsheetConditionalFormatType.BlueDataBar:
                    case SpreadsheetConditionalFormatType.GreenDataBar:
                    case SpreadsheetConditionalFormatType.RedDataBar:
                    case SpreadsheetConditionalFormatType.OrangeDataBar:
                    case SpreadsheetConditionalFormatType.LightBlueDataBar:
                    case SpreadsheetConditionalFormatType.PurpleDataBar:
                        condition.FormatType = ExcelCFType.DataBar;
                        condition.DataBar.BarColor = ColorTranslator.FromHtml(GetDataBar(conditionType));
                        // Data bars use a solid fill in the color chosen by GetDataBar.
                        condition.DataBar.HasGradientFill = false;
                        break;
                    default:
                        // Every type not matched above, including unknown values, becomes an icon
                        // set, and GetIconSet falls back to ThreeArrows.
                        condition.FormatType = ExcelCFType.IconSet;
                        condition.IconSet.IconSet = GetIconSet(conditionType);
                        break;
                }

                // Fill and font colors go only on rules that highlight cells: cell-value,
                // specific-text, duplicate, unique, above/below-average and top/bottom rules.
                // Color scales, data bars and icon sets keep the colors set above.
                if (!(condition.FormatType != ExcelCFType.CellValue
                    && condition.FormatType != ExcelCFType.SpecificText
                    && condition.FormatType != ExcelCFType.Duplicate
                    && condition.FormatType != ExcelCFType.Unique
                    && condition.FormatType != ExcelCFType.AboveBelowAverage)
                    || condition.FormatType == ExcelCFType.TopBottom)
                {
                    ApplyConditionStyling(condition, color);
                }
            }
            finally
            {
                ((Syncfusion.XlsIO.Interfaces.IOptimizedUpdate)formats).EndUpdate();
            }
        }

        /// <summary>
        /// Maps one color letter from a color-scale name to a hex color. Any unlisted text gets
        /// #FFFFFF.
        /// </summary>
        private static string GetColorScale(string color)
        {
            switch (color)
            {
                case "g":
                    return "#63BE7B";
                case "y":
                    return "#FFEB84";
                case "r":
                    return "#F8696B";
                case "w":
                    return "#FFFFFF";
                case "b":
                    return "#5A8AC6";
                case "o":
                    return "#FFB628";
                case "lb":
                    return "#008AEF";
                case "p":
                    return "#D6007B";
                default:
                    return "#FFFFFF";
            }
        }

        /// <summary>
        /// Gives each data-bar type its bar color. An unlisted type gets the same color as
        /// BlueDataBar.
        /// </summary>
        private static string GetDataBar(SpreadsheetConditionalFormatType type)
        {
            switch (type)
            {
                case SpreadsheetConditionalFormatType.GreenDataBar:
                    return "#63BE7B";
                case SpreadsheetConditionalFormatType.RedDataBar:
                    return "#F8696B";
                case SpreadsheetConditionalFormatType.BlueDataBar:
                    return "#5A8AC6";
                case SpreadsheetConditionalFormatType.OrangeDataBar:
                    return "#FFB628";
                case SpreadsheetConditionalFormatType.LightBlueDataBar:
                    return "#008AEF";
                case SpreadsheetConditionalFormatType.PurpleDataBar:
                    return "#D6007B";
                default:
                    return "#5A8AC6";
            }
        }

        /// <summary>
        /// Maps each icon-set type to the XlsIO icon set of the same name. Any unlisted type
        /// returns ThreeArrows.
        /// </summary>
        private static ExcelIconSetType GetIconSet(SpreadsheetConditionalFormatType type)
        {
            switch (type)
            {
                case SpreadsheetConditionalFormatType.ThreeArrows:
                    return ExcelIconSetType.ThreeArrows;
                case SpreadsheetConditionalFormatType.ThreeArrowsGray:
                    return ExcelIconSetType.ThreeArrowsGray;
                case SpreadsheetConditionalFormatType.ThreeTriangles:
                    return ExcelIconSetType.ThreeTriangles;
                case SpreadsheetConditionalFormatType.FourArrows:
                    return ExcelIconSetType.FourArrows;
                case SpreadsheetConditionalFormatType.FourArrowsGray:
                    return ExcelIconSetType.FourArrowsGray;
                case SpreadsheetConditionalFormatType.FiveArrows:
                    return ExcelIconSetType.FiveArrows;
                case SpreadsheetConditionalFormatType.FiveArrowsGray:
                    return ExcelIconSetType.FiveArrowsGray;
                case SpreadsheetConditionalFormatType.ThreeTrafficLights1:
                    return ExcelIconSetType.ThreeTrafficLights1;
                case SpreadsheetConditionalFormatType.ThreeTrafficLights2:
                    return ExcelIconSetType.ThreeTrafficLights2;
                case SpreadsheetConditionalFormatType.FourTrafficLights:
                    return ExcelIconSetType.FourTrafficLights;
                case SpreadsheetConditionalFormatType.ThreeSigns:
                    return ExcelIconSetType.ThreeSigns;
                case SpreadsheetConditionalFormatType.FourRedToBlack:
                    return ExcelIconSetType.FourRedToBlack;
                case SpreadsheetConditionalFormatType.ThreeSymbols:
                    return ExcelIconSetType.ThreeSymbols;
                case SpreadsheetConditionalFormatType.ThreeSymbols2:
                    return ExcelIconSetType.ThreeSymbols2;
                case SpreadsheetConditionalFormatType.ThreeFlags:
                    return ExcelIconSetType.ThreeFlags;
                case SpreadsheetConditionalFormatType.ThreeStars:
                    return ExcelIconSetType.ThreeStars;
                case SpreadsheetConditionalFormatType.FourRating:
                    return ExcelIconSetType.FourRating;
                case SpreadsheetConditionalFormatType.FiveRating:
                    return ExcelIconSetType.FiveRating;
                case SpreadsheetConditionalFormatType.FiveQuarters:
                    return ExcelIconSetType.FiveQuarters;
                case SpreadsheetConditionalFormatType.FiveBoxes:
                    return ExcelIconSetType.FiveBoxes;
                default:
                    return ExcelIconSetType.ThreeArrows;
            }
        }

        /// <summary>
        /// Sets up a cell-value rule with the given operator. A second value is written whenever
        /// one is present, which a Between rule needs for its upper bound.
        /// </summary>
        private static void ConfigureValueCondition(IConditionalFormat condition, string rawValue, ExcelComparisonOperator op)
        {
            condition.Operator = op;
            condition.FormatType = ExcelCFType.CellValue;
            string[] values = GetCFValue(rawValue);
            string firstFormula = values.Length > 0 ? values[0] : string.Empty;
            string secondFormula = values.Length > 1 ? values[1] : string.Empty;
            if (!string.IsNullOrEmpty(firstFormula))
            {
                double number;
                // The value has already passed through GetCultureBasedNumber. In a culture with a
                // comma decimal separator, "1.5" arrives as "1,5", parses here with the current
                // culture and stays a number.
                if (!double.TryParse(firstFormula, out number))
                {
                   // Text that is not a number becomes a quoted string literal with inner quotes
                   // doubled, so ab"c becomes "ab""c" and is compared as text rather than read as
                   // a formula.
                   firstFormula = "\"" + firstFormula.Replace("\"", "\"\"") + "\"";
                }
                condition.FirstFormula = firstFormula;
            }

            if (!string.IsNullOrEmpty(secondFormula))
            {
                double number;
                if (!double.TryParse(secondFormula, out number))
                {
                    secondFormula = "\"" + secondFormula.Replace("\"", "\"\"") + "\"";
                }
                condition.SecondFormula = secondFormula;
            }
        }

        /// <summary>
        /// Splits a raw rule value into exactly two strings, first and second, each converted by
        /// GetCultureBasedNumber. Null or empty input gives two empty strings.
        /// </summary>
        private static string[] GetCFValue(string input)
        {
            string firstValue = string.Empty;
            string secondValue = string.Empty;
            if (string.IsNullOrEmpty(input))
            {
                return new string[] { firstValue, secondValue };
            }
            string[] seperatedValues = input.Split(',');
            // Without a comma the whole input is the first value, e.g. "10" gives "10" and "".
            if (seperatedValues.Length == 1)
            {
                firstValue = input;
            }
            else if (seperatedValues[0].Contains("("))
            {
                StringBuilder valueBuilder = new StringBuilder();
                for (int valueIndex = 0; valueIndex < seperatedValues.Length; valueIndex++)
                {
                    if (valueBuilder.Length > 0)
                    {
                        valueBuilder.Append(',');
                    }

                    valueBuilder.Append(seperatedValues[valueIndex]);
                    string currentValue = valueBuilder.ToString();
                    int openingBrackets = currentValue.Count(character => character == '(');
                    int closingBrackets = currentValue.Count(character => character == ')');
                    // Example: "SUM(A1,B1),5" splits into "SUM(A1", "B1)" and "5". After "B1)"
                    // both counts are 1, so first becomes "SUM(A1,B1)" and the builder is emptied.
                    // Once first is set this check never passes again, so "5" and any later pieces
                    // gather as the second value.
                    if (openingBrackets == closingBrackets && string.IsNullOrEmpty(firstValue))
                    {
                        firstValue = currentValue;
                        valueBuilder.Clear();
                    }
                }

                // If the brackets never balance, first stays empty and the whole rebuilt input
                // becomes the second value, e.g. "SUM(A1,B1".
                if (valueBuilder.Length > 0)
                {
                    secondValue = valueBuilder.ToString();
                }
            }
            else
            {
                // Plain values split at the first comma only: "10,20" gives "10" and "20", and
                // "1,2,3" gives "1" and "2,3".
                firstValue = seperatedValues[0];
                secondValue = string.Join(",", seperatedValues.Skip(1));
            }

            return new string[] { GetCultureBasedNumber(firstValue), GetCultureBasedNumber(secondValue) };
        }

        /// <summary>
        /// Applies the highlight colors of a rule. "redt" sets only the font color and "redf" only
        /// the fill, while every other key sets both.
        /// </summary>
        private static void ApplyConditionStyling(IConditionalFormat condition, string color)
        {
            if (condition == null)
            {
                return;
            }

            color = (color ?? string.Empty).ToLowerInvariant();
            if (color != "redt")
            {
                condition.BackColorRGB = GetCFormatBG(color);
            }
            if (color != "redf")
            {
                condition.FontColorRGB = GetCFormatFC(color);
            }
        }

        /// <summary>
        /// Returns the fill color for a style key. An unlisted key containing "#" is parsed as an
        /// HTML color. Any other key, including an empty one, gets #FFC7CE, the same fill as
        /// "redft".
        /// </summary>
        private static Color GetCFormatBG(string color)
        {
            switch (color)
            {
                case "redft":
                case "redf":
                    return ColorTranslator.FromHtml("#FFC7CE");
                case "yellowft":
                    return ColorTranslator.FromHtml("#FFEB9C");
                case "greenft":
                    return ColorTranslator.FromHtml("#C6EFCE");
                default:
                    return !string.IsNullOrEmpty(color) && color.Contains("#") ? ColorTranslator.FromHtml(color) : ColorTranslator.FromHtml("#FFC7CE");
            }
        }

        /// <summary>
        /// Works like GetCFormatBG for the font color: listed keys map to fixed colors and "#" keys
        /// are parsed. Anything else gets #9C0006, as "redft" does.
        /// </summary>
        private static Color GetCFormatFC(string color)
        {
            switch (color)
            {
                case "redft":
                case "redt":
                    return ColorTranslator.FromHtml("#9C0006");
                case "yellowft":
                    return ColorTranslator.FromHtml("#9C6500");
                case "greenft":
                    return ColorTranslator.FromHtml("#006100");
                default:
                    return !string.IsNullOrEmpty(color) && color.Contains("#") ? ColorTranslator.FromHtml(color) : ColorTranslator.FromHtml("#9C0006");
            }
        }


        /// <summary>
        /// Clears conditional formats from the selected range alone when one is given. Otherwise it
        /// clears each range recorded in PreviousConditionalFormats, skipping entries that are null
        /// or have no range.
        /// </summary>
        private void ApplyClearCF(SpreadsheetOperation operation)
        {
            if (!string.IsNullOrEmpty(operation.SelectedRange))
            {
                ClearConditionalFormats(operation, operation.SelectedRange);
                return;
            }

            if (operation.PreviousConditionalFormats == null || operation.PreviousConditionalFormats.Count == 0)
            {
                return;
            }

            foreach (ConditionalFormatModel format in operation.PreviousConditionalFormats)
            {
                if (format == null || string.IsNullOrEmpty(format.Range))
                {
                    continue;
                }

                ClearConditionalFormats(operation, format.Range);
            }
        }

        /// <summary>
        /// Removes only conditional formats from the resolved range, leaving values, styles and
        /// validations in place. A range that does not resolve to a sheet and address is ignored.
        /// </summary>
        private void ClearConditionalFormats(SpreadsheetOperation operation, string qualifiedRange)
        {
            IWorksheet worksheet;
            string rangeAddress;
            GetWorksheetAndRangeAddress(operation, qualifiedRange, out worksheet, out rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
            {
                return;
            }

            worksheet.Range[rangeAddress].Clear(ExcelClearOptions.ClearConditionalFormats);
        }

        /// <summary>
        /// Replaces the data validation of the operation's range. Nothing changes when the range
        /// does not resolve or no validation is given.
        /// </summary>
        private void ApplyValidation(SpreadsheetOperation operation)
        {
            IWorksheet worksheet;
            string rangeAddress;
            GetWorksheetAndRangeAddress(operation, operation.Range, out worksheet, out rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress) || operation.Validation == null)
            {
                return;
            }

            IDataValidation dataValidation = worksheet.Range[rangeAddress].DataValidation;
            ((Syncfusion.XlsIO.Interfaces.IOptimizedUpdate)dataValidation).BeginUpdate();
            try
            {
                // The current culture's list separator is passed so list entries typed with it,
                // such as "a;b" where semicolons separate lists, can be split into separate items.
                UpdateCellValidation(dataValidation, operation.Validation, CultureInfo.CurrentCulture.TextInfo.ListSeparator);
            }
            finally
            {
                ((Syncfusion.XlsIO.Interfaces.IOptimizedUpdate)dataValidation).EndUpdate();
            }
        }

        /// <summary>
        /// Copies a validation model onto an XlsIO validation: type and operator first, then the
        /// formulas, then the blank and drop-down flags.
        /// </summary>
        private static void UpdateCellValidation(
            IDataValidation dataValidation,
            ValidationModel validation,
            string listSeparator)
        {
            dataValidation.AllowType = GetValidationType(validation.Type);
            dataValidation.CompareOperator = GetValidationOperator(validation.Operator);

            if (!string.IsNullOrEmpty(validation.Value1))
            {
                if (validation.Type == SpreadsheetValidationType.List)
                {
                    string listValue = validation.Value1;
                    // A list value with ":" or "=" is treated as a reference or formula, and every
                    // "=" is stripped, so "=A1:A5" becomes "A1:A5".
                    if (listValue.Contains(":") || listValue.Contains("="))
                    {
                        dataValidation.FirstFormula = listValue.Replace("=", string.Empty);
                    }
                    else if (!string.IsNullOrEmpty(listSeparator) && listSeparator != "," && listSeparator.Length == 1 && listValue.Contains(listSeparator))
                    {
                        dataValidation.ListOfValues = listValue.Split(new string[] { listSeparator }, StringSplitOptions.None);
                    }
                    else
                    {
                        // Otherwise the text is kept as one literal: "a,b,c" is stored wrapped in
                        // double quotes.
                        dataValidation.FirstFormula = "\"" + listValue + "\"";
                    }
                }
                else
                {
                    // Non-list types get the value with its decimal separator adjusted for the
                    // current culture.
                    dataValidation.FirstFormula = GetCultureBasedNumber(validation.Value1);
                }
            }
            if (!string.IsNullOrEmpty(validation.Value2))
            {
                dataValidation.SecondFormula = GetCultureBasedNumber(validation.Value2);
            }

            // A null IgnoreBlank counts as true, so blanks are allowed unless the model says
            // false.
            dataValidation.IsEmptyCellAllowed = validation.IgnoreBlank != false;
            // The drop-down arrow is hidden only when InCellDropDown is explicitly false. A null
            // value keeps the arrow.
            dataValidation.IsSuppressDropDownArrow = validation.InCellDropDown == false;
        }

        /// <summary>
        /// Clears only the data validations of the resolved range. Unresolved ranges are ignored.
        /// </summary>
        private void RemoveValidation(SpreadsheetOperation operation)
        {
            IWorksheet worksheet;
            string rangeAddress;
            GetWorksheetAndRangeAddress(operation, operation.Range, out worksheet, out rangeAddress);
            if (worksheet == null || string.IsNullOrEmpty(rangeAddress))
            {
                return;
            }

            worksheet.Range[rangeAddress].Clear(ExcelClearOptions.ClearDataValidations);
        }

        /// <summary>
        /// Rewrites an invariant-culture decimal for the current culture: where "," is the decimal
        /// separator, "1.5" becomes "1,5". The text is returned unchanged when both cultures share
        /// the separator, when it holds no ".", or when it does not parse as an invariant number,
        /// such as a formula.
        /// </summary>
        private static string GetCultureBasedNumber(string cfVal)
        {
            if (CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                double parsedValue;
                if (!string.IsNullOrEmpty(cfVal) && cfVal.Contains(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator) && double.TryParse(cfVal, NumberStyles.Number, CultureInfo.InvariantCulture, out parsedValue))
                {
                    cfVal = cfVal.Replace(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator, CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                }
            }

            return cfVal;
        }

        /// <summary>
        /// List maps to User, and every unlisted type maps to Formula.
        /// </summary>
        private static ExcelDataType GetValidationType(SpreadsheetValidationType validationType)
        {
            switch (validationType)
            {
                case SpreadsheetValidationType.TextLength:
                    return ExcelDataType.TextLength;
                case SpreadsheetValidationType.WholeNumber:
                    return ExcelDataType.Integer;
                case SpreadsheetValidationType.Decimal:
                    return ExcelDataType.Decimal;
                case SpreadsheetValidationType.Date:
                    return ExcelDataType.Date;
                case SpreadsheetValidationType.Time:
                    return ExcelDataType.Time;
                case SpreadsheetValidationType.List:
                    return ExcelDataType.User;
                default:
                    return ExcelDataType.Formula;
            }
        }

        /// <summary>
        /// Between and any unlisted operator both map to Between.
        /// </summary>
        private static ExcelDataValidationComparisonOperator GetValidationOperator(SpreadsheetValidationOperator validationOperator)
        {
            switch (validationOperator)
            {
                case SpreadsheetValidationOperator.EqualTo:
                    return ExcelDataValidationComparisonOperator.Equal;
                case SpreadsheetValidationOperator.NotEqualTo:
                    return ExcelDataValidationComparisonOperator.NotEqual;
                case SpreadsheetValidationOperator.GreaterThan:
                    return ExcelDataValidationComparisonOperator.Greater;
                case SpreadsheetValidationOperator.LessThan:
                    return ExcelDataValidationComparisonOperator.Less;
                case SpreadsheetValidationOperator.GreaterThanOrEqualTo:
                    return ExcelDataValidationComparisonOperator.GreaterOrEqual;
                case SpreadsheetValidationOperator.LessThanOrEqualTo:
                    return ExcelDataValidationComparisonOperator.LessOrEqual;
                case SpreadsheetValidationOperator.NotBetween:
                    return ExcelDataValidationComparisonOperator.NotBetween;
                default:
                    return ExcelDataValidationComparisonOperator.Between;
            }
        }


        /// <summary>
        /// Merges or unmerges cells on the chosen sheet. Merge must have a value: true merges and
        /// false unmerges. When MergeCollection has entries, each one is processed and MergeRange
        /// is ignored; otherwise MergeRange alone is used.
        /// </summary>
        private void ApplyMerge(SpreadsheetOperation operation)
        {
            int sheetIndex = operation.SheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count || !operation.Merge.HasValue)
            {
                return;
            }

            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            if (operation.MergeCollection != null && operation.MergeCollection.Count > 0)
            {
                foreach (int[] range in operation.MergeCollection)
                {
                    // Each range holds start row, start column, end row and end column,
                    // zero-based. Shorter arrays and nulls are skipped.
                    if (range == null || range.Length < 4)
                    {
                        continue;
                    }

                    ExecuteRangeMerge(worksheet, range, operation.Merge.Value, operation.MergeType);
                }

                return;
            }

            if (operation.MergeRange == null || operation.MergeRange.Length < 4)
            {
                return;
            }

            ExecuteRangeMerge(worksheet, operation.MergeRange, operation.Merge.Value, operation.MergeType);
        }

        /// <summary>
        /// Unmerging acts on the whole block. Merging follows mergeType, and before each merge
        /// every cell except the first of the merged area is cleared of content, so only the
        /// top-left value remains in the merged cell.
        /// </summary>
        private static void ExecuteRangeMerge(IWorksheet worksheet, int[] range, bool merge, string mergeType)
        {
            //The sheet ranges are 0-indexed.
            int beginRow = range[0] + 1;
            int beginCol = range[1] + 1;
            int lastRow = range[2] + 1;
            int lastCol = range[3] + 1;

            if (!merge)
            {
                worksheet.Range[beginRow, beginCol, lastRow, lastCol].UnMerge();
                return;
            }

            // Horizontal merging handles each row separately. For range [0,0,1,2], rows 1-2 and
            // columns 1-3, B1:C1 and B2:C2 are cleared, then A1:C1 and A2:C2 are merged.
            if (string.Equals(mergeType, "Horizontally", StringComparison.OrdinalIgnoreCase))
            {
                for (int row = beginRow; row <= lastRow; row++)
                {
                    // A single-column row has nothing to its right to clear but is still passed to
                    // Merge.
                    if (beginCol < lastCol)
                    {
                        worksheet.Range[row, beginCol + 1, row, lastCol].Clear(ExcelClearOptions.ClearContent);
                    }

                    worksheet.Range[row, beginCol, row, lastCol].Merge();
                }

                return;
            }

            // Vertical merging handles each column separately, clearing everything below the top
            // cell before merging.
            if (string.Equals(mergeType, "Vertically", StringComparison.OrdinalIgnoreCase))
            {
                for (int column = beginCol; column <= lastCol; column++)
                {
                    if (beginRow < lastRow)
                    {
                        worksheet.Range[beginRow + 1, column, lastRow, column].Clear(ExcelClearOptions.ClearContent);
                    }

                    worksheet.Range[beginRow, column, lastRow, column].Merge();
                }

                return;
            }

            // Any other mergeType, including null, merges the whole block. The rest of the first
            // row and all rows below it are cleared, then the block becomes one cell.
            if (beginCol < lastCol)
            {
                worksheet.Range[beginRow, beginCol + 1, beginRow, lastCol].Clear(ExcelClearOptions.ClearContent);
            }

            if (beginRow < lastRow)
            {
                worksheet.Range[beginRow + 1, beginCol, lastRow, lastCol].Clear(ExcelClearOptions.ClearContent);
            }

            worksheet.Range[beginRow, beginCol, lastRow, lastCol].Merge();
        }

        /// <summary>
        /// Autofits, hides, shows or resizes one row or column. IsCol selects a column only when
        /// true, so null means a row.
        /// </summary>
        private void ApplyResize(SpreadsheetOperation operation)
        {
            int sheetIndex = operation.SheetIndex ?? operation.SheetIdx ?? 0;
            if (sheetIndex < 0 || sheetIndex >= workbook.Worksheets.Count || operation.Index == null)
            {
                return;
            }

            IWorksheet worksheet = workbook.Worksheets[sheetIndex];
            // Index is zero-based while XlsIO rows and columns start at 1, so index 0 addresses
            // row or column 1.
            int position = operation.Index.Value + 1;
            // resizeToFit ignores Width, Height and Hide.
            if (operation.Action == "resizeToFit")
            {
                if (operation.IsCol == true) worksheet.AutofitColumn(position); else worksheet.AutofitRow(position);
                return;
            }

            if (operation.IsCol == true)
            {
                double width;
                bool hasWidth = TryGetSize(operation.Width, out width);
                // Hide, or an explicit width of 0, hides the column and skips any width change.
                if (operation.Hide == true || (hasWidth && width == 0))
                {
                    worksheet.ShowColumn(position, false);
                    return;
                }
                // A given width also unhides the column and is rounded to whole pixels, so
                // "64.6px" gives 65. With no width and no hide flag, nothing changes.
                if (hasWidth)
                {
                    worksheet.ShowColumn(position, true);
                    worksheet.SetColumnWidthInPixels(position, (int)Math.Round(width));
                }
            }
            else
            {
                double height;
                bool hasHeight = TryGetSize(operation.Height, out height);
                // Rows follow the column rules: hiding wins over a size, and a height of 0 hides.
                if (operation.Hide == true || (hasHeight && height == 0))
                {
                    worksheet.ShowRow(position, false);
                    return;
                }
                if (hasHeight)
                {
                    worksheet.ShowRow(position, true);
                    // The height is capped at 546 pixels, the 409.5-point row limit. A height that
                    // fails to parse leaves the row unchanged.
                    worksheet.SetRowHeightInPixels(position, Math.Min(height, 546));
                }
            }
        }

        /// <summary>
        /// Parses sizes like "20px" or " 20 " as invariant-culture numbers after removing every
        /// "px". Blank text returns false with value 0.
        /// </summary>
        private static bool TryGetSize(string size, out double value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(size)) return false;
            return double.TryParse(size.Replace("px", string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Applies sheet-level actions. Any action other than moveSheet, removeSheet, renameSheet,
        /// hideSheet and showSheet changes nothing.
        /// </summary>
        private void ApplySheetOperation(SpreadsheetOperation operation)
        {
            int worksheetCount = workbook.Worksheets.Count;
            if (operation.Action == "moveSheet")
            {
                // Position and SheetIndexes are required, and the target must be an existing sheet
                // index.
                if (operation.Position == null || operation.SheetIndexes == null || operation.SheetIndexes.Count == 0)
                {
                    return;
                }

                int targetIndex = operation.Position.Value;
                if (targetIndex < 0 || targetIndex >= worksheetCount)
                {
                    return;
                }

                // Out-of-range indexes are dropped, duplicates removed and the rest sorted
                // ascending, so the moved sheets keep their relative order.
                List<int> sourceIndexes = operation.SheetIndexes.Where(index => index >= 0 && index < worksheetCount).Distinct().OrderBy(index => index).ToList();
                if (sourceIndexes.Count == 0)
                {
                    return;
                }

                // The sheets are captured before any move, because each move shifts the indexes of
                // the others.
                List<IWorksheet> worksheets = sourceIndexes.Select(index => workbook.Worksheets[index]).ToList();
                // When the target is at or before the first source, the sheets are placed one
                // after another from the target. In A,B,C,D,E, moving indexes 2 and 4 to 0 gives
                // C,A,B,D,E and then C,E,A,B,D.
                if (targetIndex <= sourceIndexes[0])
                {
                    for (int worksheetIndex = 0; worksheetIndex < worksheets.Count; worksheetIndex++)
                    {
                        worksheets[worksheetIndex].Move(targetIndex + worksheetIndex);
                    }
                }
                else
                {
                    // When the target is later, each sheet goes to the same target and pushes the
                    // one placed before it back. Moving indexes 0 and 1 to 3 gives B,C,D,A,E and
                    // then C,D,A,B,E.
                    foreach (IWorksheet worksheet in worksheets)
                    {
                        worksheet.Move(targetIndex);
                    }
                }

                return;
            }

            // Other actions pick the sheet from SheetIndex, then SheetIdx, then Index, and default
            // to the first sheet.
            int sheetIndex = operation.SheetIndex ?? operation.SheetIdx ?? operation.Index ?? 0;
            if (sheetIndex < 0 || sheetIndex >= worksheetCount)
            {
                return;
            }
            if (operation.Action == "removeSheet")
            {
                workbook.Worksheets.Remove(sheetIndex);
                return;
            }

            IWorksheet targetWorksheet = workbook.Worksheets[sheetIndex];
            if (operation.Action == "renameSheet")
            {
                // A blank or whitespace name leaves the sheet's name unchanged.
                if (!string.IsNullOrWhiteSpace(operation.Value))
                {
                    targetWorksheet.Name = operation.Value;
                }
                return;
            }
            if (operation.Action == "hideSheet")
            {
                targetWorksheet.Visibility = WorksheetVisibility.Hidden;
                return;
            }
            if (operation.Action == "showSheet")
            {
                targetWorksheet.Visibility = WorksheetVisibility.Visible;
                return;
            }
        }
    }
}
