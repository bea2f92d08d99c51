/*
 * Defines NoResultException, which carries an empty result object, and the abstract DAO base that
 * gets its connections from an externally set QualaraDbFactory. Availability is true only when a
 * factory is set and reports that it can open a connection. Poll builds a QualaraDb from a
 * DbResourceConfig and hands it to PollDb, which times a trivial query. Every failure path returns
 * an Error result whose time is long.MaxValue.
 */
using System;
using System.Diagnostics;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using NorveRel.Config;
using JetBrains.Annotations;

namespace NorveRel
{
    public class NoResultException:QualaraException
    {
        public readonly Object EmptyResult;

        public NoResultException(Object emptyResult)  { EmptyResult = emptyResult; }
        public NoResultException(string message, Object emptyResult) : base(message) { EmptyResult = emptyResult; }
    }

    public abstract class CrsDbDao : NorveRelBase, IDbFactoryAware
    {
        public IQualaraDbFactory QualaraDbFactory { get; set; }

        /// <summary>
        /// Checks the factory for null first, so an unset factory gives false instead of throwing.
        /// </summary>
        public override bool IsAvailable => this.QualaraDbFactory != null &&
                                            this.QualaraDbFactory.CanOpenConnection();
        
        
        /// <summary>
        /// Throws NullReferenceException when QualaraDbFactory has not been set.
        /// </summary>
        public IQualaraDbConnection OpenConnection(bool readOnly = true) => QualaraDbFactory.OpenConnection(readOnly);


        public static bool StorageConfigTableExists(QualaraDb db) => QualaraDbHelper.TablesExist(db, "storage_config");

        [UsedImplicitly]
        public static ResourcePollResult Poll(DbResourceConfig cfg)
        {
            try
            {
                // A null or empty ProviderName falls back to the Oracle managed client provider;
                // the using block disposes the connection once PollDb returns.
                using (var db = string.IsNullOrEmpty(cfg.ProviderName) 
                    ? new QualaraDb(cfg.ConnectionString, false, "Oracle.ManagedDataAccess.Client", null, false)
                    : new QualaraDb(cfg.ConnectionString, false, cfg.ProviderName, null, false))
                {
                    return PollDb(db, cfg.Name);
                }
            }
            catch (Exception e)
            {
                // Catches failures while constructing the QualaraDb, since PollDb already turns
                // its own query errors into results.
                return new ResourcePollResult(ResourcePollResult.Status.Error, e, long.MaxValue, null);
            }

        }

        /// <summary>
        /// Test database connection. This operation is rather lightweight and doesn't depend on schemas and tables present.
        /// </summary>
        public static ResourcePollResult PollDb(QualaraDb db, string name=null)
        {
            const string sql = "select 1 from dual";
            try
            {
                var stopwatch = Stopwatch.StartNew();
                int result = db.SelectScalarB<int>(sql);
                // Any value other than 1 skips this branch and reaches the generic error result
                // below, which names the connection.
                if (result == 1)
                {
                    stopwatch.Stop();
                    return new ResourcePollResult(ResourcePollResult.Status.Online, null, stopwatch.ElapsedMilliseconds);
                }
            }
            catch (Exception e)
            {
                return new ResourcePollResult(ResourcePollResult.Status.Error, e, long.MaxValue);
            }

            return new ResourcePollResult(ResourcePollResult.Status.Error,
                new QualaraException($"Test query for DB connection {name} failed"), long.MaxValue);
        }
    }
}
