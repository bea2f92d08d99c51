using System;
using Qualara.Common;

namespace NorveRel.Common
{
    /// <summary>
    /// What a failed search or index update reports of its exception, in a form that can be sent
    /// on: the messages and stack traces, of the exception alone and with its inner exceptions.
    /// </summary>
    public class ErrorDetails
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string FullMessage { get; set; }
        public string FullStackTrace { get; set; }
        public string ExceptionType { get; set; }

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
