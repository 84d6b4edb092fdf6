// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Globalization;

namespace Syncfusion.XlsIO.Parser.Biff_Records.Formula
{
    /// <summary>One token of a parsed formula. The stand-in parses only what src/ inspects: a formula that is a plain number.</summary>
    public partial class Ptg
    {
        private readonly double number;

        private Ptg(FormulaToken tokenCode, double number)
        {
            TokenCode = tokenCode;
            this.number = number;
        }

        /// <summary>Gets the kind of this token.</summary>
        public FormulaToken TokenCode { get; }

        /// <summary>Returns the token's number, written with the current culture's decimal separator.</summary>
        public override string ToString()
        {
            return number.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>Parses formula text stored with invariant numbers: a plain number gives one number token, anything else no tokens.</summary>
        internal static Ptg[] Parse(string formula)
        {
            if (!string.IsNullOrEmpty(formula) && double.TryParse(formula.TrimStart('='), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                return new[] { new Ptg(FormulaToken.tNumFloat, value) };
            }
            return Array.Empty<Ptg>();
        }
    }
}
