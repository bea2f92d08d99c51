/*
 * Reuses one read-only and one writable connection per registered thread, and otherwise hands out
 * the base factory's pooled, self-closing connections. BeginThread or BeginRequest registers the
 * calling thread by giving it empty slots. The first open of each kind on that thread stores a
 * pooled connection that stays open, and later opens on that thread return it. Disposing the
 * returned handle on that thread closes the stored connections and returns their leases, and
 * disposing the factory does so for all threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Qualara.Common;
using Qualara.Threading;

namespace Qualara.Db.Factory
{
    /// <summary>
    /// A factory for QualaraDb's that will reuse Db connections on the same thread.
    /// </summary>
    public sealed class ThreadLocalDbFactory : ConcurrentDbFactory, IRequestManager
    {
        /// <summary>
        /// Slot for one thread and one connection kind; Connection stays null until the thread's
        /// first open of that kind.
        /// </summary>
        private class ThreadConnectionInfo
        {
            public readonly int ThreadId;
            public IQualaraDbConnection Connection;
            /// <summary>
            /// Raised only when a new connection is stored, not when one is reused;
            /// DisposeThreadLocalConnection closes the connection only once this falls to zero.
            /// </summary>
            internal int Count;

            public ThreadConnectionInfo(int threadId)
            {
                ThreadId = threadId;
                Connection = null;
                Count = 0;
            }
        }

        /// <summary>
        /// Set at the start of factory disposal so that errors from closing databases are then
        /// swallowed.
        /// </summary>
        private bool shutdown;
        /// <summary>
        /// Value tracking is on so that Values can reach every thread's slot; both fields are
        /// nulled on disposal, which sends OpenConnection to its unpooled path.
        /// </summary>
        private ThreadLocal<ThreadConnectionInfo> readOnlyConnection;
        private ThreadLocal<ThreadConnectionInfo> writableConnection;

        public ThreadLocalDbFactory(int poolSize, string provider = "Oracle.ManagedDataAccess.Client")
            : base(poolSize, provider)
        {
            readOnlyConnection = new ThreadLocal<ThreadConnectionInfo>(true);
            writableConnection = new ThreadLocal<ThreadConnectionInfo>(true);
            shutdown = false;
        }

        public ThreadLocalDbFactory(string connectionString, int poolSize = SMALL_POOL_SIZE, string provider = "Oracle.ManagedDataAccess.Client")
            : this(poolSize, provider)
        {
            CredentialsManager = Qualara.Config.CredentialsManager.FromConnectionString(connectionString, provider);
        }

        public ThreadLocalDbFactory()
            : this(DEFAULT_POOL_SIZE)
        {
        }

        /// <summary>
        /// Stopping and Starting a new thread will release the current DB connection. So if the Start code has long-running operations,
        /// it might be good to create a new thread, have it grab and set the DB connection early, then return.
        /// </summary>
        public IDisposable BeginThread()
        {
            // Calling again on a registered thread keeps its slots. Dispose the handle on this
            // same thread, since it clears only the calling thread's slots.
            RegisterCurrentThread();
            return new ThreadDisposable(this);
        }

        private ThreadConnectionInfo GetConnectionValue(ThreadLocal<ThreadConnectionInfo> tci)
        {
            // Reads Value only if this thread already has one, so a check never creates an entry;
            // returns null after disposal.
            if (tci != null && tci.IsValueCreated)
                return tci.Value;
            return null;
        }

        private class ThreadDisposable : IThreadLocalUserData, IDisposable
        {
            private readonly ThreadLocalDbFactory factory;
            public ThreadDisposable(ThreadLocalDbFactory factory)
            {
                this.factory = factory;
            }

            public void Dispose()
            {
                factory.CheckExpiredConnections();
            }

            public void BeginThread() 
            {
                factory.RegisterCurrentThread();
            }

            public void DisposeThread() 
            {
                factory.CheckExpiredConnections();
            }
        }

        #region Private Members

        private void RegisterCurrentThread()
        {
            var currentThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
            if (GetConnectionValue(readOnlyConnection) == null)
                readOnlyConnection.Value = new ThreadConnectionInfo(currentThread);
            if (GetConnectionValue(writableConnection) == null)
                writableConnection.Value = new ThreadConnectionInfo(currentThread);
        }

        private void CheckExpiredConnections()
        {
            var threadConn = GetConnectionValue(readOnlyConnection);
            if (threadConn != null)
            {
                DisposeThreadLocalConnection(threadConn);
                // A null slot unregisters the thread: later opens here get self-closing, unstored
                // connections until the thread registers again.
                readOnlyConnection.Value = null;
            }
            threadConn = GetConnectionValue(writableConnection);
            if (threadConn != null)
            {
                DisposeThreadLocalConnection(threadConn);
                writableConnection.Value = null;
            }
        }

        #endregion

        #region IQualaraDbFactory Members

        public override IQualaraDbConnection OpenConnection(bool readOnly = false)
        {
            var tci = readOnly ? readOnlyConnection : writableConnection;
            if (tci == null)
                return new AutoDisposingQualaraDbConnection(CreateDb(readOnly));

            bool isThreadRegistered = false;

            var value = GetConnectionValue(tci);
            if (value != null)
            {
                // Reused as is; when the caller disposes it, a writable database is only rolled
                // back, so it stays open and keeps its lease.
                if (value.Connection != null)
                    return value.Connection;
                isThreadRegistered = true;
            }

            // Example: the first writable open on a registered thread takes one lease and is
            // stored with Count 1; an unregistered thread's connection returns its lease when
            // disposed.
            var conn = OpenPooledConnection(readOnly, isThreadRegistered);

            if (value != null)
            {
                value.Connection = conn;
                value.Count++;
            }
            return conn;
        }
        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                shutdown = true;
                DisposeConnection(readOnlyConnection);
                readOnlyConnection = null;
                DisposeConnection(writableConnection);
                writableConnection = null;
                // Connections are closed first because closing them releases leases into the
                // semaphore that the base disposes.
                base.Dispose(true);
            }
        }

        private void DisposeConnection(ThreadLocal<ThreadConnectionInfo> tci)
        {
            if (tci == null)
                return;

            foreach (ThreadConnectionInfo v in tci.Values)
                DisposeThreadLocalConnection(v);
            tci.Dispose();
        }

        private void DisposeThreadLocalConnection(ThreadConnectionInfo value)
        {
            if (value?.Connection != null)
            {
                if (--value.Count > 0)
                    return;

                if (value.Connection is PooledCrsDbConnection conn)
                {
                    if (!conn.AutoDispose)
                    {
                        // In scheduler, the time between objected disposal does not guarantee it always happens
                        // before the threads (without request) are shut down. Added try-catch for this case.
                        if (shutdown)
                        {
                            try
                            {
                                conn.Db.Dispose();
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            conn.Db.Dispose();
                        }

                        // A thread-held connection kept its lease through the caller's disposals,
                        // so the lease is returned here.
                        ReleaseConnection();
                    }
                    // let the connection do any cleanup it needs to do (like closing connection.)
                    conn.Dispose();
                }
                else
                {
                    value.Connection.Dispose();
                    ReleaseConnection();
                }
            }
        }

        #endregion

        public override IList<ConnectionInfo> GetConnectionInfo()
        {
            // Lists read-only slots only: one per registered thread, with a null Connection where
            // none was opened yet; the null slots of unregistered threads are dropped.
            return readOnlyConnection.Values
                    .Where(v => v != null)
                    .Select(conn => new ConnectionInfo(conn.ThreadId, conn.Connection))
                    .ToList();
        }

        public IDisposable BeginRequest()
        {
            return BeginThread();
        }
    }
}
