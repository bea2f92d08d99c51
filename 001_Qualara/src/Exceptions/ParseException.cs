/*
 * An exception for errors found while parsing, carrying the number of the offending line in
 * LineNo; the parameterless constructor leaves LineNo at zero.
 */
using System;

namespace Qualara.Exceptions
{
    // Blast results file-parsing specific exception
    public class ParseException : Exception
    {
        public readonly int LineNo;

        public ParseException()
        {
        }

        public ParseException(int lineNo, string message)
            : base(message)
        {
            LineNo = lineNo;
        }

        public ParseException(int lineNo, string message, Exception innerException)
            : base(message, innerException)
        {
            LineNo = lineNo;
        }
    }
}
