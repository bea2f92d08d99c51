/*
 * Keeps two caches: a key-to-object store and a record of whether schema tables and columns exist,
 * keyed by upper-cased names. Each writer takes its lock, builds a new dictionary from the current
 * one and assigns it. Readers use the current reference without locking, so they see either the
 * old dictionary or the new one, never one being filled. The existence checks return true, false
 * or null, where null means some names have no record yet. SetTablesExist and SetColumnsExist
 * record the result of comparing expected names with loaded ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualara.Cache
{
    public class SqlCommandCache : Object.IObjectCache, Qualara.Common.ICountable
    {
        //                                         key        | command text
        private IDictionary<string, object> cache;
        /// <summary>
        /// Keys are upper-cased by Update; false means the name was expected but not loaded.
        /// </summary>
        private IDictionary<string, bool> schemaTables;//  schemaTables[sqlIdent]=found
        private IDictionary<string, bool> schemaColumns; // schemaColumns["Tablename.Columnname"]=found

        public int Count { get { return cache.Count; } }


        private readonly object syncRoot = new object();
        private readonly object schemaLock = new object();

        public SqlCommandCache()
        {
            cache = new Dictionary<string, object>();
            schemaTables = new Dictionary<string, bool>();
            schemaColumns = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Adds only new keys: an existing key returns false and keeps its value. Each add copies
        /// the whole dictionary.
        /// </summary>
        public bool Set<T>(string key, T value)
        {
            lock (syncRoot)
            {
                if (!cache.ContainsKey(key))
                {
                    var newCache = GetBuffer();
                    newCache.Add(new KeyValuePair<string, object>(key, value));
                    cache = newCache;
                    return true;
                }
                return false;
            }

        }
        /// <summary>
        /// this little piece is for at least removing out the problem
        /// that getEnumerator throws an exception 'becauase cache was modified'
        /// </summary>
        private IDictionary<string, object> GetBuffer()
        {
            var buffer = new Dictionary<string, object>(cache.Count);
            foreach (var pair in cache)
            {
                buffer.Add(pair.Key, pair.Value);
            }
            return buffer;
        }

        /// <summary>
        /// A miss and a stored null both give default(T); a stored value of another type makes the
        /// cast throw.
        /// </summary>
        public T Get<T>(string key)
        {
            object val;
            cache.TryGetValue(key, out val);
            if (val != null)
            {
                return (T)val;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Unlike Get, this returns true for a key stored with null, with value set to default.
        /// </summary>
        public bool TryGet<T>(string key, out T value)
        {
            object val;
            var success = this.cache.TryGetValue(key, out val);
            value = val != null ? (T)val : default;
            return success;
        }

        /// <summary>
        /// The dictionary is copied and swapped even when the key is absent.
        /// </summary>
        public bool Remove<T>(string key)
        {
            bool found;
            lock (syncRoot)
            {
                var newCache = GetBuffer();
                found = newCache.Remove(key);
                cache = newCache;
            }
            return found;
        }

        /// <summary>
        /// The two locks are taken one after the other, not nested.
        /// </summary>
        public void FlushAll()
        {
            lock (syncRoot)
            {
                cache = new Dictionary<string, object>();
            }
            lock (schemaLock)
            {
                schemaTables = new Dictionary<string, bool>();
                schemaColumns = new Dictionary<string, bool>();
            }
        }

        /// <summary>
        /// Matching ignores case by upper-casing. The first name recorded as missing returns false
        /// at once, leaving unknownTableNames partial. Example: with records A=true and B=false,
        /// names [a,c,b] return false with unknown [c]. An empty list returns true.
        /// </summary>
        public bool? AllTablesExist(ICollection<string> tableNames, out ICollection<string> unknownTableNames)
        {
            unknownTableNames = new List<string>();
            foreach (var tn in tableNames)
            {
                var tupName = tn.ToUpperInvariant();
                bool exist;
                if (this.schemaTables.TryGetValue(tupName, out exist))
                {
                    if (exist)
                    {
                        continue;
                    }
                    else
                    {
                        //one is missing
                        return false;
                    }
                }
                else
                {
                    unknownTableNames.Add(tn);
                }
            }
            // Null means that no known name was missing, but at least one had no record.
            if (unknownTableNames.Count > 0)
            {
                return null;
            }
            else
            {
                return true;
            }
        }

        public bool SetTablesExist(ICollection<string> expectedTables, ICollection<string> loadedTables)
        {
            lock (this.schemaLock)
            {
                // Copied and swapped, so lock-free readers never see a half-updated dictionary.
                var newST = new Dictionary<string, bool>(this.schemaTables);
                var result = this.Update(newST, expectedTables, loadedTables);
                this.schemaTables = newST;
                return result;
            }
        }

        public bool? AllColumnsExist(string tableName, ICollection<string> columnNames, out ICollection<string> unknownColumnNames)
        {
            unknownColumnNames = new List<string>();
            // An empty column list gives null, whereas an empty table list gives true.
            if (!columnNames.Any())
            {
                return null;
            }
            else
            {
                bool exist;
                foreach (var cn in columnNames)
                {
                    // Keys take the form TABLE.COLUMN; for example, tableName "Orders" and column
                    // "Id" give "ORDERS.ID".
                    var colKey = (tableName + "." + cn).ToUpperInvariant();
                    if (this.schemaColumns.TryGetValue(colKey, out exist))
                    {
                        if (exist)
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        unknownColumnNames.Add(cn);
                    }
                }
                if (unknownColumnNames.Count > 0)
                {
                    return null;
                }
                else
                {
                    return true;
                }
            }

        }

        public bool SetColumnsExist(string tableName, ICollection<string> expectedColumns, ICollection<string> loadedColumns)
        {
            lock (this.schemaLock)
            {
                var newSc = new Dictionary<string, bool>(this.schemaColumns);
                // Loaded names are built in the same Table.Column form as the expected ones, so
                // Update compares like with like. Example: expected "Id" and loaded "ID" for
                // "Orders" record ORDERS.ID as true.
                var loaded = loadedColumns.Select(c => (tableName + "." + c).ToUpperInvariant()).ToList();
                var found = this.Update(newSc, expectedColumns.Select(c => tableName + "." + c), loaded);
                this.schemaColumns = newSc;
                return found;
            }
        }

        public CacheSchemaStats GetCacheSchemaStats()
        {
            // Reads the current dictionaries without a lock and sorts the copies by ordinal key
            // order.
            var tables = this.schemaTables.ToList();
            tables.Sort((p1, p2) => string.Compare(p1.Key, p2.Key, StringComparison.Ordinal));

            var columns = this.schemaColumns.ToList();
            columns.Sort((p1, p2) => string.Compare(p1.Key, p2.Key, StringComparison.Ordinal));

            return new CacheSchemaStats(tables, columns);
        }

        /// <summary>
        /// should be wrapped in sync.
        /// </summary>
        /// <param name="features"></param>
        /// <param name="expectedFeatures"></param>
        /// <param name="actualFeatures"></param>
        private bool Update(IDictionary<string, bool> features, IEnumerable<string> expectedFeatures, ICollection<string> actualFeatures)
        {
            // Every expected name overwrites its record, and loaded names that were not expected
            // are not recorded. The result is true only when all expected names were found, which
            // includes an empty expected list.
            var allFoundTrue = true;
            foreach (var e in expectedFeatures)
            {
                var featureKey = e.ToUpperInvariant();
                var found = actualFeatures.Any(af => af.ToUpperInvariant() == featureKey);
                features[featureKey] = found;
                if (!found)
                {
                    allFoundTrue = false;
                }
            }
            return allFoundTrue;
        }
    }

    /// <summary>
    /// Holds sorted snapshots from GetCacheSchemaStats; the parameterless constructor leaves both
    /// lists null.
    /// </summary>
    public class CacheSchemaStats
    {
        public IList<KeyValuePair<string, bool>> SchemaTables { get; set; }
        public IList<KeyValuePair<string, bool>> SchemaColumns { get; set; }

        public CacheSchemaStats()
        {
        }

        public CacheSchemaStats(IList<KeyValuePair<string, bool>> schemaTables, IList<KeyValuePair<string, bool>> schemaColumns)
        {
            this.SchemaTables = schemaTables;
            this.SchemaColumns = schemaColumns;
        }
    }
}
