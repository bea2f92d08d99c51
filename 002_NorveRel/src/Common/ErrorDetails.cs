using System;
using Qualara.Common;

namespace NorveRel.Common
{
    /// <summary>
    /// What a failed search or index update reports of its exception, in a form that can be sent
    /// on: the messages and stack traces, of the exception alone and with its inner exceptions.
    /// Shown in an error list, it is an error described by its full stack trace.
    /// </summary>
    public class ErrorDetails : IErrorMessage
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string FullMessage { get; set; }
        public string FullStackTrace { get; set; }
        public string ExceptionType { get; set; }

        public ErrorSeverity Severity => ErrorSeverity.Error;

        public string Description => FullStackTrace;

        public ErrorDetails()
        {
        }

        public ErrorDetails(Exception ex)
        {
            Message = ex.Message;
            StackTrace = ex.StackTrace;
            FullMessage = ex.FullMessage();
            FullStackTrace = ex.FullStackTrace();
            ExceptionType = ex.GetType().FullName;
        }

        public override string ToString()
        {
            return FullMessage;
        }
    }
}
