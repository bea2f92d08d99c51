/*
 * Times one operation from construction to Dispose, then hands itself and its context strings to
 * the factory for logging. It suits a using block: the constructor starts the stopwatch, and
 * Dispose stops it and calls BeginLog.
 */
using System;
using System.Diagnostics;
using Qualara.Exceptions;

namespace Qualara.Common
{
	public class PerformanceTracker : IDisposable
	{
		public PerformanceTracker
		(IPerformanceTrackerFactory factory, string operation, string userText,
		 string connectionKey, string serverUrl)
		{
			Factory = factory;
			StartTime = DateTime.Now;
			stopwatch = new Stopwatch ();
			stopwatch.Start ();
			Operation = operation;
			UserText = userText;
			ConnectionKey = connectionKey;
			ApiServerUrl = serverUrl;
		}

		public string Operation { get; private set; }
		public string UserText { get; private set; }
		public string ConnectionKey { get; private set; }
		public string ApiServerUrl { get; private set; }
		public DateTime StartTime { get; private set; }
		public IPerformanceTrackerFactory Factory { get; private set; }
		/// <summary>
		/// Keeps growing until Dispose and stays fixed at the measured time afterwards.
		/// </summary>
		public long ElapsedMillis
		{
			get { return stopwatch.ElapsedMilliseconds; }
		}

		public virtual void Dispose ()
		{
			// A stopped stopwatch marks a second Dispose, which throws rather than logging the
			// operation twice.
			if (!stopwatch.IsRunning)
			{
				throw new QualaraProgrammerException (
				                                  "PerformaceTracker was already disposed");
			}
			stopwatch.Stop ();
			if (Factory != null)
			{
				Factory.BeginLog (this);
			}
		}

		readonly Stopwatch stopwatch;
	}
}
