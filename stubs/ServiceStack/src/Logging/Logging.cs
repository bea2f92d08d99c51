// Stand-in for ServiceStack.Logging (ServiceStack.Interfaces): the logger interface, the factory
// that makes loggers, and LogManager, which hands out loggers from the factory that is set.
// Until a factory is set, loggers drop what they are given.
using System;

namespace ServiceStack.Logging
{
    public interface ILog
    {
        void Debug(object message, Exception exception = null);
        void Info(object message, Exception exception = null);
        void Warn(object message, Exception exception = null);
        void Error(object message, Exception exception = null);
    }

    public interface ILogFactory
    {
        ILog GetLogger(Type type);
    }

    public static class LogManager
    {
        private static ILogFactory logFactory;

        public static ILogFactory LogFactory
        {
            get => logFactory ?? (logFactory = new NullLogFactory());
            set => logFactory = value;
        }

        public static ILog GetLogger(Type type) => LogFactory.GetLogger(type);
    }

    public class NullLogFactory : ILogFactory
    {
        public ILog GetLogger(Type type) => new NullLog();
    }

    public class NullLog : ILog
    {
        public void Debug(object message, Exception exception = null) { }
        public void Info(object message, Exception exception = null) { }
        public void Warn(object message, Exception exception = null) { }
        public void Error(object message, Exception exception = null) { }
    }
}
