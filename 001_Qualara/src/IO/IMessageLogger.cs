using System;

namespace Qualara.IO
{
    /// <summary>
    /// The kinds of message a message logger writes, from the most to the least important; a
    /// logger writes those up to its MaxLogType.
    /// </summary>
    public enum MessageType
    {
        Fail,
        Error,
        Warning,
        Success,
        Suggestion,
        Info,
        Debug,
        Verbose
    }

    /// <summary>
    /// Writes the progress messages of a command-line job, indented, and its errors.
    /// </summary>
    public interface IMessageLogger : IErrorLogger
    {
        MessageType MaxLogType { get; set; }
        int MaxLineLength { get; }

        void Write(string message);
        void WriteLine(string message);
        void Write(MessageType type, string message);
        void WriteLine(MessageType type, string message);

        int GetIndent();
        void SetIndent(int indent);

        /// <summary>
        /// Writes messages up to the given type until the result is disposed.
        /// </summary>
        IDisposable TemporaryIncreaseLogLevel(MessageType type);
    }
}
