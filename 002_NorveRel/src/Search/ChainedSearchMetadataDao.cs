/*
 * Serves search metadata, such as organism qualifiers, marker search setup, map lookups, gDNA
 * intervals and QTL map options, from a chain of metadata DAOs. Most methods pass their arguments
 * unchanged to the base Execute, so the base class decides which DAO answers. The search method
 * adds cancellation and validation checks around that call. The capability queries scan every
 * available DAO.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.QtlModels;
using NorveRel.Tree;
using log4net;

namespace NorveRel.Search {
	public class ChainedSearchMetadataDao : ChainedDao<ISearchMetadataDao>, ISearchMetadataDao {
		private const int MAX_SEARCH_HITS = 10000;
		public ChainedSearchMetadataDao(params ISearchMetadataDao[] daos) : base(daos) {
		}
		/// <summary>
		/// Builds a chain without passing any DAOs to the base constructor.
		/// </summary>
		public ChainedSearchMetadataDao() {
		}
		public IList<OrganismQualifiersInfo> LoadOrganismQualifiers() => Execute(d => d.LoadOrganismQualifiers());
		public MarkerSearchInitResult LoadMarkerSearch() => Execute(d => d.LoadMarkerSearch());
		/// <summary>
		/// Uses the same guard order as the plain search chain: it returns null if cancelled before
		/// or after, and Success false if SearchUtils rejects the query.
		/// </summary>
		public SearchResult ExecuteSearch(SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS, bool stopOnNoResults = true) {
			if (status != null && status.IsCancelled()) { return null; }
			if (!SearchUtils.Validate(query)) {
				return new SearchResult { Query = query, Success = false };
			}
			var result = Execute(d => d.ExecuteSearch(query, status, maxHits, stopOnNoResults));
			if (status != null && status.IsCancelled()) {
				return null;
			}
			return result;
		}
		public List<MapGridViewItem> SearchMapsById(NumId id, SearchTopic searchBy) => Execute(d => d.SearchMapsById(id, searchBy));
		public List<MapGridViewItem> SearchMaps(string mapSetName, string mapSetAccession, string mapName, NumId? mapSetId, bool exactMatch) => Execute(d => d.SearchMaps(mapSetName, mapSetAccession, mapName, mapSetId, exactMatch));
		public Interval GetGdnaInterval(NumId gdnaId) => Execute(d => d.GetGdnaInterval(gdnaId));
		public IList<QtlMapInfo> GetQtlMapOptions() => Execute(d => d.GetQtlMapOptions());
		public QualifiersInfo LoadMapSetAnnotQualifiers(NumId mapSetId) => Execute(d => d.LoadMapSetAnnotQualifiers(mapSetId));
		public bool RequiresMapSetId(SearchQuery query) {
			// Null entries count as false, so they never force a map set id.
			return AvailableDaos.Any(d => d?.RequiresMapSetId(query) == true);
		}
		/// <summary>
		/// True only if every DAO is fast, so an empty chain reports true. For example, DAOs with
		/// IsFast true and false give false.
		/// </summary>
		public bool IsFast {
			get {
				foreach (var dao in AvailableDaos) {
					if (!dao.IsFast) {
						return false;
					}
				}
				return true;
			}
		}
	}
}
