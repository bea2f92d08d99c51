/*
 * Tests that JsonResourceConfigDao reads a resource config file from JSON text. Dao() builds the
 * DAO the way the environment does, with a lenient ConfigParser that has type codes registered
 * from DbResourceConfig, GarvanorEnvironment and JsonResourceConfigDao. Text() wraps each test's
 * JSON in an in-memory UTF-8 stream. The last test passes a loaded file to a
 * WebConnectionGroupManager and checks that a connection requested before LoadConfig arrives once
 * it runs.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvtaTo.Config;
using EvtaTo.IoC;
using NorveRel.Config;
using NorveRel.Config.ConfigParser;
using Qualara.Exceptions;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class JsonResourceConfigDaoTests
    {
        /// <summary>The reader as the environment sets it up for the external config file.</summary>
        private static JsonResourceConfigDao Dao()
        {
            var parser = new ConfigParser<ResourceConfigFile> { Lenient = true };
            // Registering these type codes lets a connection's "type" field pick the class it is
            // read into: in the first test, "Api" gives an ApiResourceConfig.
            ConfigParserUtils.RegisterTypeCodeInfos(parser, ConfigUtils.InitTypeCodes(typeof(DbResourceConfig), typeof(GarvanorEnvironment), typeof(JsonResourceConfigDao)));
            return new JsonResourceConfigDao { JsonParser = parser };
        }

        private static MemoryStream Text(string json) => new MemoryStream(Encoding.UTF8.GetBytes(json));

        [Fact]
        public void TheExternalConfigFileGivesItsGroupsWithConnectionsOfTheTypesTheirCodesName()
        {
            var file = Dao().LoadConfigFile(Text(
                "{\"Groups\": [{\"Name\": \"Default\", \"Connections\": [" +
                "{\"type\": \"Api\", \"Name\": \"API.local\", \"Url\": \"http://127.0.0.1:8080/api\"}]}]}"));

            var group = Assert.Single(file.Groups);
            Assert.Equal("Default", group.Name);
            var api = Assert.IsType<ApiResourceConfig>(Assert.Single(group.Connections));
            Assert.Equal("http://127.0.0.1:8080/api", api.Url);
        }

        [Fact]
        public void AFileThatDoesNotParseIsAnError()
        {
            // The text stops partway through an object, so parsing fails, and the test expects
            // that failure as a QualaraException.
            Assert.Throws<QualaraException>(() => Dao().LoadConfigFile(Text("{\"Groups\": [ {\"Name\": ")));
        }

        [Fact]
        public void AConnectionAskedForBeforeTheFileIsLoadedComesOnceItIs()
        {
            var file = Dao().LoadConfigFile(Text(
                "{\"Groups\": [{\"Name\": \"Default\", \"Connections\": [" +
                "{\"type\": \"Db\", \"Name\": \"DB.local\", \"ConnectionString\": \"Server=localhost\"}]}]}"));
            using (var manager = new WebConnectionGroupManager())
            using (var asking = new ManualResetEventSlim())
            {
                // The task sets the event just before it calls Get, so Wait returns only after the
                // request is under way. The 200 ms sleep gives Get time to start waiting before
                // LoadConfig runs.
                var asked = Task.Run(() => { asking.Set(); return manager.Get<DbResourceConfig>(); });
                asking.Wait();
                Thread.Sleep(200);
                manager.LoadConfig(file);

                // Reading Result blocks until Get returns. The ?. makes a null result fail this
                // equality instead of throwing.
                Assert.Equal("DB.local", asked.Result?.Name);
            }
        }
    }
}
