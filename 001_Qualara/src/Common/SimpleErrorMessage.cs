namespace Qualara.Common
{
    /// <summary>
    /// An error message given by its text, an optional description and a severity.
    /// </summary>
    public class SimpleErrorMessage : IErrorMessage
    {
        public ErrorSeverity Severity { get; }

        public string Message { get; }

        public string Description { get; }

        public SimpleErrorMessage(string message, string description = null, ErrorSeverity severity = ErrorSeverity.Error)
        {
            Message = message;
            Description = description;
            Severity = severity;
        }

        public override string ToString() => Message;
    }
}
