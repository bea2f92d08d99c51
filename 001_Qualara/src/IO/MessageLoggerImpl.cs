using System;
using Qualara.Common;

namespace Qualara.IO
{
    /// <summary>
    /// The common part of message loggers: messages of a type beyond MaxLogType are dropped, the
    /// rest are indented by the current indent and handed to the subclass's Write. Errors are
    /// written as Error messages with the exception's full message after them.
    /// </summary>
    public abstract class MessageLoggerImpl : IMessageLogger
    {
        private int indent;

        public MessageType MaxLogType { get; set; } = MessageType.Info;

        public abstract int MaxLineLength { get; }

        protected abstract void Write(MessageType type, bool newLine, string str);

        public void Write(string message) => Write(MessageType.Info, message);

        public void WriteLine(string message) => WriteLine(MessageType.Info, message);

        public void Write(MessageType type, string message) => WriteIfLogged(type, false, message);

        public void WriteLine(MessageType type, string message) => WriteIfLogged(type, true, message);

        private void WriteIfLogged(MessageType type, bool newLine, string message)
        {
            if (type <= MaxLogType)
                Write(type, newLine, new string(' ', indent) + message);
        }

        public void LogError(string message, Exception error = null)
        {
            WriteLine(MessageType.Error, error == null ? message : message + " " + error.FullMessage());
        }

        public int GetIndent() => indent;

        public void SetIndent(int indent) => this.indent = Math.Max(0, indent);

        public IDisposable TemporaryIncreaseLogLevel(MessageType type)
        {
            var previous = MaxLogType;
            if (type > MaxLogType)
                MaxLogType = type;
            return new LogLevelRestorer(this, previous);
        }

        private sealed class LogLevelRestorer : IDisposable
        {
            private readonly MessageLoggerImpl logger;
            private readonly MessageType previous;

            public LogLevelRestorer(MessageLoggerImpl logger, MessageType previous)
            {
                this.logger = logger;
                this.previous = previous;
            }

            public void Dispose() => logger.MaxLogType = previous;
        }
    }
}
