/*
 * Runs a search through the configured SearchDao after preparing the query. It fills in the
 * organism id, validates the query, and resolves a missing map set id from the accession through
 * TreeStore or DataStore, depending on the DAO. After a successful search it stores the hits' map
 * set ids on the query so a later rerun can reuse them. It caches the organism id when
 * FillInOrganismId reported false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.CommonModels;
using NorveRel.DataStore;
using NorveRel.Tree;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Search
{
    [UsedImplicitly]
    public class SearchManager
    {
        public ISearchMetadataDao SearchMetadataDao { get; set; }

        public ISearchDao SearchDao { get; set; }

        public PropertyStore PropertyStore { get; set; }

        public IDataStore DataStore { get; set; }

        public TreeStore TreeStore { get; set; }

        public SearchResult ExecuteSearch(SearchQuery query,
            ICancellableTask status = null, int maxHits = 10000)
        {
            // Only a false result from FillInOrganismId marks the organism id for caching once the
            // search finishes.
            bool cacheOrganismId = !PropertyStore.FillInOrganismId(query);

            //note that this (among other things) validates the search query
            //may throw AbortException
            if (!SearchUtils.Validate(query))
            {
                return new SearchResult
                {
                    Query = query,
                    Success = false
                };
            }

            //client requested a map set, but we don't have its id number
            //figure it out from the MapSet.Accession
            if (query.MapSetId == null || !((NumId)query.MapSetId).IsValid)
            {
                // Lookup happens only when an accession is given. The DAO decides the source; a
                // map set that TreeStore cannot find leaves MapSetId null.
                if (!String.IsNullOrEmpty(query.MapSetAccession))
                {
                    if (SearchDao.RequiresMapSetId(query))
                    {
                        query.MapSetId = TreeStore.LoadMapSet(query.MapSetAccession)?.MapSetId;
                    }
                    else
                    {
                        MapSetItem mapSet;
                        // A null DataStore, or an accession it does not hold, leaves MapSetId
                        // unset.
                        if (DataStore != null && DataStore.TryGetValue(query.MapSetAccession, out mapSet))
                        {
                            query.MapSetId = mapSet.MapSetId;
                        }
                    }
                }
            }

            //call the search implementation
            //may throw AbortException
            SearchResult results = SearchDao.ExecuteSearch(query, status, maxHits,
                query.Subject != SearchSubject.MAP);

            //stuff the resulting id numbers into query so if we need to re-run later (e.g. GetSearchResults),
            //we have them
            if (results.Success && (query.MapSetId == null || !((NumId) query.MapSetId).IsValid) &&
                (query.MapSetIds == null || query.MapSetIds.Count <= 0) &&
                (!String.IsNullOrEmpty(query.MapSetAccession) || query.HasOrganismIdOrName()))
            {
                // Reached only after a successful search when the query had no map set id and no
                // map set ids, but did name an accession or an organism. Map searches run with
                // stopOnNoResults false.
                HashSet<NumId> msids = new HashSet<NumId>();
                if (results.Hits != null)
                {
                    IEnumerable<SearchHit> hits = results.Hits.OfType<SearchHit>();
                    // Null hits and hits without a map set are skipped, and the set keeps each id
                    // once.
                    foreach (SearchHit hit in hits.Where(h => h != null))
                    {
                        if (hit.MapSetId != null)
                        {
                            msids.Add((NumId) hit.MapSetId);
                        }
                    }

                    // Set whenever Hits is non-null, so a search with no hits stores an empty
                    // list.
                    query.MapSetIds = msids.ToList();
                }
            }

            if (cacheOrganismId)
            {
                PropertyStore.CacheOrganismId(query);
            }

            return results;
        }
        /// <summary>
        /// Describes the query state for messages: "unverified" when IsValid is null; a null query
        /// gives "null" and an empty message.
        /// </summary>
        public static String FormatQueryError(SearchQuery query)
        {
            return String.Format(
                "Query is {0}, message is \"{1}\"",
                query == null ?
                    "null" :
                    query.IsValid == null
                        ? "unverified"
                        : query.IsValid.Value ? "valid" : "invalid",
                query == null ? "" : query.Message);
        }
    }
}
