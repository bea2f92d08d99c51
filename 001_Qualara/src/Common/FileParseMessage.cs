namespace Qualara.Common
{
    /// <summary>
    /// A message about one line of a file being read: its line number, how serious it is and the
    /// text, formatted from a format string and arguments when arguments are given.
    /// </summary>
    public class FileParseMessage : System.ICloneable, IErrorMessage
    {
        public int LineNo { get; set; }
        public ErrorSeverity Severity { get; }
        public string Message { get; }

        /// <summary>The message with its severity and line, as shown beside an error list.</summary>
        public string Description => ToString();

        public FileParseMessage(int lineNo, ErrorSeverity severity, string message, params object[] args)
        {
            LineNo = lineNo;
            Severity = severity;
            Message = args == null || args.Length == 0 ? message : string.Format(message, args);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{Severity} at line {LineNo}: {Message}";
        }
    }
}
