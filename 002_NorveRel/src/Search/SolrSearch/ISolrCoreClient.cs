/*
 * Client for Solr cores. It adds, deletes and counts documents, commits, and runs queries that
 * return documents, ids or distinct field values. Most methods take an optional coreName. Unlike
 * the database-side DAO, the filter ids here are strings.
 */
using System.Collections.Generic;

namespace NorveRel.Search.SolrSearch
{
    public interface ISolrCoreClient
    {
        /// <summary>
        /// By default a call makes a Solr soft commit but no hard commit, and useMultipleThreads is
        /// on; the call returns an int.
        /// </summary>
        int AddDocuments(IEnumerable<BaseSolrItem> items, string coreName = null, bool commit = false, bool softCommit = true, bool useMultipleThreads = true);
        bool DeleteItems(SolrItemType? itemType, string coreName = null, ICollection<string> mapSetIds = null, ICollection<string> mapIds = null, ICollection<string> trackIds = null, ICollection<string> trackNames = null);
        int GetItemsCount(SolrItemType? itemType, string coreName = null, ICollection<string> mapSetIds = null, ICollection<string> mapIds = null, ICollection<string> trackIds = null, ICollection<string> trackNames = null);

        bool Commit(string coreName = null);

        /// <summary>
        /// start and maxHits select a page of results, and totalHits is passed by ref to carry back
        /// the overall count.
        /// </summary>
        IEnumerable<BaseSolrItem> SearchDocuments(string query, ref int totalHits, string coreName, int maxHits, ICollection<string> fieldsFilter = null, ICollection<string> sortFields = null, int start = 0);
        IEnumerable<string> SearchIds(string query, string coreName = null, int maxHits = 10000, ICollection<string> sortFields = null, int start = 0);
        /// <summary>
        /// maxCount is optional and can limit how many distinct values are returned.
        /// </summary>
        IEnumerable<string> GetDistinctByField(string query, string distinctField, string coreName = null, long? maxCount = null);
    }
}
