/*
 * Wraps one SQLite file under the temp directory with a connection string built once. It lets only
 * one thread per instance hold a writable session, while read-only sessions take no lock. A
 * writable OpenSession enters a monitor and records the owner's thread id. The lock stays held
 * after OpenSession returns, until that same thread calls ReleaseWriteLock.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;

using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Exceptions;

namespace NorveRel.SQLite
{
    public class SQLiteDatabase
    {
        #region Private fields
        readonly string filePath;
        readonly string connString;
        /// <summary>
        /// -1 means no thread owns the write lock.
        /// </summary>
        int currentLockHolderThreadId;
        readonly object SyncRoot = new object();
        readonly Object WriteLock = new object();
        #endregion

        #region Constructor
        internal SQLiteDatabase(string fileName)
        {
            // Path.Combine returns fileName unchanged when it is already rooted.
            filePath = Path.Combine(Path.GetTempPath(), fileName);
            connString = SQLiteHelper.MakeConnectionString(filePath);
            currentLockHolderThreadId = -1;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Creates the SQLite data file. This will also delete the current data file and create a new one if "force" parameter is true.
        /// </summary>
        /// <param name="force"><c>true</c> to delete an existing file first then create new file</param>
        /// <returns><c>true</c> if new data file is created.</returns>
        public bool CreateDataFile(bool force = false)
        {
            // The non-short-circuit | evaluates both sides. The file is created when it is missing
            // or when force is true.
            if (!File.Exists(filePath) | force)
            {
                SQLiteConnection.CreateFile(filePath);
                return true;
            }
            return false;
        }

        public bool IsDatabasePresent()
        {
            lock (SyncRoot)
            {
                return File.Exists(filePath);
            }
        }
        #endregion

        #region Internal methods
        public SQLiteSession OpenSession(bool readOnly = true)
        {
            // Both modes require the file, so CreateDataFile must have run first.
            if (!File.Exists(filePath))
            {
                throw new QualaraException("No file for SQLite: " + filePath);
            }

            if (!readOnly)
            {
                AcquireWriteLock();
                var currentId = Thread.CurrentThread.ManagedThreadId;
                // Monitor is reentrant, so a second writable request from the owning thread gets
                // past Enter. The compare then finds that thread's own id, and Exit undoes the
                // extra entry before throwing. Other threads block at Enter.
                if (Interlocked.CompareExchange(ref currentLockHolderThreadId, currentId, -1) != -1)
                {
                    Monitor.Exit(WriteLock);
                    throw new NestedWritableSessionException("Current thread already owns a writable session");
                }
            }

            try
            {
                return new SQLiteSession(this, connString, readOnly);
            }
            catch
            {
                // Frees the write lock if the session cannot be built, so it is not left held.
                if (!readOnly)
                    ReleaseWriteLock();
                throw;
            }
        }

        private void AcquireWriteLock()
        {
            Monitor.Enter(WriteLock);
        }

        public void ReleaseWriteLock()
        {
            var currentId = Thread.CurrentThread.ManagedThreadId;
            // Only the recorded owner may release. Any other thread throws and leaves the monitor
            // held.
            if (Interlocked.CompareExchange(ref currentLockHolderThreadId, -1, currentId) != currentId)
                throw new NestedWritableSessionException("Current thread attempted to release a wtitable session that it doesn't own; session owner is " + currentLockHolderThreadId);
            Monitor.Exit(WriteLock);
        }
        #endregion
    }
}
