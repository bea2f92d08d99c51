using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;

namespace Garvanor.Elements.Collapse
{
	/// <summary>
	/// Groups consecutive elements whose spans touch into a locus and stacks each locus into
	/// levels. Input is assumed ordered by position, since only the running locus is checked for
	/// contact.
	/// </summary>
	public class StackedLocusDistributor : IElementDistributor
	{
		private readonly Comparison<IStackableElement> comparison;
		private IntervalD lastLocusSpan;
		private readonly IList<IStackableElement> lastLocusElements;

		/// <summary>
		/// If a locus is a point range, we want to exclude it from the stacking, because they are already aligned.
		/// </summary>
		public virtual bool IgnorePointElements { get; set; }

		public StackedLocusDistributor(Comparison<IStackableElement> comparison = null)
		{
			this.comparison = comparison;
			lastLocusSpan = null;
			lastLocusElements = new List<IStackableElement>();
		}

		#region Implementation of IElementDistributor

		public bool ArrangeElements(IEnumerable<IStackableElement> elements, int start, int pitch, out int maxOffset)
		{
			maxOffset = 0;
			// NLevels only grows within one call, so it is reset here and then raised by each
			// locus.
			NLevels = 0;
			lastLocusElements.Clear();
			lastLocusSpan = null;

			var filteredElements = IgnorePointElements ? elements.Where(el => el.Span.Length > 1) : elements;

			// find overlapping intervals, sort them and stack them that they never overlap
			foreach (var element in filteredElements) {
				var iv = element.Span;
				// A span that does not touch the running locus closes it. The finished locus is
				// arranged before its element list is cleared.
				if (lastLocusSpan == null || !lastLocusSpan.Touches(iv)) {
					maxOffset = Math.Max(maxOffset, ArrangeLocus(start, pitch));
					lastLocusElements.Clear();
					lastLocusSpan = new IntervalD(iv.Left, iv.Right);
				} else {
					// The locus grows to the union of its spans, e.g. [10,20] plus [15,30] gives
					// [10,30].
					lastLocusSpan = new IntervalD(Math.Min(lastLocusSpan.Left, iv.Left), Math.Max(lastLocusSpan.Right, iv.Right));
				}

				lastLocusElements.Add(element);
			}

			// arrange last cluster
			maxOffset = Math.Max(maxOffset, ArrangeLocus(start, pitch));
			
			return true;
		}
		
		/// <summary>
		/// Returns the coordinate of the highest level used, or 0 when no elements are pending.
		/// </summary>
		private int ArrangeLocus(int start, int pitch)
		{
			if (lastLocusElements.Count > 0) {
				// Levels are assigned in list order, so the optional comparison decides which
				// elements get the lower rows.
				if (comparison != null)
					lastLocusElements.Sort(comparison);

				var levels = new LevelDistributor();
				foreach (var e in lastLocusElements)
				{
					var level = levels.PlaceInterval(e.Span);
					var coord = start + (pitch * level);
					// Only changed coordinates are written. Level2 counts half rows, so a full
					// level is stored as twice its index.
					if (e.StackedCoordinate != coord) {
						e.StackedCoordinate = coord;
						e.Level2 = (short) (level * 2);
						
					}
				}

				NLevels = Math.Max(NLevels, levels.LastLevel + 1);
				// For example, start 5, pitch 10 and LastLevel 2 give 25.
				return levels.LastLevel * pitch + start;
			}
			return 0;
		}

		/// <summary>
		/// Returns the number of levels that were used when arranging the elements
		/// </summary>
		public int NLevels { get; set; }
		
		#endregion
	}
}
