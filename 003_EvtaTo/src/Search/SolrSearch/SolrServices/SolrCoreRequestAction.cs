/*
 * Names the Solr core admin actions STATUS, RELOAD and CREATE.
 */
namespace EvtaTo.Search.SolrSearch.SolrServices
{
    public enum SolrCoreRequestAction
    {
		STATUS,
		RELOAD,
		CREATE,
	}
}
