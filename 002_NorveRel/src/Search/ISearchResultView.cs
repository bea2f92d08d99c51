/*
 * View for search results: it reports which results and subjects it can handle, displays or
 * updates a result, shows that a search was cancelled, and exposes busy and auto-search state.
 */
namespace NorveRel.Search
{
    public interface ISearchResultView
    {
        bool CanDisplaySearchResult(ISearchResult result);
        bool CanSearchSubject(SearchSubject subject);

        bool DisplaySearchResult(ISearchResult result);

        void UpdateResults(ISearchResult result);
        void DisplaySearchCancelled();

        bool AutoSearch { get; set; }
        string HelpAnchor { get; }
        bool Busy { get; set; }
    }
}
