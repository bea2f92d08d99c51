using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Qualara.Config;
using Qualara.Common;

namespace Qualara.Db.Factory
{
    /// <summary>
    /// A simple factory that creates new QualaraDb instances, each with their own independent connection.
    /// </summary>
    public class ConcurrentDbFactory : CrsDbByCredentialManagerFactoryBase, IDisposable
    {
        /// <summary>
        /// Null when the pool size is 0 or less, which means unlimited connections; every use
        /// checks for null.
        /// </summary>
        private SemaphoreSlim pool;
        public const int SMALL_POOL_SIZE = 5;
        public const int MEDIUM_POOL_SIZE = 30;
        public const int DEFAULT_POOL_SIZE = 50;

        public IClock Clock { get; set; }

        /// <summary>
        /// Creates an instance of the ConcurrentDbFactory.
        /// </summary>
        /// <param name="poolSize">The number of connections available for borrowing. 
        /// Use a value of 0 to disable the pool and allow unlimited connections (not recommended).</param>
        public ConcurrentDbFactory(int poolSize, string provider = "Oracle.ManagedDataAccess.Client")
            : base (null, provider)
        {
            Clock = new SystemClock();

            if (poolSize > 0)
            { 
                // Initial and maximum count are equal, so each Wait takes one lease and each
                // Release returns one.
                this.pool = new SemaphoreSlim(poolSize, poolSize);
            }
        }

        /// <summary>
        /// Creates an instance of the ConcurrentDbFactory.
        /// </summary>
        /// <param name="connectionString">Connection string to use when creating QualaraDb's.</param>
        /// <param name="poolSize">The number of connections available for borrowing. 
        /// Use a value of 0 to disable the pool and allow unlimited connections (not recommended).</param>
        /// <param name="provider"></param>
        public ConcurrentDbFactory(string connectionString, int poolSize = SMALL_POOL_SIZE, string provider = "Oracle.ManagedDataAccess.Client")
            : this(poolSize, provider)
        {
            CredentialsManager = Qualara.Config.CredentialsManager.FromConnectionString(connectionString, provider);
        }

        /// <summary>
        /// Creates an instance of the ConcurrentDbFactory with the default pool size.
        /// </summary>
        public ConcurrentDbFactory()
            : this(DEFAULT_POOL_SIZE)
        {
        }

        #region IQualaraDbFactory Members

        public override IQualaraDbConnection OpenConnection(bool readOnly = false)
        {
            return OpenPooledConnection(readOnly, false);
        }

        /// <summary>
        /// The lease taken here is returned at once when CreateDb throws; otherwise only when the
        /// connection is auto-disposing, and for a thread-registered connection the thread-local
        /// factory releases it when the thread ends.
        /// </summary>
        protected internal PooledCrsDbConnection OpenPooledConnection(bool readOnly, bool isThreadRegistered)
        {
            // If pool has been created in the constructor, wait for a lease to come available.
            if (pool != null)
                pool.Wait();
            // Thread-registered connections are not auto-disposing, so a caller's using block only
            // rolls back instead of closing the shared db.
            QualaraDb db;
            try
            {
                db = CreateDb(readOnly);
            }
            catch
            {
                pool?.Release();
                throw;
            }
            return new PooledCrsDbConnection(db, this, !isThreadRegistered);
        }

        /// <summary>
        /// Polls the database through a new read-only connection; returns long.MaxValue if polling fails.
        /// </summary>
        /// <param name="name">The name of the connection.</param>
        /// <param name="connectionString">Connection string to use when creating QualaraDb's.</param>
        /// <param name="providerName">Provider name, usually Oracle.ManagedDataAccess.Client</param>
        public override long Poll(string connectionString, string providerName, string name = null)
        {
            // If pool has been created in the constructor, wait for a lease to come available.
            pool?.Wait();

            // The lease is taken before the try, so finally releases exactly the lease acquired;
            // any failure is reported as long.MaxValue instead of thrown.
            try
            {
                using (var crsDb = new QualaraDb(connectionString, true, providerName))
                    return DbConnectionCredentials.Poll(crsDb, name);
            }
            catch (Exception e)
            {
                Trace.TraceError("Error polling DB connection {0}: {1}", name ?? "", e.Message);
                return long.MaxValue;
            }
            finally
            {
                pool?.Release();
            }
        }

        /// <summary>
        /// Must run once per lease taken in OpenPooledConnection; an extra call would exceed the
        /// semaphore maximum and throw.
        /// </summary>
        protected virtual void ReleaseConnection()
        {
            // If pool has been created in the constructor, release the lease.
            pool?.Release();
        }

        /// <summary>
        /// Returns true if there are connection credentials defined for the current credential key.
        /// </summary>
        /// <returns></returns>
        public override bool CanOpenConnection()
        {
            // Null manager or missing credentials both give false rather than throwing.
            var cs = CredentialsManager?.GetDbConnectionCredentials(CredentialKey);
            return !string.IsNullOrEmpty(cs?.ConnectionString);
        }

        /// <summary>
        /// Not possible to return a list of connections with a connection pool.
        /// </summary>
        public override IList<ConnectionInfo> GetConnectionInfo()
        {
            return new List<ConnectionInfo>();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (pool != null)
                {
                    pool.Dispose();
                    // Nulling the pool turns later waits and releases into no-ops instead of
                    // hitting a disposed semaphore.
                    pool = null;
                }
            }
        }

        #endregion

        #region Private Members

        protected internal QualaraDb CreateDb(bool readOnly)
        {
            // Throws if CredentialsManager is null; an absent or non-IDbConnectionCredentials
            // result becomes a no-connection error.
            var info = CredentialsManager.GetDbConnectionCredentials(CredentialKey, readOnly)
                as IDbConnectionCredentials;

            if (info == null)
            {
                throw new CrsDbNoConnectionException("No valid connection credentials were found; cannot connect to the database.");
            }

            // A blank provider on the credentials falls back to the factory's provider; all dbs
            // share the factory's command cache.
            return new QualaraDb(info.ConnectionString, readOnly, string.IsNullOrEmpty(info.ProviderName) ? ProviderName : info.ProviderName, CommandTextCache, info.AutoParallel)
            {
                SlowLobFix = info.SlowLobFix
            };
        }

        protected internal sealed class PooledCrsDbConnection : IQualaraDbConnection
        {
            public readonly bool AutoDispose;
            private readonly ConcurrentDbFactory parent;
            public QualaraDb Db { get; private set; }

            public PooledCrsDbConnection(QualaraDb db, ConcurrentDbFactory parent, bool autoDispose)
            {
                Db = db;
                this.parent = parent;
                this.AutoDispose = autoDispose;
            }

            #region IDisposable Members

            /// <summary>
            /// Non-auto-disposing connections outlive this call, so only uncommitted work is rolled
            /// back, and only on writable dbs.
            /// </summary>
            public void Dispose()
            {
                if (AutoDispose)
                {
                    Db.Dispose();
                    parent.ReleaseConnection();
                }
                else if (!Db.ReadOnly)
                {
                    Db.Rollback();
                }
            }

            #endregion

            #region ITransactional Members

            /// <summary>
            /// Transaction calls are no-ops on read-only dbs.
            /// </summary>
            public void BeginTransaction()
            {
                if (!Db.ReadOnly)
                    Db.BeginTransaction();
            }

            public void Rollback()
            {
                if (!Db.ReadOnly)
                    Db.Rollback();
            }

            public void Commit()
            {
                if (!Db.ReadOnly)
                    Db.Commit();
            }

            #endregion
        }

        #endregion
    }
}
