using System;

namespace Qualara.Common
{
    /// <summary>
    /// An error message made from an exception: the message is the exception's full message, or
    /// the text given; the description is the exception with its stack, for the advanced view.
    /// </summary>
    public class ExceptionErrorMessage : IErrorMessage
    {
        public Exception Exception { get; }

        public ErrorSeverity Severity => ErrorSeverity.Error;

        public string Message { get; }

        public string Description => Exception?.ToString();

        public ExceptionErrorMessage(Exception exception, string message = null)
        {
            Exception = exception;
            Message = message ?? exception.FullMessage();
        }

        public override string ToString() => Message;
    }
}
