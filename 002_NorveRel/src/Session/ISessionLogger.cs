/*
 * Session logger that also acts as a performance-tracker factory and an error logger. It has async
 * methods for logging user events, performance items and exceptions, and it starts performance
 * trackers for a control or a named operation.
 */
using Qualara.Common;
using Qualara.IO;
using System;
using System.Windows.Forms;

namespace NorveRel.Session
{
    public interface ISessionLogger: IPerformanceTrackerFactory, IErrorLogger
    {
        void LogUserEventAsync(UserEvent eEvent);
        void LogPerformanceAsync(PerformanceItem performance);
        void LogExceptionAsync(Exception exception, string reason = null);
        /// <summary>
        /// Settable switch for performance logging.
        /// </summary>
        bool PerformanceLoggingEnabled { get; set; }
        PerformanceTracker BeginTrack(Control control, object uniqueKey);
        PerformanceTracker TrackPerformance(string operation, string userText = null);
    }
}
