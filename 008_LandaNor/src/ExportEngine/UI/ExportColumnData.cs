/*
 * Tracks which ranges of composite row keys have been loaded for one export column. The column is
 * kept as a Clone() result and handed out as a fresh Clone(). LoadedRowIntervals returns a new
 * list on each read. RowsLoaded appends a range and merges the stored list through
 * IntervalUtils.ConcatenateIntervals. IsLoaded asks whether one stored range covers a queried
 * range.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using NorveRel.Export;
using JetBrains.Annotations;

namespace LandaNor.ExportEngine.UI
{
    public class ExportColumnData
    {
        #region Fields

        private readonly IExportDataColumn column;

        private readonly IList<IInterval<CompositeExportRowKey>> loadedRowIntervals;

        #endregion

        #region Properties

        public IExportDataColumn Column => (IExportDataColumn)column.Clone();

        public IList<IInterval<CompositeExportRowKey>> LoadedRowIntervals => loadedRowIntervals.ToList();

        #endregion

        #region Constructors and destructors

        public ExportColumnData([NotNull] IExportDataColumn column)
        {
            this.column = (IExportDataColumn)column.Clone();
            loadedRowIntervals = new List<IInterval<CompositeExportRowKey>>();
        }

        #endregion

        #region Public methods

        public void RowsLoaded(CompositeExportRowKey startId, CompositeExportRowKey endId)
        {
            // With nothing stored yet, the first range is added as it is and the merge is skipped.
            if (loadedRowIntervals.Count == 0)
            {
                loadedRowIntervals.Add(new Interval<CompositeExportRowKey>(startId, endId));
                return;
            }

            loadedRowIntervals.Add(new Interval<CompositeExportRowKey>(startId, endId));
            List<IInterval<CompositeExportRowKey>> concatenatedIntervals =
                IntervalUtils.ConcatenateIntervals(loadedRowIntervals).ToList();
            // The list is refilled in place rather than replaced, because the field is readonly.
            loadedRowIntervals.Clear();
            loadedRowIntervals.AddRange(concatenatedIntervals);
        }

        public bool IsLoaded(CompositeExportRowKey startId, CompositeExportRowKey endId)
        {
            // The query must fit inside a single stored interval. For example, with [1..5] and
            // [7..9] stored, [2..4] is true but [4..8] is false. An empty list always gives false.
            return loadedRowIntervals.Any(loadedRowInterval => startId.CompareTo(loadedRowInterval.Start) >= 0 &&
                                                               !(endId.CompareTo(loadedRowInterval.End) > 0));
        }

        public void Clear()
        {
            // Forgets every loaded range but keeps the column.
            loadedRowIntervals.Clear();
        }

        #endregion
    }
}
