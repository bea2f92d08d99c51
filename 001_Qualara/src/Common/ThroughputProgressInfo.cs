/*
 * A mutable progress record for a batch job. The caller fills in the counters, records a start
 * time, and calls UpdateTime with the current clock in milliseconds to derive elapsed and
 * remaining seconds. The snapshot can then be formatted or reported, and Fail marks it as failed.
 */
using System;
using Qualara.Threading;

namespace Qualara.Common
{
	public class ThroughputProgressInfo
	{
		public int TotalItems;
		public int ProcessedItems;
		public int UpdatedItems;

        public int ElapsedTimeSeconds;
		public int RemainingTimeSeconds;

		public bool Success;
		public string Message;
		public Exception Error;

		long startTimeMillis;

		public void SetStartTime(long millis)
		{
			startTimeMillis = millis;
		}

		public void UpdateTime(long millis)
		{
			// Remaining time is a linear extrapolation from the average seconds per processed
			// item. Example: 30 s elapsed with 60 of 200 items done gives 0.5 × 140 = 70 s. It
			// stays 0 until an item has been processed.
			ElapsedTimeSeconds = (int) ((millis - startTimeMillis) / 1000);
			RemainingTimeSeconds = (int) (ProcessedItems > 0 ? ((float)ElapsedTimeSeconds) / ProcessedItems * (TotalItems - ProcessedItems) : 0);
		}

		public virtual string ToString(string what, string measureUnit = null)
		{
			measureUnit = (string.IsNullOrEmpty(measureUnit)) ? "" : " " + measureUnit;
			// A negative remaining time leaves the "remaining" part out of the text.
			string remaining = (RemainingTimeSeconds < 0) ? "" : QualaraUtil.SecondsToString(RemainingTimeSeconds);
			// A zero total is reported as 100%.
			double percent = (TotalItems > 0) ? (ProcessedItems * 100.0) / TotalItems : 100.0;
			// Integer division gives whole items per second, which is 0 before the first full
			// second has passed.
			int speed = ElapsedTimeSeconds <= 0 ? 0 : ProcessedItems / ElapsedTimeSeconds;

			return $"total: {TotalItems:N0}{measureUnit}. speed: {speed:N0}{measureUnit}/sec. ({ percent:N2}%) {what}: {ProcessedItems:N0}{measureUnit}" +
			       (string.IsNullOrEmpty(remaining) ? "" : " remaining: " + remaining);
		}

		public void ReportProgress(ICancellableTask status)
		{
			// The total is raised to at least 1 before it goes into ProgressInfo, so an empty job
			// never reports a zero total.
			status.Report(new ProgressInfo(ProcessedItems, Math.Max(1,TotalItems), this));
		}

		public override string ToString()
		{
			return ToString("items", "") ;
		}

		public void Fail(string message, Exception ex = null)
		{
			Error = ex;
			Message = message;
			Success = false;
		}
	}
}
