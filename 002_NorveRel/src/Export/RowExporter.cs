/*
 * Turns an export request into a lazily produced stream of row arrays. It runs one SQL query per
 * column category and merges their results by composite row key. GetRows checks the request and
 * splits ID lists into chunks. For each chunk it builds a cursor and query per category through
 * subclass hooks, then runs the queries serially or in parallel on separate connections. It then
 * walks the BASIC cursor and advances every other cursor alongside it in key order, disposing that
 * split's cursors and connections when the split ends or the enumerator is disposed. The class
 * also resolves typed names or numbers to ids, lists qualifier columns and counts rows, each call
 * opening its own connections from QualaraDbFactory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Export.QueryBuilder;

namespace NorveRel.Export
{
    /// <summary>
    /// Base class for all row exporters.  Subclasses for a particular export implementation (e.g. ELEMENT_LIST or QUERY).
    /// Takes a declarative description of the columns to export and a list of criteria to apply, then returns a stream of rows representing the data.
    /// </summary>
    public abstract class RowExporter: IRowExporter, IDisposable
    {

        #region common export fields
        /// <summary>
        /// The id column is always included and holds the composite key of each row.
        /// It is placed first in the fixed columns.
        /// </summary>
        public static IExportDataColumn ID_FIELD
        {
            // Each read of these column properties builds a new ExportDataColumn, so Contains
            // checks and dictionary lookups against them depend on how ExportDataColumn defines
            // equality, not on reference identity.
            get { return new ExportDataColumn("Id",  ExportDataColumnCategory.BASIC, typeof(CompositeExportRowKey), false, false); }
        }

        /// <summary>
        /// Used for lookup purposes
        /// </summary>
        public static IExportDataColumn TRACK_NAME_FIELD
        {
            get { return new ExportDataColumn("TrackName", ExportDataColumnCategory.BASIC, typeof (string), true, true); }
        }

        public static IExportDataColumn MAPSET_NAME_FIELD
        {
            get { return new ExportDataColumn("MapSetName", ExportDataColumnCategory.BASIC, typeof (string), true, true); }
        }

        public static IExportDataColumn MAP_NAME_FIELD
        {
            get { return new ExportDataColumn("MapName", ExportDataColumnCategory.BASIC, typeof(string), true, true); }
        }

        /// <summary>
        /// Start and End each come in a double? and an int? variant; GetTrackColumns picks one pair
        /// by distance unit, and both variants map to the same SQL names in AllColumnSqlNames.
        /// </summary>
        public static IExportDataColumn START_FIELD_DOUBLE
        {
            get { return new ExportDataColumn("Start", ExportDataColumnCategory.BASIC,  typeof (double?), true, true); }
        }

        public static IExportDataColumn END_FIELD_DOUBLE
        {
            get { return new ExportDataColumn("End", ExportDataColumnCategory.BASIC, typeof(double?), true, true); }
        }
        
        public static IExportDataColumn START_FIELD_INT
        {
            get { return new ExportDataColumn("Start", ExportDataColumnCategory.BASIC, typeof(int?), true, true); }
        }

        public static IExportDataColumn END_FIELD_INT
        {
            get { return new ExportDataColumn("End", ExportDataColumnCategory.BASIC, typeof(int?), true, true); }
        }

        /// <summary>
        /// Custom sql for simple columns (non-derived fields).
        /// </summary>
        protected IDictionary<IExportDataColumn, string> AllColumnSqlNames
        {
            get
            {
                // A fresh dictionary is built on every read, so each cursor made in CreateCursor
                // receives its own copy. The int and double variants of Start and End both point
                // at elem_start and elem_end.
                var specificNames = new Dictionary<IExportDataColumn, string>
                                    {
                                        {TRACK_NAME_FIELD, "track_name"},
                                        {MAPSET_NAME_FIELD, "map_set_name"},
                                        {MAP_NAME_FIELD, "map_name"},
                                        {START_FIELD_INT, "elem_start"},
                                        {START_FIELD_DOUBLE, "elem_start"},
                                        {END_FIELD_INT, "elem_end"},
                                        {END_FIELD_DOUBLE, "elem_end"}
                                    };

                // Subclass names are added after the common ones, and the merged map becomes each
                // cursor's SimpleSqlColumns.
                specificNames.AddRange(SpecificColumnSqlNames);
                return specificNames;
            }
        }

        /// <summary>
        /// Column metadata for the "track" fields (information that was duplicated for each row before this app was refactored).
        /// With refactoring, this information is kept as a separate piece of data and folded back into the output stream at the last minute.
        /// </summary>
        public static IEnumerable<IExportDataColumn> GetTrackColumns(IExportSourceInfo sourceInfo)
        {
            // GetFixedColumns appends these right after Id. ID_LIST gets track, map set and map
            // names, MAP gets only the map name, and any other source type gets no name columns.
            // Example: a MAP source measured in CM_DU yields MapName, Start (double?), End
            // (double?).
            var columns = new List<IExportDataColumn>();
            if (sourceInfo.SourceType == ExportSourceType.ID_LIST)
            {
                columns.Add(TRACK_NAME_FIELD);
                columns.Add(MAPSET_NAME_FIELD);
                columns.Add(MAP_NAME_FIELD);
            }
            else if (sourceInfo.SourceType == ExportSourceType.MAP)
            {
                columns.Add(MAP_NAME_FIELD);
            }

            // CM_DU positions use double? columns; every other unit uses int? columns.
            if (sourceInfo.DistanceUnit == DistanceUnitTypes.CM_DU)
            {
                columns.Add(START_FIELD_DOUBLE);
                columns.Add(END_FIELD_DOUBLE);
            }
            else
            {
                columns.Add(START_FIELD_INT);
                columns.Add(END_FIELD_INT);
            }

            return columns;
        }

        #endregion // common export fields

        #region instance members


        #region configuration

        /// <summary>
        /// Passed as the fetch size only on the serial query path; the parallel path calls SelectB
        /// without it.
        /// </summary>
        private const int FETCH_SIZE = 8388608;

        /// <summary>
        /// Factory used to open database connections.
        /// </summary>
        virtual public IQualaraDbFactory QualaraDbFactory { get; set; }

        /// <summary>
        /// Returns the metadata for the columns that the exporter knows how to export.
        /// Columns not returned here and specified as user-defined columns will be ignored silently.
        /// </summary>
        public ICollection<IExportDataColumn> GetFixedColumns(IExportSourceInfo sourceInfo)
        {
            // Order is fixed: Id first, then the track columns, then the subclass's own columns
            // from GetFixedColumnsImpl.
            var columns = new List<IExportDataColumn> {
                ID_FIELD
            };
            columns.AddRange(GetTrackColumns(sourceInfo));
            columns.AddRange(GetFixedColumnsImpl());
            return columns;
        }

        public abstract ICollection<IExportDataColumn> GetFixedColumnsImpl();

        protected abstract IDictionary<IExportDataColumn, string> SpecificColumnSqlNames { get; }

        /// <summary>
        /// Retrieve the columns allowed to be exported for the current source ID.
        /// Item objects (IExportRow) must support a read-only indexer with a key type of IExportDataColumn.
        /// </summary>
        public abstract ICollection<IExportDataColumn> GetDynamicColumns(IExportRequest request, ICancellableTask status = null);

        /// <summary>
        /// Extract the composite item id from query results.
        /// </summary>
        protected abstract CompositeExportRowKey GetItemId(QualaraResultSet rs);

        /// <summary>
        /// Creates a query handler for a specific column category.
        /// </summary>
        protected abstract ExportCursor DoCreateCursor(ExportDataColumnCategory category, IList<IExportDataColumn> columnsForCategory, IExportRequest request);

        /// <summary>
        /// Resolves numeric ids to unique names.
        /// </summary>
        protected abstract ICollection<ResolvedNameData> ResolveNumIds(ICollection<NumId> ids, ICancellableTask status = null);

        /// <summary>
        /// Resolves unique names to ids.
        /// </summary>
        protected abstract ICollection<ResolvedNameData> ResolveNames(ICollection<string> names, ICancellableTask status = null);

        public abstract IList<IExportDataColumn> GetAllInternalColumns();

        /// <summary>
        /// The protected CountRows overload further down, which takes a query builder, sums counts
        /// over split requests and can serve an implementation of this.
        /// </summary>
        public abstract int CountRows(IExportRequest request, ICancellableTask status = null);

        #endregion //configuration

        #region data export

        /// <summary>
        /// Returns the column used for custom column mappings, if any.
        /// </summary>
        virtual public IExportDataColumn GetMappingColumn()
        {
            // Null means no mapping column; subclasses override this to supply one.
            return null;
        }

        /// <summary>
        /// Qualifier column names may be based in wildly different ways, and table joins may not all be possible (i.e. implicit outer joins).
        /// If the output contains information from more than one qualifier class, attempt to query them in parallel.
        /// </summary>
        public bool QueryInParallel { get; set; }

        /// <summary>
        /// Creates a query handler for a specific column category and assigns the sql names of the simple columns.
        /// </summary>
        public ExportCursor CreateCursor(ExportDataColumnCategory category, IList<IExportDataColumn> columnsForCategory, IExportRequest request)
        {
            var cursor = DoCreateCursor(category, columnsForCategory, request);
            // The sql names are set after the subclass builds the cursor, so DoCreateCursor does
            // not need to assign them itself.
            cursor.SimpleSqlColumns = AllColumnSqlNames;
            return cursor;
        }

        private void Validate(IExportRequest request, out IList<IExportDataColumn> allColumns)
        {
            // Source info is checked before the column list, so an invalid source fails first even
            // when columns are also missing.
            request.ExportSourceInfo.Validate();
            var idColumn = GetPrimaryKeyColumn();
            if (request.Columns.Count == 0)
            {
                throw new InvalidOperationException("No columns selected.");
            }

            // A copy is made so inserting the id does not change request.Columns. The id goes to
            // index 0 when absent, so every internal row carries the key used for merging and
            // key-range checks, while user rows still hold only the requested columns.
            allColumns = new List<IExportDataColumn>(request.Columns);
            if (!request.Columns.Contains(idColumn))
            {
                allColumns.Insert(0, idColumn);
            }
        }

        /// <summary>
        /// Exports data in batches.  Returns a raw result set mapped to the desired columns.
        /// </summary>
        public IEnumerable<ExportRow> GetRows(IExportRequest request, ICancellableTask status = null)
        {
            // GetRows is an iterator, so none of its body runs until the first MoveNext;
            // exceptions such as "No columns selected." appear then, not when GetRows is called.
            if (status != null && status.IsCancelled())
            {
                yield break;
            }

            var userColumns = request.Columns;

            IList<IExportDataColumn> allColumns;
            Validate(request, out allColumns);

            /*
             * The string columns have values that might be unexpectedly long and cause unexpected problems down the line.
             * Impose a size restriction on those columns.
             */
            var stringColumns = new HashSet<IExportDataColumn>();

            //split columns into sql query categories
            var fieldsByCategory = new MultiDictionary<ExportDataColumnCategory, IExportDataColumn>();
            // Grouping uses all columns, the id included; each category later becomes one cursor
            // and one query in PrepareQueries.
            foreach (var field in allColumns)
            {
                var c = TranslateCategory(field);
                fieldsByCategory.Add(c, field);
            }

            // Only string columns the user asked for are candidates for trimming; internal-only
            // columns never are.
            foreach (var field in userColumns)
            {
                if (field.ValueType == typeof (string))
                {
                    stringColumns.Add(field);
                }
            }

            var idColumn = GetPrimaryKeyColumn();

            //begin getting data
            foreach (var splitRequest in SplitRequests(request))
            {
                // Each split request gets its own queries, connections and contexts; an ID list
                // split into several chunks makes several passes, and rows come out in chunk
                // order.
                if (status != null && status.IsCancelled())
                {
                    yield break;
                }

                ExportCursor mainCursor;
                IList<ExportCursor> extraCursors;
                // PrepareQueries returns null when cancelled; the cancellation check right after
                // leaves before the null is used.
                IList<ExportQueryInfo> queryInfos = PrepareQueries(fieldsByCategory, splitRequest, status, out mainCursor, out extraCursors);

                if (status != null && status.IsCancelled())
                {
                    yield break;
                }

                // The BASIC category drives the merge; without any BASIC column there is no main
                // cursor and the export fails here.
                if (mainCursor == null)
                {
                    throw new QualaraException("Could not find any columns for category " + ExportDataColumnCategory.BASIC);
                }

                // Both paths open one connection per query and store each result set on its
                // query's cursor; the connections they return are disposed in the finally block
                // below.
                var disposables = QueryInParallel
                                      ? ExecuteQueriesInParallel(queryInfos, status)
                                      : ExecuteQueriesSerial(queryInfos, status);

                // Two contexts: the internal row holds all columns including the id, and the user
                // row holds only the requested columns in request order.
                var context = new ExportContext(allColumns);
                var userContext = new ExportContext(userColumns);

                // The finally block runs on normal completion, on continue, on exceptions, and
                // when a consumer disposes the enumerator while paused at a yield, releasing this
                // split's cursors and connections. An enumerator dropped without Dispose leaves
                // them open.
                try
                {
                    if (status != null && status.IsCancelled())
                    {
                        yield break;
                    }

                    /* 
                     * None of the queries returned rows.
                     * This is not returning any data.  Move on to the next request.
                     */
                    if (mainCursor.ResultSet.RowNum == -1)
                    {
                        // A RowNum of -1 after the initial NextRow means the main query returned
                        // nothing; continue still runs the finally block before the next split.
                        continue;
                    }

                    /* 
                     * If the qualifier query returns no rows, remove it and don't worry about it,
                     */
                    for (var i = extraCursors.Count - 1; i >= 0; i--)
                    {
                        // The loop walks backwards so RemoveAt does not shift entries not yet
                        // visited; extra cursors with empty results are dropped before merging
                        // starts.
                        var cursor = extraCursors[i];
                        if (cursor.ResultSet.RowNum == -1)
                        {
                            extraCursors.RemoveAt(i);
                            cursor.Dispose();
                        }
                    }

                    // previousRow and previousId remember the last main-cursor row so a repeated
                    // key can reuse its qualifier values.
                    ExportContext.IndexedRow previousRow = null;

                    IComparable previousId = null;

                    while (true)
                    {
                        if (status != null && status.IsCancelled())
                        {
                            yield break;
                        }

                        //create a row for this element
                        mainCursor.CurrentItemId = GetItemId(mainCursor.ResultSet);

                        // Rows before StartId are still read so every cursor stays aligned, but
                        // they are neither populated nor emitted. Example: StartId 5, exclusive.
                        // Id 4 compares below zero and id 5 compares equal with IsStartIdInclusive
                        // false, so both are skipped, and id 6 is the first row emitted.
                        var isWithinKeyRange = true;
                        if (request.StartId != null)
                        {
                            var startCompare = mainCursor.CurrentItemId.CompareTo(request.StartId);
                            if (startCompare < 0)
                            {
                                isWithinKeyRange = false;
                            }
                            else if (startCompare == 0)
                            {
                                isWithinKeyRange = request.IsStartIdInclusive;
                            }
                        }
                        // Because ids ascend, the first id past EndId ends the current split
                        // request. For example, with EndId 9 exclusive, reaching id 9 stops
                        // reading it.
                        if (request.EndId != null)
                        {
                            var endCompare = mainCursor.CurrentItemId.CompareTo(request.EndId);
                            if (endCompare > 0 || (endCompare == 0 && !request.IsEndIdInclusive))
                            {
                                break;
                            }
                        }

                        // A row is created even outside the key range, because it may become
                        // previousRow for the next row with the same key.
                        var exportRow = context.CreateRow();

                        if (isWithinKeyRange)
                        {
                            mainCursor.PopulateExportRow(exportRow);
                            // The id is written after PopulateExportRow, so the id column holds
                            // the key read by GetItemId.
                            exportRow[idColumn] = mainCursor.CurrentItemId;
                        }

                        //check to see if this request is for new data, or for additional qualifiers on an old item
                        if (previousId != null && previousId.CompareTo(mainCursor.CurrentItemId) == 0)
                        {
                            // A repeated key in the main result does not advance the extra
                            // cursors. Qualifier-category values are copied from the previous row
                            // instead, so every repeat of a key carries the same qualifiers.
                            if (isWithinKeyRange)
                            {
                                CopySecondaryFieldValues(exportRow, previousRow);
                            }

                            if (status != null && status.IsCancelled())
                            {
                                yield break;
                            }
                        }
                        else
                        {
                            /*
                             * New item.
                             * Read optional additional qualifiers for each additional qualifier cursor.
                             * User may have selected columns from multiple qualifiers.
                             * If user selected extra values from single-qualifier tables that don't make qualifier tables (e.g. featid.species_id), these values will already be fetched.  No special handling required.
                             */
                            for (var i = extraCursors.Count - 1; i >= 0; i--)
                            {
                                // Extra cursors are advanced only on the first main row of each
                                // key, walking backwards so a finished cursor can be removed by
                                // index.
                                var extraCursor = extraCursors[i];
                                var noMoreRows = false;
                                // For an exhausted extra cursor, if its last id equals the current
                                // key the previous row's qualifier values are reused; otherwise it
                                // can no longer match and is marked for removal.
                                if (!extraCursor.HasMoreRows)
                                {
                                    if (extraCursor.PreviousItemId != null && extraCursor.PreviousItemId.CompareTo(mainCursor.CurrentItemId) == 0)
                                    {
                                        CopySecondaryFieldValues(exportRow, previousRow);
                                    }
                                    else
                                    {
                                        noMoreRows = true;
                                    }
                                }
                                else
                                {
                                    // previousIsCurrent stays true until the first match for this
                                    // key, so PrepareNewRow runs once per key; copiedOnce records
                                    // whether any match happened, so FinishRow is called.
                                    var previousIsCurrent = true;
                                    var copiedOnce = false;
                                    // The id of the row the extra cursor currently sits on,
                                    // positioned by the initial NextRow or by the last MoveNext of
                                    // an earlier key.
                                    extraCursor.CurrentItemId = GetItemId(extraCursor.ResultSet);
                                    while (true)
                                    {
                                        // Merge step: above zero means the extra cursor is ahead
                                        // and waits for a later key; zero adds its values to this
                                        // row; below zero means an extra row whose key the main
                                        // cursor has passed or skipped, and MoveNext discards it.
                                        var compare = extraCursor.CurrentItemId.CompareTo(mainCursor.CurrentItemId);

                                        //no match, check previous for a match (qualifier.start_date vs. start_date), then quit adding qualifiers quit adding qualifiers
                                        if (compare > 0)
                                        {
                                            // Reached on the first comparison only when no extra
                                            // row matched this key yet; if the cursor's previous
                                            // id equals the key, the previous row's values are
                                            // reused.
                                            if (previousIsCurrent && 
                                                extraCursor.PreviousItemId != null && 
                                                extraCursor.PreviousItemId.CompareTo(mainCursor.CurrentItemId) == 0)
                                            {
                                                CopySecondaryFieldValues(exportRow, previousRow);
                                            }
                                            break;
                                        }
                                        // Trace with main keys 1, 3 and extra keys 1, 1, 2, 3: for
                                        // key 1, both extra 1 rows match and are populated, then
                                        // extra 2 compares above zero and stops the scan. For key
                                        // 3, extra 2 compares below zero and is skipped, extra 3
                                        // matches, and MoveNext returning false ends the scan.
                                        if (compare == 0)
                                        {
                                            // The first matching row prepares the export row once;
                                            // later matches for the same key are added by
                                            // PopulateExportRow.
                                            if (previousIsCurrent)
                                            {
                                                previousIsCurrent = false;
                                                //this will prepare the exportRow for the copying done by extraCursor.PopulateExportRow
                                                if (isWithinKeyRange)
                                                {
                                                    extraCursor.PrepareNewRow(exportRow);
                                                }
                                            }
                                            if (isWithinKeyRange)
                                            {
                                                extraCursor.PopulateExportRow(exportRow);
                                            }
                                            copiedOnce = true;
                                        }

                                        if (status != null && status.IsCancelled())
                                        {
                                            yield break;
                                        }

                                        //else compare > 0.  Check if there are more rows in the result set for the current cursor.
                                        if (!extraCursor.MoveNext())
                                        {
                                            // An exhausted result set ends this key's scan; the
                                            // cursor stays in the list and is judged through
                                            // HasMoreRows when the next new key arrives.
                                            break;
                                        }
                                        // The id is re-read after each move so the next comparison
                                        // uses the new row.
                                        extraCursor.CurrentItemId = GetItemId(extraCursor.ResultSet);
                                        //else there are more, move cursor and keep chugging.
                                    }
                                    //End optional row partitioning
                                    //I need this old code to group quals which would otherwise make duplicates.

                                    //if one or more rows were copied for the current id, finish filling out the row.
                                    if (copiedOnce)
                                    {
                                        // FinishRow runs only after at least one matching row, and
                                        // only for rows inside the key range.
                                        if (isWithinKeyRange)
                                        {
                                            extraCursor.FinishRow(exportRow);
                                        }
                                    }
                                    if (status != null && status.IsCancelled())
                                    {
                                        yield break;
                                    }
                                }

                                //Close expired cursors, free up database connection and reduce complexity in future row gathering.
                                if (noMoreRows)
                                {
                                    // Removal happens only for exhausted cursors that did not
                                    // match the current key, which shrinks the set scanned for
                                    // later keys.
                                    extraCursors.RemoveAt(i);
                                    extraCursor.Dispose();
                                }
                            }
                            //END - optional join
                        }

                        if (status != null && status.IsCancelled())
                        {
                            yield break;
                        }

                        if (isWithinKeyRange)
                        {
                            // The user row is filled only for in-range rows, from the internal
                            // row, one requested column at a time.
                            var userRow = userContext.CreateRow();

                            //trim huge app page selections down
                            var app = request.MaxStringColumnValueLength > 0 && stringColumns.Count > 0;

                            foreach (var field in userColumns)
                            {
                                if (app && stringColumns.Contains(field))
                                {
                                    var stringValue = exportRow[field]?.ToString();
                                    // Example with a limit of 5: "abcdefgh" becomes "abcde", "abc"
                                    // is kept as is, and null or empty values pass through
                                    // unchanged.
                                    userRow[field] = !string.IsNullOrEmpty(stringValue) && stringValue.Length > request.MaxStringColumnValueLength ? stringValue.Substring(0, request.MaxStringColumnValueLength) : stringValue;
                                }
                                else
                                {
                                    userRow[field] = exportRow[field];
                                }
                            }

                            // Only RowData of the user row is yielded, so internal-only columns
                            // such as an added id never reach the consumer.
                            yield return userRow.RowData;
                        }

                        // Saved even for rows outside the key range, so a later repeat of the same
                        // key can merge qualifier fields from it.
                        previousRow = exportRow;
                        previousId = mainCursor.CurrentItemId;

                        // MoveNext returning false ends this split; the finally block then
                        // releases its resources.
                        if (mainCursor.MoveNext())
                        {
                            if (status != null && status.IsCancelled())
                            {
                                yield break;
                            }
                            continue;
                        }
                        break;
                    }
                }
                finally
                {
                    // Extra cursors removed during merging were disposed at removal; only those
                    // still in the list are disposed here, followed by the connections returned
                    // from query execution.
                    if (mainCursor != null)
                    {
                        mainCursor.Dispose();
                    }
                    if (extraCursors != null)
                    {
                        foreach (var cursor in extraCursors)
                        {
                            cursor.Dispose();
                        }
                    }
                    if (disposables != null)
                    {
                        foreach (var disposable in disposables)
                        {
                            disposable.Dispose();
                        }
                    }
                }

                // Both are reassigned by PrepareQueries on the next split; clearing them here
                // keeps stale references out of the next pass.
                mainCursor = null;
                extraCursors = null;
            }
        }

        private IEnumerable<IExportRequest> SplitRequests(IExportRequest originalRequest)
        {
            // Only ID_LIST sources that carry an identifier list are split; every other request
            // runs as a single pass.
            if (originalRequest.ExportSourceInfo.SourceType != ExportSourceType.ID_LIST)
            {
                yield return originalRequest;
                yield break;
            }

            var ids = originalRequest.ExportSourceInfo.IdentifierList;
            if (ids == null)
            {
                yield return originalRequest;
                yield break;
            }

            // SplitInClause chunks the id list, and each chunk becomes a new request with a
            // replaced identifier list, carrying StartId, IsStartIdInclusive and Columns from the
            // original.
            foreach (var splitIds in QueryUtils.SplitInClause(ids))
            {
                var newInfo = originalRequest.ExportSourceInfo.ReplaceIdentifierList(splitIds.ToList());
                var newRequest = new ExportRequest
                                 {
                                     StartId = originalRequest.StartId,
                                     IsStartIdInclusive = originalRequest.IsStartIdInclusive,
                                     ExportSourceInfo = newInfo,
                                     Columns = originalRequest.Columns
                                 };
                yield return newRequest;
            }
        }

        private IList<ExportQueryInfo> PrepareQueries(MultiDictionary<ExportDataColumnCategory, IExportDataColumn> fieldsByCategory, IExportRequest request, ICancellableTask status, out ExportCursor mainCursor, out IList<ExportCursor> extraCursors)
        {
            // mainCursor stays null when no BASIC columns exist, and GetRows then throws.
            mainCursor = null;
            extraCursors = new List<ExportCursor>();

            //prepare sql query for each category
            var queries = new List<ExportQueryInfo>();
            foreach (var categoryToColumns in fieldsByCategory)
            {
                var category = categoryToColumns.Key;

                var categoryColumns = categoryToColumns.Value;
                // Categories with no columns get no cursor and no query.
                if (categoryColumns.Count == 0)
                {
                    continue;
                }

                var cursor = CreateCursor(category, categoryColumns, request);

                // Returns null on cancellation; cursors made so far are not added to any returned
                // list.
                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                string sqlQuery;
                object[] parameters;
                // Both branches build the SQL the same way; the category only decides whether the
                // cursor drives the merge or joins it as an extra cursor.
                if (category == ExportDataColumnCategory.BASIC)
                {
                    cursor.BuildSqlQuery(request, out sqlQuery, out parameters);
                    mainCursor = cursor;
                }
                else
                {
                    cursor.BuildSqlQuery(request, out sqlQuery, out parameters);
                    extraCursors.Add(cursor);
                }

                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                // Query order follows the enumeration of fieldsByCategory, and the serial path
                // runs them in that order.
                queries.Add(new ExportQueryInfo(cursor, sqlQuery, parameters));
            }

            return queries;
        }

        /// <summary>
        /// Copies the values from the previous row to this row, excluding values that are categorized as BASIC.  Examples of values copied:  qualifiers
        /// </summary>
        virtual protected void CopySecondaryFieldValues(IIndexedRow exportRow, IIndexedRow previousRow)
        {
            // Only QUALIFIER-category fields are merged, so the BASIC values already in the
            // current row stay as they are.
            exportRow.MergeFieldsByCategory(previousRow, ExportDataColumnCategory.QUALIFIER);
        }

        virtual protected ICollection<IDisposable> ExecuteQueriesSerial(ICollection<ExportQueryInfo> queryInfos, ICancellableTask status = null)
        {

            // One connection per query, kept in a list so they can be disposed on failure or
            // cancellation, or handed to GetRows.
            var disposables = new List<IDisposable>();
            try
            {
                foreach (var q in queryInfos)
                {
                    if (status != null && status.IsCancelled())
                    {
                        break;
                    }

                    var conn = QualaraDbFactory.OpenConnection(true);
                    disposables.Add(conn);

                    // Each query runs with FETCH_SIZE on its own connection before the next one
                    // starts.
                    var data = conn.Db.SelectWithFetchSizeB(q.SqlQuery, FETCH_SIZE, q.Parameters);

                    if (status != null && status.IsCancelled())
                    {
                        // Returns null on cancellation; the finally block disposes the connections
                        // opened so far.
                        return null;
                    }
                    // NextRow positions the set on its first row before the cursor receives it;
                    // GetRows then reads RowNum to tell whether the set was empty.
                    data.NextRow();
                    q.ExportCursor.ResultSet = data;
                }
            }
            catch
            {
                // On an exception, every connection opened so far is disposed before rethrowing,
                // so the caller gets no list to clean up.
                foreach (var disposable in disposables)
                {
                    disposable.Dispose();
                }
                throw;
            }
            finally
            {
                // Connections are disposed whenever cancellation is seen, whichever way control
                // leaves the try block.
                if (status != null && status.IsCancelled())
                {
                    if (disposables != null)
                    {
                        foreach (var disposable in disposables)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }

            return disposables;
        }

        virtual protected ICollection<IDisposable> ExecuteQueriesInParallel(ICollection<ExportQueryInfo> queryInfos, ICancellableTask status = null)
        {
            // Declared before the try so the finally block and the failure check after it can
            // reach them.
            ICollection<IDisposable> disposables = null;
            IList<System.Threading.Tasks.Task> tasks = null;
            AggregateException failure = null;
            try
            {
                disposables = new List<IDisposable>();
                tasks = new List<System.Threading.Tasks.Task>();

                foreach (var queryInfo in queryInfos)
                {
                    // Connections are opened on the calling thread, one per query; only the select
                    // and NextRow run inside each task.
                    var conn = QualaraDbFactory.OpenConnection(true);

                    if (status != null && status.IsCancelled())
                    {
                        return null;
                    }

                    disposables.Add(conn);
                    // Since C# 5 the foreach variable is fresh per iteration, so each delegate
                    // captures its own queryInfo, and conn is a new local each time. Each task
                    // writes only its own cursor's ResultSet.
                    var task = System.Threading.Tasks.Task.Run(
                        delegate
                        {
                            var data = conn.Db.SelectB(queryInfo.SqlQuery, queryInfo.Parameters);
                            if (status != null && status.IsCancelled())
                            {
                                return;
                            }
                            data.NextRow();
                            queryInfo.ExportCursor.ResultSet = data;
                        });
                    tasks.Add(task);
                }
            }
            catch
            {
                if (disposables != null)
                {
                    foreach (var disposable in disposables)
                    {
                        disposable.Dispose();
                    }
                }

                throw;
            }
            finally
            {
                //wait for all tasks to complete
                if (tasks != null)
                {
                    // Every started task is awaited, even when the try block returned null or
                    // threw, so no task is still running a query when connections are disposed.
                    // Wait exceptions are swallowed and the fault is read from task.Exception; the
                    // first faulted task in list order is kept.
                    foreach (var task in tasks)
                    {
                        if (!task.IsCompleted)
                        {
                            try
                            {
                                task.Wait();
                            }
                            catch (AggregateException)
                            {
                            }
                        }
                        if (task.IsFaulted && failure == null)
                        {
                            failure = task.Exception;
                        }
                        task.Dispose();
                    }
                }

                // On cancellation every connection is disposed here, after all tasks have
                // finished.
                if (status != null && disposables != null && status.IsCancelled())
                {
                    foreach (var disposable in disposables)
                    {
                        disposable.Dispose();
                    }
                }
            }

            // Once all tasks are done, a fault disposes every connection and rethrows that task's
            // AggregateException.
            if (failure != null)
            {
                foreach (var disposable in disposables)
                {
                    disposable.Dispose();
                }
                throw failure;
            }

            return disposables;
        }

        virtual protected ExportDataColumnCategory TranslateCategory(IExportDataColumn column)
        {
            // By default a column's own category decides its query; subclasses can override this
            // to group columns differently.
            return column.Category;
        }

        /// <summary>
        /// Resolves all ids that *can* be resolved.
        /// Does not add anything to the list of ids that were not found.
        /// This is weird, because if e.g. input ids [1, 2, 3] were found with names ['A', 'B', 'C'], and input ids [4, 5] were the wrong data types, none would be found.
        /// But it does make sense because input values of ['item_001', 'item_002', 'item_003'] return the same values even though they are loaded with two separate queries.
        /// This is a little dangerous, because queries are constructed and executed that may have unlimited size.
        /// This is not currently a problem since ids are constrained by character limits on the request parameters.  e.g. each number, if 1 character long separated by commas, less 12 total characters (which is unrealistic)
        /// </summary>
        public ICollection<KeyValuePair<string, object>> ResolveIds(ICollection<string> names, ICancellableTask status = null)
        {
            // A null or empty input returns an empty collection without any query.
            if (names == null || names.Count == 0)
            {
                return new Collection<KeyValuePair<string, object>>();
            }

            //extract all numbers
            var ids = ExtractIds(names);

            //begin fetching data
            if (status != null && status.IsCancelled())
            {
                return null;
            }

            ICollection<ResolvedNameData> foundIds = null;
            // When no name parses as a number, no numeric lookup runs; foundIds stays null and
            // Combine skips it.
            if (ids != null && ids.Count > 0)
            {
                foundIds = ResolveNumIds(ids, status);
            }

            if (status != null && status.IsCancelled())
            {
                return null;
            }

            // Every name, numeric ones included, is also looked up as a name, so "12" can resolve
            // both as a number and as a name.
            var foundNames = ResolveNames(names, status);

            if (status != null && status.IsCancelled())
            {
                return null;
            }
            return Combine(foundIds, foundNames);
        }

        private ICollection<NumId> ExtractIds(ICollection<string> names)
        {
            var ids = new Collection<NumId>();
            foreach (var name in names)
            {
                long id;
                // long.TryParse with its default style accepts surrounding whitespace and a sign,
                // so " -7 " gives -7, while "1.5" and "12abc" are skipped.
                if (long.TryParse(name, out id))
                {
                    ids.Add(new NumId(id));
                }
            }
            return ids;
        }

        private ICollection<KeyValuePair<string, object>> Combine(ICollection<ResolvedNameData> foundIds, ICollection<ResolvedNameData> foundNames)
        {
            // Results from both lookups are kept side by side with no removal of repeats.
            // List.Sort is not stable, so entries with equal SortKey values come out in no set
            // order. SortKey values must be non-null and comparable with one another.
            var all = new List<ResolvedNameData>();

            if (foundIds != null)
            {
                all.AddRange(foundIds);
            }
            if (foundNames != null)
            {
                all.AddRange(foundNames);
            }

            // Example: the id lookup gives ("B", sort key 2) and the name lookup gives ("A", sort
            // key 1); after sorting the output is A then B.
            all.Sort(delegate(ResolvedNameData obj1, ResolvedNameData obj2)
                     {
                         return obj1.SortKey.CompareTo(obj2.SortKey);
                     });

            // Each entry becomes a pair of the name and its resolved id.
            return all.Select(obj => new KeyValuePair<string, object>(obj.Name, obj.ResolvedId)).ToList();
        }

        virtual protected IEnumerable<IExportDataColumn> BuildQualifierColumns(IEnumerable<string> qualifierNames, ExportDataColumnCategory category = ExportDataColumnCategory.QUALIFIER, Type valueType = null)
        {
            if (valueType == null)
            {
                // With no value type given, qualifier columns are typed as string.
                valueType = typeof(string);
            }
            // Select is lazy, so a new set of column objects is built each time the result is
            // enumerated.
            return qualifierNames.Select((name) => new ExportDataColumn(name, category, valueType, true, true));
        }

        virtual protected IEnumerable<IExportDataColumn> BuildQualifierColumns(IEnumerable<QualifierInfo> qualifiers, ExportDataColumnCategory category = ExportDataColumnCategory.QUALIFIER)
        {
            if (qualifiers == null)
            {
                return null;
            }

            // This overload makes the data type nullable, falls back to string when
            // MakeNullableType yields null, and takes the display name from the qualifier's label;
            // it passes false where the name-only overload passes true as the fifth constructor
            // argument.
            return qualifiers.Select((c) => new ExportDataColumn(c.Name, category, MakeNullableType(c.DataType) ?? typeof(string), true, false){DisplayName = c.Label});
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Type MakeNullableType(Type t)
        {
            // Types that ReflectionUtils reports as nullable are returned unchanged; others are
            // wrapped, so int becomes int?.
            return ReflectionUtils.IsNullableType(t) ? t : typeof(Nullable<>).MakeGenericType(t);
        }

        protected ICollection<string> GetQualifierNames<T>(IExportRequest request, ICancellableTask status = null) where T: BaseExportQuery, new()
        {
            // A set is used, so a name returned by several chunks appears once in the result.
            ISet<string> qualifierNames = new HashSet<string>();
            using (var conn = QualaraDbFactory.OpenConnection(false))
            {
                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                // A new query object per call; Setup, then SetWhereClauseParameters, then the SQL
                // and bind values are built on the same connection.
                var qualifierLogic = new T();

                qualifierLogic.Setup(conn, request);

                qualifierLogic.SetWhereClauseParameters(request);

                var sqlQuery = qualifierLogic.BuildSqlForQualifiers(null, true);

                var parameters = qualifierLogic.BuildBindVars();
                // The second bind value is treated as the id list. When it is an enumerable, the
                // query runs once per SplitInClause chunk with the first bind value unchanged;
                // otherwise it runs once with the parameters as built.
                var ids = parameters[1] as IEnumerable<object>;
                if (ids == null)
                {
                    using (var data = conn.Db.SelectB(sqlQuery, parameters))
                    {
                        
                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }
                        // The first column of each result row holds a qualifier name.
                        qualifierNames.AddRange(data.Select(c => c.GetString(0)));
                    }
                }
                else
                {
                    foreach (var chunk in QueryUtils.SplitInClause(ids))
                    {
                        using (var data = conn.Db.SelectB(sqlQuery, new[] { parameters[0], chunk.ToArray() }))
                        {
                            if (status != null && status.IsCancelled())
                            {
                                return null;
                            }

                            qualifierNames.AddRange(data.Select(c => c.GetString(0)));
                        }
                    }
                }
            }
            // Returns null if cancelled partway; otherwise the set of distinct names.
            return qualifierNames;
        }

        protected IList<QualifierInfo> GetQualifiers<T>(IExportRequest request, ICancellableTask status = null) where T : BaseExportQuery, new()
        {
            var qualifierLogic = new T();
            // Here the where-clause parameters are set before Setup, and the name column is read
            // before any connection is opened.
            qualifierLogic.SetWhereClauseParameters(request);

            var qualifiers = new List<QualifierInfo>();

            //If using qualname, need qualname as well.  Else, legacy databases.
            var qualifierNameColumn = qualifierLogic.GetQualifierNameColumn();

            using (var conn = QualaraDbFactory.OpenConnection(false))
            {
                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                qualifierLogic.Setup(conn, request);

                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                // The presence of these columns in QUAL_TABLE decides whether the query asks for
                // display metadata and which loader branch runs.
                var useQualifierDisplay = QualaraDbHelper.ColumnsExist(conn.Db, "QUALIFIER_DISPLAY", "QUAL_TABLE");

                var sqlQuery = qualifierLogic.BuildDistinctQualifierQuery(request.ExportSourceInfo, useQualifierDisplay ? qualifierLogic.GetQualifierTableName() : null);
                var parameters = qualifierLogic.BuildBindVars();

                if (status != null && status.IsCancelled())
                {
                    return null;
                }

                // Chunking happens only for ID_LIST sources; each chunk replaces the second bind
                // value, as in GetQualifierNames.
                var ids = request.ExportSourceInfo.SourceType == ExportSourceType.ID_LIST ? request.ExportSourceInfo.IdentifierList : null;
                
                if (ids == null)
                {
                    using (var data = conn.Db.SelectB(sqlQuery, parameters))
                    {
                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }
                        LoadQualifierInfos(qualifiers, data, useQualifierDisplay, qualifierNameColumn);
                    }
                }
                else
                {
                    foreach (var chunk in QueryUtils.SplitInClause(ids))
                    {
                        using (var data = conn.Db.SelectB(sqlQuery, new[] {parameters[0], chunk.ToArray()}))
                        {
                            if (status != null && status.IsCancelled())
                            {
                                return null;
                            }

                            // Results from every chunk are appended to one list, and nothing here
                            // removes a qualifier returned by more than one chunk.
                            LoadQualifierInfos(qualifiers, data, useQualifierDisplay, qualifierNameColumn);
                        }
                    }
                }
            }

            return qualifiers;
        }

        private void LoadQualifierInfos(ICollection<QualifierInfo> qualifiers, QualaraResultSet rs, bool useQualifierDisplay, string qualifierNameColumn)
        {
            if (useQualifierDisplay)
            {
                while (rs.MoveNext())
                {
                    // Display branch: IsVisible defaults to true when the column is null, and the
                    // data type comes from the data_type text through ParseTypeNameSafe.
                    qualifiers.Add(new QualifierInfo {Name = rs.GetString(qualifierNameColumn), Label = rs.GetString("display_name"), IsVisible = rs.GetBooleanNullable("is_visible") ?? true, DataType = QueryUtils.ParseTypeNameSafe(rs.GetString("data_type")), ValueFormat = rs.GetString("value_format")});
                }
            }
            else
            {
                while (rs.MoveNext())
                {
                    // Legacy branch: only the name is read, every qualifier is typed as string,
                    // and no label is set.
                    qualifiers.Add(new QualifierInfo {Name = rs.GetString(qualifierNameColumn), DataType = typeof(string)});
                }
            }
        }

        public IExportDataColumn GetPrimaryKeyColumn()
        {
            // Returns ID_FIELD, which is a new instance on each call.
            return ID_FIELD;
        }

        #endregion //data export

        protected int CountRows(IExportRequest request, BaseExportQuery queryBuilder, ICancellableTask status = null)
        {
            // The source is checked once, then each split is counted on its own connection and the
            // counts are summed; for example, chunks counting 40 and 25 give 65. A return of -1
            // signals cancellation, not an empty result.
            request.ExportSourceInfo.Validate();
            int count = 0;
            foreach (var splitRequest in SplitRequests(request))
            {
                using (var conn = QualaraDbFactory.OpenConnection(true))
                {
                    if (status != null && status.IsCancelled())
                    {
                        return -1;
                    }

                    queryBuilder.Setup(conn, request);
                    queryBuilder.SelectCount(splitRequest);
                    queryBuilder.SetFieldsBasic(splitRequest.Columns, splitRequest);

                    var sqlQuery = queryBuilder.BuildSqlForBasicColumns();
                    var parameters = queryBuilder.BuildBindVars();

                    using (var data = conn.Db.SelectB(sqlQuery, parameters))
                    {
                        if (status != null && status.IsCancelled())
                        {
                            return -1;
                        }
                        // A count query that returns no row adds nothing to the total.
                        if (data.NextRow())
                        {
                            count += data.GetInt32(0);
                        }
                    }
                }
            }

            return count;
        }

        #endregion //instance members

        #region helper types

        /// <summary>
        /// Pairs a cursor with its SQL text and bind values; both execute methods run the SQL and
        /// store the result set back on that cursor.
        /// </summary>
        protected class ExportQueryInfo
        {
            public readonly ExportCursor ExportCursor;
            public readonly string SqlQuery;
            public readonly object[] Parameters;

            public ExportQueryInfo(ExportCursor exportCursor, string sqlQuery, object[] parameters)
            {
                ExportCursor = exportCursor;
                SqlQuery = sqlQuery;
                Parameters = parameters;
            }
        }

        /// <summary>
        /// One lookup result: SortKey orders the output of Combine, and ResolvedId is the value
        /// paired with Name there.
        /// </summary>
        public class ResolvedNameData
        {
            public readonly string Name;
            public readonly IComparable SortKey;
            public readonly object ResolvedId;

            public ResolvedNameData(string name, IComparable sortKey, object resolvedId)
            {
                Name = name;
                SortKey = sortKey;
                ResolvedId = resolvedId;
            }
        }

        #endregion //helper types

        #region IDisposable Implementation

        /// <summary>
        /// Connections and cursors are opened and disposed within each method call, so this
        /// instance has nothing of its own to release.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
