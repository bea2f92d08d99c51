/*
 * Works out which part of a selected range of composite row keys still has to be loaded, given the
 * key intervals already in memory. The result is packaged as an immutable pair of bounds with
 * inclusiveness flags. DetermineNonLoadedInterval compares each concatenated loaded interval with
 * the selection and collects the uncovered remainder each one leaves. It then combines those
 * remainders through IntervalUtils.IntersectIntervals. A null result means nothing needs loading.
 */
using System;
using System.Collections.Generic;
using Qualara;
using Qualara.Common;
using NorveRel.Export;

namespace LandaNor.ExportEngine.UI
{
	public static class ExportRowKeyIntervalUtils
	{
		/// <summary>
		/// Returns null when one loaded interval covers the whole selection. When nothing narrower
		/// is found, it falls back to the full selection with both ends inclusive. The flags are
		/// shared across all loaded intervals, so once a side has been trimmed it stays exclusive.
		/// </summary>
		public static ExportRowKeyIntervalInfo DetermineNonLoadedInterval(
			CompositeExportRowKey startId, CompositeExportRowKey endId,
			IList<IInterval<CompositeExportRowKey>> loadedRowKeyIntervals
		)
		{
			// Missing bounds give an info with null ids rather than null, so this case stays
			// distinct from the fully loaded result.
			if (startId == null || endId == null)
			{
				return new ExportRowKeyIntervalInfo(null, null, true, true);
			}

			var selectedRowsInterval = new Interval<CompositeExportRowKey>(startId, endId);
			if (loadedRowKeyIntervals == null || loadedRowKeyIntervals.Count == 0)
			{
				return new ExportRowKeyIntervalInfo(selectedRowsInterval.Start, selectedRowsInterval.End, true, true);
			}

			var concatenatedIntervals = IntervalUtils.ConcatenateIntervals(loadedRowKeyIntervals);

			var isStartInclusive = true;
			var isEndInclusive = true;

			var intersections = new List<IInterval<CompositeExportRowKey>>();
			foreach (var interval in concatenatedIntervals)
			{
				// Touching counts as loaded: for selection [10,50] and loaded [0,10], the end
				// compare is 0, not below 0, so (10,50] is added with the start made exclusive.
				var startCompare = interval.Start.CompareTo(selectedRowsInterval.Start);
				if (startCompare < 0)
				{
					var endCompare = interval.End.CompareTo(selectedRowsInterval.Start);
					if (endCompare < 0)
					{
						intersections.Add(selectedRowsInterval);
						continue;
					}

					endCompare = interval.End.CompareTo(selectedRowsInterval.End);
					if (endCompare >= 0)
					{
						return null; // all interested rows are already loaded into memory
					}

					// The loaded interval covers the left part: with selection [10,50] and loaded
					// [0,20], (20,50] remains.
					isStartInclusive = false;
					intersections.Add(new Interval<CompositeExportRowKey>(interval.End, selectedRowsInterval.End));
				}
				else if (startCompare > 0)
				{
					startCompare = interval.Start.CompareTo(selectedRowsInterval.End);
					if (startCompare > 0)
					{
						intersections.Add(selectedRowsInterval);
						continue;
					}

					// A loaded interval lying strictly inside the selection, such as [20,30]
					// within [10,50], adds no candidate.
					var endCompare = interval.End.CompareTo(selectedRowsInterval.End);
					if (endCompare >= 0)
					{
						// The loaded interval covers the right part: [40,60] on [10,50] leaves
						// [10,40).
						isEndInclusive = false;
						intersections.Add(new Interval<CompositeExportRowKey>(selectedRowsInterval.Start, interval.Start));
					}
				}
				else
				{
					var endCompare = interval.End.CompareTo(selectedRowsInterval.End);
					if (endCompare >= 0)
					{
						return null; // all interested rows are already loaded into memory
					}

					if (endCompare < 0)
					{
						isStartInclusive = false;
						intersections.Add(new Interval<CompositeExportRowKey>(interval.End, selectedRowsInterval.End));
					}
				}
			}

			var intersectIntervals = IntervalUtils.IntersectIntervals(intersections);
			if (intersectIntervals != null)
			{
				return new ExportRowKeyIntervalInfo(intersectIntervals.Start, intersectIntervals.End, isStartInclusive, isEndInclusive);
			}

			return new ExportRowKeyIntervalInfo(selectedRowsInterval.Start, selectedRowsInterval.End, true, true);
		}
	}

	/// <summary>
	/// Keys pass through Clone() both when stored and when read. Equality compares both keys and
	/// both flags.
	/// </summary>
	public class ExportRowKeyIntervalInfo : IEquatable<ExportRowKeyIntervalInfo>
	{
		private readonly CompositeExportRowKey startId;
		private readonly CompositeExportRowKey endId;

		public CompositeExportRowKey StartId => startId?.Clone() as CompositeExportRowKey;

		public CompositeExportRowKey EndId => endId?.Clone() as CompositeExportRowKey;

		public bool IsStartInclusive { get; }

		public bool IsEndInclusive { get; }

		public ExportRowKeyIntervalInfo(
			CompositeExportRowKey startId, CompositeExportRowKey endId,
			bool isStartInclusive, bool isEndInclusive)
		{
			this.startId = startId?.Clone() as CompositeExportRowKey;
			this.endId = endId?.Clone() as CompositeExportRowKey;
			IsStartInclusive = isStartInclusive;
			IsEndInclusive = isEndInclusive;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj is ExportRowKeyIntervalInfo && Equals((ExportRowKeyIntervalInfo) obj);
		}

		public bool Equals(ExportRowKeyIntervalInfo obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return Equals(startId, obj.startId) && Equals(endId, obj.endId) &&
				   Equals(IsStartInclusive, obj.IsStartInclusive) &&
				   Equals(IsEndInclusive, obj.IsEndInclusive);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Null keys hash as 1. The multiply-and-xor runs unchecked, so overflow wraps
				// instead of throwing.
				var hashCode = startId != null ? startId.GetHashCode() : 1;
				hashCode = (hashCode * 397) ^ (endId != null ? endId.GetHashCode() : 1);
				hashCode = (hashCode * 397) ^ IsStartInclusive.GetHashCode();
				hashCode = (hashCode * 397) ^ IsEndInclusive.GetHashCode();
				return hashCode;
			}
		}
	}
}
