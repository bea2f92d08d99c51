/*
 * Provides query helpers that build grouping and pivot enumerables, copy object values into
 * DataTable rows through ObjectAccessor paths, resolve type names with a cache, split ID lists
 * into IN-clause batches and contiguous ranges, find bind variables in SQL text, merge several
 * ID-ordered row streams and choose a contains filter by provider name. Most members are
 * independent static helpers, and the only mutable shared state is the type cache. SplitIntoRanges
 * produces a SplitRangeResult, which SplitRangeResultCollection can wrap to present the ranges and
 * batches as one flat read-only collection. Every ExtractData overload ends in the DataTable
 * overload, which fills each row through UpdateDataRow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Qualara.Collections.Generic;
using Qualara.Db.Query;
using Qualara.OGNL;
using JetBrains.Annotations;

namespace Qualara.Db {
    public static class QueryUtils {

        /// <summary>
        /// Maximum number of items Oracle can have in an "in" clause.
        /// http://forums.oracle.com/forums/thread.jspa?messageID=9902855
        /// </summary>
        public const int MAX_IN_CLAUSE = 500;

        /// <summary>
        /// Default cap on the number of singleton batches in the long and NumId SplitIntoRanges
        /// overloads. Once this many batches exist, short runs become ranges instead of being
        /// listed item by item.
        /// </summary>
        public const int SPLIT_INTO_RANGES_MAX_SINGLETONS      = 50;
        /// <summary>
        /// Default length below which a run of consecutive IDs is listed as separate items instead
        /// of a range. With 3, the run 7,8 is listed as items and the run 7,8,9 becomes the range
        /// 7..9.
        /// </summary>
        public const int SPLIT_INTO_RANGES_SHORT_RANGE_LENGTH  = 3;

        /// <summary>
        /// Only wraps its arguments in a GroupEnumerable. Nothing is read from rows until the
        /// result is enumerated.
        /// </summary>
        public static IEnumerable<TGroup> AggregateByGroup<TInputRow, TGroup>(this IEnumerable<TInputRow> rows, Func<TInputRow, TGroup> newGroupCreator, Func<TInputRow, TGroup, bool> rowComparer, Func<TGroup, TInputRow, TGroup> rowAggregator) {
            return new GroupEnumerable<TInputRow, TGroup>(rows, newGroupCreator, rowComparer, rowAggregator);
        }

        /// <summary>
        /// Only constructs a PivotEnumerable from the five delegates, so the input is not read
        /// until the result is enumerated.
        /// </summary>
        public static IEnumerable<TOutputRow> Pivot<TInputRow, TOutputRow, TPivot, TPayload>(this IEnumerable<TInputRow> rows, Func<TInputRow, TOutputRow> rowTransformer, Func<TInputRow, TOutputRow, bool> rowKeyComparer, Func<TInputRow, TPivot> pivotAccessor, Func<TInputRow, TPayload> payloadAccessor, PayloadAggregator<TOutputRow, TPivot, TPayload> payloadAggregator) where TOutputRow : class {
            return new PivotEnumerable<TInputRow, TOutputRow, TPivot, TPayload>(rows, rowTransformer, rowKeyComparer, pivotAccessor, payloadAccessor, payloadAggregator);
        }

        /// <summary>
        /// Builds the Pivot delegates from column names read through ObjectAccessor. A new output
        /// row receives copies of the key columns. An input row matches an output row when every
        /// key column is equal under object.Equals. The pivot column's value, converted with
        /// ToString, names the member that receives the value column. For example, pivot "color"
        /// with value "red" sets member "color" to "red", and a null pivot writes to the member
        /// named by the empty string.
        /// </summary>
        public static IEnumerable<TOutputRow> PivotUnique<TInputRow, TOutputRow>(this IEnumerable<TInputRow> rows, IEnumerable<string> keyColumns, string pivotColumn, string valueColumn) where TOutputRow : class, new() {
            return rows.Pivot<TInputRow, TOutputRow, object, object>(rowTransformer: inputRow => {
                var ret = new TOutputRow();
                foreach(var col in keyColumns)
                    ObjectAccessor.SetValue(ret, col, ObjectAccessor.GetValue(inputRow, col));
                return ret;
            }, rowKeyComparer: (inputRow, outputRow) => {
                foreach(var col in keyColumns)
                    if(!Equals(ObjectAccessor.GetValue(outputRow, col), ObjectAccessor.GetValue(inputRow, col)))
                        return false;
                return true;
            }, pivotAccessor: inputRow => ObjectAccessor.GetValue(inputRow, pivotColumn), payloadAccessor: inputRow => ObjectAccessor.GetValue(inputRow, valueColumn), payloadAggregator: (outputRow, pivot, payload) => ObjectAccessor.SetValue(outputRow, pivot == null ? string.Empty : pivot.ToString(), payload));
        }

        /// <summary>
        /// Single-key form that produces one Dictionary per output row. The key column is wrapped
        /// in a one-element list for the general overload.
        /// </summary>
        public static IEnumerable<Dictionary<string, object>> PivotUnique<TInputRow>(this IEnumerable<TInputRow> rows, string keyColumn, string pivotColumn, string valueColumn) {
            return rows.PivotUnique<TInputRow, Dictionary<string, object>>(
                new List<string>{keyColumn},
                pivotColumn, valueColumn);
        }

        /// <summary>
        /// Pivots qualifier rows into models built by modelCreator. Key columns are compared as
        /// strings on both sides. Each row's qualifier name indexes model.Qualifiers, and its value
        /// column is stored there. The cast to TQualifierValue throws if the stored value is not of
        /// that type.
        /// </summary>
        public static IEnumerable<TModel> PivotQualifiers<TModel, TQualifierValue>(QualaraResultSet resultSet, Func<QualaraResultSet, TModel> modelCreator, IEnumerable<string> keyColumns, string qualNameColumn, string qualValueColumn) where TModel : class, IQualifierEnabled<TQualifierValue> {
            return resultSet.Pivot<QualaraResultSet, TModel, string, object>(
                rowTransformer: modelCreator,
                rowKeyComparer: (rs, model) => keyColumns.All(k => Equals(ObjectAccessor.GetString(model, k), rs.GetString(k))),
                pivotAccessor: rs => rs.GetString(qualNameColumn),
                payloadAccessor: rs => rs[qualValueColumn],
                payloadAggregator: (model, pivot, payload) => model.Qualifiers[pivot] = (TQualifierValue)payload);
        }

        /// <summary>
        /// Reset clears both the columns and the rows of dt, so any existing content is discarded
        /// before the table is rebuilt.
        /// </summary>
        public static DataTable ExtractData(DataTable dt, IEnumerable results, ObjectAccessor ognl, [CanBeNull] string itemColumnName, DataColumn[] columns, [CanBeNull] IDictionary<string, string> columnNameToPath) {
            dt.Reset();
            // Fresh DataColumn copies are added because a DataColumn can belong to only one
            // DataTable. Adding the caller's instances would fail if they already belong to
            // another table.
            foreach(var dc in columns)
                dt.Columns.Add(new DataColumn { ColumnName = dc.ColumnName, DataType = dc.DataType, ReadOnly = dc.ReadOnly, Caption = dc.Caption });
            DataColumn itemColumn = null;
            if(!string.IsNullOrEmpty(itemColumnName)) {
                // Optional column that holds the source object itself, so each row can be traced
                // back to its item.
                itemColumn = new DataColumn { ColumnName = itemColumnName, DataType = typeof(object), ReadOnly = true };
                dt.Columns.Add(itemColumn);
            }
            foreach(var item in results) {
                // Values, including those of the read-only item column, are written while the row
                // is still detached. DataColumn.ReadOnly blocks changes only after the row has
                // been added, which is why Rows.Add comes last.
                var row = dt.NewRow();
                if(itemColumn != null)
                    row[itemColumn] = item;
                UpdateDataRow(row, ognl, item, columns, columnNameToPath);
                dt.Rows.Add(row);
            }
            return dt;
        }

        /// <summary>
        /// Fills one row from item, either a new row or one already in a table.
        /// </summary>
        public static void UpdateDataRow(DataRow row, ObjectAccessor ognl, object item, IEnumerable<DataColumn> columns, [CanBeNull] IDictionary<string, string> columnNameToPath = null) {
            foreach(var dc in columns) {
                // Without a map, the column name is used as the property path. With a map, every
                // column name must be present as a key.
                var path = columnNameToPath == null ? dc.ColumnName : columnNameToPath[dc.ColumnName];
                object value;
                // String columns, and columns with no DataType, take the formatted string value.
                // Other columns take the raw value, so the cell receives data of its declared
                // type.
                if(dc.DataType == null || dc.DataType == typeof(string))
                    value = ognl.GetAsString(item, path, true);
                else
                    value = ognl.Get(item, path, true);
                // A null result is skipped, so the cell keeps whatever it already held: DBNull or
                // the default for a new row, or the previous value for an existing row.
                if(value != null)
                    row[dc.ColumnName] = value;
            }
        }

        /// <summary>
        /// Builds into a new DataTable, and column names double as property paths because no map is
        /// given.
        /// </summary>
        public static DataTable ExtractData(IEnumerable results, ObjectAccessor ognl, [CanBeNull] string itemColumnName, params DataColumn[] columns) {
            return ExtractData(new DataTable(), results, ognl, itemColumnName, columns, null);
        }

        /// <summary>
        /// Fills the caller's table using the shared ObjectAccessor instance.
        /// </summary>
        public static DataTable ExtractData(DataTable dt, IEnumerable results, [CanBeNull] string itemColumnName, params DataColumn[] columns) {
            return ExtractData(dt, results, ObjectAccessor.GetInstance(), itemColumnName, columns, null);
        }

        /// <summary>
        /// Shortest form, which combines a new table with the shared ObjectAccessor instance.
        /// </summary>
        public static DataTable ExtractData(IEnumerable results, [CanBeNull] string itemColumnName, params DataColumn[] columns) {
            return ExtractData(results, ObjectAccessor.GetInstance(), itemColumnName, columns);
        }

        /// <summary>
        /// Makes column aliases unique without regard to case. Names are compared by their
        /// lowercased form, and a clash appends "_" plus a counter shared across the whole call.
        /// </summary>
        public static IDictionary<T, string> GetCaseSafeColumnNames<T>(IEnumerable<T> columns, Func<T, string> nameExtractor) {
            var ret = new Dictionary<T, string>();
            // The counter is not per name. For A, a, B, b the result is A, a_1, B, b_2.
            var deconf = 0;
            var takenNames = new HashSet<string>();
            foreach(var col in columns) {
                var alias = nameExtractor(col);
                var aliasUc = alias.ToLowerInvariant();
                if(takenNames.Contains(aliasUc)) {
                    ++deconf;
                    alias = alias + "_" + deconf;
                }
                // The lowercased base name is recorded, not the suffixed alias, so a later column
                // literally named "a_1" is not seen as a clash.
                takenNames.Add(aliasUc);
                ret[col] = alias;
            }
            return ret;
        }

        /// <summary>
        /// Looks up through Type.GetType first, then by short alias, then among core-library
        /// primitives by Name or FullName. If nothing matches, it returns defaultType, or string
        /// when defaultType is null. For example, "Int32" has no namespace, so Type.GetType misses
        /// it, and it resolves through the primitive Name match. A null typeName makes Type.GetType
        /// throw.
        /// </summary>
        [Obsolete("Use ParseTypeNameSafe")]
        public static Type ParseTypeName([NotNull] string typeName, Type defaultType = null) {
            var ret = Type.GetType(typeName, false);
            if(ret == null) {
                if(SHORT_TYPE_NAMES.TryGetValue(typeName.ToLowerInvariant(), out ret))
                    return ret;
                foreach(var type in PRIMITIVES)
                    if(type.Name.Equals(typeName, StringComparison.InvariantCultureIgnoreCase) || (type.FullName != null && type.FullName.Equals(typeName, StringComparison.OrdinalIgnoreCase)))
                        return type;
                return defaultType ?? typeof(string);
            } else
                return ret;
        }

        /// <summary>
        /// Every primitive type in the assembly that defines int, such as Int32, Boolean, Char and
        /// Double. Decimal is not a primitive, so "decimal" is not resolved here.
        /// </summary>
        private static readonly Type[] PRIMITIVES = typeof(int).Assembly.GetTypes().Where(type => type.IsPrimitive).ToArray();
        /// <summary>
        /// Lowercase aliases looked up after lowercasing the input, so "INT" and "Date" also match.
        /// Only "date" maps to a non-primitive, DateTime.
        /// </summary>
        private static readonly IDictionary<string, Type> SHORT_TYPE_NAMES = new Dictionary<string, Type> { { "byte", typeof(byte) }, { "short", typeof(short) }, { "int", typeof(int) }, { "long", typeof(long) }, { "double", typeof(double) }, { "date", typeof(DateTime) }, { "string", typeof(string) } };

        /// <summary>
        /// Copy-on-write cache that is read without the lock. Each write swaps in a whole new
        /// dictionary, so a reader never sees one being modified.
        /// </summary>
        private static IDictionary<string, Type> typeCache = new Dictionary<string, Type>();
        private static readonly object typeCacheLock = new object();

        /// <summary>
        /// Unlike ParseTypeName, this tries the short aliases and primitives before Type.GetType,
        /// and it caches results. Null or empty input returns the default without touching the
        /// cache.
        /// </summary>
        public static Type ParseTypeNameSafe(string typeName, Type defaultType = null) {
            if (string.IsNullOrEmpty(typeName))
                return defaultType ?? typeof(string);
            // Keys are the exact input text, so "int" and "INT" are cached separately.
            if(typeCache.TryGetValue(typeName, out var ret))
                return ret ?? defaultType ?? typeof(string);
            if (!SHORT_TYPE_NAMES.TryGetValue(typeName.ToLowerInvariant(), out ret))
                foreach (var type in PRIMITIVES) {
                    if (type.Name.Equals(typeName, StringComparison.InvariantCultureIgnoreCase) || (type.FullName != null && type.FullName.Equals(typeName, StringComparison.OrdinalIgnoreCase))) {
                        ret = type;
                        break;
                    }
                }

            // Reflection lookup runs only when the alias and primitive checks both miss, for
            // example for "System.Decimal".
            if (ret == null)
                ret = Type.GetType(typeName, false);
            lock (typeCacheLock) {
                // Null results are cached too, so an unknown name is not looked up again. The lock
                // keeps two concurrent writers from each copying the old dictionary and losing the
                // other's entry.
                typeCache = new Dictionary<string, Type>(typeCache) { [typeName] = ret };
            }
            return ret ?? defaultType ?? typeof(string);
        }

        /// <summary>
        /// Caller-chosen batch size for IN lists.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitInClause<T>(this IEnumerable<T> sequence, int maxBatchLength) {
            return sequence.SplitSequence(maxBatchLength, true);
        }

        /// <summary>
        /// Batches of at most MAX_IN_CLAUSE items.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitInClause<T>(this IEnumerable<T> sequence) {
            return sequence.SplitSequence(MAX_IN_CLAUSE, true);
        }

        /// <summary>
        /// List and IList overloads call SplitSequence without the extra flag that the IEnumerable
        /// overloads pass.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> SplitInClause<T>(this List<T> list) {
            return list.SplitSequence(MAX_IN_CLAUSE);
        }

        public static IEnumerable<IEnumerable<T>> SplitInClause<T>(this IList<T> list) {
            return list.SplitSequence(MAX_IN_CLAUSE);
        }

        /// <summary>
        /// Creates ranges from item collection. Ranges that would be shorter than shortRangeLength elements are rendered as individual items not ranges.
        /// </summary>
        public static SplitRangeResult<T> SplitIntoRanges<T>(this IEnumerable<T> items, Func<T, T> getNext, int maxSingletons, int shortRangeLength, int maxItemsPerSingleton) where T: IComparable<T> {
            // Batches of individual items, which are the singletons.
            var ret    = new List<ICollection<T>>();
            var ranges = new List<NumericRange<T>>();

            // A sorted copy, so the caller's collection is not reordered. Duplicates stay in the
            // copy.
            var sortedIds = items.ToList();
            sortedIds.Sort();
            var prevRangeStart = default(T)!;
            var prevRangeEnd = default(T)!;
            // Holds the last ID seen, which is compared with the next ID through getNext.
            var prevRangeEndNextValue = default(T)!;
            var hasPreviousValue = false;
            long prevRangeLength = 0;
            foreach(var id in sortedIds) {
                if(!hasPreviousValue) {
                    prevRangeStart = prevRangeEnd = id;
                    hasPreviousValue = true;
                    prevRangeLength = 1;
                } else if(id.CompareTo(getNext.Invoke(prevRangeEndNextValue)) == 0) {
                    prevRangeEnd = id;
                    ++prevRangeLength;
                } else {
                    // Closes the finished run before starting a new one at this ID.
                    ProcessPreviousRange(prevRangeStart, prevRangeEnd, prevRangeLength, ret, ranges, maxSingletons, shortRangeLength, maxItemsPerSingleton, getNext);
                    prevRangeStart = prevRangeEnd = id;
                    prevRangeLength = 1;
                }

                prevRangeEndNextValue = id;
            }

            // The last run is still open after the loop. The check keeps an empty input from
            // emitting a run built from default values.
            if (hasPreviousValue)
                ProcessPreviousRange(prevRangeStart, prevRangeEnd, prevRangeLength, ret, ranges, maxSingletons, shortRangeLength, maxItemsPerSingleton, getNext);

            // AddRangeSingleton opens a new empty batch whenever one fills, so a trailing empty
            // batch is dropped. For example, with a batch size of 2 and items 7 and 8, [[7,8],[]]
            // becomes [[7,8]].
            if(ret.Count > 0 && ret[ret.Count - 1].Count == 0)
                ret.RemoveAt(ret.Count - 1);
            return new SplitRangeResult<T>(ranges, ret, getNext);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ProcessPreviousRange<T>(T start, T end, long length, IList<ICollection<T>> singletons, List<NumericRange<T>> ranges, int maxSingletons, int shortRangeLength, int maxItemsPerSingleton, Func<T, T> getNext) where T: IComparable<T> {
            if(start.CompareTo(end) == 0)
                AddRangeSingleton(singletons, maxItemsPerSingleton, start);
            else if(length < shortRangeLength && singletons.Count < maxSingletons) {
                var id = start;
                // Regenerates the run's members from start through getNext, since only its ends
                // and length were kept.
                for(var i = 0L; i < length; ++i) {
                    AddRangeSingleton(singletons, maxItemsPerSingleton, id);
                    id = getNext.Invoke(id);
                }
            } else
                ranges.Add(new NumericRange<T>(start, end));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddRangeSingleton<T>(IList<ICollection<T>> singletons, int maxItemsPerSingleton, T item) where T: IComparable<T> {
            ICollection<T> lastSingleton;
            if(singletons.Count == 0) {
                lastSingleton = new List<T>();
                singletons.Add(lastSingleton);
            } else
                lastSingleton = singletons[singletons.Count - 1];
            lastSingleton.Add(item);
            if(lastSingleton.Count >= maxItemsPerSingleton)
                singletons.Add(new List<T>());
        }

        /// <summary>
        /// long IDs, where the next value is i + 1.
        /// </summary>
        public static SplitRangeResult<long> SplitIntoRanges(this IEnumerable<long> items, int maxSingletons = SPLIT_INTO_RANGES_MAX_SINGLETONS, int shortRangeLength = SPLIT_INTO_RANGES_SHORT_RANGE_LENGTH, int maxItemsPerSingleton = MAX_IN_CLAUSE) {
            return items.SplitIntoRanges(i => i + 1, maxSingletons, shortRangeLength, maxItemsPerSingleton);
        }

        /// <summary>
        /// NumId form, where the next value is built from Value + 1.
        /// </summary>
        public static SplitRangeResult<NumId> SplitIntoRanges(this IEnumerable<NumId> items, int maxSingletons = SPLIT_INTO_RANGES_MAX_SINGLETONS, int shortRangeLength = SPLIT_INTO_RANGES_SHORT_RANGE_LENGTH, int maxItemsPerSingleton = MAX_IN_CLAUSE) {
            return items.SplitIntoRanges(i => new NumId(i.Value + 1), maxSingletons, shortRangeLength, maxItemsPerSingleton);
        }

        /// <summary>
        /// Inclusive range from From to To. ToString renders the range 1 to 5 as "1..5".
        /// </summary>
        public struct NumericRange<T> : IEquatable<NumericRange<T>> {
            public readonly T From;
            public readonly T To;

            public NumericRange(T from, T to) {
                From = from;
                To = to;
            }

            public bool Equals(NumericRange<T> other) {
                return EqualityComparer<T>.Default.Equals(From, other.From) && EqualityComparer<T>.Default.Equals(To, other.To);
            }

            public override bool Equals(object? obj) {
                return obj is NumericRange<T> && Equals((NumericRange<T>) obj);
            }

            public override int GetHashCode() {
                // Combines the two field hashes with the multiplier 397, so swapping From and To
                // usually changes the hash.
                return (EqualityComparer<T>.Default.GetHashCode(From) * 397) ^ EqualityComparer<T>.Default.GetHashCode(To);
            }

            public override string ToString() {
                return string.Format("{0}..{1}", From, To);
            }
        }

        /// <summary>
        /// Enumerating yields each range first, expanded lazily, and then each singleton batch.
        /// Together these cover every input ID in the order range members, then batch members.
        /// </summary>
        public struct SplitRangeResult<T> : IEnumerable<IEnumerable<T>> where T: IComparable<T> {
            public readonly ICollection<NumericRange<T>> Ranges;

            /**
             * An enumerable of collections of individual items, each limited in size. Mostly used to break up large collections into smaller limited in size chunks.
             */
            public readonly ICollection<ICollection<T>> Singletons;

            /// <summary>
            /// Kept so ranges can be expanded on demand instead of being stored item by item.
            /// </summary>
            private readonly Func<T, T> getNext;

            public SplitRangeResult(ICollection<NumericRange<T>> ranges, ICollection<ICollection<T>> singletons, Func<T, T> getNext) {
                Ranges = ranges;
                Singletons = singletons;
                this.getNext = getNext;
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            public IEnumerator<IEnumerable<T>> GetEnumerator() {
                // Null checks let a default-constructed result enumerate as empty.
                if(Ranges != null)
                    foreach (var r in Ranges)
                        yield return EnumerateRange(r);
                if (Singletons != null)
                    foreach (var col in Singletons)
                        yield return col;
            }

            private IEnumerable<T> EnumerateRange(NumericRange<T> range) {
                // Walks from From to To inclusive by repeated getNext. The range 1..3 yields 1, 2
                // and 3.
                for (var id = range.From; id.CompareTo(range.To) <= 0; id = getNext.Invoke(id))
                    yield return id;
            }
        }

         /// <summary>
         /// Read-only flat view over a SplitRangeResult, where every ID appears as one element. The
         /// mutating members throw NotSupportedException.
         /// </summary>
         public struct SplitRangeResultCollection<T> : ICollection, ICollection<T> where T: IComparable<T> {
             public readonly SplitRangeResult<T> Result;
             /// <summary>
             /// Cached flattened size, where -1 means not yet counted. Because this is a struct,
             /// the cache is stored only in the copy whose getter ran.
             /// </summary>
             private int count;

             public SplitRangeResultCollection(SplitRangeResult<T> result) : this() {
                 Result = result;
                 count = -1;
             }

             IEnumerator IEnumerable.GetEnumerator() {
                 return GetEnumerator();
             }

             public IEnumerator<T> GetEnumerator() {
                 return Result.SelectMany(i => i).GetEnumerator();
             }

             public void Add(T item) {
                 throw new NotSupportedException();
             }

             public void Clear() {
                 throw new NotSupportedException();
             }

             public bool Contains(T item) {
                 // Contains and enumeration both rescan the expanded ranges and batches on every
                 // call.
                 return Result.SelectMany(i => i).Contains(item);
             }

             /// <summary>
             /// Writes sequentially from arrayIndex in enumeration order. Range members come before
             /// batch members.
             /// </summary>
             public void CopyTo(T[] array, int arrayIndex) {
                 using(var it = GetEnumerator()) {
                     var i = arrayIndex;
                     while(it.MoveNext()) {
                         array[i] = it.Current;
                         ++i;
                     }
                 }
             }

             public bool Remove(T item) {
                 throw new NotSupportedException();
             }

             public int Count {
                 get {
                     // The first call expands everything once to count it, and later calls on the
                     // same copy reuse the value.
                     if(count == -1)
                         count = Result.SelectMany(i => i).Count();
                     return count;
                 }
             }

             public bool IsReadOnly {
                 get { return true; }
             }

             public void CopyTo(Array array, int arrayIndex) {
                 using(var it = GetEnumerator()) {
                     var i = arrayIndex;
                     while(it.MoveNext()) {
                         array.SetValue(it.Current, i);
                         ++i;
                     }
                 }
             }

             public object SyncRoot {
                 get { return this; }
             }

             public bool IsSynchronized {
                 get { return false; }
             }
         }

        /// <summary>
        /// The pattern constants are declared further down, which works because constants are
        /// compile-time values rather than fields initialized in order.
        /// </summary>
        private static readonly Regex BIND_VARIABLE_REGEX = new Regex(BIND_VARIABLE_PATTERN, RegexOptions.Multiline | RegexOptions.Compiled);
        private static readonly Regex POSSIBLE_BIND_VARIABLE_REGEX = new Regex(POSSIBLE_BIND_VARIABLE, RegexOptions.Multiline | RegexOptions.Compiled);

        /// <summary>
        /// Broad candidate: a colon followed by any run of non-whitespace, which can include
        /// punctuation and further colons.
        /// </summary>
        private const string POSSIBLE_BIND_VARIABLE = @":(\S)*";
        /// <summary>
        /// Valid names start with a letter or underscore and may continue with letters, digits, _,
        /// $ or #.
        /// </summary>
        private const string BIND_VARIABLE_PATTERN = @":[a-zA-Z_]+[a-zA-Z0-9_$#]*";

        /// <summary>
        /// Both lists are always created, even for null or empty SQL, so callers never get null
        /// out-parameters.
        /// </summary>
        public static void FindBindVariables(string query, out IList<string> validBindVariableNames, out IList<string> invalidBindVariableNames) {
            validBindVariableNames   = new LinkedSet<string>();
            invalidBindVariableNames = new LinkedSet<string>();

            if(string.IsNullOrEmpty(query))
                return;

            foreach(Match match in POSSIBLE_BIND_VARIABLE_REGEX.Matches(query).Cast<Match>()) {
                // Match searches inside the candidate instead of requiring a full match. For
                // example, ":abc)" yields ":abc" and "::x" yields ":x", while ":1abc" has no valid
                // part and is reported whole as invalid.
                var validBindVariableMatch = BIND_VARIABLE_REGEX.Match(match.Value);
                if(validBindVariableMatch.Success)
                    validBindVariableNames.Add(validBindVariableMatch.Value);
                else
                    invalidBindVariableNames.Add(match.Value);
            }
        }

        /// <summary>
        /// Merges sources that are each sorted ascending by ID into batches, where each batch holds
        /// every item that shares one ID, in ascending ID order. For example, A=[1,3] and B=[1,2]
        /// yield [A1,B1], [B2], [A3]. Sources are opened only when enumeration starts.
        /// </summary>
        public static IEnumerable<ICollection<T>> CombineOrderedRows<T, TRowId>(IList<IEnumerable<T>> enumerables, Func<T, TRowId> getRowId, Comparison<TRowId> compareIds) {
            var iters = new List<IEnumerator<T>>(enumerables.Count);
            try {
                // Empty sources are disposed at once and never join the merge.
                foreach(var mergeable in enumerables) {
                    var it = mergeable.GetEnumerator();
                    if(it.MoveNext())
                        iters.Add(it);
                    else
                        it.Dispose();
                }

                // Starts at the smallest current ID across all sources.
                var leastId   = default(TRowId)!;
                var firstPass = true;
                // find initial lowest ID, used as starting point
                for(var i = 0; i < iters.Count; ++i) {
                    var item = iters[i].Current;
                    var id   = getRowId(item);
                    if(firstPass) {
                        leastId   = id;
                        firstPass = false;
                    } else if(compareIds(id, leastId) < 0)
                        leastId = id;
                }

                ICollection<T>? prevBatch = null;
                while(iters.Count > 0) {
                    var nextId            = default(TRowId)!;
                    var nextIdInitialized = false;
                    var foundItems        = false;

                    for(var i = 0; i < iters.Count; ++i) {
                        var    it    = iters[i];
                        var    item  = it.Current;
                        var    id    = getRowId(item);
                        int    order = compareIds(id, leastId);

                        // A source that goes backwards below the ID being collected makes the
                        // whole merge throw.
                        if(order < 0)
                            throw new ArgumentException("Row IDs were out of order: expected " + leastId + " or greater, but got " + id);
                        if(order == 0) {
                            if(prevBatch == null)
                                prevBatch = new List<T>();
                            prevBatch.Add(item);
                            // The source advances after each taken item, so several equal IDs from
                            // one source join the same batch over repeated passes.
                            if(!it.MoveNext()) {
                                // Removing during the forward loop skips the next source in this
                                // pass. That is harmless because a pass that found items always
                                // repeats.
                                iters.RemoveAt(i);
                                it.Dispose();
                            }
                            foundItems = true;
                        } else if(nextIdInitialized) {
                            if(compareIds(id, nextId) < 0)
                                nextId = id;
                        } else {
                            nextId            = id;
                            nextIdInitialized = true;
                        }
                    }

                    // Repeats the pass with the same ID until no source yields it, so the nextId
                    // computed in this pass is discarded.
                    if(foundItems)
                        continue;
                    // Only a pass with no matches moves to the smallest ID still pending and
                    // releases the finished batch.
                    leastId = nextId;
                    if(prevBatch != null)
                        yield return prevBatch;
                    prevBatch = null;
                }

                // Emits the batch collected when the last sources ran out during a matching pass.
                if(prevBatch != null)
                    yield return prevBatch;
            } finally {
                // Disposes any sources still open when enumeration ends early or throws. Exhausted
                // ones were already disposed and removed.
                foreach(var it in iters)
                    it?.Dispose();
            }
        }

        public static IEnumerable<ICollection<T>> CombineOrderedRows<T, TRowId>(IList<IEnumerable<T>> enumerables, Func<T, TRowId> getRowId) where TRowId: IComparable {
            // Orders null before any non-null ID and treats two nulls as equal. Other values use
            // IComparable.
            return CombineOrderedRows(enumerables, getRowId, (i1, i2) => i1 == null ? i2 == null ? 0 : -1 : i2 == null ? 1 : i1.CompareTo(i2));
        }

        public static ISqlContainsFilter ResolveSqlContainsFilter(string providerName) {
            // Exact, case-sensitive matches on the provider names choose the Oracle contains
            // builder. Any other provider gets the LIKE-based filter, and a null name throws.
            if(providerName.Equals("Oracle.ManagedDataAccess.Client") || providerName.Equals("System.Data.OracleClient") || providerName.Equals("Devart.Data.Oracle"))
                return new OracleSqlContainsBuilder();
            return new LikeSqlContainsFilter();
        }

        public static IDictionary<TKey, ICollection<TItem>> PartitionByKey<TKey, TItem>(this IEnumerable<TItem> items, Func<TItem, TKey> selector) {
            // The factory passed to SafeDictionary supplies the list that the indexer below uses
            // for a key it has not seen, so items keep their input order within each key.
            var ret = new SafeDictionary<TKey, ICollection<TItem>>(() => new List<TItem>());
            foreach(var item in items)
                ret[selector.Invoke(item)].Add(item);
            return ret;
        }

    }

}
