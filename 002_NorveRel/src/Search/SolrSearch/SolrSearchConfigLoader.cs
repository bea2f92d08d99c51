using NorveRel.Config;
using JetBrains.Annotations;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace NorveRel.Search.SolrSearch
{
    /// <summary>
    /// Specialized SolrSearch configuration loader to read config from app.config file and from config.json.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentlySynchronizedField")]
    [AppConfig]
    [UsedImplicitly]
    public class SolrSearchConfigLoader
    {
        /// <summary>
        /// Path to the app config section with SolrSearch config.
        /// </summary>
        public const string CONFIG_SECTION_PATH = "SolrSearchSettings";

        /// <summary>
        /// This may be null. In that case LoadConfig returns null and ResourceConfig stays null
        /// until SetConfig is called.
        /// </summary>
        private readonly ConnectionGroupManager connectionGroupManager;

        private SolrSearchResourceConfig _config;
        public SolrSearchResourceConfig ResourceConfig
        {
            get
            {
                // A null result is not cached, so the next read tries the load again. There is no
                // locking: concurrent first reads may each load.
                if (_config == null)
                {
                    _config = LoadConfig(connectionGroupManager);
                }

                return _config;
            }
        }

        /// <summary>
        /// This replaces any cached value. Passing null makes the next read load again.
        /// </summary>
        public void SetConfig(SolrSearchResourceConfig config)
        {
            this._config = config;
        }

        /// <param name="cgm">
        /// A ConnectionGroupManager instance to resolve local config from.
        /// If null then all implementations will fallback to the default config location (from app.congif file).
        /// </param>
        public SolrSearchConfigLoader(ConnectionGroupManager cgm = null)
        {
            connectionGroupManager = cgm;
            _config = null;
        }
        
        /// <summary>
        /// Imperative reader from App.Config section.
        /// </summary>
        /// <returns></returns>
        public static SolrSearchResourceConfig ReadAppConfig()
        {
            // A missing section or Enabled=false both yield null, so callers can't tell the two
            // apart.
            if (ConfigurationManager.GetSection(CONFIG_SECTION_PATH) is SolrSearchConfSection section && section.Enabled)
            {
                return new SolrSearchResourceConfig()
                {
                    Name = "SolrSearch",
                    Description = "Solr search loaded from app.config",
                    ReadOnly = false,
                    Url = section.ServerUrl,
                    CoreName = section.CoreName,
                    Username = section.Username,
                    Password = section.Password,
                    UseWindowsAuthentication = section.UseWindowsAuthentication
                };
            }

            return null;
        }

        private SolrSearchResourceConfig LoadConfig(ConnectionGroupManager cgm)
        {
            // The true argument is passed to ConnectionGroupManager.Get. Its meaning is not shown
            // here.
            return cgm?.Get<SolrSearchResourceConfig>(true);
        }

        /// <summary>
        /// Imperative reader from App.Config section.
        /// </summary>
        /// <returns></returns>
        [AppConfig]
        [UsedImplicitly]
        public static bool ReadAppConfig(ResourceConfigFile file, ResourceConfigGroup group)
        {
            // Returning false adds nothing to the group. On true, the app.config connection is
            // appended to group.Connections.
            var config = ReadAppConfig();
            if (config == null)
            {
                return false;
            }

            group.Connections.Add(config);
            return true;
        }
    }
}
