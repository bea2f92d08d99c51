/*
 * Supplies the System.Data.SQLite provider name and factory to the shared connection-provider
 * base, and is exported through MEF as IQualaraDbConnectionProvider. It also clears SQLite
 * connection pools when asked.
 */
using Qualara.Db;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.SQLite;

namespace Qualara.Db.SQLite
{
    /// <summary>
    /// SQLite数据库连接提供程序
    /// </summary>
    [Export(typeof(IQualaraDbConnectionProvider))]
    public sealed class SQLiteConnectionProvider : QualaraDbConnectionProvider
    {
        /// <inheritdoc/>
        public override string ProviderName => "System.Data.SQLite";

        /// <inheritdoc/>
        public override DbProviderFactory ProviderFactory => SQLiteFactory.Instance;

        /// <inheritdoc/>
        public override void ClearPool(DbConnection connection)
        {
            // Connections of any other type are ignored, so the call does nothing for them.
            if (connection is SQLiteConnection sqlConn)
            {
                SQLiteConnection.ClearPool(sqlConn);
            }
        }
    }
}
