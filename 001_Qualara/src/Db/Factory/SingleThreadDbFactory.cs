/*
 * Hands out connections from a stored connection string and provider, keeping only the most
 * recently created one in a static field that every instance shares. Each OpenConnection builds a
 * new AutoDisposingQualaraDbConnection, and GetConnectionInfo and Dispose act on whatever that
 * field holds at the time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Qualara.Cache;

namespace Qualara.Db.Factory
{
    // class SingleThreadDbFactory
    public sealed class SingleThreadDbFactory : CrsDbByConnectionStringFactoryBase, IDisposable
    {
        private static AutoDisposingQualaraDbConnection connection;

        public SingleThreadDbFactory(string connectionString = null, string providerName = "Oracle.ManagedDataAccess.Client")
            : base(connectionString, providerName)
        {
        }

        public SingleThreadDbFactory(string user, string password, string database, string server = null, int? port = null, string providerName = "Oracle.ManagedDataAccess.Client")
            : this(QualaraDb.CreateDbConnectionString(providerName, user, password, database, server, port), providerName)
        {
        }

        public static IQualaraDbConnection CreateConnection(string connectionString, bool readOnly, string providerName, SqlCommandCache commandTextCache)
        {
            // The assigned value is returned, so the caller and the static field hold the same
            // wrapper, and any earlier wrapper is no longer reachable from the field.
            return connection = new AutoDisposingQualaraDbConnection(new QualaraDb(connectionString, readOnly, providerName, commandTextCache));
        }

        public override IQualaraDbConnection OpenConnection(bool readOnly = false)
        {
            return CreateConnection(ConnectionString, readOnly, ProviderName, CommandTextCache);
        }

        public override IList<ConnectionInfo> GetConnectionInfo()
        {
            // Pairs the current thread's id with the last created connection, which is null before
            // the first open.
            return new List<ConnectionInfo> { new ConnectionInfo(Thread.CurrentThread.ManagedThreadId, connection) };
        }

        public void Dispose()
        {
            // Does nothing if no connection was ever created, because the field is still null.
            connection?.Dispose();
        }

        public override bool CanOpenConnection()
        {
            if (string.IsNullOrEmpty(ConnectionString)) return false;
            try
            {
                // Opens a throwaway read-only QualaraDb and disposes it at once; any exception of
                // any type gives false.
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
