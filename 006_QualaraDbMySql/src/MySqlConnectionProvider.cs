/*
 * Registers MySQL with the shared connection layer. It reports the same provider name as the
 * command helper, exposes MySqlClientFactory for creating connections, and clears connection
 * pools.
 */
using System.Data.Common;
using System.ComponentModel.Composition;
using MySql.Data.MySqlClient;

namespace Qualara.Db.MySql {

  [Export(typeof(IQualaraDbConnectionProvider))]
  public sealed class MySqlConnectionProvider : QualaraDbConnectionProvider {

    public override string ProviderName {
      get { return "MySql.Data.MySqlClient"; }
    }

    public override DbProviderFactory ProviderFactory {
      get { return MySqlClientFactory.Instance; }
    }

    public override void ClearPool(DbConnection connection) {
      // Connections of other types are ignored, so only MySQL pools are ever cleared.
      var sqlCon = connection as MySqlConnection;
      if (sqlCon != null) {
        MySqlConnection.ClearPool(sqlCon);
      }
    }
  }
}
