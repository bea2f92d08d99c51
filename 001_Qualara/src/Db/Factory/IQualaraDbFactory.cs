namespace Qualara.Db.Factory
{
    /// <summary>
    /// Provides shared connection to database.
    /// </summary>
    public interface IQualaraDbFactory : ICommandTextCacheable
    {
        string ProviderName { get; }

        /// <summary>
        /// Read-only connections may be opened on separate credentials, depending on the
        /// implementation.
        /// </summary>
        IQualaraDbConnection OpenConnection(bool readOnly = false);
        /// <summary>
        /// Lets a caller check for a usable database before trying to open a connection.
        /// </summary>
        bool CanOpenConnection();
    }
}
