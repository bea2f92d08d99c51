using System.Linq;
using System.Collections.Generic;

using NorveRel.CommonModels;

namespace NorveRel.Match
{
	public class MatchTable : Qualara.Collections.Generic.CellBag2D<MatchCriteria, string, MatchGridCell>
	{
		public MatchTable() : base() { }

		public MatchTable(IEnumerable<Qualara.Collections.Generic.CellTriple<MatchCriteria, string, MatchGridCell>> tuples)
			: base(tuples)
		{
		}

		/// <summary>
		///		Merge values from the passed table that are actually matches for passed contigs
		/// </summary>
		/// <param name="table"></param>
		/// <param name="allowedContigNames"></param>
		public void MergeFilteredContigs(MatchTable table, ICollection<string> allowedContigNames)
		{
			// Column keys are contig names; only cells whose contig is in the allowed set are
			// copied, overwriting any existing cell.
			foreach (var cell in table.Where(c => allowedContigNames.Any(ctg => Equals(ctg, c.Column))))
			{
				this.Set(cell.Row, cell.Column, cell.Cell);
			}
		}

		/// <summary>
		///		Merge values from the passed table that are actually matches for passed contigs
		/// </summary>
		/// <param name="table"></param>
		/// <param name="allowedContigs"></param>
		public void MergeFilteredContigs(MatchTable table, IEnumerable<ExternalMapInfo> allowedContigs)
		{
			// A hash set makes the per-cell name lookup cheap; duplicate names collapse.
			this.MergeFilteredContigs(table,
									new HashSet<string>(allowedContigs.Select(ctg => ctg.MapName)));
		}

		/// <summary>
		/// 		Merge and keep better match results
		/// </summary>
		/// <param name="other"></param>
		public void MergeWith(MatchTable other)
		{
			// A lower Reason value counts as the better match; on a tie the existing cell is kept.
			foreach (var cell in other)
			{
				var doSet = true;

				//		See if we already have a "better" match

				if (RowKeys.Contains(cell.Row) &&
					ColumnKeys.Contains(cell.Column))
				{
					var currentVal = GetRow(cell.Row)
										.Where(c => c.Key == cell.Column)
										.Select(c => c.Value)
										.FirstOrDefault();

					// When the row and column keys exist but this pair holds no cell, the incoming
					// cell is stored.
					if (currentVal != null)
					{
						// A null incoming cell throws here when a current value exists.
						if (cell.Cell.Reason >= currentVal.Reason)
						{
							doSet = false;
						}
					}

				}

				if (doSet)
				{
					Set(cell.Row, cell.Column, cell.Cell);
				}
			}
		}
	}
}
