/*
 * Caches the Solr configuration read from a SolrCoreClient. The constructor loads it at once, and
 * CheckConfig retries the load once when the cached value is null.
 */
using NorveRel.Search.SolrSearch;
using Qualara.IO;

namespace EvtaTo.Search.SolrSearch
{
    public class SolrConfigManager
    {
        private SolrCoreClient SolrClient { get; set; }
        public SolrConfig Config { get; set; }
        public IQualaraDbSolrItemDao CrsDbSolrDao { get; set; }
        public IMessageLogger Logger { get; set; }

        public SolrConfigManager(SolrCoreClient solrClient, IQualaraDbSolrItemDao solrDao) {
            SolrClient = solrClient;
            CrsDbSolrDao = solrDao;
            ReloadConfig();
        }

        public void ReloadConfig() {
            // Asks the client for its config with a null argument and replaces Config with
            // whatever it returns, including null.
            Config = SolrClient.GetConfig(null);
        }

        /// <summary>
        /// Returns false only when both the cached config and one fresh reload are null. No reload
        /// happens while a config is held.
        /// </summary>
        public bool CheckConfig() {
            if (Config == null) {
                ReloadConfig();
                if (Config == null) {
                    return false;
                }
            }
            return true;
        }
    }
}
