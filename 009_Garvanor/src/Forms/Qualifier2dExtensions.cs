/*
 * Orders qualifiers for display on a tab, including those that carry a 2D row-and-column name.
 * Column names come from TryGet2DRowAndColumnNames, and qualifiers are grouped by column. The
 * columns are sorted by GetSortedQualifierNamesForTab, and the groups are emitted in that order.
 * GetSortedQualifiersForTabIncluding2D puts the sorted non-2D qualifiers first, then the 2D
 * groups.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara;
using NorveRel.Common;
using NorveRel.Qualifier;
using Qualara.Collections;
using Qualara.Collections.Generic;
using Qualara.Db;
using NorveRel;
using Garvanor.Controls;
using static NorveRel.Qualifier.QualifierContent;

namespace Garvanor.Forms
{
	public static class Qualifier2dExtensions
	{
		public static ICollection<string> Get2DColumnNamesForQualifiers(ICollection<QualifierContent> qualifiers)
		{
			// The HashSet collapses duplicate column names, and a null collection yields an empty
			// set.
			var columns = new HashSet<string>();

			if (qualifiers != null)
			{
				foreach (var qual in qualifiers)
				{
					if (qual.TryGet2DRowAndColumnNames(out _, out string column))
						columns.Add(column);
				}
			}
			return columns;
		}

		public static IEnumerable<QualifierContent> Get2DQualifiersForTab
			(this QualifierFormattingModel qualModel, NumId? tabId, QualifierTabConfig tabConfig, QualifierTables qualifierTable, NumId? mapSetId)
		{

			// Keyed by column, not row, so every qualifier sharing a column is kept and emitted
			// together.
			MultiDictionary<string, QualifierContent> rowToColumnToQualifier = new MultiDictionary<string, QualifierContent>();
			foreach (var qual in qualModel.Qualifiers)
			{
				if (qual.TryGet2DRowAndColumnNames(out _, out string column))
					rowToColumnToQualifier.Add(column, qual);
			}

			IEnumerable<string> columns = QualifierFormattingModel.GetSortedQualifierNamesForTab(rowToColumnToQualifier.Keys.ToList(), tabId, tabConfig, qualifierTable, mapSetId);
			var orderedCols = new List<QualifierContent>();
			foreach (var column in columns)
			{
				orderedCols.AddRange(rowToColumnToQualifier[column]);
			}
			return orderedCols;
		}

		public static IEnumerable<QualifierContent> GetSortedQualifiersForTabIncluding2D
			(this QualifierFormattingModel qualModel, NumId? tabId, QualifierTabConfig tabConfig, QualifierTables qualifierTable, NumId? mapSetId)
		{

			// ToDictionary throws if two qualifiers share a Name. Sorted names are mapped back
			// through it lazily, when the result is enumerated.
			var qualDict = qualModel.Qualifiers.ToDictionary(x => x.Name);
			var oneDCols = QualifierFormattingModel.GetSortedQualifierNamesForTab
				(qualModel.Qualifiers.Where(q => !q.Is2D()).Select(q => q.Name).ToList(), tabId, tabConfig, qualifierTable, mapSetId)
				.Select(name => qualDict[name]);
			var twoDCols = Get2DQualifiersForTab(qualModel, tabId, tabConfig, qualifierTable, mapSetId);

			return oneDCols.Concat(twoDCols);
		}
	}
}
