/*
 * Base for database provider plugins. A subclass supplies the factory and pool clearing, and the
 * shared methods build connections and connection-string builders from that factory.
 */
using System.Data.Common;

namespace Qualara.Db {
	public abstract class QualaraDbConnectionProvider: IQualaraDbConnectionProvider {
		#region IQualaraDbConnectionProvider Members

		public abstract string ProviderName { get; }

		public abstract DbProviderFactory ProviderFactory { get; }

		/// <summary>
		/// Returns null for a null string, or when the factory returns none or throws.
		/// </summary>
		public DbConnection CreateDbConnection(string connectionString) {
			DbConnection connection = null;
			if (connectionString != null) {
				try {
					connection = ProviderFactory.CreateConnection();
					if (connection != null) {
						connection.ConnectionString = connectionString;
					}
				} catch {
					connection = null;
				}
			}
			return connection;
		}

		public DbConnectionStringBuilder CreateConnectionStringBuilder() {
			return ProviderFactory.CreateConnectionStringBuilder();
		}

		public abstract void ClearPool(DbConnection connection);

		#endregion



	}
}
