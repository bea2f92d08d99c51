// Stand-in for ServiceStack.Logging.Log4Net: ServiceStack loggers that hand on to log4net.
using System;

namespace ServiceStack.Logging.Log4Net
{
    public class Log4NetFactory : ILogFactory
    {
        /// <param name="configureLog4Net">Reads log4net's settings from the application's config file.</param>
        public Log4NetFactory(bool configureLog4Net)
        {
            if (configureLog4Net)
                log4net.Config.XmlConfigurator.Configure();
        }

        public ILog GetLogger(Type type) => new Log4NetLogger(log4net.LogManager.GetLogger(type));
    }

    /// <summary>
    /// Only Debug, Info, Warn and Error are passed on here, while ServiceStack's ILog also has
    /// Fatal and the formatted variants.
    /// </summary>
    public class Log4NetLogger : ILog
    {
        private readonly log4net.ILog log;

        public Log4NetLogger(log4net.ILog log)
        {
            this.log = log;
        }

        public void Debug(object message, Exception exception = null) => log.Debug(message, exception);
        public void Info(object message, Exception exception = null) => log.Info(message, exception);
        public void Warn(object message, Exception exception = null) => log.Warn(message, exception);
        public void Error(object message, Exception exception = null) => log.Error(message, exception);
    }
}
