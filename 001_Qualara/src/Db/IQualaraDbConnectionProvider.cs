/*
 * Provider-specific source of ADO.NET connections and connection string builders. It exposes the
 * DbProviderFactory and can clear a connection's pool.
 */
using System.Data.Common;

namespace Qualara.Db
{
    public interface IQualaraDbConnectionProvider : IQualaraDbExtension
    {
        DbProviderFactory ProviderFactory { get; }

        DbConnection CreateDbConnection(string connectionString);
        DbConnectionStringBuilder CreateConnectionStringBuilder();
        void ClearPool(DbConnection connection);
    }
}
