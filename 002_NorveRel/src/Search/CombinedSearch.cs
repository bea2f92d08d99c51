using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Db;
using Qualara.Db.Factory;
using Qualara.Db.Query;
using Qualara.Threading;

namespace NorveRel.Search
{
    /// <summary>
    /// Performs search for a given kind of marker. This is a general class used by several implementations.
    /// </summary>
    /// <typeparam name="TQuery">search query type</typeparam>
    /// <typeparam name="TResult">search result type</typeparam>
    public static class CombinedSearch<TQuery, TResult>
        where TQuery : SearchQuery
        where TResult : SearchHit, IEquatable<TResult>, IComparable<TResult>
    {
        private const int MAX_SEARCH_THREADS = 10;

        public const int SUPER_LONG_LIST_THRESHOLD = 500000;

        /// <summary>
        /// Build search query from input IDs
        /// </summary>
        /// <param name="ids">list of input IDs</param>
        /// <param name="searchQuery">Search query</param>
        /// <param name="addOrder">if results need to be ordered</param>
        /// <returns></returns>
        public delegate SimpleQueryBuilder IdQueryBuilder(IEnumerable<NumId> ids, TQuery searchQuery,
            bool addOrder = false);

        /// <summary>
        /// Build search queries from keywords
        /// </summary>
        /// <param name="wildCardKeywords">keywords with wildcards*</param>
        /// <param name="noWildCardKeywords">exact keywords</param>
        /// <param name="searchQuery">search query</param>
        /// <param name="containsFilter">The contains filter to use if needed</param>
        /// <returns></returns>
        public delegate IList<SimpleQueryBuilder> KeywordQueryBuilder(IList<string> wildCardKeywords,
            IList<string> noWildCardKeywords, TQuery searchQuery, ISqlContainsFilter containsFilter);


        /// <summary>
        /// Delegate signature for the function that does the actual connection to the database, converts the resulting rows into result objects,
        /// and stuffs them into the specified result collection, adding the converted values to the result collection.
        /// To remove duplicates, the result collection may be of a class that handles that, e.g. <see cref="HashSet{T}"/>.
        /// </summary>
        /// <param name="conn">do not open/close the connection, that happens elsewhere</param>
        /// <param name="queryString">the query that was built</param>
        /// <param name="parameters">the parameters built for bind variables in the query</param>
        /// <param name="searchQuery">the original query</param>
        /// <param name="results">the output set where the converted result objects should be added as they are iterated from the cursor</param>
        /// <param name="status">allows consumers to monitor the task's percent completion, can be null</param>
        public delegate void SearchResults(IQualaraDbConnection conn, string queryString, object[] parameters,
            TQuery searchQuery, ICollection<TResult> results, ICancellableTask status);

        /// <summary>
        /// Search by keywords
        /// </summary>
        /// <param name="dbFactory"></param>
        /// <param name="searchQuery"></param>
        /// <param name="idQueryBuilder"></param>
        /// <param name="keywordQueryBuilder"></param>
        /// <param name="searchResults"></param>
        /// <param name="getContainsFilter"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static IEnumerable<TResult> SearchByKeywords(IQualaraDbFactory dbFactory, TQuery searchQuery,
            IdQueryBuilder idQueryBuilder, KeywordQueryBuilder keywordQueryBuilder,
            SearchResults searchResults, Func<ISqlContainsFilter> getContainsFilter, ICancellableTask status = null)
        {
            //
            // get the list of IDs; return empty set if empty
            //
            SearchUtils.SplitKeywordList(searchQuery.KeywordsArray,
                out IList<string> noWildCardKeywords, out IList<string> inexactKeywords);

            // these are for parallel fetching
            IEnumerator<IEnumerable<NumId>> idsEnumerator = null;
            if (searchQuery.Ids is { Count: > 0 })
            {
                // Each list is cut into chunks sized for an IN clause, and one round of the loop
                // consumes one chunk from each.
                idsEnumerator = QueryUtils.SplitInClause(searchQuery.Ids).GetEnumerator();
            }

            IEnumerator<IEnumerable<string>> inexactWordEnumerator = null;
            if (inexactKeywords is { Count: > 0 })
            {
                inexactWordEnumerator = QueryUtils.SplitInClause(inexactKeywords).GetEnumerator();
            }

            IEnumerator<IEnumerable<string>> wordEnumerator = null;
            if (noWildCardKeywords is { Count: > 0 })
            {
                wordEnumerator = QueryUtils.SplitInClause(noWildCardKeywords).GetEnumerator();
            }

            var tasks = new List<SearchTask>();
            ICollection<TResult> result;
            // Very long keyword lists are merged into a SortedSet and shorter ones into a HashSet;
            // both drop duplicates through the hit's own equality.
            if (searchQuery.KeywordsArray.Length <= SUPER_LONG_LIST_THRESHOLD)
            {
                result = new HashSet<TResult>();
            }
            else
            {
                result = new SortedSet<TResult>();
            }

            // The loop ends when a round has neither an ID chunk nor a keyword chunk left; a round
            // with IDs but no keywords queries the IDs alone.
            while (true)
            {
                IList<NumId> ids = idsEnumerator != null && idsEnumerator.MoveNext()
                    ? idsEnumerator.Current.ToList()
                    : null;
                SimpleQueryBuilder idsQuery = null;
                if (ids is { Count: > 0 })
                {
                    idsQuery = idQueryBuilder(ids, searchQuery);
                }

                IList<string> wildKeywords = inexactWordEnumerator != null && inexactWordEnumerator.MoveNext()
                    ? inexactWordEnumerator.Current.ToList()
                    : null;
                IList<string> noWildKeywords = wordEnumerator != null && wordEnumerator.MoveNext()
                    ? wordEnumerator.Current.ToList()
                    : null;

                if ((wildKeywords == null || wildKeywords.Count == 0) &&
                    (noWildKeywords == null || noWildKeywords.Count == 0))
                {
                    if (idsQuery == null)
                    {
                        break;
                    }

                    tasks.Add(new SearchTask(dbFactory, idsQuery, searchQuery));
                    continue;
                }

                // Creates a search query from the keyword(s).
                IList<SimpleQueryBuilder> queryBuilders = keywordQueryBuilder(noWildKeywords, wildKeywords,
                    searchQuery, getContainsFilter());
                // A null builder list from the delegate stops building, and tasks queued so far
                // still run.
                if (queryBuilders == null)
                {
                    break;
                }

                if (idsQuery != null)
                {
                    // The ID query goes first in each round.
                    queryBuilders.Insert(0, idsQuery);
                }

                foreach (SimpleQueryBuilder queryBuilder in queryBuilders)
                {
                    tasks.Add(new SearchTask(dbFactory, queryBuilder, searchQuery));
                }
            }

            // With no factory no query runs and the result stays empty.
            if (dbFactory != null)
            {
                // execute models in parallel
                foreach (ICollection<TResult> taskResult in tasks.ParallelExecute((task, cancellableTask) =>
                    {
                        using IQualaraDbConnection c = dbFactory.OpenConnection(true);
                        string queryString = task.QueryBuilder.BuildSql();
                        object[] parameters = task.QueryBuilder.BuildBindVars();
                        // Each task fills its own set, so worker threads never write to the shared
                        // result; merging happens on the calling thread.
                        ICollection<TResult> taskResults = new HashSet<TResult>(); // for this task
                        searchResults(c, queryString, parameters, task.Query, taskResults, cancellableTask);
                        return taskResults;
                    }, status, MAX_SEARCH_THREADS))
                {
                    result.AddRange(taskResult);
                }
            }

            return result;
        }


        /// <summary>
        /// Search task
        /// </summary>
        private class SearchTask
        {
            /// <summary>
            /// CRS DB factory
            /// </summary>
            public readonly IQualaraDbFactory QualaraDbFactory;

            /// <summary>
            /// Build Sql query
            /// </summary>
            public readonly SimpleQueryBuilder QueryBuilder;

            /// <summary>
            /// The original query passed on to the results delegate.
            /// </summary>
            public readonly TQuery Query;

            public SearchTask(IQualaraDbFactory crsDbFactory, SimpleQueryBuilder queryBuilder, TQuery query)
            {
                QualaraDbFactory = crsDbFactory;
                QueryBuilder = queryBuilder;
                Query = query;
            }
        }
    }
}
