/*
 * Search index of BaseIndexItem documents. It adds documents, deletes them all or by map set or
 * group key, searches by query and fetches documents by id. UpdateMode chooses between appending
 * and overwriting. RefreshNumberOfDocuments is there to update the count that NumberOfDocuments
 * reports.
 */
using Qualara.Db;
using System.Collections.Generic;
using System.Threading;
using NorveRel.Search;

namespace NorveRel.Search.SearchIndex
{
    public interface ISearchIndex
    {
        int NumberOfDocuments { get; }
        void RefreshNumberOfDocuments();

        UpdateMode UpdateMode { get; set; }

        /// <summary>
        /// The number of the items updated in the storage
        /// </summary>
        int UpdatedItems { get; }

        /// <summary>
        /// Returns an int; the optional token source gives the call a way to be cancelled.
        /// </summary>
        int AddDocuments(IEnumerable<BaseIndexItem> items, CancellationTokenSource tokenSource = null);

        bool DeleteAll();

        bool DeleteMapSets(IList<string> mapSets);
        bool DeleteGroupKey(string groupKey);

        /// <summary>
        /// totalHits is passed by ref so the full hit count can come back while the result holds at
        /// most maxHits items, 10000 by default.
        /// </summary>
        IEnumerable<BaseIndexItem> SearchDocuments(SearchQuery query, ref int totalHits, int maxHits = 10000);

        /// <summary>
        /// The new() constraint means T must have a public parameterless constructor.
        /// </summary>
        IEnumerable<T> GetDocumentsById<T>(IEnumerable<NumId> IdList) where T : BaseIndexItem, new();
    }
}
