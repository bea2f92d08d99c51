/*
 * Holds the connection settings for one Solr search resource, as built by SolrSearchConfigLoader
 * from app.config or obtained from a ConnectionGroupManager. Url and ServerUrl share one value.
 */
using Qualara.Config;
using NorveRel.Config;
using JetBrains.Annotations;
using System;

namespace NorveRel.Search.SolrSearch
{
    [TypeCode("SolrSearch")]
    public class SolrSearchResourceConfig : ResourceConfigImpl, ISolrSearchCoreConfig, IWebResourceConfig
    {
        public string ServerUrl { get; set; }
        public string Url { get => ServerUrl; set => ServerUrl = value; }

        public string CoreName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool UseWindowsAuthentication { get; set; }

        [UsedImplicitly]
        [Obsolete("Required for old-format config.json files")]
        public bool AsyncBuild { get; set; }
        [UsedImplicitly]
        [Obsolete("Required for old-format config.json files")]
        public UpdateMode UpdateMode { get; set; }

        /// <summary>
        /// New instances are writable and get a 600000 ms (ten-minute) timeout unless the caller
        /// changes it.
        /// </summary>
        public SolrSearchResourceConfig()
        {
            ReadOnly = false;
            TimeoutMillis = 600_000;
        }
    }
}
