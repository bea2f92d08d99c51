using System;
using JetBrains.Annotations;

namespace Qualara.Exceptions
{
    // For exceptions that should report callstack as well
    public class QualaraExceptionWithStackTrace : QualaraException
    {
        // For logging internal purpose
        public readonly string OriginalStackTrace;

        /// <summary>
        /// The stack trace travels as a separate string because a rethrown or wrapped exception
        /// would carry a different trace.
        /// </summary>
        public QualaraExceptionWithStackTrace(string message, Exception innerException, string originalStackTrace) : base(
            message, innerException)
        {
            OriginalStackTrace = originalStackTrace;
        }
    }

    // For exceptions that could be logged or ignored other than reporting execution error
    public class QualaraProgrammerException : Exception
    {
        /// <summary>
        /// The prefix is added to every message so these errors stand apart from user-facing
        /// failures.
        /// </summary>
        public QualaraProgrammerException(string message) : base(
            "For programmer: " + message)
        {
        }
    }

    // Blast-related exceptions
    [PublicAPI]
    public class QualaraBlastException : Exception
    {
        // Problem line in blast output, if any
        [CanBeNull]
        public string ProblemLine { get; set; }

        // Line number for the problem line
        public int LineNo { get; set; }

        public QualaraBlastException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// LineNo stays 0 when the one-argument constructor is used, so 0 means no line is known.
        /// </summary>
        public QualaraBlastException(string message, string problemLine, int lineNo)
            : base(message)
        {
            LineNo = lineNo;
            ProblemLine = problemLine;
        }
    }
}
