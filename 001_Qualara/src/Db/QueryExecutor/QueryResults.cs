/*
 * Carries the outcome of one query: either column names, rows of string values, a total row count
 * and timings, or only the exception that stopped it.
 */
using System;
using System.Collections.Generic;

namespace Qualara.Db.QueryExecutor {
    public class QueryResults {
        public IList<string> ColumnNames { get; private set; }
        public int TotalNumberOfRows { get; private set; }
        public Exception Exception { get; private set; }
        /// <summary>
        /// This may hold fewer rows than TotalNumberOfRows when rows past a cap were counted but
        /// not kept.
        /// </summary>
        public IList<IList<string>> DataRows { get;private set; }
        public long TimeToFirstRowMillis { get; private set; }
        public long TotalTimeMillis { get; private set; }

        public QueryResults(
                int totalNumberOfRows,
                IList<string> columnNames,
                IList<IList<string>> dataRows,
                long timeToFirstRowMillis,
                long totalTimeMillis) {
            if (totalNumberOfRows < 0)
                throw new ArgumentException("Must be greater than or equal to zero.", "totalNumberOfRows");
            if (dataRows == null)
                throw new ArgumentNullException("dataRows");
            if (columnNames == null)
                throw new ArgumentNullException("columnNames");

            TotalNumberOfRows = totalNumberOfRows;
            DataRows = dataRows;
            ColumnNames = columnNames;
            TimeToFirstRowMillis = timeToFirstRowMillis;
            TotalTimeMillis = totalTimeMillis;
        }
        /// <summary>
        /// All other properties stay at their defaults, so ColumnNames and DataRows are null; check
        /// Exception first.
        /// </summary>
        public QueryResults(
                Exception exception) {
            Exception = exception;
        }
    }
}
