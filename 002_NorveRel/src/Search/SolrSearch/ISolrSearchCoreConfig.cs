/*
 * Connection settings for a Solr core: URL, core name, username, password and a
 * Windows-authentication switch.
 */
namespace NorveRel.Search.SolrSearch
{
    public interface ISolrSearchCoreConfig
    {
        string Url { get; set; }
        string CoreName { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        bool UseWindowsAuthentication { get; set; }
    }
}
