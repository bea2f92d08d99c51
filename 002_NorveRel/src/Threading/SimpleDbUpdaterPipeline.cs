/*
 * Specialises DbUpdaterPipeline for items saved exactly as loaded, passing a null compute handler
 * so no separate computed type is needed.
 */
namespace NorveRel.Threading {
    public class SimpleDbUpdaterPipeline<TArg, TItem>
        : DbUpdaterPipeline<TArg, TItem, TItem> {

        public SimpleDbUpdaterPipeline(DbLoadHanlder dbLoadHandler, DbSaveHandler dbSaveHandler, string readOnlyConnectionString, string writableConnectionString = null, string provider = "Oracle.ManagedDataAccess.Client", int poolSize = 5)
            : base(dbLoadHandler, null, dbSaveHandler, readOnlyConnectionString, writableConnectionString, provider, poolSize) {}
    }
}
