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
    /// Known functions are the built-in and analysis functions that NPOI lists, and the dynamic
    /// array functions that src/ writes (UNIQUE, SORT).
    /// </summary>
    internal static class FormulaCheck
    {
        private static readonly HashSet<string> ArrayFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "UNIQUE", "SORT" };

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

                if (FunctionMetadataRegistry.GetFunctionByName(upper) == null && !AnalysisToolPak.IsATPFunction(upper) && !ArrayFunctions.Contains(upper))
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
