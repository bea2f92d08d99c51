using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using NorveRel.CommonModels;
using NorveRel.Plate;
using NorveRel.Tree;
using JetBrains.Annotations;
using Utf8Json;

namespace NorveRel.Match {
    public class CriteriaMapMatcher : IMapMatcher<CriteriaMapMatchRequest, CriteriaMapMatchResult>, IMapMatcherBase {

        /// <summary>
        /// Every criterion except NONE, used when the caller selects none.
        /// </summary>
        private static readonly IList<MatchCriteria> ALL_CRITERIA = Enum.GetValues(typeof(MatchCriteria)).Cast<MatchCriteria>().Where(c => {
            return (c != MatchCriteria.NONE);
        }).ToArray();

        public TreeStore TreeStore { get; set; }

        public PlateStore PlateStore { get; set; }

        public const int TEMP_MAPS_FROM_DB = 100;

        /** The maximum number of maps to load from DB for matching against imported maps */
        public int MaxMapsToLoad;

        public bool TryExactMatches;

        /// <summary>
        /// By default at most TEMP_MAPS_FROM_DB maps are loaded and no exact DB lookups are made.
        /// </summary>
        public CriteriaMapMatcher() {
            MaxMapsToLoad = TEMP_MAPS_FROM_DB;
            TryExactMatches = false;
        }

        public CriteriaMapMatchResult FindMatches(CriteriaMapMatchRequest request) {
            CriteriaMatchState state = new CriteriaMatchState(request);

            if (!request.MapSetId.IsValid) {
                if (string.IsNullOrEmpty(request.MapSetAccession)) {
                    return ComputeDummyMatches(request);
                }

                MapSetItem mapSet = TreeStore.LoadMapSet(request.MapSetAccession);

                if (mapSet == null || !mapSet.MapSetId.IsValid) {
                    return ComputeDummyMatches(request);
                } else {
                    // A map set resolved by accession is written back into the request, so the
                    // later lookups and the cache keys use its id.
                    request.MapSetId = mapSet.MapSetId;
                }
            }

            MapItemList mapItemListFromDb = PlateStore.GetMapsForMapSet(
                request.MapSetId, MaxMapsToLoad, false);

            // An empty or missing map list yields a result with no matches. Its Success is then
            // true only if there were no contigs.
            if (mapItemListFromDb == null || mapItemListFromDb.TotalCount <= 0) {
                // ** Draw Dummy Cells becaue Map is Empty
                return CreateResultFromAllMatches(state, request);
            }
            // Do an EXACT Match first!
            //   - i.e. look in the database for exact matches and add to matches list
            //   - keeps an unexpected map with exact match from mucking up the results
            if (TryExactMatches && mapItemListFromDb.Maps != null &&
                mapItemListFromDb.Maps?.Count < mapItemListFromDb.TotalCount) {

                bool matchByAcc = request.SelectedCriteria?.Any(m => m == MatchCriteria.ACCESSION) ?? false;
                bool matchByMapName = request.SelectedCriteria?.Any(m => (m == MatchCriteria.CHROM_NAME || m == MatchCriteria.MAP_NAME)) ?? false;

                HashSet<string> contigMapNames = new HashSet<string>(
                    request.ExternalContigs.Where(
                          (contig) => !String.IsNullOrEmpty(contig.MapName)).Select(
                              (contig) => contig.MapName));

                if (matchByAcc || matchByMapName) {

                    ICollection<MapGridViewItem> exactMaps = PlateStore.FindExactMatchingMaps(
                        request.MapSetId, contigMapNames, matchByAcc, matchByMapName);

                    if (exactMaps != null) {
                        AppendExactMatches(state, contigMapNames, exactMaps, matchByAcc, matchByMapName); // this is a merge using state
                    }
                }
            }
            // AUTO-GUESS of prefix filters
            // This reduces the query set and speeds up matching.
            List<String> mapNameList = new List<string>();
            List<String> accessionList = new List<string>();
            // From here on, Maps is assumed to be non-null.
            foreach (MapGridViewItem map in mapItemListFromDb.Maps) {
                mapNameList.Add(map.MapName);
                accessionList.Add(map.MapAccession);
            }
            string commonPrefixMapName = QualaraUtil.GetCommonPrefixMapMatching(mapNameList);
            string commonPrefixMapAccession = QualaraUtil.GetCommonPrefixMapMatching(accessionList);
            String commonPrefixContigs = QualaraUtil.GetCommonPrefixMapMatching(request.ExternalContigs.Select((contig) => contig.MapName).ToList());

            // remove any prefix (optimization) when the loaded maps match perfectly
            //   - they input a prefix
            // ==  - the loaded set has a prefix in common
            if ((request.MapNamePrefix != null) && (request.MapNamePrefix.Equals(commonPrefixMapName))) {
                request.MapNamePrefix = null;
            }
            if ((request.MapAccessionPrefix != null) && (request.MapAccessionPrefix.Equals(commonPrefixMapAccession))) {
                request.MapAccessionPrefix = null;
            }
            if ((request.ContigPrefix != null) && (request.ContigPrefix.Equals(commonPrefixContigs))) {
                request.ContigPrefix = null;
            }

            // *** **** FULL AUTO ALGORITHM **** ***
            bool isFullAutoMatching = request.FullAutoMatching;

            // *** ROUND 1  **** 
            if (isFullAutoMatching) {
                // Cache: loop over all contigs
                // Get matches from the Cache
                // For each match, remove matches from contigs, atmMap, & atmAccession
                FindMatchesFromCache(state, request);

                // The cache might render all contigs matched at this point. They aren't fully matched
                // until reaching point where atmMap.size()<=1 and atmAccession.size() <= 1
                if (state.RemoveCompletedContigs()) {
                    return CreateResultFromAllMatches(state, request);
                }

                // Convert table back to KVPs
                state.AllMatches = new MatchTable(state.AllMatches);
            }

            // *** ROUND 2  **** 
            try {
                // Round 2 Settings (DEFAULT is Auto-Guessed PREfix)
                string mapNamePrefix = request.MapNamePrefix ?? commonPrefixMapName;
                string mapAccessionPrefix = request.MapAccessionPrefix ?? commonPrefixMapAccession;
                string contigPrefix = request.ContigPrefix ?? commonPrefixContigs;
                // -- cover when we found an error image location
                String currMapNameOfErrorRange;

                if (isFullAutoMatching) {
                    // Find Matches that are EXACT - cache said they should occur early
                    currMapNameOfErrorRange = this.FindMatchesFromMapList(state, mapItemListFromDb, string.Empty, string.Empty, string.Empty);
                    // mark the map name of error image...prefer error image produces by first round
                    if (state.MapNameOfErrorRange == null) {
                        state.MapNameOfErrorRange = currMapNameOfErrorRange;
                    }
                    if (state.RemoveCompletedContigs()) {
                        return CreateResultFromAllMatches(state, request);
                    }

                }
                // Find Matches NO- Auto-GUESS Prefix
                // raw queries + filter set - no benefit to wildcard search
                currMapNameOfErrorRange = FindMatchesFromMapList(state, mapItemListFromDb, contigPrefix, mapNamePrefix, mapAccessionPrefix);
                if (state.MapNameOfErrorRange == null) {
                    state.MapNameOfErrorRange = currMapNameOfErrorRange;
                }
                if (state.RemoveCompletedContigs()) {
                    return CreateResultFromAllMatches(state, request);
                }
                // Give up Prefixing, force all the objects
                CriteriaMapMatchRequest request3 = new CriteriaMapMatchRequest {
                    ContigPrefix = contigPrefix,
                    ExternalContigs = state.RemainingExternalContigs.Values.ToList(),
                    MapAccessionPrefix = mapAccessionPrefix,
                    MapNamePrefix = mapNamePrefix,
                    MapSetAccession = request.MapSetAccession,
                    MapSetId = request.MapSetId,
                    Overrides = request.Overrides,
                    SelectedCriteria = new List<MatchCriteria>() {
                        state.SelectedCriterion
                    },
                    UsePrefixOnly = (!isFullAutoMatching)
                };

                MatchTable result = TreeStore.MapDao.FindMatchingMaps(request3);
                if (result != null) {
                    state.AllMatches.MergeWith(result);
                }
                return CreateResultFromAllMatches(state, request);
            } catch (Exception) {
                CriteriaMapMatchResult triesResult = CreateResultFromAllMatches(state, request);
                triesResult.Success = false;
                return triesResult;
            } finally {
                // *** **** **** *** ***
                //    FULL AUTO ALGORITHM DONE 
                //    CACHE EVERYTHING FOR NEXT TIME
                //
                if (isFullAutoMatching) {
                    // Don't let the cache contain matches that we couldn't find a map
                    // for but a match criteria was set. This is sucha nedge case but by good practice
                    // we remove the values. Note that AllMatches contains new results combined
                    // with cached rows
                    foreach (string columnKey in state.AllMatches.ColumnKeys) {
                        ExternalMapInfo contig;
                        // Only columns that name a known contig are cached. Other keys have no
                        // positions to build a cache key from.
                        if (state.ContigsByName.TryGetValue(columnKey, out contig) && contig != null) {
                            // wrap the match table in a container
                            InsertMatchResultsIntoCache(state, contig, MatchCriteria.MAP_NAME);
                            InsertMatchResultsIntoCache(state, contig, MatchCriteria.ACCESSION);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a placeholder result when the map set cannot be resolved. Every contig gets a
        /// NAME mismatch cell under both MAP_NAME and ACCESSION, plus a fake map that copies its
        /// own range.
        /// </summary>
        private CriteriaMapMatchResult ComputeDummyMatches(CriteriaMapMatchRequest request) {
            // We're going to make a dummy result within the old return structure so that something can be displayed
            MatchTable atm = new MatchTable();

            foreach (ExternalMapInfo contig in request.ExternalContigs) {
                atm[MatchCriteria.MAP_NAME][contig.MapName] = new MatchGridCell(null, MisMatchReason.NAME, contig.MapName);
                atm[MatchCriteria.ACCESSION][contig.MapName] = new MatchGridCell(null, MisMatchReason.NAME, contig.MapName);
            }

            IList<MapMatch> dummyMatches = new List<MapMatch>();

            MapSetItem mapSet = new MapSetItem() {
                MapSetId = NumId.INVALID_ID,
            };

            // Fake ids run -1, -2, -3 and so on, one per contig, in input order, and order numbers
            // run 1, 2, 3 and so on.
            int orderNo = 1;
            long numIdKey = -1;

            foreach (ExternalMapInfo contig in request.ExternalContigs) {
                MapGridViewItem map = new MapGridViewItem() {
                    MapId = new NumId(numIdKey),
                    MapName = contig.MapName,
                    Start = contig.StartPos,
                    End = contig.EndPos,
                    OrderNo = orderNo,
                    MapSet = mapSet,
                };

                // Negative ids keep these fake maps apart from real DB ids.
                // This is OK because we just want to exclude them from a normal match results
                // No DB committ is required for this fake case
                MatchGridCell cell = new MatchGridCell(map);
                dummyMatches.Add(new MapMatch(cell, contig));

                orderNo++;
                numIdKey--;
            }

            Dictionary<string, ExternalMapInfo> contigsByNameNew = new Dictionary<string, ExternalMapInfo>();

            foreach (ExternalMapInfo contig in request.ExternalContigs) {
                // When contig names repeat, the last contig with that name is kept.
                contigsByNameNew[contig.MapName] = contig;
            }

            CriteriaMapMatchResult triesResult = new CriteriaMapMatchResult(dummyMatches){
                ContigsByName = contigsByNameNew,
                AllMatches = atm,
                Matches = dummyMatches,
                IsDummyData = true,
                Success = false
            };

            triesResult.GenerateMatchResultList(request.ExternalContigs, request.SelectedCriteria);

            return triesResult;
        }
        private CriteriaMapMatchResult CreateResultFromAllMatches(CriteriaMatchState state, CriteriaMapMatchRequest request) {
            if (state == null) {
                return null;
            }

            // Copy the MatchTable of matches (AllMatches) to a List (matches) using
            IList<MapMatch> matches = FindBestMatches(
                                              state.ContigsByName,
                                              state.RemainingExternalContigs,
                                              state.AllMatches,
                                              request.SelectedCriteria
                                            );

            CriteriaMapMatchResult triesResult = new CriteriaMapMatchResult(matches) {
                ContigsByName = state.ContigsByName,
                AllMatches = state.AllMatches,
                Matches = matches,
                IsDummyData = false,
                MapNameOfErrorRange = state.MapNameOfErrorRange,
                Success = (state.RemainingExternalContigs.Count == 0)
            };

            // force recomputation of sorted results
            triesResult.GenerateMatchResultList(request.ExternalContigs, request.SelectedCriteria);

            return triesResult;
        }

        public IList<MapMatch> GetBestMatches(CriteriaMapMatchResult result, IList<MatchCriteria> criteria) {
            if (result == null) {
                return null;
            }

            // Dummy results have no real matches table to rank, so their stored placeholder
            // matches are returned as they are.
            return result.IsDummyData ? result.Matches : FindBestMatches(result.ContigsByName, null, result.AllMatches, criteria);
        }

        private void InsertMatchResultsIntoCache(CriteriaMatchState state, ExternalMapInfo contig, MatchCriteria criterion) {
            // Find the match criteria and put it into a new container
            MatchTable tempMap = new MatchTable();
            tempMap[criterion][contig.MapName] = state.AllMatches[criterion][contig.MapName];
            // Cache this match with a key of map, contig, criteria
            ContigMatchKey cacheKey = new ContigMatchKey(state.MapSetId, contig.MapName, criterion, contig.StartPos, contig.EndPos);
            TreeStore.IndexByMapSet(state.MapSetId, cacheKey, tempMap);
        }

        public void FindMatchesFromCache(CriteriaMatchState state, CriteriaMapMatchRequest request) {
            if (state == null || state.IsFinished) {
                return;  // stop if we removed all
            }

            // Try Map Name Results 
            foreach (KeyValuePair<string, ExternalMapInfo> p in state.RemainingExternalContigs) {
                // when NONE (for metass or full-auto), try both accession and map name
                if (state.SelectedCriterion == MatchCriteria.NONE) {
                    MergeCachedMatches(state, p.Value, MatchCriteria.MAP_NAME);
                    MergeCachedMatches(state, p.Value, MatchCriteria.ACCESSION);
                } else {
                    MergeCachedMatches(state, p.Value, state.SelectedCriterion);
                }
            }
        }

        private void AppendExactMatches(CriteriaMatchState state, ICollection<string> mapNames, ICollection<MapGridViewItem> exactMaps, bool byAccession, bool byName) {
            if (state == null) {
                return;
            }

            MatchTable r = new MatchTable();

            // mapNames is used for many Contains calls below, so it is handled as a set.
            mapNames = QualaraUtil.CastSet<string>(mapNames);

            foreach (MapGridViewItem mapRecord in exactMaps) {
                // for each map record we need to verify if the retrieved map's Name OR retrieved map's Accession was searched by the user
                //    This is important because we do a case insensitive LIKE search in the DB and it returns more results than intended
                // ** Case 1: The map record's accession matches a search name
                // ** Case 2: The map record's name matches a search name

                if (byAccession && mapNames.Contains(mapRecord.MapAccession)) { //(Case 1)
                    r[MatchCriteria.ACCESSION][mapRecord.MapAccession] = new MatchGridCell(mapRecord);
                }

                if (byName && mapNames.Contains(mapRecord.MapName)) { //(Case 2)
                    r[MatchCriteria.MAP_NAME][mapRecord.MapName] = new MatchGridCell(mapRecord);
                }
            }
            state.AllMatches.MergeWith(r);
        }

        private bool MergeCachedMatches(CriteriaMatchState state, ExternalMapInfo contig, MatchCriteria criterion) {
            if (state == null) {
                return false;
            }

            // Query cache for key mapping open map + contig name
            ContigMatchKey key = new ContigMatchKey(state.MapSetId, contig.MapName, criterion, contig.StartPos, contig.EndPos);
            MatchTable matchesForKey;

            // Get matches
            if (TreeStore.DataStore.TryGetValue(key, out matchesForKey)) {
                // Applies Union and Merge of Matches (not REPLACE - since that will cause duplicates)
                state.AllMatches.MergeWith(matchesForKey);
                return true;

            }

            return false;
        }

        // Try a final stateion with prefixes
        public String FindMatchesFromMapList(CriteriaMatchState state, MapItemList mapItemListFromDb, String contigMapPrefix, String dbMapNamePrefix, String dbAccessionPrefix) {
            if (state == null) {
                return null;
            }

            String mapNameForErrorImage = null;
            MatchCriteria selCriteria = state.SelectedCriterion;

            foreach (ExternalMapInfo currExternalMapInfo in state.RemainingExternalContigs.Values) {
                bool foundMatch = false;
                bool foundAccessionMatch = false;
                // - chop (NOT remove) prefix
                // - this is an integral part of the algorithm 
                string externalNameChoppedPrefix = CriteriaMatchState.ChopMapName(currExternalMapInfo, contigMapPrefix);

                foreach (MapGridViewItem map in mapItemListFromDb.Maps) {
                    // Determine the range division unit multiplier
                    // The multiplier is 1 for the default distance unit and 0 for any other unit
                    int bias = (Maps.DistanceUnitFromDbString(map.DistanceUnit) != default(Maps.DistanceUnitTypes)) ? 0 : 1;

                    // The map loop keeps running after a RANGE mismatch. A later map with the same
                    // name and a fitting range replaces the mismatch cell with a real match.
                    if (!(foundMatch)) {
                        if (selCriteria == MatchCriteria.NONE || selCriteria == MatchCriteria.MAP_NAME) {
                            if (externalNameChoppedPrefix.Equals(CriteriaMatchState.ChopMapName(map.MapName, dbMapNamePrefix))) {
                                // ** Exact Match BY Map Name Complete
                                if (MatchRange(map.Start, map.End,
                                         currExternalMapInfo.StartPos, currExternalMapInfo.EndPos,
                                         currExternalMapInfo.StartPosTolerance, currExternalMapInfo.EndPosTolerance, bias)) {

                                    state.AllMatches[MatchCriteria.MAP_NAME][currExternalMapInfo.MapName] = new MatchGridCell(map);
                                    foundMatch = true;

                                } else {
                                    // ** Not A Match Complete due to Range
                                    // match on name but not a match on range (first error image)
                                    state.AllMatches[MatchCriteria.MAP_NAME][currExternalMapInfo.MapName] = new MatchGridCell(null, MisMatchReason.RANGE, currExternalMapInfo.MapName);

                                    // track error image for prettyness
                                    if (mapNameForErrorImage == null) {
                                        mapNameForErrorImage = currExternalMapInfo.MapName;
                                    }
                                }
                            }
                        }
                    }

                    // By Accession
                    if (!(foundAccessionMatch)) {
                        if (selCriteria == MatchCriteria.NONE || selCriteria == MatchCriteria.ACCESSION) {

                            String chopped = CriteriaMatchState.ChopMapName(map.MapAccession, dbAccessionPrefix);

                            if (externalNameChoppedPrefix.Equals(chopped)) {
                                if (MatchRange(map.Start, map.End,
                                          currExternalMapInfo.StartPos, currExternalMapInfo.EndPos,
                                          currExternalMapInfo.StartPosTolerance, currExternalMapInfo.EndPosTolerance, bias)) {

                                    state.AllMatches[MatchCriteria.ACCESSION][currExternalMapInfo.MapName] = new MatchGridCell(map);
                                    foundAccessionMatch = true;

                                } else {
                                    // match on name but not a match on range
                                    state.AllMatches[MatchCriteria.ACCESSION][currExternalMapInfo.MapName] = new MatchGridCell(null, MisMatchReason.RANGE, currExternalMapInfo.MapName);

                                    if (mapNameForErrorImage == null) {
                                        mapNameForErrorImage = currExternalMapInfo.MapName;
                                    }
                                }
                            }

                        }
                    }

                    // optimization - break when all matches found
                    if (foundMatch && foundAccessionMatch) {
                        break;
                    }
                }// end external inner loop
            }
            // takes just the first one...don't care about the rest.
            return mapNameForErrorImage;
        }

        private IList<MapMatch> FindBestMatches(
                IDictionary<string, ExternalMapInfo> contigs,
                IDictionary<string, ExternalMapInfo> unmatchedContigsByName,
                MatchTable allMatches,
                IList<MatchCriteria> selectedCriteria) {

            // Whenever selectedCriteria is NONE, treat as if ALL is selected
            if (selectedCriteria == null || selectedCriteria.Count == 0 || selectedCriteria[0] == MatchCriteria.NONE) {
                // A null or empty list, or one starting with NONE, is widened to every criterion
                // except NONE.
                selectedCriteria = ALL_CRITERIA;
            }

            // Store results into a dictionary
            IDictionary<string, MapMatch> results = new Dictionary<string, MapMatch>();

            // Manual matching should be first in the list since it takes highest priority
            MergeRows(results, contigs, unmatchedContigsByName, allMatches.GetRow(MatchCriteria.MANUAL));

            var matches = new List<KeyValuePair<MatchCriteria, IList<KeyValuePair<string, MatchGridCell>>>>()
                .Concat(selectedCriteria.Where(criterion => criterion != MatchCriteria.MANUAL)
                                        .Select(criterion => new {
                                            criterion,
                                            row = allMatches.GetRow(criterion)
                                                            .Where(kvp => kvp.Value != null && kvp.Value.Reason == MisMatchReason.NONE)
                                                            .ToList()
                                        })
                                        .Where(a => a.row.Count > 0)
                                        .Select(a => new KeyValuePair<MatchCriteria, IList<KeyValuePair<string, MatchGridCell>>>(a.criterion, a.row)))
                .ToList();


            // Criteria with more successful matches are merged first. MergeRows keeps the first
            // cell it sees for each contig, so the criterion that matched most contigs wins ties
            // between criteria.
            matches.Sort((r1, r2) => r2.Value.Count.CompareTo(r1.Value.Count));

            foreach (KeyValuePair<MatchCriteria, IList<KeyValuePair<string, MatchGridCell>>> match in matches) {
                MergeRows(results, contigs, unmatchedContigsByName, match.Value);
            }

            return results.Values.ToList();
        }

        private void MergeRows(IDictionary<string, MapMatch> results,
                IDictionary<string, ExternalMapInfo> contigsByName,
                IDictionary<string, ExternalMapInfo> unmatchedContigsByName,
                IEnumerable<KeyValuePair<string, MatchGridCell>> row) {

            foreach (KeyValuePair<string, MatchGridCell> cell in row) {
                // Add map match only if the contig does not already exist within the results list
                string contigName = cell.Key;
                ExternalMapInfo contig;
                // First writer wins. A contig already in results, or one missing from
                // contigsByName, is skipped.
                if (!results.ContainsKey(contigName)
                        && contigsByName.TryGetValue(contigName, out contig)) {
                    results[contigName] = new MapMatch(cell.Value, contig);

                    // Remove matches from contigs so that we know which contigs are left over
                    if (unmatchedContigsByName != null) {
                        unmatchedContigsByName.Remove(contigName);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each override's OriginalMapName to a map. A valid MapId takes precedence over the
        /// accession. Overrides with neither, or whose map is not found, are left out. When
        /// original names repeat, the last one wins.
        /// </summary>
        private IDictionary<string, MapGridViewItem> ResolveOverrides(IEnumerable<MapMatchOverride> overrides) {
            HashSet<NumId> ids = new HashSet<NumId>();
            HashSet<string> accessions = new HashSet<string>();

            // Make a copy of the overrides list because we will need to enumerate it multiple times
            List<MapMatchOverride> overridesList = overrides.ToList();
            foreach (MapMatchOverride overrideItem in overridesList) {
                if (overrideItem.MapId.IsValid) {
                    ids.Add(overrideItem.MapId);
                } else if (!String.IsNullOrEmpty(overrideItem.MapAccessionNo)) {
                    accessions.Add(overrideItem.MapAccessionNo);
                }
            }

            Dictionary<NumId, MapGridViewItem> idToMapGridViewItem = new Dictionary<NumId, MapGridViewItem>();
            Dictionary<string, MapGridViewItem> accessionToMapGridViewItem = new Dictionary<string, MapGridViewItem>();

            if (ids.Count > 0) {
                foreach (MapGridViewItem map in TreeStore.GetMapsById(ids)) {
                    idToMapGridViewItem[map.MapId] = map;
                }
            }

            if (accessions.Count > 0) {
                foreach (MapGridViewItem map in TreeStore.GetMapsById(ids)) {
                    accessionToMapGridViewItem[map.MapAccession] = map;
                }
            }

            Dictionary<string, MapGridViewItem> result = new Dictionary<string, MapGridViewItem>(overridesList.Count);

            foreach (MapMatchOverride overrideItem in overridesList) {
                MapGridViewItem map;

                if (overrideItem.MapId.IsValid) {
                    idToMapGridViewItem.TryGetValue(overrideItem.MapId, out map);
                } else {
                    accessionToMapGridViewItem.TryGetValue(overrideItem.MapAccessionNo, out map);
                }

                if (map != null) {
                    result[overrideItem.OriginalMapName] = map;
                }
            }

            return result;
        }

        /// <summary>
        /// Merges two results, keeping only contigs named in the request. For matches, a newer
        /// entry replaces an older one with the same contig name. Success needs an old response
        /// that exists and succeeded, and a new response that succeeded.
        /// </summary>
        public CriteriaMapMatchResult Append(
                [CanBeNull] CriteriaMapMatchResult oldResponse,
                CriteriaMapMatchRequest request,
                CriteriaMapMatchResult newResponse) {

            MatchTable result = new MatchTable();

            HashSet<string> contigNames = new HashSet<string>(request.ExternalContigs.Select((ctg) => ctg.MapName));

            if (oldResponse != null && oldResponse.AllMatches != null) {
                result.MergeFilteredContigs(oldResponse.AllMatches, contigNames);
            }

            if (newResponse.AllMatches != null) {
                result.MergeFilteredContigs(newResponse.AllMatches, contigNames);
            }

            Dictionary<string, MapMatch> matchesByMapName = new Dictionary<string, MapMatch>();

            if (oldResponse != null && oldResponse.Matches != null) {
                foreach (MapMatch match in oldResponse.Matches) {
                    matchesByMapName[match.ExternalMap.MapName] = match;
                }
            }

            if (newResponse.Matches != null) {
                foreach (MapMatch match in newResponse.Matches) {
                    matchesByMapName[match.ExternalMap.MapName] = match;
                }
            }

            return new CriteriaMapMatchResult() {
                AllMatches = result,
                Matches = matchesByMapName.Values.ToList(),
                Success = (oldResponse != null) && oldResponse.Success && newResponse.Success
            };
        }

        public IMapMatchResult FindMatches(IMapMatchRequest request) {
            return FindMatches(UpgradeRequest(request));
        }

        public IMapMatchResult Append(
            IMapMatchResult oldResponse,
            IMapMatchRequest request,
            IMapMatchResult newResponse) {
            return Append(UpgradeResponse(oldResponse), UpgradeRequest(request), UpgradeResponse(newResponse));
        }

        /// <summary>
        /// A plain request gains no criteria or prefixes. Its SelectedCriteria stays null, which
        /// FindBestMatches treats as all criteria.
        /// </summary>
        private static CriteriaMapMatchRequest UpgradeRequest(IMapMatchRequest request) {
            if (request is CriteriaMapMatchRequest castRequest) {
                return castRequest;
            }

            return new CriteriaMapMatchRequest() {
                MapSetId = request.MapSetId,
                MapSetAccession = request.MapSetAccession,
                ExternalContigs = request.ExternalContigs,
                Overrides = request.Overrides
            };
        }

        /// <summary>
        /// A plain response has no matches table, so an empty one stands in. Append then takes
        /// nothing from it into AllMatches.
        /// </summary>
        private static CriteriaMapMatchResult UpgradeResponse(IMapMatchResult response) {
            if (response is CriteriaMapMatchResult castResponse) {
                return castResponse;
            }

            return new CriteriaMapMatchResult() {
                AllMatches = new MatchTable(),
                MapSet = response.MapSet,
                Matches = response.Matches,
                Success = response.Success
            };
        }

        /// <summary>
        /// Checks that a contig range sits inside a map range after shifting the map by bias.
        /// Missing values, or a contig whose start and end are both within tol of zero, count as a
        /// match. Example: map 10..20 with bias 1 becomes 11..21. Contig 10.5..21 with start
        /// tolerance 1 passes, because 10.5 + 1 &gt;= 11 and 21 &lt;= 21.
        /// </summary>
        public static Boolean MatchRange(double? mapStart, double? mapEnd, double? contigStart, double? contigEnd,
                                  double startTolerance, double endTolerance, double bias) {
            // Zero test for the contig ends. A 0..0 contig means no position was given, so any map
            // is accepted.
            const float tol = 0.00001f;

            // finish if no values to check
            // finish when all values are zero
            if (!mapStart.HasValue || !mapEnd.HasValue || !contigStart.HasValue || !contigEnd.HasValue
                || ((Math.Abs(contigStart.Value) < tol) && (Math.Abs(contigEnd.Value) < tol))) {
                return true;
            }

            // shift the map range by the unit bias
            mapStart = mapStart + bias;
            mapEnd = mapEnd + bias;

            // check the contig range against the map range, allowing the tolerances
            if ((contigStart >= mapStart || ((contigStart + startTolerance) >= mapStart)) &&
                contigStart <= mapEnd && (contigEnd >= mapStart) &&
                (contigEnd <= mapEnd || ((contigEnd - endTolerance) <= mapEnd))) {
                return true;
            }
            return false;
        }
    }
}
