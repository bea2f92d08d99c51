/*
 * Extends the command-line tool with database parameters and builds a connection factory once
 * initialization finishes. The constructors register the connection, organism, map set, track and
 * qualifier parameters and mark ConnectionName as required. FinishInit then resolves that name,
 * first in the application .config connection strings and then in the parameters' Connections
 * list, and wraps the match in a ThreadLocalDbFactory. Dispose releases that factory when it is
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Qualara.Db.Factory;
using Qualara.IO;
namespace NorveRel.CommandLine
{
    public class CommandLineDbTool<TDbParameters> : CommandLineTool<TDbParameters>, IDisposable where TDbParameters : DbToolParametersBase, new ()
    {
        /// <summary>
        /// Number of threaded connections created by client tools for database access
        /// </summary>
        public const int CONNECTION_POOL_SIZE = 10;

        public IQualaraDbFactory DbFactory { get; private set; }

        public CommandLineDbTool(string greetingsMessage = null) : base(greetingsMessage)
        {
            AddDefaultParameters();
        }

        protected CommandLineDbTool(IMessageLogger logger, string greetingsMessage = null)
            : base(logger, greetingsMessage)
        {
            AddDefaultParameters();
        }

        private void AddDefaultParameters()
        {
            AddParameter("ConnectionName", (TDbParameters cfg, string v) => { cfg.ConnectionName = v; });
            AddParameter("OrganismNameOrId", (TDbParameters cfg, string v) => { cfg.OrganismNameOrId = v; });
            AddParameter("MapSetAccessionOrId", (TDbParameters cfg, string v) => { cfg.MapSetAccessionOrId = v; });
            AddParameter("TrackName", (TDbParameters cfg, string v) => { cfg.TrackName = v; });
            // Splits on commas into a set without trimming. Duplicates collapse: "a,b,a" gives {a,
            // b}, while "a, b" gives "a" and " b". An empty value throws.
            AddParameter("Qualifiers", (TDbParameters cfg, string v) =>
            {
                if (string.IsNullOrEmpty(v))
                    throw new Exception("Qualifiers list is empty");
                try {
                    var set = new HashSet<string>();
                    foreach (var item in v.Split(','))
                        set.Add(item);
                    cfg.Qualifiers = set;
                } catch (Exception ex) {
                    throw new Exception("Failed to parse qualifiers list", ex);
                }
            });

            SetParameterRequired("ConnectionName", string.Format(
                "Please specify the connection name (in command line using parameter '{0}', or in JSON using 'ConnectionName'). It should match the name of the connection string in the config/json file",
                GetPatternFirstItemWithPrefix(ToolReservedParameters.DbConnection)));
        }

        /// <summary>
        /// ConnectionName stays registered, because FinishInit needs it to build the factory.
        /// </summary>
        public override void RemoveDefaultParameters(bool keepDebugAndVerbose = false)
        {
            base.RemoveDefaultParameters(keepDebugAndVerbose);
            RemoveParameter("OrganismNameOrId");
            RemoveParameter("MapSetAccessionOrId");
            RemoveParameter("TrackName");
            RemoveParameter("Qualifiers");
        }

        protected override void FinishInit()
        {
            base.FinishInit();
            // Runs after base.FinishInit, so the factory is built from the ConnectionName value in
            // place at that point.
            DbFactory = CreateDbFactory(Parameters.ConnectionName);
        }

        /// <summary>
        /// A .config entry wins over a JSON entry of the same name, and the JSON match on Name is
        /// exact and case-sensitive. Both paths pass CONNECTION_POOL_SIZE and the entry's provider
        /// name.
        /// </summary>
        protected virtual IQualaraDbFactory CreateDbFactory(string connectionString)
        {
            var sqlConnStr = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None)
                .ConnectionStrings?.ConnectionStrings[connectionString];
            if (sqlConnStr != null)
                return new ThreadLocalDbFactory(sqlConnStr.ConnectionString, CONNECTION_POOL_SIZE, sqlConnStr.ProviderName);

            var toolConnection = Parameters.Connections?.FirstOrDefault(x => connectionString.Equals(x.Name));
            if (toolConnection != null)
                return new ThreadLocalDbFactory(toolConnection.ConnectionString, CONNECTION_POOL_SIZE, toolConnection.Provider);

            throw new Exception("Neither application .config file nor JSON file have connection string named '" + connectionString + "'");
        }

        /// <summary>
        /// Does nothing when the factory was never created or is not disposable.
        /// </summary>
        public void Dispose()
        {
            (DbFactory as IDisposable)?.Dispose();
        }
    }
}
