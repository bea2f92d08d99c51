using System.Collections.Generic;
using Qualara.Cache;

namespace Qualara.Db.Factory
{
    /// <summary>
    /// A base class for ICrsDbFactories.  Defines basic top-level functionality for all ICrsDbFactories.
    /// </summary>
    public abstract class CrsDbFactoryBase : IQualaraDbFactory, ITransactionFactory
    {
        public SqlCommandCache CommandTextCache { get; private set; }

        /// <summary>
        /// Name of the used database provider
        /// </summary>
        public string ProviderName { get; private set; }

        protected CrsDbFactoryBase(string providerName)
        {
            ProviderName = providerName;
            CommandTextCache = new SqlCommandCache();
        }

        public abstract IQualaraDbConnection OpenConnection(bool readOnly = false);

        /// <summary>
        /// Explicit implementation forwards to the public overload so both interfaces share one
        /// implementation.
        /// </summary>
        ITransactional ITransactionFactory.OpenConnection(bool readOnly) 
        {
            return OpenConnection(readOnly);
        }

        public abstract IList<ConnectionInfo> GetConnectionInfo();

        public abstract bool CanOpenConnection();

        /// <summary>
        /// -1 means polling is not supported by this factory; subclasses override it.
        /// </summary>
        public virtual long Poll(string connectionString, string providerName, string name = null)
        {
            return -1;
        }
    }
}
