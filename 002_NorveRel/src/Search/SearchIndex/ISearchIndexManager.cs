/*
 * Returns the search index for an index type, reports whether indexing is enabled, and can recheck
 * that.
 */
namespace NorveRel.Search.SearchIndex
{
    public interface ISearchIndexManager
    {
        ISearchIndex GetSearchIndex(SearchIndexType type);
        bool Enabled { get; }
        
        bool RefreshEnabled();
    }
}
