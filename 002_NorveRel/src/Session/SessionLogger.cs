/*
 * Gathers user events, exceptions and performance items into a Batcher, and sends each batch
 * through SystemQueue. There the items go to log4net when file logging is on, and to the session
 * table through SessionDao for the current user session. SystemQueue must be set before the first
 * batch is handed over. SessionDao and SessionManager must be set for database writes, and without
 * them batches reach only the file log. Static helpers accept a null ISessionLogger and fall back
 * to Trace and log4net. Dispose logs shutdown and then flushes the items still pending.
 */
using Qualara.Common;
using Qualara.Config;
using Qualara.Db;
using Qualara.IO;
using Qualara.Session;
using Qualara.Threading;
using log4net;
using log4net.Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace NorveRel.Session
{
    public class SessionLogger : ISessionLogger, IPerformanceTrackerFactory, IErrorLogger, IDisposable
    {
        #region STATIC MEMBERS

        /// <summary>
        /// Logger type
        /// </summary>
        private static readonly ILog LOG;
        /// <summary>
        /// Set to false to disable log4net logging
        /// </summary>
        public static bool LogToFile { get; set; }

        /// <summary>
        /// Static initializer
        /// </summary>
        static SessionLogger()
        {
            // If configuration or GetLogger throws, LOG stays null and LogToFile keeps its default
            // of false, so file logging is off.
            try {
                XmlConfigurator.Configure();
                LOG = LogManager.GetLogger(typeof(SessionLogger));
                LogToFile = true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error initializing the session logger: " + ex.FullStackTrace());
            }
        }

        #endregion //STATIC MEMBERS

        #region INSTANCE MEMBERS

        /// <summary>
        /// Batches the log items before they are written
        /// </summary>
        private readonly Batcher<ILogItem> batcher;

        /// <summary>
        /// Session manager to get the current user session id
        /// </summary>
        public UserSessionManager SessionManager 
        { 
            get;
            set;
        }

        /// <summary>
        /// Session DAO which will be used to log the events to the session event table
        /// </summary>
        public ISessionDao SessionDao 
        { 
            get;
            set;
        }

        public ITaskQueue SystemQueue { get; set; }

        public CredentialsManager CredentialsManager { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SessionLogger() {
            // QueueLogBatch is the callback that receives each batch the Batcher collects.
            this.batcher = new Batcher<ILogItem>(QueueLogBatch, 100, 2000);
        }

        /// <summary>
        /// Helper method that queues a batch of events in a thread-pool object
        /// </summary>
        private void QueueLogBatch(ICollection<ILogItem> items)
        {
            // EnqueueAndWait blocks the batch callback until the task finishes, so each batch
            // is written before the next one is handed over.
            SystemQueue.EnqueueAndWait(new WorkTaskInfo<ICollection<ILogItem>, bool>(
                
                    workHandler: (it,s) => 
                    {
                        // Writes one debug line per item, using each item's ToString.
                        if(SessionLogger.LogToFile && SessionLogger.LOG != null)
                        {
                            foreach(var ii in it)
                            {
                                SessionLogger.LOG.Debug(ii.ToString());
                            }
                        }

                        // The task result comes from LogBatch. It is false when the DAO, manager
                        // or current session is missing, in which case items may have reached the
                        // file log but not the database.
                        if(this.SessionDao != null && this.SessionManager != null)
                        {
                            UserSession session = this.SessionManager.GetUserSession();
                            if(session != null)
                            {                                
                                return SessionDao.LogBatch(session.SessionId, it.CastList<ILogItem>());
                            }
                        }
                        return false;
                    }, 

                    progressHandler: null, completeHandler: null, 

                    errorHandler: (it,ex) => 
                    {
                        // Errors are written only when file logging is active, and any failure
                        // while writing them is swallowed so that logging never throws into the
                        // queue.
                        try
                        {
                            string msg = string.Format("Error when trying to log events to the database: {0}", ex.FullStackTrace());
                            if(SessionLogger.LogToFile && SessionLogger.LOG != null)
                            {
                                Trace.TraceError(msg);
                                SessionLogger.LOG.Error("Error when trying to log events to the database:", ex);
                            }
                        }
                        catch { }
                    }
                ),
                items, Timeout.Infinite
            );
        }

        /// <summary>
        /// Logs a user event to the events table
        /// </summary>
        public void LogUserEventAsync(UserEvent userEvent)
        {
            // Only queues the event. It is written when the Batcher hands over its batch or when
            // Dispose flushes.
            this.batcher.Add(userEvent);
        }

        /// <summary>
        /// Logs an exception to the exceptions table
        /// </summary>
        public void LogExceptionAsync(Exception exception, string reason = null)
        {
            this.batcher.Add(new ExceptionLogItem(exception, reason));
        }

        public bool PerformanceLoggingEnabled { get; set; }

        /// <summary>
        /// Static log-error methods
        /// </summary>
        public static void LogError(string msg, Exception error = null)
        {
            // Trace always receives the message. log4net receives it only when LogToFile is true,
            // and failures in either are swallowed.
            try
            {
                if (error != null)
                {
                    Trace.TraceError("{0}: {1}", msg, error);
                }
                else
                {
                    Trace.TraceError("{0}", msg);
                }
            }
            catch (Exception) { }

            if (!SessionLogger.LogToFile) return;

            try
            {
                if (error != null)
                {
                    LOG.Error(msg + ": ", error);
                }
                else
                {
                    LOG.Error(msg);
                }
            }
            catch
            {
                }
        }

        public static void LogStartup()
        {
            if (!SessionLogger.LogToFile || SessionLogger.LOG == null) return;

            try
            {
                // IntPtr.Size * 8 gives the process bitness, 32 or 64.
                LOG.Info(string.Format(
                    "Starting up Garvanor v. {0}, OS {1} ({2} bits), .NET {3}",
                    System.Windows.Forms.Application.ProductVersion, Qualara.Common.SystemInfo.GetOperatingSystem(),
                    IntPtr.Size * 8, Qualara.Common.SystemInfo.GetDotNetFrameworkVersion()
                ));
            }
            catch
            {
                //Skip
            }
        }

        public static void LogShutdown()
        {
            if (!SessionLogger.LogToFile || SessionLogger.LOG == null) return;

            try
            {
                LOG.Info("Shutting down");
            }
            catch { }
        }

        public void LogPerformanceAsync(PerformanceItem performance)
        {
            this.batcher.Add(performance);
        }

        /// <summary>
        /// Turns the tracker's values at the time of the call into a PerformanceItem and queues it.
        /// </summary>
        void IPerformanceTrackerFactory.BeginLog(PerformanceTracker tracker)
        {
            this.batcher.Add(new PerformanceItem(tracker));
        }

        public PerformanceTracker BeginTrack(string operation, object uniqueKey)
        {
            return this.TrackPerformance(operation, uniqueKey == null ? null : uniqueKey.ToString());
        }

        /// <summary>
        /// The DB connection key comes from the selected "DB" credentials. The API URL is the "API"
        /// connection string, taken only when those credentials are online. Both stay null without
        /// a CredentialsManager.
        /// </summary>
        public PerformanceTracker TrackPerformance(string operation, string userText)
        {
            string connectionKey = null;
            string apiUrl = null;
            if(this.CredentialsManager != null)
            {
                Qualara.Config.ConnectionCredentials credentials = this.CredentialsManager.GetSelectedCredentials("DB");
                connectionKey = credentials != null ? this.CredentialsManager.KeyOf(credentials) : null;

                credentials = this.CredentialsManager.GetSelectedCredentials("API");
                apiUrl = credentials != null && credentials.IsOnline ? credentials.ConnectionString : null;
            }

            return new PerformanceTracker(this, operation, userText, connectionKey, apiUrl);
        }

        public PerformanceTracker BeginTrack(Control control, object uniqueKey)
        {
            return this.BeginTrack(GetControlName(control), uniqueKey);
        }
        private static string GetControlName(Control control)
        {
            // Unnamed controls fall back to their type name.
            string name = control.Name;
            if (string.IsNullOrEmpty(control.Name))
            {
                name = control.GetType().Name;
            }
            return name;
        }
        public void EndTrack(PerformanceTracker tracker)
        {
            // When performance logging is off, the tracker is left undisposed.
            if(!this.PerformanceLoggingEnabled)
            {
                return;
            }

            if(tracker != null)
            {
                tracker.Dispose();
            }
        }

        public void Dispose()
        {
            // The shutdown line is logged before the flush, so it appears ahead of any items still
            // pending.
            LogShutdown();
            this.batcher.Flush();
        }

        void IErrorLogger.LogError(string message, Exception error)
        {
            // Maps the message to the exception item's reason.
            this.LogExceptionAsync(error, message);
        }

        #endregion //INSTANCE MEMBERS

        #region STATIC HELPERS

        /// <summary>
        /// Returns null when there is no logger or performance logging is off. The object overload
        /// below returns a logger-less tracker instead, and a string argument selects this
        /// overload.
        /// </summary>
        public static PerformanceTracker TrackPerformance(ISessionLogger logger, string operation, string userText = null)
        {
            if(logger != null && logger.PerformanceLoggingEnabled)
            {
                return logger.TrackPerformance(operation, userText);
            }
            return null;
        }

        public static PerformanceTracker TrackPerformance(ISessionLogger logger, string operation, object userText)
        {
            if(logger != null && logger.PerformanceLoggingEnabled)
            {
                return SessionLoggerExtensions.TrackPerformance(logger, operation, userText);
            }
            // Returns a tracker with no logger, so callers still get a non-null object.
            return new PerformanceTracker(null, operation, userText == null ? null : userText.ToString(), null, null);
        }

        public static void EndTrackPerformance(ISessionLogger logger, PerformanceTracker tracker)
        {
            if(logger != null && logger.PerformanceLoggingEnabled)
            {
                logger.EndTrack(tracker);
            }
        }

        public static void LogExceptionAsync(ISessionLogger logger, Exception exception, string reason = null)
        {
            if(logger != null)
            {
                logger.LogExceptionAsync(exception, reason);
                return;
            }
            // Without a logger, the reason becomes the message for the static Trace and log4net
            // path.
            LogError(reason, exception);
        }

        public static void LogUserEventAsync(ISessionLogger logger, UserEvent userEvent)
        {
            if(logger != null)
            {
                logger.LogUserEventAsync(userEvent);
            }
        }

        public static void LogUserEventAsync(ISessionLogger logger, UserEventType eventType, object userText)
        {
            // The parameterless UserEvent constructor stamps TimeStamp with the current UTC time.
            LogUserEventAsync(logger, new UserEvent() { Type = eventType, Object = userText });
        }

        public static void LogOperationPerformance(ISessionLogger logger, string operation, long elapsedMillis, string userText, string connectionKey = null, string serverUrl = null)
        {
            if(logger != null && logger.PerformanceLoggingEnabled)
            {
                // StartTime records when this call is made, and the measured duration comes only
                // from elapsedMillis.
                logger.LogPerformanceAsync(new PerformanceItem()
                {
                    ApiServerUrl = serverUrl,
                    ConnectionKey = connectionKey,
                    ElapsedMillis = elapsedMillis,
                    Operation = operation,
                    StartTime = DateTime.UtcNow,
                    UserText = userText
                });
            }
        }

        #endregion //STATIC HELPERS
    }
}
