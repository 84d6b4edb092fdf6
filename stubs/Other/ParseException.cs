// Stand-in for the external spreadsheet library: src/SaveHelper.cs matches this exception by its full type
// name when a formula can't be parsed, and then saves the cell's value instead.
using System;

namespace Syncfusion.XlsIO.Implementation.Exceptions
{
    /// <summary>
    /// Thrown when a range is given a formula that can't be parsed.
    /// </summary>
    internal class ParseException : Exception
    {
        /// <summary>Creates the exception with its message and the parser's own exception.</summary>
        public ParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
