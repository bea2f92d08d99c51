/*
 * Runs a query on a connection from DbFactory and returns column names, up to a capped number of
 * rows as strings, a row total and timings. Column names come from the first row, with repeated
 * names given numeric suffixes. A decimal column that fails to read switches to double reads. An
 * optional ICancellableTask receives progress and is polled every 200 rows. Exceptions come back
 * inside QueryResults.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

using Qualara.Common;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.Threading;

namespace Qualara.Db.QueryExecutor {
    public class QueryRunner: IQueryRunner {
		private const int DEFAULT_MAX_DATA_ROWS_TO_RETRUN = 500;
		private const int NUMBER_OF_ROWS_BETWEEN_CANCEL_CHECKS = 200;
        public IQualaraDbFactory DbFactory { get; set; }
        private readonly object SyncRoot = new object();

        public QueryRunner() {
        }

        /// <summary>
        /// Executes a sql query with bind variables and returns the results along with other metadata.
        /// </summary>
        /// <param name="maxRowsToReturn">Default: Int32.MaxValue</param>
        /// <param name="options">Default: null</param>
        public QueryResults ExecuteQuery(
                string query,
                IDictionary<string, string> bindVariables,
				int maxRowsToReturn = Int32.MaxValue,
                bool readAndSkipExcessRows = false,
                CommandOptions options = null,
				ICancellableTask status = null
                ) {
            // DbFactory must be set before calling. This check and the empty-query check throw
            // before the try, so they are not caught below.
            if (DbFactory == null)
                throw new InvalidOperationException("DB factory not initialized.");
            if (string.IsNullOrEmpty(query))
                throw new ArgumentException("Must not be null or empty", "query");

            // Bind variables are flattened into one list that alternates name and value, so {a: 1,
            // b: 2} becomes a, 1, b, 2.
            var parameters = new List<object>();
            if (bindVariables != null) {
                foreach (var kvp in bindVariables) {
                    parameters.Add(kvp.Key);
                    parameters.Add(kvp.Value);
                }
            }
			var timer = new Stopwatch();
			QueryResults intermediateResults = null;
            try {
                var dataRows = new List<IList<string>>();
                var columnNames = new List<string>();
                var totalNumberOfRows = 0;
                var timeToFirstRecordMillis = 0L;
                var totalTimeMillis = 0L;
                using (var connBundle = DbFactory.OpenConnection(true)) {
                    // The timer starts after the connection opens, so opening time is not part of
                    // either timing.
                    timer.Start();
                    using (var rs = options == null ? 
							connBundle.Db.SelectB(query, parameters.ToArray()) :
							connBundle.Db.SelectB(options, query, parameters.ToArray())) {
                        // A first appearance is stored as 0, so columns ID, NAME, ID, ID come out
                        // as ID, NAME, ID_1, ID_2.
                        var colNameAppearanceCount = new Dictionary<string, int>(0);
                        bool[] decimalHack;
                        if (rs.MoveNext()) {
                            var columnValues = new List<string>();
                            var colCount = rs.FieldCount;
                            // Holds one flag per column, set by GetColumnValue once that column
                            // needs the double fallback.
                            decimalHack = new bool[colCount];
                            for (int i = 0; i < colCount; ++i) {
                                var colName = rs.GetName(i);
                                // This can be re-factored to not use count appearance, but its needed for
                                // backward compatility.
                                var count = 0;
                                if (colNameAppearanceCount.TryGetValue(colName, out count)) {
                                    ++count;
                                    colNameAppearanceCount[colName] = count;
                                    colName = colName + "_" + count;
                                }
                                else {
                                    colNameAppearanceCount.Add(colName, 0);
                                }
                                columnNames.Add(colName);
                                columnValues.Add(GetColumnValue(rs, decimalHack, i)?.ToString());
                            }
                            dataRows.Add(columnValues);
                            ++totalNumberOfRows;
                            timeToFirstRecordMillis = timer.ElapsedMilliseconds;
                        }
                        else {
                            // With no rows, names and rows are empty and the times are zero, since
                            // names are read only while the first row is current.
                            return new QueryResults(0, columnNames, dataRows, 0L, 0L);
                        }
                        if (status != null) {
							// A cancel at this point returns null rather than a partial result.
							// Otherwise ProgressInfo(1, 3, ...) carries the first row, with total
							// time still 0.
							if (status.IsCancelled()) return null;
							intermediateResults = new QueryResults(totalNumberOfRows, columnNames, dataRows,
									timeToFirstRecordMillis, totalTimeMillis);
							status.Progress = new ProgressInfo(1, 3, intermediateResults);
						}
						while (rs.MoveNext()) {
                            ++totalNumberOfRows;
                            // The count rises before the checks, so cancellation is polled at rows
                            // 200, 400 and so on, and a break keeps the rows already read.
                            if (totalNumberOfRows % NUMBER_OF_ROWS_BETWEEN_CANCEL_CHECKS == 0 &&
									status != null && status.IsCancelled()) break;
                            // The row that reaches the cap is counted in totalNumberOfRows but not
                            // added to dataRows.
                            if (rs.RowNum >= maxRowsToReturn) {
								intermediateResults = new QueryResults(totalNumberOfRows, columnNames, dataRows,
										timeToFirstRecordMillis, totalTimeMillis);
								if (status != null) {
									status.Progress = new ProgressInfo(2, 3,
										intermediateResults);
								}
								break;
							}
							var dataRow = new string[rs.FieldCount];
							for (var i = 0; i < dataRow.Length; ++i) {
								dataRow[i] = GetColumnValue(rs, decimalHack, i)?.ToString();
							}
							dataRows.Add(dataRow);
						}
                        // Reads the remaining rows only to count them, so the total gives the full
                        // result size while DataRows stays capped. Without this flag, the total
                        // stops at the row that reached the cap.
                        if (readAndSkipExcessRows) {
                            while (rs.MoveNext()) {
                                ++totalNumberOfRows;
                                if (totalNumberOfRows % NUMBER_OF_ROWS_BETWEEN_CANCEL_CHECKS == 0 &&
										status != null && status.IsCancelled()) break;
                                var fieldCount = rs.FieldCount;
                                var bytesReadFromThisRow = 0;
                                for (var i = 0; i < fieldCount; ++i) {
                                    var value = GetColumnValue(rs, decimalHack, i);
									if (value != null) ++bytesReadFromThisRow;
                                }
                            }
                        }
                        totalTimeMillis = timer.ElapsedMilliseconds;
                        timer.Stop();
                    }
                }
				// This is also reached after a cancel break, so a cancelled run still returns the
				// rows gathered so far.
				intermediateResults = new QueryResults(totalNumberOfRows, columnNames, dataRows,
							timeToFirstRecordMillis, totalTimeMillis);
                return intermediateResults;
            } catch (Exception exception) {
                // Any failure, including opening the connection or reading a value, comes back as
                // a QueryResults holding only the exception.
                return new QueryResults(exception);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private object GetColumnValue(QualaraResultSet rs, bool[] decimalHack, int ordinal) {
            // A column already flagged skips the indexer and goes straight to GetDoubleNullable.
            if (decimalHack[ordinal])
                return rs.GetDoubleNullable(ordinal);
            try {
                return rs[ordinal];
            }
            catch (Exception e) {
                // A cast failure on a decimal column flags that column and retries the read as a
                // double; any other exception is rethrown unchanged.
                if (e.GetInnermostException() is InvalidCastException &&
                    rs.GetFieldType(ordinal) == typeof(decimal)) {
                    decimalHack[ordinal] = true;
                    return rs.GetDoubleNullable(ordinal);
                }
                throw;
            }
        }

        /// <summary>
        /// Converts every column of the current row to a string, leaving nulls as null, with no
        /// decimal fallback.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string[] ReadColumns(QualaraResultSet rs) {
            var dataRow = new string[rs.FieldCount];
            for (var i = 0; i != rs.FieldCount; ++i) {
                dataRow[i] = rs[i]?.ToString();
            }
            return dataRow;
        }

    }
}
