namespace Qualara.Db.Factory
{
    /// <summary>
    /// A base class for ICrsDbFactories that generate QualaraDb's from a connection string.  Used
    /// when QualaraDb's can be generated on the fly from the same connection string, since QualaraDb
    /// takes a connection string as an argument in the constructor.
    /// </summary>
    public abstract class CrsDbByConnectionStringFactoryBase : CrsDbFactoryBase
    {
        public string ConnectionString { get; private set; }

        protected CrsDbByConnectionStringFactoryBase(string connectionString, string providerName)
            : base (providerName)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Builds the connection string from its parts with the provider's own format, then stores
        /// it like the other constructor.
        /// </summary>
        protected CrsDbByConnectionStringFactoryBase(string user, string password, string database, string server, int? port, string providerName)
            : this(QualaraDb.CreateDbConnectionString(providerName, user, password, 
                database, server, port), providerName)
        {
        }
    }
}
