/*
 * Shares one lazily created connection across every instance and thread through a static volatile
 * field guarded by a lock. The first CreateConnection call fixes the connection string, provider
 * and read-only flag, and later calls return that same object whatever their arguments. Dispose
 * tears it down and clears the field, so the next call builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Qualara.Cache;

namespace Qualara.Db.Factory
{
    // class SingletonDbFactory
    public sealed class SingletonDbFactory : CrsDbByConnectionStringFactoryBase, IDisposable
    {
        private static volatile NonDisposingQualaraDbConnection _connection;
        private static readonly object SyncRoot = new object();

        public SingletonDbFactory(string connectionString = null, string providerName = "Oracle.ManagedDataAccess.Client")
            : base(connectionString, providerName)
        {
        }

        public SingletonDbFactory(string user, string password, string database, string server = null, int? port = null, string providerName = "Oracle.ManagedDataAccess.Client")
            : this(QualaraDb.CreateDbConnectionString(providerName, user, password, database, server, port), providerName)
        {
        }

        public static IQualaraDbConnection CreateConnection(string connectionString, bool readOnly, string providerName, SqlCommandCache commandTextCache)
        {
            // The outer test skips the lock once the connection exists, and the inner test stops
            // two threads that both saw null from creating two connections.
            if (_connection == null)
            {
                lock (SyncRoot)
                {
                    if (_connection == null)
                    {
                        _connection = new NonDisposingQualaraDbConnection(new QualaraDb(connectionString, readOnly, providerName, commandTextCache));
                    }
                }
            }
            // For example, a first call with readOnly true followed by OpenConnection() with its
            // default of false throws here, while the reverse order returns the writable
            // connection for a read-only request.
            if (_connection.Db.ReadOnly && !readOnly) throw new CrsDbException("Cannot creates a writable connection since a read-only connection exists.");
            return _connection;
        }

        public override IQualaraDbConnection OpenConnection(bool readOnly = false)
        {
            return CreateConnection(ConnectionString, readOnly, ProviderName, CommandTextCache);
        }

        public override IList<ConnectionInfo> GetConnectionInfo()
        {
            // The entry is null before the first open or after Dispose.
            return new List<ConnectionInfo> { new ConnectionInfo(Thread.CurrentThread.ManagedThreadId, _connection) };
        }

        public void Dispose()
        {
            lock (SyncRoot)
            {
                var connection = _connection;
                if (connection == null) return;
                // Disposes the wrapped QualaraDb directly, unless it is already disposed, before
                // disposing the wrapper.
                if (!connection.Db.IsDisposed) connection.Db.Dispose();
                connection.Dispose();
                _connection = null;
            }
        }

        public override bool CanOpenConnection()
        {
            if (string.IsNullOrEmpty(ConnectionString)) return false;
            try
            {
                using (new QualaraDb(ConnectionString, true, ProviderName, CommandTextCache))
                {
                    // close connection
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
