/*
 * Client-side search data access that forwards every call as a typed request to the API server
 * through the inherited Send<TResponse, TRequest>, and returns the response contents. It also
 * reshapes the responses: null lists become empty ones, and search hits are repacked into a list
 * type chosen by the query subject. A missing qualifiers object becomes an empty QualifiersInfo.
 */
using System.Collections.Generic;
using System.Linq;
using Qualara.Common;
using Qualara.Db;
using Qualara.IO;
using Qualara.Threading;
using NorveRel;
using NorveRel.Common;
using NorveRel.CommonModels;
using NorveRel.QtlModels;
using NorveRel.Search;
using NorveRel.Tree;

namespace EvtaTo.Search
{
    public class WebSearchDao : QualaraWebDao, ISearchMetadataDao
    {
        public bool IsFast => true;

        /// <summary>
        /// Default for ExecuteSearch's maxHits, sent to the server as SearchRequest.MaxHits.
        /// </summary>
        private const int MAX_SEARCH_HITS = 1000;
        
        public IList<OrganismQualifiersInfo> LoadOrganismQualifiers() {
            return Send<InitAnnotSearchResponse, InitAnnotSearch>(new InitAnnotSearch()).Results;
        }

        public MarkerSearchInitResult LoadMarkerSearch() {
            var results = Send<InitMarkerSearchResponse, InitMarkerSearch>(new InitMarkerSearch());
            // The null lists are replaced with empty ones first, so the OfType conversions below
            // never run on null. The MarkerSearchInitResult then always holds three lists.
            results.Organisms = results.Organisms ?? new List<NumIdDropdownItem>();
            results.MapTypes = results.MapTypes ?? new List<StringDropdownItem>();
            results.MarkerTypes = results.MarkerTypes ?? new List<StringDropdownItem>();
            return new MarkerSearchInitResult(
                results.Organisms.OfType<DropdownItem>().ToList(),
                results.MapTypes.OfType<DropdownItem>().ToList(),
                results.MarkerTypes.OfType<DropdownItem>().ToList());
        }

        public SearchResult ExecuteSearch(SearchQuery query, ICancellableTask status = null, int maxHits = MAX_SEARCH_HITS, bool stopOnNoResults = true)
        {
            var response = Send<SearchResponse, SearchRequest>(new SearchRequest
            {
                SearchQuery = query,
                MaxHits = maxHits
            });
            // Query comes from the response, not from the query argument, so the caller sees the
            // query as the server returned it.
            var searchResult = new SearchResult
            {
                Query = response.SearchQuery,
                Success = response.Success,
                Message = response.Message,
                ErrorDetails = response.ErrorDetails,
                TotalHits = response.TotalHits,
                SearchTimeMillisec = response.SearchTimeMillisec
            };
            // The subject of the outgoing query picks the shape of Hits: QTL hits are filtered to
            // QtlSearchHit, marker hits go into a SearchResultBindingList, and every other subject
            // gets a plain list. For QTL and the other subjects, a null hit list becomes empty.
            if (query.Subject == SearchSubject.QTL)
            {
                // OfType drops any hit that is not a QtlSearchHit, so a QTL result of [qtl,
                // marker, qtl] keeps two hits.
                searchResult.Hits = response.SearchHits == null ?
                    new List<QtlSearchHit>() : response.SearchHits.OfType<QtlSearchHit>().ToList();
            }
            else if (query.Subject == SearchSubject.MARKER)
            {
                searchResult.Hits = new SearchResultBindingList();
                if (response.SearchHits != null)
                {
                    // Unlike the QTL branch, every returned hit is added here without type
                    // filtering.
                    foreach (var hit in response.SearchHits)
                    {
                        searchResult.Hits.Add(hit);
                    }
                }
            }
            else
            {
                searchResult.Hits = response.SearchHits?.ToList() ?? new List<SearchHit>();
            }
            return searchResult;
        }

        public List<MapGridViewItem> SearchMapsById(NumId id, SearchTopic searchBy) {
            var response = Send<SearchMapsResponse, SearchMapsByIdRequest>(new SearchMapsByIdRequest
            {
                Id = id,
                SearchBy = searchBy
            });
            return response.Results;
        }

        public List<MapGridViewItem> SearchMaps(string mapSetName, string mapSetAccession, string mapName,
            NumId? mapSetId, bool exactMatch) {
            var response = Send<SearchMapsResponse, SearchMapsRequest>(new SearchMapsRequest
            {
                MapSetAccession = mapSetAccession,
                MapName = mapName,
                MapSetId = mapSetId,
                ExactMatch = exactMatch
            });
            return response.Results;
        }

        public Interval GetGdnaInterval(NumId gdnaId) => 
            Send<FetchGdnaIntervalResponse, FetchGdnaIntervalRequest>(new FetchGdnaIntervalRequest
            {
                GdnaId = gdnaId
            }).Results;

        public IList<QtlMapInfo> GetQtlMapOptions() => 
            Send<FetchQtlMapOptionsResponse, FetchQtlMapOptionsRequest>(
                new FetchQtlMapOptionsRequest()).Results;

        public QualifiersInfo LoadMapSetAnnotQualifiers(NumId mapSetId) {
            var request = new LoadMapSetAnnotQualifiers {MapSetId = mapSetId};
            // A response without qualifiers yields an empty QualifiersInfo instead of null.
            return Send<LoadMapSetAnnotQualifiersResponse, LoadMapSetAnnotQualifiers>(request).Qualifiers 
                   ?? new QualifiersInfo();
        }

        /// <summary>
        /// Always false for this implementation, regardless of the query.
        /// </summary>
        public bool RequiresMapSetId(SearchQuery query) => false;
    }
}
