// Stand-in for the external spreadsheet library: written from the calls that src/ makes, not from the library.
using System;
using System.Collections.Generic;
using ClosedXML.Parser;
using NPOI.SS.Formula.Atp;
using NPOI.SS.Formula.Function;
using Syncfusion.XlsIO.Implementation.Exceptions;

namespace Syncfusion.XlsIO.Implementation
{
    /// <summary>
    /// Checks a formula before a range takes it: one that can't be parsed throws a
    /// <see cref="ParseException"/>, and one that calls a function no spreadsheet knows throws
    /// while the workbook's ThrowOnUnknownNames is set (src/SaveHelper.cs then saves the value).
    /// Known functions are the built-in and analysis functions that NPOI lists, and the functions
    /// of Excel 2010 and later that NPOI lacks, most stored in files with the "_xlfn." prefix (DAYS,
    /// FILTER, LET, the dotted statistical names, the dynamic array functions with UNIQUE and SORT,
    /// and so on); names match in any case, with or without the "_xlfn." and "_xlws." prefixes.
    /// </summary>
    internal static class FormulaCheck
    {
        private static readonly HashSet<string> NewerFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AGGREGATE", "BETA.DIST", "BETA.INV", "BINOM.DIST", "BINOM.INV", "CEILING.PRECISE", "CHISQ.DIST", "CHISQ.DIST.RT", "CHISQ.INV", "CHISQ.INV.RT",
            "CHISQ.TEST", "CONFIDENCE.NORM", "CONFIDENCE.T", "COVARIANCE.P", "COVARIANCE.S", "ERF.PRECISE", "ERFC.PRECISE", "EXPON.DIST", "F.DIST", "F.DIST.RT",
            "F.INV", "F.INV.RT", "F.TEST", "FLOOR.PRECISE", "GAMMA.DIST", "GAMMA.INV", "GAMMALN.PRECISE", "HYPGEOM.DIST", "LOGNORM.DIST", "LOGNORM.INV",
            "MODE.MULT", "MODE.SNGL", "NEGBINOM.DIST", "NETWORKDAYS.INTL", "PERCENTILE.EXC", "PERCENTILE.INC", "PERCENTRANK.EXC", "PERCENTRANK.INC",
            "POISSON.DIST", "QUARTILE.EXC", "QUARTILE.INC", "RANK.AVG", "RANK.EQ", "T.DIST", "T.DIST.2T", "T.DIST.RT", "T.INV.2T", "T.TEST", "WEIBULL.DIST",
            "Z.TEST", "ISO.CEILING", "ECMA.CEILING", "ACOT", "ACOTH", "ARABIC", "BASE", "BINOM.DIST.RANGE", "BITAND", "BITLSHIFT", "BITOR", "BITRSHIFT", "BITXOR",
            "COMBINA", "COT", "COTH", "CSC", "CSCH", "DAYS", "DECIMAL", "ENCODEURL", "FILTERXML", "FORMULATEXT", "GAMMA", "GAUSS", "IMCOSH", "IMCOT", "IMCSC",
            "IMCSCH", "IMSEC", "IMSECH", "IMSINH", "IMTAN", "ISFORMULA", "ISOWEEKNUM", "MUNIT", "PDURATION", "PERMUTATIONA", "PHI", "RRI", "SEC", "SECH",
            "SHEET", "SHEETS", "SKEW.P", "UNICHAR", "UNICODE", "WEBSERVICE", "XOR", "FORECAST.ETS", "FORECAST.ETS.CONFINT", "FORECAST.ETS.SEASONALITY",
            "FORECAST.ETS.STAT", "FORECAST.LINEAR", "FILTER", "SORT", "SORTBY", "UNIQUE", "SEQUENCE", "RANDARRAY", "LET", "LAMBDA", "ANCHORARRAY", "SINGLE",
            "STOCKHISTORY", "FIELDVALUE", "ARRAYTOTEXT", "VALUETOTEXT", "BYCOL", "BYROW", "CHOOSECOLS", "CHOOSEROWS", "DROP", "EXPAND", "HSTACK", "VSTACK",
            "ISOMITTED", "MAKEARRAY", "MAP", "REDUCE", "SCAN", "TAKE", "TEXTAFTER", "TEXTBEFORE", "TEXTSPLIT", "TOCOL", "TOROW", "WRAPCOLS", "WRAPROWS",
            "IMAGE", "GROUPBY", "PIVOTBY", "PERCENTOF", "REGEXTEST", "REGEXEXTRACT", "REGEXREPLACE", "TRIMRANGE", "TRANSLATE", "DETECTLANGUAGE", "PY", "COPILOT"
        };

        /// <summary>Throws when <paramref name="formula"/> (without "=") can't be parsed, or calls an unknown function while <paramref name="throwOnUnknownNames"/> is set.</summary>
        internal static void Check(string formula, bool throwOnUnknownNames)
        {
            var functions = new FunctionNames();
            try
            {
                FormulaConverter.ModifyA1(formula, 1, 1, functions);
            }
            catch (ParsingException ex)
            {
                throw new ParseException("The formula '" + formula + "' can't be parsed: " + ex.Message, ex);
            }

            if (!throwOnUnknownNames)
            {
                return;
            }

            foreach (string name in functions.Names)
            {
                string upper = name.ToUpperInvariant();
                foreach (string prefix in new[] { "_XLFN.", "_XLWS." })
                {
                    if (upper.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        upper = upper.Substring(prefix.Length);
                    }
                }

                if (FunctionMetadataRegistry.GetFunctionByName(upper) == null && !AnalysisToolPak.IsATPFunction(upper) && !NewerFunctions.Contains(upper))
                {
                    throw new ArgumentException(name + " isn't custom function or a known function of the formula '" + formula + "'.");
                }
            }
        }

        // Collects the names of the functions that a formula calls.
        private sealed class FunctionNames : CopyVisitor
        {
            internal List<string> Names { get; } = new List<string>();

            public override TransformedSymbol Function(ModContext ctx, SymbolRange range, ReadOnlySpan<char> functionName, IReadOnlyList<TransformedSymbol> args)
            {
                Names.Add(functionName.ToString());
                return base.Function(ctx, range, functionName, args);
            }

            public override TransformedSymbol Function(ModContext ctx, SymbolRange range, string sheetName, ReadOnlySpan<char> functionName, IReadOnlyList<TransformedSymbol> args)
            {
                Names.Add(functionName.ToString());
                return base.Function(ctx, range, sheetName, functionName, args);
            }
        }
    }
}
