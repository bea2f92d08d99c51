using System;
using System.Data.SQLite;

namespace NorveRel.SQLite
{
    /// <summary>
    /// An open connection to a <see cref="SQLiteDatabase"/> file with a transaction on it. Work
    /// is kept only when Commit is called; what is left uncommitted is rolled back on Dispose. A
    /// writable session holds the database's write lock until it is disposed.
    /// </summary>
    public sealed class SQLiteSession : IDisposable
    {
        private readonly SQLiteDatabase database;
        private readonly bool readOnly;

        public SQLiteConnection Db { get; }
        public SQLiteTransaction Txn { get; private set; }

        internal SQLiteSession(SQLiteDatabase database, string connString, bool readOnly)
        {
            this.database = database;
            this.readOnly = readOnly;
            Db = new SQLiteConnection(readOnly ? connString + ";Read Only=True" : connString);
            Db.Open();
            Txn = Db.BeginTransaction();
        }

        public SQLiteCommand CreateCommand(string sql)
        {
            return new SQLiteCommand(sql, Db, Txn);
        }

        /// <summary>Keeps the work done so far; later work runs in a new transaction.</summary>
        public void Commit()
        {
            Txn.Commit();
            Txn.Dispose();
            Txn = Db.BeginTransaction();
        }

        public void Dispose()
        {
            try
            {
                // a transaction its caller committed on Txn itself (VcfFileDao.CreateTables) has no connection left
                if (Txn.Connection != null)
                    Txn.Rollback();
                Txn.Dispose();
                Db.Dispose();
            }
            finally
            {
                if (!readOnly)
                    database.ReleaseWriteLock();
            }
        }
    }
}
