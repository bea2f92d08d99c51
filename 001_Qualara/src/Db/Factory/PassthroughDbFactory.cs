using System;
using Qualara.Cache;

namespace Qualara.Db.Factory
{
    /// <summary>
    /// Hands every caller the same QualaraDb; connections wrap it so that disposing a connection never
    /// closes the shared database.
    /// </summary>
    public class PassthroughDbFactory : IQualaraDbFactory
    {
        private readonly QualaraDb db;

        public string ProviderName
        {
            get { return db.ProviderName;  }
        }

        public SqlCommandCache CommandTextCache
        {
            get { return db.CommandTextCache;  }
        }

        public PassthroughDbFactory(QualaraDb db)
        {
            this.db = db;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // The factory owns the wrapped QualaraDb and disposes it once; an already disposed db is
            // left alone.
            if (disposing && !db.IsDisposed)
                db.Dispose();
        }

        #endregion

        #region IQualaraDbFactory Members

        public IQualaraDbConnection OpenConnection(bool readOnly = false)
        {
            // A read-only db cannot serve writes, so asking for a writable connection fails rather
            // than silently downgrading.
            if (db.ReadOnly && !readOnly)
                throw new CrsDbException("Cannot creates a writable db since a read-only db exists.");
            return new NonDisposingQualaraDbConnection(db);
        }

        public bool CanOpenConnection()
        {
            return db != null;
        }

        #endregion
    }
}
