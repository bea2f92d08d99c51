/*
 * Provides connections through the managed Oracle client factory. ClearPool empties the driver's
 * pool only for an OracleConnection and ignores any other connection.
 */
using System.ComponentModel.Composition;
using System.Data.Common;

using Oracle.ManagedDataAccess.Client;

namespace Qualara.Db.ManagedOracle
{

    [Export(typeof(IQualaraDbConnectionProvider))]
    public sealed class ManagedOracleConnectionProvider : QualaraDbConnectionProvider
    {
        /// <summary>
        /// Runs once, before the class is first used, and sets driver-wide defaults for all
        /// connections: load balancing off, HA events on and a 3600-second command timeout.
        /// </summary>
        static ManagedOracleConnectionProvider()
        {
            OracleConfiguration.LoadBalancing = false;
            OracleConfiguration.HAEvents = true;
            OracleConfiguration.CommandTimeout = 3600;
        }

        public override string ProviderName => "Oracle.ManagedDataAccess.Client";

        public override DbProviderFactory ProviderFactory => OracleClientFactory.Instance;

        public override void ClearPool(DbConnection connection)
        {
            if (connection is OracleConnection oracleConnection)
            {
                OracleConnection.ClearPool(oracleConnection);
            }
        }
    }
}
