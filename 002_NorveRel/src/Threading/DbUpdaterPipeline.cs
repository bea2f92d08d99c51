/*
 * Adapts the threaded UpdaterPipeline to database work. The load handler reads through a read-only
 * connection that stays open for the length of Run. The save handler writes through a connection
 * that stays open for the length of UpdateWork. Both factories are thread-local and pooled. A
 * separate writable factory is created only for a non-empty writable string that differs from the
 * read-only one; otherwise writes reuse the read-only factory.
 */
using System;
using System.Collections.Generic;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Threading;

namespace NorveRel.Threading {
    public class DbUpdaterPipeline<TArg, TLoaded, TComputed> : UpdaterPipeline<TArg, TLoaded, TComputed>, IDisposable {

        private IQualaraDbConnection readOnlyConn;
        private IQualaraDbConnection writableConn;

        /// <summary> Database loading and saving means we can have only one updare thread, no matter what; never less of limitations, anyway </summary>
        public override int UpdateThreadCount { get => 1; set { } }

        private IQualaraDbFactory readOnlyFactory;
        private IQualaraDbFactory writableFactory;

        public delegate IEnumerable<TLoaded> DbLoadHanlder(TArg arg, QualaraDb readOnlyDb, IQualaraDbFactory readOnlyFactory);
        public delegate void DbSaveHandler(QualaraDb db, TComputed item, IQualaraDbFactory readOnlyFactory, IQualaraDbFactory writableFactory);

        protected DbUpdaterPipeline(DbLoadHanlder dbLoadHandler, ComputeHandler computeHandler,
            DbSaveHandler dbSaveHandler, string readOnlyConnectionString, string writableConnectionString = null,
            string provider = "Oracle.ManagedDataAccess.Client", int poolSize = 5) {
            this.readOnlyFactory = new ThreadLocalDbFactory(readOnlyConnectionString, poolSize, provider);
            // Example: a null writable string, or the read-only string passed twice, leaves
            // writableFactory null.
            this.writableFactory = string.IsNullOrEmpty(writableConnectionString)
                                || Equals(readOnlyConnectionString, writableConnectionString)
                ? null : new ThreadLocalDbFactory(writableConnectionString, poolSize, provider);

            // readOnlyConn is read when the handler runs, not when it is built, so loading depends
            // on Run having opened it.
            loadHandler = a => dbLoadHandler(a, readOnlyConn.Db, readOnlyFactory);
            this.computeHandler = computeHandler;
            // Besides the open writable db, the save handler gets both factories, so it can open
            // further connections from either.
            updateHandler = item => dbSaveHandler(writableConn.Db, item, readOnlyFactory, writableFactory);
        }

        /// <inheritdoc />
        public override void Run(TArg arg) {
            using (readOnlyConn = readOnlyFactory.OpenConnection(true))
                base.Run(arg);
        }

        /// <inheritdoc />
        protected override void UpdateWork() {
            // Each UpdateWork call opens a fresh connection with the false flag. It falls back to
            // the read-only factory when no writable one was created.
            using (writableConn = (writableFactory ?? readOnlyFactory).OpenConnection(false))
                base.UpdateWork();
        }

        #region Implementation of IDisposable

        /// <summary> Disposes of writable and readonly db factories; if applicable </summary>
        public void Dispose() {
            (readOnlyFactory as IDisposable)?.Dispose();
            (writableFactory as IDisposable)?.Dispose();
        }
        #endregion
    }
}
