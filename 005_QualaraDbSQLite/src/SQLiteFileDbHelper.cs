/*
 * Creates an empty SQLite database file for the shared file-database helper base, and is exported
 * through MEF as IQualaraFileDbHelper.
 */
using Qualara.Db;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.IO;

namespace Qualara.Db.SQLite
{
    /// <summary>
    /// SQLite数据库文件操作类
    /// </summary>
    [Export(typeof(IQualaraFileDbHelper))]
    public sealed class SQLiteFileDbHelper : QualaraFileDbHelperBase
    {
        private const string DB_SUFFIX = ".db";

        /// <inheritdoc/>
        public override string ProviderName => "System.Data.SQLite";

        /// <inheritdoc/>
        public override void CreateDatabase(string dbName, string path)
        {
            // The target is path joined with dbName plus the suffix: dbName "orders" and path
            // "data" give data/orders.db, with the platform's own separator.
            SQLiteConnection.CreateFile(Path.Combine(path, dbName + DB_SUFFIX));
        }
    }
}
