using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Text;
using Qualara.Common;
using Qualara.IO;

namespace Qualara.Db
{
    /// <summary>
    /// General QUALARA DB utilities and DB abstraction helpers.
    /// </summary>
    public static class QualaraDbHelper
    {
        /// <summary>
        /// The magic number used to convert Log10(0) to a Db-supported value.
        /// </summary>
        public const int Log10ZeroMagicNumber = -555;

        /// <summary>
        /// Used for queries that DON'T return a LOB.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedParameter.Global", Justification = "Seems QualaraDb just needs this parameter so we don't need to call QualaraDb.Create() ourselves.")]
        public static QualaraResultSet SelectB(QualaraDb db, string query, params object[] p)
        {
            return db.SelectB(query, p);
        }

        /// <summary>
        /// The rows of the query, its values bound by name, as SelectB gives them.
        /// </summary>
        public static QualaraResultSet Select(QualaraDb db, string query, params object[] p)
        {
            return db.Select(query, p);
        }

        /// <summary>
        /// Inserts a process_run row and returns the run_id the database produces through the
        /// RETURNING clause.
        /// </summary>
        public static NumId GenerateProcessRunId_GV(QualaraDb db, string processType, string desc, NumId? parentRunId = null)
        {
            NumId runId;
            const string queryB = @"insert into process_run (process_type, description, created_by)
                  values (:procType, :descr, :userName)
                  returning run_id into :runId<numid,out>";

            // BASELINE 46980 added column parent_run_id to headtable table process_run
            if (ColumnsExist(db, "process_run", "parent_run_id") && parentRunId.HasValue)
            {
                const string queryWithParentRunIdB = @"insert into process_run (process_type, description, created_by, parent_run_id)
                  values (:procType, :descr, :userName, :parentRunId)
                  returning run_id into :runId<numid,out>";
                // The arguments after the statement are name/value pairs, one pair per bind
                // placeholder. "runId" is passed as the return parameter name.
                runId = (NumId)InsertReturningB(db, queryWithParentRunIdB, "runId", "procType", processType, "descr", desc, "userName", Environment.UserName, "parentRunId", parentRunId);
            }
            else
            {
                runId = (NumId)InsertReturningB(db, queryB, "runId", "procType", processType, "descr", desc, "userName", Environment.UserName);
            }
            return new NumId(runId);
        }

        public static void InsertOrUpdateProcessType(QualaraDb db, string processType, string organizationCode, string processTypeDescription)
        {
            // Null and empty organization codes are both stored as "Unknown".
            if (string.IsNullOrEmpty(organizationCode))
            {
                organizationCode = "Unknown";
            }
            // PROCESS_TYPE goes to InsertOrUpdateB as its own argument, separate from the
            // name/value bind pairs that follow it.
            db.InsertOrUpdateB(@"INSERT INTO PROCESS_TYPE(PROCESS_TYPE, ORG_CODE, DESCRIPTION) VALUES (:processType, :organizationCode, :processTypeDescription)", "PROCESS_TYPE", "processType", processType, "organizationCode", organizationCode, "processTypeDescription", processTypeDescription);
        }

        /// <summary>
        /// Inserts a Source into the database table "SOURCE" if the source doesn't exist, otherwise just selects it.
        /// </summary>
        /// <param name="db">A manageable DB.</param>
        /// <param name="source">A source name.</param>
        /// <remarks>
        /// It is advised to use this function before inserting a record that uses a SOURCE as a foreign key.
        /// This is to guarantee that the SOURCE exists and that in the event the process using the foreign key fails in the middle of its
        /// execution because the source does not exist. All this will be done within an atomic transaction.
        /// </remarks>
        /// <returns>The inserted source or an existing source.</returns>
        public static string InsertOrSelectSource(QualaraDb db, string source)
        {
            // The return value is the input source in both branches, so callers can use it
            // directly as the foreign key value.
            if (db.ExistsB("SELECT ID FROM SOURCE WHERE ID=:source", "source", source))
            {
                return source;
            }
            db.DmlB("INSERT INTO SOURCE(ID) VALUES (:source)", "source", source);
            return source;
        }

        /// <summary>
        /// Each SelectScalar*B overload returns false when the query yields null and sets the out
        /// value to a sentinel. Here the sentinel is -1.
        /// </summary>
        public static bool SelectScalarIntB(this QualaraDb db, string query, out int i, params object[] p)
        {
            object o = db.SelectScalarB(query, p);
            if (o == null)
            {
                i = -1;
                return false;
            }
            // Convert.ToInt32 accepts any IConvertible database numeric type. It throws
            // OverflowException when the value is outside the Int32 range.
            i = Convert.ToInt32(o);
            return true;
        }

        public static bool SelectScalarNumIdB(this QualaraDb db, string query, out NumId id, params object[] p)
        {
            object o = db.SelectScalarB(query, p);
            if (o == null)
            {
                id = new NumId(-1L);
                return false;
            }
            id = new NumId(o);
            return true;
        }

        public static bool SelectScalarDoubleB(QualaraDb db, string query, out double d, params object[] p)
        {
            object o = db.SelectScalarB(query, p);
            if (o == null)
            {
                // NaN marks a missing value so that a caller who ignores the return flag cannot
                // mistake it for a real number.
                d = double.NaN;
                return false;
            }
            // Convert.ToDouble accepts any IConvertible database numeric type, such as decimal.
            d = Convert.ToDouble(o);
            return true;
        }

        public static bool SelectScalarBoolB(QualaraDb db, string query, out bool b, params object[] p)
        {
            object o = db.SelectScalarB(query, p);
            if (o == null)
            {
                b = false;
                return false;
            }
            // The value is converted to text first, so both numeric and string flags go through
            // ParseBoolean.
            b = o.ToString().ParseBoolean();
            return true;
        }

        public static bool SelectScalarStringB(this QualaraDb db, string query, out string s, params object[] p)
        {
            object o = db.SelectScalarB(query, p);
            if (o == null)
            {
                s = null;
                return false;
            }
            s = o.ToString();
            return true;
        }

        /// <summary>
        /// A missing value and an empty string both come back as string.Empty from this overload.
        /// Use the out overload to tell them apart.
        /// </summary>
        public static string SelectScalarStringB(this QualaraDb db, string query, params object[] p)
        {
            string s;
            return SelectScalarStringB(db, query, out s, p) ? s : string.Empty;
        }

        public static bool ExistsB(QualaraDb db, string query, params object[] p)
        {
            return db.ExistsB(query, p);
        }

        public static int DmlB(QualaraDb db, string statement, params object[] p)
        {
            return db.DmlB(statement, p);
        }

        public static object InsertReturningB(this QualaraDb db, string statement, string? returnParamName, params object[] p)
        {
            return db.InsertScalarB(statement, p);
        }

        public static IDictionary<string, object?> InsertReturningManyB(QualaraDb db, string statement, params object[] p)
        {
            return db.InsertReaderB(statement, p);
        }

        /// <summary>
        /// Streams the whole of lobStream into the LOB locator that the insert returns. The
        /// statement must return that locator as a Stream.
        /// </summary>
        public static void InsertSingleLobB(QualaraDb db, string statement, string lobParamName, Stream lobStream, params object[] p)
        {
            using (Stream lob = (Stream)InsertReturningB(db, statement, lobParamName, p))
            {
                // Copies in 10240-byte chunks and stops when Read returns 0, the end of the input
                // stream.
                byte[] data = new byte[10240];
                for (; ; )
                {
                    int r = lobStream.Read(data, 0, data.Length);
                    if (r == 0)
                    {
                        break;
                    }
                    lob.Write(data, 0, r);
                }
                lob.Close();
            }
        }

        /// <summary>
        /// Reads lobStream as text and writes it to the CLOB stream as UTF-16.
        /// </summary>
        public static void InsertSingleClobB(this QualaraDb db, string statement, string lobParamName, Stream lobStream, params object[] p)
        {
            using (Stream clob = (Stream)InsertReturningB(db, statement, lobParamName, p))
            {
                // 0x2800 is 10240 characters per read.
                char[] chars = new char[0x2800];
                // Disposing the StreamReader also disposes lobStream, so the caller's stream is
                // closed when this method returns.
                using (StreamReader sr = new StreamReader(lobStream))
                {
                    for (; ; )
                    {
                        int r = sr.ReadBlock(chars, 0, chars.Length);
                        if (r == 0)
                        {
                            break;
                        }
                        // Encoding.Unicode uses 2 bytes per char, so only the first 2*r bytes
                        // belong to this read. For example, r = 100 writes 200 bytes.
                        clob.Write(Encoding.Unicode.GetBytes(chars), 0, 2 * r);
                    }
                    clob.Close();
                }
            }
        }

        /// <summary>
        /// Returns `length` characters of the CLOB, starting at 0-based position `start`, assembled
        /// from several dbms_lob.substr calls. Returns null when the row is not found. Returns an
        /// empty string when length &lt;= 0.
        /// </summary>
        public static string? ExtractClobFragmentB(QualaraDb db, string tableName, string lobColumnName /* This method does NOT support multiple LOB columns */, string? whereClause, int start, int length, params object[] p)
        {
            int remainingLength = length;
            int chunkStart = start;
            StringBuilder sb = new StringBuilder();
            // lobColumnName, tableName and whereClause are placed into the SQL text as they are
            // given. Only the chunk bounds and p are bound as parameters.
            string queryB = "select dbms_lob.substr(" + lobColumnName + ", :lobChunkLength, :lobChunkStart) from " + tableName;
            if (!string.IsNullOrEmpty(whereClause))
            {
                queryB += " where " + whereClause;
            }
            // Name/value pairs: slots 0-3 hold the two chunk parameters and are overwritten on
            // every pass. The caller's pairs in p are copied after them, starting at index 4.
            object[] a = new object[4 + (p == null ? 0 : p.Length)];
            a[0] = "lobChunkStart";
            a[2] = "lobChunkLength";
            if (p != null)
            {
                for (int i = 0; i < p.Length; i++)
                {
                    a[i + 4] = p[i];
                }
            }
            while (remainingLength > 0)
            {
                // Each call is capped at 4000 characters because dbms_lob.substr returns VARCHAR2
                // in SQL. For example, start 0 and length 9000 read chunks of 4000, 4000 and 1000
                // at offsets 1, 4001 and 8001.
                int chunkLength = Math.Min(4000, remainingLength);
                // dbms_lob.substr offsets are 1-based, while start is 0-based.
                a[1] = chunkStart + 1;
                a[3] = chunkLength;
                using (QualaraResultSet rs = SelectB(db, queryB, a))
                {
                    if (rs.Read())
                    {
                        sb.Append(rs.GetString(0));
                        // The counters advance by the requested chunk length, not by the length of
                        // the text returned. A chunk that runs past the end of the LOB still ends
                        // the loop.
                        remainingLength -= chunkLength;
                        chunkStart += chunkLength;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Log10Zero denotes the usage of the standardized Log(0) value: Log10Zero(0) = MagicNumber
        /// </summary>
        /// <param name="value">A base-10 value.</param>
        /// <returns>The value in Log10-space.</returns>
        public static double ToLog10(double value)
        {
            // Negative input is rejected because Log10 is undefined there. NaN passes this check
            // and comes back as NaN.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException("value", "Value is supposed to be positive.");
            }
            // Only an exact 0 maps to the magic number, because double.Epsilon is the smallest
            // positive double. For example, 100 gives 2, and 0 gives -555.
            return (Math.Abs(value - 0) < double.Epsilon) ? Log10ZeroMagicNumber : Math.Log10(value);
        }

        /// <summary>
        /// Log10Zero denotes the usage of the standardized Log(0) value: Log10Zero(0) = MagicNumber
        /// </summary>
        /// <param name="log10Value">A value in Log10-space.</param>
        /// <returns>The base-10 value.</returns>
        public static double ToPow10(double log10Value)
        {
            // Inverse of ToLog10. Exactly -555 gives back 0, and any other value gives 10^x, so
            // ToPow10(2) = 100.
            if (Math.Abs(log10Value - Log10ZeroMagicNumber) < double.Epsilon)
            {
                return 0;
            }
            return Math.Pow(10, log10Value);
        }

        /// <summary>
        /// Check that all tables exists (in one call)
        /// </summary>
        /// <param name="db">database to check</param>
        /// <param name="tableNames">the name of the tables that will be checked if they exist</param>
        /// <returns>true if all tables exist, otherwise false</returns>
        /// <remarks>Deleting table without specifying the owner, will make this query return false</remarks>
        public static bool TablesExist(this QualaraDb db, params string[] tableNames)
        {
            // With a cache, toCheck receives only the names whose existence is not yet cached. A
            // non-null result means every name was answered from the cache, so no query is needed.
            ICollection<string> toCheck;
            if (db.CommandTextCache != null)
            {
                bool? exists = db.CommandTextCache.AllTablesExist(tableNames, out toCheck);
                if (exists != null)
                {
                    return exists.Value;
                }
            }
            else
            {
                toCheck = tableNames;
            }

            // The SQL text comes from the provider's CommandHelper. A missing helper and an empty
            // query each throw, with different messages.
            string? query = db.CommandHelper?.GetTablesExistQuery();
            if (string.IsNullOrEmpty(query))
            {
                if (db.CommandHelper == null)
                {
                    throw new NotImplementedException("No CommandHelper was specified for QualaraDb; provider name was \"" + db.ProviderName + "\"");
                }
                throw new NotImplementedException("The CommandHelper for the given QualaraDb instance did not return a valid SQL query to check if tables exist; provider name was \"" + db.ProviderName + "\"");
            }

            string[] tableNamesUpper = new string[toCheck.Count];
            int i = 0;
            // converting all names to uppercase such that - ALL_TABLES contains them in uppercase
            foreach (string tableName in toCheck)
            {
                tableNamesUpper[i] = tableName.ToUpperInvariant();
                ++i;
            }

            // Without a cache, the result is only the row count compared with the number of names,
            // so the query must return exactly one row per existing table.
            var rSet = new List<string>(toCheck.Count);

            using (QualaraResultSet rs = db.SelectB(query, "tableNames", tableNamesUpper))
            {
                while (rs.MoveNext())
                {
                    rSet.Add(rs.GetString(0));
                }
            }

            if (db.CommandTextCache != null)
            {
                // The cache records the rows found and produces the final answer.
                return db.CommandTextCache.SetTablesExist(toCheck, rSet);
            }
            // here we just want to check if the number of rows return is the same as the number of tables to check; because if the rows are
            // the same as tables to check... then we know that all the tables actually exists
            return toCheck.Count == rSet.Count;
        }

        /// <summary>
        /// Checks if the specified list of column names exists inside the table name
        /// </summary>
        /// <param name="db">database to check</param>
        /// <param name="tableName">the name of the table where the columns lies</param>
        /// <param name="columnNames">list of columns to check if exists</param>
        /// <returns></returns>
        public static bool ColumnsExist(this QualaraDb db, string tableName, params string[] columnNames)
        {
            // The schema is read from a query that returns no rows ("where 0 = 1"). The field
            // names are then compared in upper case, so the column check ignores case.
            if (db.CommandTextCache != null)
            {
                bool? exists = db.CommandTextCache.AllColumnsExist(tableName, columnNames, out ICollection<string> toCheck);
                if (exists != null)
                {
                    return exists.Value;
                }

                string[] fields;
                // tableName is placed into the SQL text unquoted. A table that does not exist
                // makes SelectB fail rather than return false.
                using (QualaraResultSet rs = db.SelectB("select * from " + tableName + " where 0 = 1"))
                {
                    fields = new string[rs.FieldCount];
                    for (var i = 0; i < fields.Length; i++)
                    {
                        fields[i] = rs.GetName(i).ToUpperInvariant();
                    }
                }

                // The cache stores the full field list of the table, so later checks on other
                // columns of the same table can be answered without a query.
                return db.CommandTextCache.SetColumnsExist(tableName, toCheck, fields);
            }

            string[] f;
            using (QualaraResultSet rs = db.SelectB("select * from " + tableName + " where 0 = 1"))
            {
                f = new string[rs.FieldCount];
                for (var i = 0; i < f.Length; i++)
                {
                    f[i] = rs.GetName(i).ToUpperInvariant();
                }
            }

            // With an empty columnNames, All returns true.
            return columnNames.All(column => f.Contains(column.ToUpperInvariant()));
        }

        /// <summary>
        /// Gets the column length as defined in the database.
        /// </summary>
        /// <param name="db">database to check</param>
        /// <param name="tableName">table to check</param>
        /// <param name="columnName">column to check</param>
        /// <returns>the length, or null if it isn't a character type field, ex: integer, decimal, blob etc. Also null on failure.</returns>
        public static int? GetColumnLength(this QualaraDb db, string tableName, string columnName)
        {
            if (db == null)
            {
                throw new ArgumentNullException(nameof(db));
            }

            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // The query text is provider-specific. When there is no CommandHelper or it returns no
            // query, the method throws instead of returning null.
            string query = db.CommandHelper?.GetColumnLengthQuery();

            if (query == null)
            {
                throw new NotImplementedException("Not implemented for provider " + db.ProviderName);
            }

            int? length = null;

            // Table and column names are bound in upper case to match the dictionary views.
            using (QualaraResultSet rs = db.SelectB(query, "tableName", tableName.ToUpperInvariant(), "columnName", columnName.ToUpperInvariant()))
            {
                if (rs.MoveNext())
                {
                    length = rs.GetInt32Nullable(0);
                }
            }
            // No row, a NULL length, and non-positive lengths all give null. The documented result
            // is null for non-character columns.
            return length is <= 0 ? null : length;
        }

        /// <summary>
        /// Checks if a foreign key exists.
        /// </summary>
        /// <param name="db">database to check</param>
        /// <param name="tableName">table name (case insensitive)</param>
        /// <param name="fkName">foreign key name (case insensitive)</param>
        public static bool ForeignKeyExists(this QualaraDb db, string tableName, string fkName)
        {
            // The names are lower-cased here, unlike the other existence checks. The query from
            // the CommandHelper has to compare them accordingly.
            using (QualaraResultSet rs = db.SelectB(db.CommandHelper.GetForeignKeyExistsQuery(), "tableName", tableName.ToLowerInvariant(), "fkName", fkName.ToLowerInvariant()))
            {
                return rs.HasRows;
            }
        }

        /// <summary>
        /// Drops a foreign key.
        /// </summary>
        public static int DropForeignKey(this QualaraDb db, string tableName, string fkName)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            if (fkName == null)
            {
                throw new ArgumentNullException(nameof(fkName));
            }

            return db.DmlB(db.CommandHelper.GetDropFkQuery(tableName, fkName));
        }

        /// <summary>
        /// Runs a trivial query and checks that the echoed number comes back. Any exception,
        /// including a connection failure, reports offline instead of being thrown.
        /// </summary>
        public static bool IsOnline(this QualaraDb db)
        {
            Contract.Requires(db != null);
            try
            {
                using (QualaraResultSet rs = db.SelectB(string.Format("select {0} as testNumber from dual", 1234)))
                {
                    rs.NextRow();
                    int onlineTestNumber = rs.GetInt32("testNumber");
                    return 1234 == onlineTestNumber;
                }
            }
            catch
            {
                // we get an exception for example if accessing from a computer outside the partner network (ODBC12541: TNS can't resolve)
                return false;
            }
        }

        /// <summary>
        /// Finds tables in the current user's schema based on the keyword
        /// Supports searching between "%" (wildcards) for more complex searches
        /// </summary>
        /// <param name="db">database to check</param>
        /// <param name="keyword">for example T_| to filter</param>
        /// <param name="caseSensitive">should the search be case-sensitive or not</param>
        public static IEnumerable<DbTable> FindTables(this QualaraDb db, string keyword, bool caseSensitive = false)
        {
            // When caseSensitive is false, the keyword is upper-cased and wrapped in % so it
            // matches anywhere in the name. For example, "abc" becomes "%ABC%".
            keyword = caseSensitive ? "%" + keyword + "%" : "%" + keyword.ToUpper() + "%";
            const string command = "SELECT TABLE_NAME, COLUMN_NAME, DATA_TYPE, NUM_ROWS FROM USER_TABLES JOIN USER_TAB_COLS USING (TABLE_NAME) WHERE TABLE_NAME LIKE :keyword ORDER BY TABLE_NAME";

            using (QualaraResultSet result = db.SelectB(command, "keyword", keyword))
            {
                string lastTableName = String.Empty;
                // The placeholder has a null name, so it is never yielded before the first real
                // table.
                DbTable table = new DbTable(null, null);

                while (result.NextResult())
                {
                    string tableName = result.GetString("TABLE_NAME");
                    string columnName = result.GetString("COLUMN_NAME");
                    string dbType = result.GetString("DATA_TYPE");
                    int? rowCount = result.GetInt32Nullable("NUM_ROWS");

                    // One row arrives per column. Grouping by a change of name relies on ORDER BY
                    // TABLE_NAME. The row count is taken from the first row of each table.
                    if (!lastTableName.Equals(tableName))
                    {
                        lastTableName = tableName;
                        if (!String.IsNullOrEmpty(table.Name))
                        {
                            yield return table; // Get rid of yield if we want to return whole list instead.
                        }
                        table = new DbTable(tableName, rowCount);
                    }
                    table.Columns.Add(new DbColumn(columnName, tableName, dbType));
                }
                // Yields the last group. An empty result yields nothing.
                if (!String.IsNullOrEmpty(table.Name))
                {
                    yield return table;
                }
            }
        }

        [Obsolete("Method is deprecated, please use TablesExist() instead.")]
        public static bool TableExists(this QualaraDb db, string tableName, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                tableName = tableName.ToUpper();
            }
            return db.TablesExist(tableName);
        }

        /// <summary>
        /// Checks BatchFetch|BaseClient|BaselineLib's DB for an existing table.
        /// As we are on Oracle, DB object names are CaSe InSeNsItIvE, unless if created as "CaSE sEnSitIvE", in which case in this method, set caseSensitive = true.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="tableNames">The table name to look for</param>
        /// <param name="caseSensitive">Flag that specifies whether the tableNames should be capitalized or not.</param>
        /// <returns>"true" if the tables exist, "false" otherwise.</returns>
        public static bool AnyTableExists(this QualaraDb db, IEnumerable<string> tableNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                // ToList materializes the names once, so the deferred Select is not run again by
                // the binding.
                tableNames = tableNames.Select(tableName => tableName.ToUpper()).ToList();
            }
            return db.ExistsB("SELECT TABLE_NAME FROM USER_TABLES WHERE TABLE_NAME IN (:tableNames<list(string)>)", "tableNames", tableNames);
        }

        /// <summary>
        /// Checks BatchFetch|BaseClient|BaselineLib's DB for existing tables.
        /// As we are on Oracle, DB object names are CaSe InSeNsItIvE, unless if created as "CaSE sEnSitIvE", in which case in this method, set caseSensitive = true.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="tableNames">The table names to look for</param>
        /// <param name="caseSensitive">Flag that specifies whether the tableNames should be capitalized or not.</param>
        /// <returns>"true" if all the tables exist, "false" otherwise.</returns>
        public static bool AllTablesExist(this QualaraDb db, IEnumerable<string> tableNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                tableNames = tableNames.Select(tableName => tableName.ToUpper()).ToList();
            }
            // The result is true only when the count equals the number of names, so a name listed
            // twice makes it false.
            return db.SelectScalarB<int>("SELECT COUNT(TABLE_NAME) FROM USER_TABLES WHERE TABLE_NAME IN (:tableNames<list(string)>)", "tableNames", tableNames) == tableNames.Count(); //// Compare to number of tableNames
        }

        /// <summary>
        /// Finds indexes whose index name or table name matches the keyword.
        /// </summary>
        public static IEnumerable<DbIndex> FindIndexes(this QualaraDb db, string keyword, bool caseSensitive = false)
        {
            // Matches the keyword against both the index name and the table name.
            keyword = caseSensitive ? "%" + keyword + "%" : "%" + keyword.ToUpper() + "%";
            const string query = "SELECT INDEX_NAME, TABLE_NAME, UNIQUENESS FROM USER_INDEXES WHERE INDEX_NAME LIKE :keyword OR TABLE_NAME LIKE :keyword ORDER BY TABLE_NAME";

            using (QualaraResultSet result = db.SelectB(query, "keyword", keyword))
            {
                while (result.NextResult())
                {
                    string indexName = result.GetString("INDEX_NAME");
                    string tableName = result.GetString("TABLE_NAME");
                    // USER_INDEXES reports UNIQUE or NONUNIQUE. Any value other than "UNIQUE"
                    // counts as non-unique.
                    bool uniqueness = result.GetString("UNIQUENESS") == "UNIQUE";
                    yield return new DbIndex(indexName, tableName, uniqueness);
                }
            }
        }

        public static bool IndexExists(this QualaraDb db, string indexName, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                indexName = indexName.ToUpper();
            }

            return db.ExistsB("SELECT INDEX_NAME FROM USER_INDEXES WHERE INDEX_NAME = :indexName", "indexName", indexName);
        }

        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull", Justification = "Castle.Proxies.Invocations.QualaraDbProxy does not work with the more concise T? as?")]
        public static bool AnyIndexExists(this QualaraDb db, IEnumerable<string> indexNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                indexNames = indexNames.Select(indexName => indexName.ToUpper()).ToList();
            }

            return db.ExistsB("SELECT INDEX_NAME FROM USER_INDEXES WHERE INDEX_NAME IN (:indexNames<list(string)>)", "indexNames", indexNames);
        }

        public static bool AllIndexesExist(this QualaraDb db, IEnumerable<string> indexNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                indexNames = indexNames.Select(indexName => indexName.ToUpper()).ToList();
            }

            // A duplicated index name makes the count comparison false.
            return db.SelectScalarB<int>("SELECT COUNT(INDEX_NAME) FROM USER_INDEXES WHERE INDEX_NAME IN (:indexNames<list(string)>)", "indexNames", indexNames) == indexNames.Count(); //// Compare to number of indexNames
        }

        /// <summary>
        /// Returns 0 for an empty table and for an all-NULL column. tableName and fieldName are
        /// placed into the SQL text.
        /// </summary>
        public static long GetMaxFieldValue(QualaraDb db, string tableName, string fieldName)
        {
            long maxValue = 0;
            string queryB = "SELECT MAX(" + fieldName + ") AS M FROM " + tableName;
            using (QualaraResultSet rs = db.SelectB(queryB))
            {
                if (rs.MoveNext())
                {
                    long? x = rs.GetInt32Nullable("M");
                    if (x.HasValue)
                    {
                        maxValue = x.Value;
                    }
                }
            }
            return maxValue;
        }

        /// <summary>
        /// Returns if any row exists in a certain table.
        /// </summary>
        public static bool IsAnyRowExist(this QualaraDb db, string tableName)
        {
            // MoveNext is true as soon as one row exists, so only the first row is read.
            using (QualaraResultSet rs = db.SelectB("SELECT 1 FROM " + tableName))
            {
                return rs.MoveNext();
            }
        }

        /// <summary>
        /// Returns the count of rows in a particular table.
        /// </summary>
        public static int GetRowCount(this QualaraDb db, string tableName)
        {
            int rowCount = 0;
            // tableName is placed into the SQL text unquoted.
            using (QualaraResultSet rs = db.SelectB(@"SELECT COUNT(1) FROM " + tableName))
            {
                if (rs.MoveNext())
                {
                    int? x = rs.GetInt32Nullable(0);
                    if (x.HasValue)
                    {
                        rowCount = x.Value;
                    }
                }
            }
            return rowCount;
        }

        /// <summary>
        /// Oracle only!
        /// </summary>
        public static IEnumerable<DbSequence> FindSequences(this QualaraDb db, string keyword, bool caseSensitive = false)
        {
            keyword = caseSensitive ? "%" + keyword + "%" : "%" + keyword.ToUpper() + "%";
            const string sql = "SELECT SEQUENCE_NAME, MIN_VALUE, MAX_VALUE, INCREMENT_BY, LAST_NUMBER FROM USER_SEQUENCES WHERE SEQUENCE_NAME LIKE :keyword";

            using (QualaraResultSet result = db.SelectB(sql, "keyword", keyword))
            {
                while (result.NextResult())
                {
                    string sequenceName = result.GetString("SEQUENCE_NAME");
                    decimal minValue = result.GetDecimal("MIN_VALUE");
                    decimal maxValue = result.GetDecimal("MAX_VALUE");
                    int incrementBy = result.GetInt32("INCREMENT_BY");
                    decimal lastNumber = result.GetDecimal("LAST_NUMBER");

                    yield return new DbSequence(sequenceName, minValue, maxValue, incrementBy, lastNumber);
                }
            }
        }

        public static bool SequenceExists(this QualaraDb db, string sequenceName, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                sequenceName = sequenceName.ToUpper();
            }

            return db.ExistsB("SELECT SEQUENCE_NAME FROM USER_SEQUENCES WHERE SEQUENCE_NAME = :sequenceName", "sequenceName", sequenceName);
        }

        /// <summary>
        /// Useful for checking if certain sequences exists.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="sequenceNames">The list of sequences to search for</param>
        /// <param name="caseSensitive">Flag that specifies whether the sequenceNames should be capitalized or not.</param>
        /// <returns>"true" if any of the sequences given does exist; "false" otherwise.</returns>
        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull",
            Justification = "Castle.Proxies.Invocations.QualaraDbProxy does not work with the more concise T? as?")]
        public static bool AnySequenceExists(this QualaraDb db, IEnumerable<string> sequenceNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                sequenceNames = sequenceNames.Select(sequenceName => sequenceName.ToUpper()).ToList();
            }
            return db.ExistsB("SELECT SEQUENCE_NAME FROM USER_SEQUENCES WHERE SEQUENCE_NAME IN (:sequenceNames<list(string)>)", "sequenceNames", sequenceNames);
        }

        /// <summary>
        /// Useful for checking if all sequences exits.  Note that all sequences in list must exist, of the method 'll return false.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="sequenceNames">The list of sequences to search for</param>
        /// <param name="caseSensitive">Flag that specifies whether the sequenceNames should be capitalized or not.</param>
        /// <returns>"true" if all sequences given does exist; "false" otherwise.</returns>
        public static bool AllSequencesExist(this QualaraDb db, IList<string> sequenceNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                sequenceNames = sequenceNames.Select(sequenceName => sequenceName.ToUpper()).ToList();
            }
            // Duplicate names in sequenceNames make the count comparison false.
            return db.SelectScalarB<int>("SELECT COUNT(SEQUENCE_NAME) FROM USER_SEQUENCES WHERE SEQUENCE_NAME IN (:sequenceNames<list(string)>)", "sequenceNames", sequenceNames) == sequenceNames.Count;  //// Compare to number of sequence names
        }

        /// <summary>
        /// Useful for missing sequences check. That's for this class only
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="sequenceNames">The sequences to search for</param>
        /// <param name="caseSensitive">Flag that specifies whether the sequenceNames should be capitalized or not.</param>
        /// <returns>Collection with sequences from the input but missing in the database</returns>
        private static IList<string> ListMissingSequences(this QualaraDb db, IList<string> sequenceNames, bool caseSensitive = false)
        {
            // Returns the requested names that USER_SEQUENCES does not contain. The names are
            // compared after the same upper-casing that was used in the query.
            if (!caseSensitive)
            {
                sequenceNames = sequenceNames.Select(sequenceName => sequenceName.ToUpper()).ToList();
            }
            var rSet = new List<string>();
            using (var rs = db.SelectB("SELECT SEQUENCE_NAME FROM USER_SEQUENCES WHERE SEQUENCE_NAME IN (:sequenceNames<list(string)>)", "sequenceNames", sequenceNames))
            {
                while (rs.NextResult())
                {
                    rSet.Add(rs.GetString(0));
                }
            }
            // Except also removes duplicates from the result.
            return sequenceNames.Except(rSet).ToList();
        }

        /// <summary>
        /// Gets all column names and data types in the given table. Oracle specific.
        /// </summary>
        public static IEnumerable<DbColumn> GetColumns(this QualaraDb db, string tableName, bool caseSensitive = false)
        {
            // Only the table name is upper-cased. The names in the result keep the case stored in
            // USER_TAB_COLS.
            if (!caseSensitive)
            {
                tableName = tableName.ToUpper();
            }

            using (QualaraResultSet result = db.SelectB("SELECT COLUMN_NAME, DATA_TYPE FROM USER_TAB_COLS WHERE TABLE_NAME = :tableName", "tableName", tableName))
            {
                while (result.NextResult())
                {
                    string columnName = result.GetString("COLUMN_NAME");
                    string dbDataType = result.GetString("DATA_TYPE");

                    yield return new DbColumn(columnName, tableName, dbDataType);
                }
            }
        }

        /// <summary>
        /// Checks for existance of the given column name in the given table.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="tableName">The table name to look for</param>
        /// <param name="columnName">The column name to look for</param>
        /// <param name="caseSensitive">Flag that specifies whether the tableName should be capitalized or not.</param>
        /// <returns>"true" if the column name exists in the given table name, "false" otherwise.</returns>
        public static bool ColumnExists(this QualaraDb db, string tableName, string columnName, bool caseSensitive = false)
        {
            // Only tableName is upper-cased, so columnName must already be in the stored case.
            if (!caseSensitive)
            {
                tableName = tableName.ToUpper();
            }

            string query;
            // MySQL reads information_schema. Every other provider uses the Oracle USER_TAB_COLS
            // view.
            if (db.DbProvider == QualaraDbProvider.MySQL)
            {
                query = @"select COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_NAME = :tableName AND COLUMN_NAME = :columnName";
            }
            else
            {
                query = @"SELECT COLUMN_NAME FROM USER_TAB_COLS WHERE TABLE_NAME = :tableName AND COLUMN_NAME = :columnName";
            }

            return db.ExistsB(query, "tableName", tableName, "columnName", columnName);
        }

        /// <summary>
        /// Requires a list of the columns to search for. This list will be used in IN-clause.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="tableName">The table name to look for</param>
        /// <param name="columnNames">The list of column names to search for.</param>
        /// <param name="caseSensitive">Flag to indicate/force case sensitive search.</param>
        /// <returns>"true" if any of the column names exists in the given table name; "false" otherwise.</returns>
        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull",
            Justification = "Castle.Proxies.Invocations.QualaraDbProxy does not work with the more concise T? as?")]
        public static bool AnyColumnExists(this QualaraDb db, string tableName, IEnumerable<string> columnNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                tableName = tableName.ToUpper();
                columnNames = columnNames.Select(sequenceName => sequenceName.ToUpper()).ToList();
            }

            string query;
            if (db.DbProvider == QualaraDbProvider.MySQL)
            {
                query = @"select COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_NAME = :tableName AND COLUMN_NAME IN (:columnNames<list(string)>)";
            }
            else
            {
                query = @"SELECT COLUMN_NAME FROM USER_TAB_COLS WHERE TABLE_NAME = :tableName AND COLUMN_NAME IN (:columnNames<list(string)>)";
            }
            return db.ExistsB(query, "tableName", tableName, "columnNames", columnNames);
        }

        /// <summary>
        /// Requires a list of the columns to search for. This list will be used in IN-clause.
        /// </summary>
        /// <param name="db">Database connection</param>
        /// <param name="tableName">The table name to look for</param>
        /// <param name="columnNames">The list of column names to search for.</param>
        /// <param name="caseSensitive">Flag to indicate/force case sensitive search.</param>
        /// <returns>"true" if all of the column names exists in the given table name; "false" otherwise.</returns>
        public static bool AllColumnsExist(this QualaraDb db, string tableName, IEnumerable<string> columnNames, bool caseSensitive = false)
        {
            if (!caseSensitive)
            {
                tableName = tableName.ToUpper();
                columnNames = columnNames.Select(sequenceName => sequenceName.ToUpper()).ToList();
            }

            string query;
            if (db.DbProvider == QualaraDbProvider.MySQL)
            {
                query = @"select COUNT(COLUMN_NAME) FROM information_schema.COLUMNS WHERE TABLE_NAME = :tableName AND COLUMN_NAME IN (:columnNames<list(string)>)";
            }
            else
            {
                query = @"SELECT COUNT(COLUMN_NAME) FROM USER_TAB_COLS WHERE TABLE_NAME = :tableName AND COLUMN_NAME IN (:columnNames<list(string)>)";
            }
            // The count of matching columns must equal the number of requested names, so a
            // repeated name gives false.
            return db.SelectScalarB<int>(query, "tableName", tableName, "columnNames", columnNames) == columnNames.Count();
        }

        [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global", Justification = "Decided not to use it being called other projects.")]
        public static bool AllSequenceMapExist(this QualaraDb db, QualaraDbSequenceMap sequenceMap, IMessageLogger messageLogger, bool caseSensitive = false)
        {
            // Checks in order: sequences, then tables, then columns. The method logs and returns
            // false at the first stage that fails.
            IList<string>? missing = ListMissingSequences(db, sequenceMap.Values.Distinct().ToList(), caseSensitive);
            //// Check if all sequences exist
            if (missing.Any())
            {
                messageLogger.LogError("Found missing DbSequences: " + string.Join(", ", missing));
                return false;
            }

            string[] tables = sequenceMap.Keys.Select(k => k.TableName).Distinct().ToArray();

            //// Check if tables referred exist
            if (!db.TablesExist(tables))
            {
                foreach (string table in tables)
                {
                    if (!db.TablesExist(table))
                    {
                        messageLogger.LogError("DbSequences reference database table " + table + " that does not exist");
                    }
                }

                return false;
            }

            //// Check if columns exist
            foreach (string table in sequenceMap.Keys.Select(k => k.TableName).Distinct())
            {
                string[] columns = sequenceMap.Where(x => x.Key.TableName == table).Select(t => t.Key.ColumnName).ToArray();

                // Columns are queried individually only when the combined check fails, to name the
                // missing ones in the log.
                if (!db.ColumnsExist(table, columns))
                {
                    string query = @"select column_name from user_tab_cols where table_name=:tableName and column_name in (:columnNames<list(string)>)";

                    if (db.DbProvider == QualaraDbProvider.MySQL)
                    {
                        query = @"select column name from information_schema.columns where table_name=:tableName and column_name in (:columnNames<list(string)>)";
                    }

                    var rSet = new List<string>();
                    using (QualaraResultSet rs = db.SelectB(query, "tableName", table, "columnNames", columns.ToList()))
                    {
                        while (rs.NextResult())
                        {
                            rSet.Add(rs.GetString(0));
                        }
                        // The comparison with Except is case-sensitive, so the column names in the
                        // map must match the stored case.
                        List<string> missingOracle = columns.Except(rSet).ToList();
                        if (missingOracle.Any())
                        {
                            messageLogger.LogError("DbSequences reference database column(s) that do(es) not exist in table " + table + ":" + string.Join(",", missingOracle) + ".");
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Retrieves the maximum char with the give tablename and columnname.
        /// </summary>
        [SuppressMessage("ReSharper", "CanBeReplacedWithTryCastAndCheckForNull", Justification = "Castle.Proxies.Invocations.QualaraDbProxy does not work with the more concise T? as?")]
        public static int GetMaximumCharLength(this QualaraDb db, string tableName, string columnName, bool caseSensitive = false)
        {
            // Returns the declared length from the dictionary: DATA_LENGTH for Oracle,
            // CHARACTER_MAXIMUM_LENGTH for MySQL.
            if (!caseSensitive)
            {
                tableName = tableName.ToUpper();
                columnName = columnName.ToUpper();
            }

            string query;
            if (db.DbProvider == QualaraDbProvider.MySQL)
            {
                query = @"
SELECT CHARACTER_MAXIMUM_LENGTH
FROM information_schema.COLUMNS
WHERE TABLE_NAME = :tableName
   AND COLUMN_NAME = :columnName";
            }
            else
            {
                query = @"
SELECT DATA_LENGTH
FROM USER_TAB_COLS
WHERE TABLE_NAME = :tableName
   AND COLUMN_NAME = :columnName";
            }

            using (QualaraResultSet qualara = db.SelectB(query, "tableName", tableName, "columnName", columnName))
            {
                if (qualara.MoveNext())
                {
                    int? x = qualara.GetInt32Nullable(0);
                    if (x.HasValue)
                    {
                        return x.Value;
                    }
                }
            }
            // 0 means no matching column, or a NULL length.
            return 0;
        }
    }
}
