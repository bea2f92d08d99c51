/*
 * Extends the object-cache data store so that each exception, after the base logging, is also sent
 * asynchronously through the session logger held in Logger.
 */
using Qualara.Cache.Object;
using Qualara.DataStore;
using NorveRel.Session;
using System;

namespace NorveRel.DataStore
{
    public class ExceptionLoggingDataStore : CacheDataStore
    {
        public ISessionLogger Logger { get; set; }

        public ExceptionLoggingDataStore(IObjectCache cache) : base(cache) { }
        public ExceptionLoggingDataStore() { }

        protected override void LogException(Exception ex)
        {
            base.LogException(ex);
            SessionLogger.LogExceptionAsync(Logger, ex, null);
        }
    }
}
