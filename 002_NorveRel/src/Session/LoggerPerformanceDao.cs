/*
 * Writes each service request's timing as a debug log line. It does nothing for a null record or
 * when debug logging is off, and appends the query arguments only when they are non-empty.
 */
using System;
using System.Reflection;
using log4net;

namespace NorveRel.Session
{
	public class LoggerPerformanceDao : IPerformanceDao
	{
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public void RecordServicePerformance(ServiceRequestPerformance perf)
		{
			if (perf != null && Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Service request to {0} took {1} ms{2}", perf.ServiceName, perf.ElapsedMillis, String.IsNullOrEmpty(perf.QueryString) ? "." : ("query arguments were " + perf.QueryString + " ."));
			}
		}
	}
}
