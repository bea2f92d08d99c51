/*
 * Reads the Solr search settings from an app.config section. Each property is backed by the
 * ConfigurationSection indexer under its attribute name and falls back to the declared default
 * when the attribute is absent. SolrSearchConfigLoader.ReadAppConfig fetches this section by its
 * path. Only when Enabled is true does it copy the server URL, core name and credential settings
 * into a SolrSearchResourceConfig.
 */
using System.Configuration;

namespace NorveRel.Search.SolrSearch
{
    public class SolrSearchConfSection : ConfigurationSection, ISolrSearchCoreConfig
    {
        public SolrSearchConfSection()
        {
        }

        /// <summary>
        /// The default of false makes SolrSearchConfigLoader.ReadAppConfig ignore the section and
        /// return null.
        /// </summary>
        [ConfigurationProperty("Enabled", DefaultValue=false, IsRequired = false)]
        public bool Enabled
        {
            get { return ((bool)(this["Enabled"])); }
            set { this["Enabled"] = value; }
        }

        /// <summary>
        /// This is marked required, so the configuration system rejects a section element that
        /// omits ServerUrl. The same holds for CoreName.
        /// </summary>
        [ConfigurationProperty("ServerUrl", DefaultValue= "http://localhost:8983/solr", IsRequired = true)]
        public string ServerUrl
        {
            get { return ((string)(this["ServerUrl"])); }
            set { this["ServerUrl"] = value; }
        }

        /// <summary>
        /// This is an alias for ServerUrl, so reads and writes go through the same "ServerUrl"
        /// entry.
        /// </summary>
        public string Url
        {
            get { return ServerUrl; }
            set { ServerUrl = value; }
        }

        [ConfigurationProperty("CoreName", DefaultValue = "corename", IsRequired = true)]
        public string CoreName
        {
            get { return ((string)(this["CoreName"])); }
            set { this["CoreName"] = value; }
        }

        [ConfigurationProperty("Username", DefaultValue = "Anonynomus", IsRequired = false)]
        public string Username
        {
            get { return ((string)(this["Username"])); }
            set { this["Username"] = value; }
        }

        [ConfigurationProperty("Password", DefaultValue = "", IsRequired = false)]
        public string Password
        {
            get { return ((string)(this["Password"])); }
            set { this["Password"] = value; }
        }

        [ConfigurationProperty("UseWindowsAuthentication", DefaultValue = false, IsRequired = false)]
        public bool UseWindowsAuthentication
        {
            get { return ((bool)(this["UseWindowsAuthentication"])); }
            set { this["UseWindowsAuthentication"] = value; }
        }

        [ConfigurationProperty("AsyncBuild", DefaultValue = true, IsRequired = false)]
        public bool AsyncBuild
        {
            get { return ((bool)(this["AsyncBuild"])); }
            set { this["AsyncBuild"] = value; }
        }

        [ConfigurationProperty("SoftCommit", DefaultValue = true, IsRequired = false)]
        public bool SoftCommit
        {
            get { return ((bool)(this["SoftCommit"])); }
            set { this["SoftCommit"] = value; }
        }

        /// <summary>
        /// The default of 600000 ms is ten minutes, the same timeout SolrSearchResourceConfig sets
        /// in its constructor.
        /// </summary>
        [ConfigurationProperty("TimeoutMillis", DefaultValue = 600000, IsRequired = false)]
        public int TimeoutMillis
        {
            get { return ((int)(this["TimeoutMillis"])); }
            set { this["TimeoutMillis"] = value; }
        }

        /// <summary>
        /// 2_000 is a digit-separated literal for 2000.
        /// </summary>
        [ConfigurationProperty("UpdatePortionLength", DefaultValue = 2_000, IsRequired = false)]
        public int UpdatePortionLength
        {
            get { return ((int)(this["UpdatePortionLength"])); }
            set { this["UpdatePortionLength"] = value; }
        }
    }
}
