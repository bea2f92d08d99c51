/*
 * Reads a ConnectionCredentials section from a temporary config file into a CredentialsManager.
 * The checks cover pool size, user credentials, setting and clearing a key, and falling back to
 * the default connection. CredentialsChanged reports the key of each set. ConcurrentDbFactory is
 * checked for whether it can open a connection. It is also checked to see that a failed open
 * releases its single pool slot, so a second open fails as well instead of blocking.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Qualara.Config;
using Qualara.Db.Factory;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    /// <summary>
    /// Credentials read from a ConnectionCredentials section and set under their keys, and the
    /// one-connection-string manager that the database factories make.
    /// </summary>
    public class CredentialsManagerTests
    {
        /// <summary>
        /// Passes the configuration section to the base constructor and adds nothing else.
        /// </summary>
        class ConfiguredManager : CredentialsManager
        {
            public ConfiguredManager(ConfigurationSection section) : base(section) { }
        }

        /// <summary>
        /// The section names Main as the default and Sys as the system connection. It lists three
        /// credentials and one API server, with a pool size of 7.
        /// </summary>
        const string Config =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
            "<section name=\"ConnectionCredentials\" type=\"EvtaTo.Config.ConnectionCredentialsSection, EvtaTo\" />" +
            "</configSections><ConnectionCredentials DefaultConnection=\"Main\" SystemConnection=\"Sys\" PoolSize=\"7\"><Credentials>" +
            "<add Name=\"Main\" Label=\"Main db\" ProviderName=\"MySql.Data.MySqlClient\" ConnectionString=\"Server=a\" ApiServerName=\"API.Web\" AutoParallel=\"true\" />" +
            "<add Name=\"Sys\" ConnectionString=\"Server=s\" />" +
            "<add Name=\"Other\" ConnectionString=\"Server=o\" />" +
            "</Credentials><ApiServers><add Name=\"Web\" Url=\"http://localhost:1/\" /></ApiServers></ConnectionCredentials></configuration>";

        /// <summary>
        /// The XML has to sit in a file because OpenMappedExeConfiguration reads from a path. The
        /// temporary file is not deleted here.
        /// </summary>
        static ConfigurationSection Section()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, Config);
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
            return config.GetSection(CredentialsManager.SECTION_NAME);
        }

        [Fact]
        public void ConfiguredConnectionsAreSetUnderTheirKeys()
        {
            var manager = new ConfiguredManager(Section());
            string changedKey = null;
            manager.CredentialsChanged += (s, e) => changedKey = e.Key;

            Assert.Equal(7, manager.PoolSize);
            // The base manager makes DB credentials only; the system connection is not the user's.
            Assert.Empty(manager.GetAllCredentials("API"));
            // Sys is left out because it is the system connection, so only Main and Other are user
            // credentials.
            Assert.Equal(new[] { "Main", "Other" }, manager.GetUserCredentials("DB").Select(kvp => kvp.Key));

            // Passing SYSTEM_KEY with no name selects the configured system connection. The event
            // reports the key "System" and the credentials carry Sys's string "Server=s".
            Assert.True(manager.SetCredentials(CredentialsManager.SYSTEM_KEY, null, null, "DB"));
            Assert.Equal("System", changedKey);
            Assert.Equal("Server=s", manager.GetCredentials("System", "DB").ConnectionString);

            // An unknown name falls back to the configured default.
            var picked = manager.PickDefaultCredentials("DB", "Missing");
            Assert.Equal("Main db", picked.Label);
            // An empty name returns the same instance that PickDefaultCredentials chose, not a
            // copy. It keeps Main's AutoParallel and provider.
            var db = (DbConnectionCredentials) manager.GetDbConnectionCredentials("", false);
            Assert.Same(picked, db);
            Assert.True(db.AutoParallel);
            Assert.Equal("MySql.Data.MySqlClient", db.ProviderName);

            manager.ClearCredentials("", "DB");
            Assert.Null(manager.GetSelectedCredentials("DB"));
            // There is no credential named Missing, so setting it under API fails and returns
            // false.
            Assert.False(manager.SetCredentials("", "Missing", null, "API"));
        }

        [Fact]
        public void FactoryFromConnectionStringOpensOnlyWithOne()
        {
            // Only the presence of a connection string differs between the two factories. A null
            // string can't open.
            using (var factory = new ConcurrentDbFactory("Server=localhost", 1, "MySql.Data.MySqlClient"))
                Assert.True(factory.CanOpenConnection());
            using (var factory = new ConcurrentDbFactory(null, 1, "MySql.Data.MySqlClient"))
                Assert.False(factory.CanOpenConnection());
        }

        [Fact]
        public void AFailedOpenGivesItsPoolLeaseBack()
        {
            // a database that refuses the connection, and a pool of one
            using (var factory = new ConcurrentDbFactory("Server=localhost;Port=1;Database=garvanor;Uid=garvanor;Pwd=garvanor", 1, "MySql.Data.MySqlClient"))
            {
                // Port 1 refuses the connection, so the open throws while it holds the pool's only
                // lease.
                Assert.ThrowsAny<Exception>(() => factory.OpenConnection());
                // the second open fails the same way instead of waiting for the one lease for ever
                var second = Task.Run(() => Assert.ThrowsAny<Exception>(() => factory.OpenConnection()));
                Assert.True(second.Wait(TimeSpan.FromSeconds(10)));
            }
        }
    }
}
