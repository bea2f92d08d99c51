/*
 * Runs each DAO call against an ordered chain of same-typed DAOs, trying available members in turn
 * until one answers. Certain exceptions move the call on to the next member and are ranked to pick
 * the error reported when none answers, while an empty-result exception ends in that empty result
 * instead. An outer retry loop repeats the whole chain and reconnects every member when none is
 * left available. A database factory set on the chain is pushed to every member that accepts one.
 */
using Qualara.Common;
using Qualara.Db.Factory;
using Qualara.Exceptions;
using JetBrains.Annotations;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Qualara.Collections.Generic;

namespace NorveRel
{
    public abstract class ChainedDao<T> : IDbFactoryAware, IDao where T : class, IDao
    {
        /// <summary>
        /// Counts retries after the first try, so the default allows six attempts in total.
        /// </summary>
        public const int MAX_RETRIES_COUNT = 5;
        private static readonly ILog LOG;
        private readonly IList<T> daos;
        public string Name { get; set; }

        private IQualaraDbFactory dbFactory;
        
        /// <summary>
        /// If logging setup fails, LOG stays null and LogError writes to Trace instead.
        /// </summary>
        static ChainedDao()
        {
            try
            {
                log4net.Config.XmlConfigurator.Configure();
                LOG = LogManager.GetLogger(typeof (ChainedDao<>));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error initializing the session logger: " + ex.FullStackTrace());
                LOG = null;
            }
        }

        /// <summary>
        /// Assigning the same factory again does nothing; a new one is passed on to the members.
        /// </summary>
        public IQualaraDbFactory QualaraDbFactory
        {
            get { return dbFactory; }
            set
            {
                if (value == dbFactory)
                {
                    return;
                }
                dbFactory = value;
                UpdateDbFactory();
            }
        }

        /// <summary>
        /// Filtered lazily, so each enumeration rechecks IsAvailable and a retry sees members that
        /// reconnected or dropped out.
        /// </summary>
        protected IEnumerable<T> AvailableDaos
        {
            get { return daos.Where(d => d.IsAvailable); }
        }

        /// <summary>The first available DAO of the chain alone, for calls that only it answers.</summary>
        protected IEnumerable<T> PrimaryOnly
        {
            get { return AvailableDaos.Take(1); }
        }

        public bool IsAvailable
        {
            get { return AvailableDaos.Any(); }
        }

        protected ChainedDao()
        {
            daos = new List<T>();
        }

        /// <summary>
        /// Null entries are dropped, and the given order is kept as the fallback order.
        /// </summary>
        protected ChainedDao([NotNull] params T[] daos) : this()
        {
            this.daos.AddRange(daos.Where(d => d != null));
            UpdateDbFactory();
        }

        private void UpdateDbFactory()
        {
            if (dbFactory == null || daos == null)
            {
                return;
            }
            foreach (var x in daos.OfType<IDbFactoryAware>())
            {
                x.QualaraDbFactory = dbFactory;
            }
        }

        /// <summary>
        /// With the default of 5, failures one to five each lead to a retry and the sixth is
        /// rethrown. Exceptions that the inner Execute does not catch end up here too.
        /// </summary>
        protected TResult Execute<TResult>([NotNull] Func<T, TResult> fn, int maxRetriesCount = MAX_RETRIES_COUNT)
        {
            int retriesCount = 0;
            while (true)
            {
                TResult result;
                try
                {
                    result = Execute(fn, AvailableDaos);
                }
                catch
                {
                    if (++retriesCount > maxRetriesCount)
                    {
                        throw;
                    }
                    // Reconnect is tried only when no member is available; if it fails, the
                    // current exception is rethrown at once, and if some member is still available
                    // the chain simply runs again.
                    if (!AvailableDaos.Any() && !Reconnect())
                    {
                        throw;
                    }
                    continue;
                }
                return result;
            }
        }

        /// <summary>
        /// The first member that returns ends the call. A DaoNotAvailableException always replaces
        /// the recorded exception, while MethodDisabled and UnsupportedArgument exceptions are
        /// recorded only if none is yet; any other exception leaves the chain at once.
        /// </summary>
        [SuppressMessage("ReSharper", "CoVariantArrayConversion")]
        protected TResult Execute<TResult>([NotNull] Func<T, TResult> fn,
            [NotNull] IEnumerable<T> daoChain)
        {
            Exception mostRelevantException = null;
            string message =
                "Could not connect to the server; make sure your network connection is online.";
            object emptyResult = null;
            bool emptyResultSeen = false;
            foreach (var dao in daoChain)
            {
                try
                {
                    return fn(dao);
                }
                catch (DaoNotAvailableException ex)
                {
                    LogError(dao, ex, "Dao is offline");
                    mostRelevantException = ex;
                }
                catch (MethodDisabledException ex)
                {
                    LogError(dao, ex, "Method is offline");
                    if (mostRelevantException == null)
                    {
                        mostRelevantException = ex;
                    }
                }
                catch (UnsupportedArgumentException ex)
                {
                    LogError(dao, ex, "Unsupported argument");
                    message = "Unsupported argument";
                    if (mostRelevantException == null)
                    {
                        mostRelevantException = ex;
                    }
                }
                catch (NoResultException ex)
                {
                    // An empty result is remembered and the next member still gets its turn; if
                    // none answers, the last empty result seen is returned, or default when it was
                    // null, ahead of any recorded error.
                    LogError(dao, null,
                        "Skipping empty result from dao " + dao + ", will try next DAO in the chain");
                    emptyResult = ex.EmptyResult;
                    emptyResultSeen = true;
                }
            }

            if (emptyResultSeen)
            {
                if (emptyResult != null)
                {
                    return (TResult)emptyResult;
                }
                return default;
            }

            message = message + " Method call was " + Environment.StackTrace.FilterStackTrace(customPrefixToIgnore: new[] {typeof (ChainedDao<>).FullName});
            
            if (mostRelevantException != null)
            {
                throw new QualaraException(message + "\nCaused by: " + mostRelevantException.Message, mostRelevantException);
            }
            // Reached only when the chain yielded no member at all.
            throw new DaoNotAvailableException(message);
        }

        /// <summary>
        /// Swallows its own errors so logging can never replace the DAO exception being handled.
        /// </summary>
        private static void LogError(T dao, Exception ex, string text)
        {
            try
            {
                StringBuilder errorText = new StringBuilder();
                errorText.Append("Dao method ").Append(dao?.GetType().FullName ?? "null");
                MethodDisabledException disabledException = ex as MethodDisabledException;
                if (disabledException != null)
                {
                    errorText.Append(".").Append(disabledException.MethodName);
                }
                if (ex != null)
                {
                    errorText.Append(" threw exception ").Append(ex.GetType().Name).Append(" \"")
                             .Append(ex.FullMessage()).Append("\"");
                }
                if (!string.IsNullOrEmpty(text))
                {
                    errorText.Append(" ").Append(text);
                }
                var error = errorText.ToString();
                if (LOG != null)
                {
                    LOG.Error(error, ex);
                }
                else
                {
                    System.Diagnostics.Trace.TraceError(error + "\n" + ex?.FullStackTrace());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reconnects every member in parallel, available or not, and returns true if at least one
        /// succeeded.
        /// </summary>
        public bool Reconnect()
        {
            var success = false;
            daos.AsParallel().ForAll(dao =>
            {
                if (dao.Reconnect())
                {
                    success = true;
                }
            });
            return success;
        }
    }

    /// <summary>
    /// Besides any use by member DAOs, Execute throws it when the chain had no member to try.
    /// </summary>
    public class DaoNotAvailableException : QualaraException
    {
        public DaoNotAvailableException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }

        public DaoNotAvailableException(string message)
            : base(message)
        {
        }

    }
}
