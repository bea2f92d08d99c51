using System.Collections.Generic;
using Qualara.Db.Factory;
using Qualara.Threading;

namespace Qualara.Db.QueryExecutor {
    /// <summary>
    /// Runs a query with bind variables on the database of its factory and returns the rows.
    /// </summary>
    public interface IQueryRunner {
        IQualaraDbFactory DbFactory { get; set; }

        QueryResults ExecuteQuery(string query, IDictionary<string, string> bindVariables, int maxRowsToReturn = int.MaxValue,
            bool readAndSkipExcessRows = false, CommandOptions options = null, ICancellableTask status = null);
    }

    /// <summary>
    /// One row of query results, its values as text by column name or ordinal.
    /// </summary>
    public interface IDataRow {
        int RowNumber { get; }
        string this[string columnName] { get; }
        string this[int ordinal] { get; }
        IList<string> ColumnValues { get; }
        IDictionary<string, string> ColumnValueDictionary { get; }
    }
}
