/*
 * Runs searches across a chain of search DAOs given at construction, handing each call to the base
 * class's Execute and AvailableDaos. Cancellation and query validation are checked here, before
 * any DAO is called.
 */
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using log4net;

namespace NorveRel.Search {
	public class ChainedSearchDao : ChainedDao<ISearchDao>, ISearchDao {
		/// <summary>
		/// Default for maxHits when a caller leaves it out.
		/// </summary>
		private const int MAX_SEARCH_HITS = 10000;
		public ChainedSearchDao(params ISearchDao[] daos) : base(daos) {
		}
		/// <summary>
		/// Checks the cancellation token both before and after delegating, so a task cancelled
		/// during the search returns null rather than a result. An invalid query returns Success
		/// false without reaching any DAO.
		/// </summary>
		public SearchResult ExecuteSearch(SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS, bool stopOnNoResults = true) {
			if (status != null && status.IsCancelled()) {
				return null;
			}
			if (!SearchUtils.Validate(query)) {
				return new SearchResult { Query = query, Success = false };
			}
			var result=Execute(d => d.ExecuteSearch(query, status, maxHits, stopOnNoResults));
			if (status != null && status.IsCancelled()) {
				return null;
			}
			return result;
		}
		public bool RequiresMapSetId(SearchQuery query) {
			// A null DAO entry counts as not needing a map set id, because of the ?. and == true
			// test.
			return AvailableDaos.Any(d => d?.RequiresMapSetId(query)==true);
		}
		/// <summary>
		/// One fast DAO is enough here, unlike the metadata chain, which needs every DAO to be
		/// fast.
		/// </summary>
		public bool IsFast => AvailableDaos.Any(d => d.IsFast);
	}
}
