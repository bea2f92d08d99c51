/*
 * Hands out one SQLiteDatabase per file name: the first request creates and caches it, and later
 * requests get the same instance. A single lock covers the lookup and the insert, so concurrent
 * callers for one name share one object.
 */
using System.Collections.Generic;
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.IO;
using NorveRel.Snp;
using JetBrains.Annotations;

namespace NorveRel.SQLite {
    public class SQLiteDatabaseFactory {
        readonly IDictionary<string, SQLiteDatabase> databases;
        readonly object SyncRoot = new object();

        public SQLiteDatabaseFactory() {
            this.databases = new Dictionary<string, SQLiteDatabase>();
        }

        public SQLiteDatabase CreateDatabase(string fileName) {
            lock(SyncRoot) {
                SQLiteDatabase db;

                // Keys use the dictionary's default ordinal comparison, so "a.db" and "A.db" get
                // separate instances.
                if(databases.TryGetValue(fileName, out db))
                    return db;

                db = new SQLiteDatabase(fileName);
                databases[fileName] = db;

                return db;
            }
        }
    }
}
