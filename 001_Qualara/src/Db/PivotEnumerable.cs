using System;
using System.Collections;
using System.Collections.Generic;

namespace Qualara.Db
{
    // collects consecutive rows into a TPayload collection,
    // at a given key (TPivot)
    //
    // assumes the input IEnumerable is sorted according to the key
    // (so separate dictionaries are not needed for each pivot)
    public class PivotEnumerable<TInputRow, TOutputRow, TPivot, TPayload>
        : IEnumerable<TOutputRow>
        where TOutputRow : class
    {
        // iterate on db rows
        private readonly IEnumerable<TInputRow> rows;

        // row transformer creates a new TOutputRow (minus the pivot)
        private readonly Func<TInputRow, TOutputRow> rowTransformer;

        // pivot the column on which to pivot (translate to separate columns)
        private readonly Func<TInputRow, TPivot> pivotAccessor;

        // key comparer, true if the input row's key is the same as the current output row's key
        private readonly Func<TInputRow, TOutputRow, bool> rowKeyComparer;

        // the payload is the measurement that will be translated to separate columns
        // based on pivot
        private readonly Func<TInputRow, TPayload> payloadAccessor;

        // pays attention to the pivot, adds payload at the desired key
        private readonly PayloadAggregator<TOutputRow, TPivot, TPayload> payloadAggregator;

        public PivotEnumerable(IEnumerable<TInputRow> rows,
            Func<TInputRow, TOutputRow> rowTransformer,
            Func<TInputRow, TOutputRow, bool> rowKeyComparer,
            Func<TInputRow, TPivot> pivotAccessor,
            Func<TInputRow, TPayload> payloadAccessor,
            PayloadAggregator<TOutputRow, TPivot, TPayload> payloadAggregator)
        {
            this.rows = rows;
            this.rowTransformer = rowTransformer;
            this.pivotAccessor = pivotAccessor;
            this.rowKeyComparer = rowKeyComparer;
            this.payloadAccessor = payloadAccessor;
            this.payloadAggregator = payloadAggregator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Rows are only read when enumeration starts, and each enumeration walks the input again
        /// and builds new output rows.
        /// </summary>
        public IEnumerator<TOutputRow> GetEnumerator()
        {
            TOutputRow lastRow = null;
            foreach (TInputRow oRow in rows)
            {
                // Null stands for "no current row", which is why TOutputRow is limited to classes;
                // a transformer returning null makes every row start a new output row.
                if (lastRow == null || !rowKeyComparer(oRow, lastRow))
                {
                    // generate return values when the current line is different from the last
                    if (lastRow != null)
                        yield return lastRow;
                    // The transformer is called only on the first row of each key, so it should
                    // take only the columns that key rows share.
                    lastRow = rowTransformer(oRow);
                }
                // Runs for every input row, including the first one of a key, so each row's
                // payload lands in its pivot column; several rows with the same pivot and key all
                // go to the aggregator.
                payloadAggregator(lastRow, pivotAccessor(oRow), payloadAccessor(oRow));
            }
            // The last output row has no following row to close it, so it is yielded here; an
            // empty input yields nothing.
            if (lastRow != null)
                yield return lastRow;
        }
    }
}
