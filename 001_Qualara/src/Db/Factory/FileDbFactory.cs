/*
 * Opens file database connections from one shared instance, caching one connection per file path
 * and letting only one thread at a time hold a writable session. A writable open enters the static
 * WriteLock monitor and stores the caller's managed thread id in currentLockHolderThreadId. Both
 * stay held after OpenConnection returns, and the same thread must later call ReleaseWriteLock.
 * Read-only opens of an uncached file take no lock.
 */
using System.IO;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Qualara.Cache;
using Qualara.Common;

namespace Qualara.Db.Factory {
    public sealed class FileDbFactory: IQualaraFileDbFactory, ICommandTextCacheable {
        private static readonly object SyncRoot = new object();
        private static readonly object WriteLock = new object();
        private static volatile FileDbFactory _fileDbFactory;

        /// <summary>
        /// -1 means no thread holds the writable session; otherwise it holds that thread's managed
        /// id.
        /// </summary>
        private int currentLockHolderThreadId;
        private readonly IDictionary<string, IQualaraDbConnection> connections;

        public SqlCommandCache CommandTextCache { get; private set; }

        private FileDbFactory(SqlCommandCache commandTextCache) {
            CommandTextCache = new SqlCommandCache();
            connections = new ConcurrentDictionary<string, IQualaraDbConnection>();
            currentLockHolderThreadId = -1;
        }

        /// <summary>
        /// Uses double-checked locking on the volatile field: only the first call builds the
        /// instance, and later calls return it with their argument unused.
        /// </summary>
        public static FileDbFactory CreateInstance(
            SqlCommandCache commandTextCache) {
            if (_fileDbFactory == null) {
                lock (SyncRoot) {
                    if (_fileDbFactory == null) {
                        _fileDbFactory = new FileDbFactory(commandTextCache);
                    }
                }
            }
            return _fileDbFactory;
        }

        public IQualaraDbConnection OpenConnection(
                string providerName,
                string filePath,
                bool readOnly = false) {
            return OpenConnection(null, null, providerName, filePath, readOnly);
        }

        public IQualaraDbConnection OpenConnection(
                string user,
                string password,
                string providerName,
                string filePath,
                bool readOnly = false) {
            // This check runs before any lock is taken, so a missing file never leaves the monitor
            // held.
            if (!Exists(filePath)) throw new CrsDbException("Db file is not found.");

            IQualaraDbConnection connection;
            var threadId = Thread.CurrentThread.ManagedThreadId;
            if (!connections.TryGetValue(filePath, out connection)) {
                if (!readOnly) {
                    AcquireWriteLock();
                    // Monitor is reentrant, so a thread that already owns the writable session
                    // gets through Enter. The compare-exchange catches that case, and Exit undoes
                    // the extra entry before throwing.
                    if (Interlocked.CompareExchange(ref currentLockHolderThreadId, threadId, -1) != -1) {
                        Monitor.Exit(WriteLock);
                        throw new NestedWritableSessionException("Current thread already owns a writable session");
                    }
                }
                try {
                    connection = new AutoDisposingQualaraDbConnection(new QualaraDb(
                        user, password, filePath, readOnly,
                        providerName, CommandTextCache
                    ));
                    // If construction or Add throws, the catch releases the write lock so a failed
                    // open does not keep the monitor.
                    connections.Add(filePath, connection);
                }
                catch {
                    // For a read-only open no lock was taken, so there is none to release.
                    if (!readOnly)
                        ReleaseWriteLock();
                    throw;
                }
            }
            else {
                var db = connection.Db;
                // The cached connection is reused unless a writable session is requested over a
                // read-only db, or the db is disposed. In either case it is reopened as writable
                // under the write lock, even for a read-only request on a disposed db.
                if (   (db.ReadOnly && !readOnly)
                    || db.IsDisposed) {  // Really, this happens when we ask for a lock..
                    // Released only when the current thread already owns the write lock.
                    if (currentLockHolderThreadId == threadId)
                        ReleaseWriteLock();
                    if (!db.IsDisposed)
                        db.Dispose();

                    // Any hold this thread had was released just above, so this entry does not
                    // trip the nested-session check.
                    AcquireWriteLock();
                    if (Interlocked.CompareExchange(ref currentLockHolderThreadId, threadId, -1) != -1) {
                        Monitor.Exit(WriteLock);
                        throw new NestedWritableSessionException("Current thread already owns a writable session");
                    }
                    try {
                        connection = new AutoDisposingQualaraDbConnection(new QualaraDb(
                                user, password, filePath, false, providerName,
                                CommandTextCache));
                        connections[filePath] = connection;
                    }
                    catch {
                        ReleaseWriteLock();
                        throw;
                    }
                }
            }
            // After a writable open, the caller still holds the write lock and must call
            // ReleaseWriteLock on this same thread.
            return connection;
        }
        /// <summary>
        /// The snapshots are built lazily on enumeration, and each one gets the current lock holder
        /// id, or -1 when no writable session is open.
        /// </summary>
        public IEnumerable<ConnectionInfo> GetConnectionInfo() {
            return connections.Values.Select(x => new ConnectionInfo(currentLockHolderThreadId, x));
        }
        public void Dispose() {
        }
        public bool Exists(string filePath) {
            return File.Exists(filePath);
        }
        /// <summary>
        /// Blocks until the monitor is free; the callers set the owner id afterwards.
        /// </summary>
        private void AcquireWriteLock() {
            Monitor.Enter(WriteLock);
        }
        public void ReleaseWriteLock() {
            var threadId = Thread.CurrentThread.ManagedThreadId;
            // Only the owning thread can clear the owner. Resetting it to -1 before Exit lets the
            // next thread to enter find the slot free.
            if (Interlocked.CompareExchange(ref currentLockHolderThreadId, -1, threadId) != threadId) {
                throw new NestedWritableSessionException(
                    string.Format(
                        "Current thread attempted to release a wtitable session that it doesn't own;"
                        + " session owner is {0}",
                        currentLockHolderThreadId));
            }
            Monitor.Exit(WriteLock);
        }
    }
}
