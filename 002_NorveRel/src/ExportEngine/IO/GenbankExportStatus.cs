/*
 * Reports export progress on a scale of 900 units: 0–100 for setup, 100–500 for features and
 * 500–900 for sequence. The writer calls the setters in that order, and each maps a fraction of
 * its phase onto the total. Feature and sequence updates are throttled to one every half second,
 * while setup updates and SetDone are always posted. A null task turns every report into a no-op,
 * and IsCanceled then returns false.
 */
using System;
using Qualara.Threading;

namespace NorveRel.ExportEngine.IO
{
	internal class GenbankExportStatus
	{
		private const int initProgress = 100;
		private const int featureProgress = 400;
		private const int sequenceProgress = 400;
		private const int totalProgress = initProgress + featureProgress + sequenceProgress;

		private readonly ICancellableTask status;
		/// <summary>
		/// Time of the last posted update, used by TimeToUpdate for throttling.
		/// </summary>
		private DateTime lastReport;

		public GenbankExportStatus(ICancellableTask status)
		{
			this.status = status;
			if (status != null)
			{
				status.Progress = new ProgressInfo(0, totalProgress);
			}

			lastReport = DateTime.UtcNow;
		}

		public bool IsCanceled()
		{
			return status?.IsCancelled() ?? false;
		}

		public void SetInitProgress(double percentage)
		{
			// percentage is a fraction 0–1, so 0.25 posts 25 of 900 units.
			UpdateProgress(percentage * initProgress);
		}

		public void SetFeatureProgress(int rowCount, int expectedRows)
		{
			if (!TimeToUpdate()) return;

			double percentage;
			if (expectedRows > 0)
			{
				percentage = rowCount / (double)expectedRows;
			}
			else
			{
				// With no expected count, progress follows an arctangent curve that rises toward 1
				// and never reaches it. For example, 1000 rows gives atan(1)/(π/2) = 0.5, which
				// posts 100 + 400·0.5 = 300.
				percentage = Math.Atan(rowCount / (double)1000) / (Math.PI / 2);
			}

			UpdateProgress(initProgress + featureProgress * percentage);
		}

		public void SetSequenceProgress(int offset, int length)
		{
			if (!TimeToUpdate()) return;

			// length must be non-zero; the writer only calls this inside a loop where offset <
			// length.
			double percentage = offset / (double)length;
			UpdateProgress(initProgress + featureProgress + sequenceProgress * percentage);
		}

		public void SetDone()
		{
			if (status != null)
			{
				status.Progress = new ProgressInfo(totalProgress, totalProgress);
			}
		}

		private bool TimeToUpdate()
		{
			if (status == null) return false;
			// Only updates posted through UpdateProgress reset lastReport, so skipped calls do not
			// delay the next report.
			return DateTime.UtcNow - lastReport > TimeSpan.FromSeconds(0.5);
		}

		private void UpdateProgress(double progress)
		{
			if (status == null) return;

			// Truncating to int loses the fraction, so 0.999 of a phase still reports the unit
			// below the phase end.
			status.Progress = new ProgressInfo((int)progress, totalProgress);
			lastReport = DateTime.UtcNow;
		}
	}
}
