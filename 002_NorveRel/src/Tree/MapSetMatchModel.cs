using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.IO;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Match;
using NorveRel.Plate;
using JetBrains.Annotations;

namespace NorveRel.Tree
{
    /// <summary>
    ///     A list of maps on an external map set that can be matched to a map set in the database.
    /// </summary>
    public class MapSetMatchModel : IMapSetMatchModel, IDisposable
    {
        /// <summary>
        ///     The default criteria to be used in matching.
        /// </summary>
        private static readonly IList<MatchCriteria> ALL_CRITERIA = Enum.GetValues(typeof(MatchCriteria)).Cast<MatchCriteria>().Where(c => c != NorveRel.Match.MatchCriteria.NONE).ToList();

        /// <summary>
        ///     Gets or sets the plate store.
        /// </summary>
        public PlateStore PlateStore { get; set; }

        /// <summary>
        ///     Gets or sets the MAP dao.
        /// </summary>
        public IMapDao MapDao { get; set; }

        /// <summary>
        ///     Gets or sets the tree store.
        /// </summary>
        public TreeStore TreeStore { get; set; }

        /// <summary>
        ///     The AAS strategy for matching external maps and maps in the database.
        /// </summary>
        public ExternalMapMatchStrategy Strategy { get; set; }

        /// <summary>
        ///     Gets the match overrides.
        /// </summary>
        [CanBeNull]
        public IList<MapMatchOverride> MatchOverrides { get; private set; }

        /// <summary>
        ///     Gets the ID of the selected map set.
        /// </summary>
        public NumId SelectedMapSetId { get; private set; }

        /// <summary>
        ///     Gets the match criteria used in the current matching operation.
        /// </summary>
        public IList<MatchCriteria> MatchCriteria { get; private set; }

        /// <summary>
        ///     Returns all matches found.
        /// </summary>
        public IList<MapMatch> BestMatches
        {
            get
            {
                lock (SyncRoot)
                {
                    if (bestMatches == null)
                        return null;
                    return new List<MapMatch>(bestMatches);
                }
            }
            private set
            {
                lock (SyncRoot)
                {
                    bestMatches = value;
                }
            }
        }

        /// <summary>
        ///     Returns the best matches for each external map.
        /// </summary>
        public IList<MatchResults> AllMatches
        {
            get
            {
                lock (SyncRoot)
                {
                    if (allMatches == null)
                        return null;
                    return new List<MatchResults>(allMatches);
                }
            }
            private set
            {
                lock (SyncRoot)
                {
                    allMatches = value;
                }
            }
        }

        /// <summary>
        ///     Returns messages if there were maps that were not matched.
        /// </summary>
        public IList<FileParseMessage> Messages
        {
            get
            {
                // The set is built from externalMapsBack outside the lock; every external map
                // starts as unmatched and is removed once it appears among the best matches.
                var unMatched = new HashSet<ExternalMapInfo>((from emap in externalMapsBack select emap));

                lock (SyncRoot)
                {
                    var mapSetId = SelectedMapSetId;
                    // With no valid map set, no unmatched warnings are produced, even though
                    // external maps may exist.
                    if (!mapSetId.IsValid)
                        return new List<FileParseMessage>();
                    foreach (var match in bestMatches)
                        unMatched.Remove(match.ExternalMap); // does compare fine
                }
                return unMatched.Select(unMatchedResult =>
                                        new FileParseMessage(0, ErrorSeverity.Warning, String.Format("External map \"{0}\" not matched to a map within the selected map set.",
                                                                                                   unMatchedResult.MapName))).ToList();
            }
        }

        /// <summary>
        /// Sets whether to download and cache maps to do display the plate images.
        /// </summary>
        public bool PreCacheMaps { get; set; }

        /// <summary>
        ///     A list of matches for each external map and map in the database.
        /// </summary>
        public event EventHandler<MapSetEventArgs> MatchesChanged;

        /// <summary>
        /// Raise an MatchesChanged event.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnMatchesChanged(MapSetEventArgs args)
        {
            if (MatchesChanged != null) MatchesChanged(this, args);
        }

        /// <summary>
        ///     The external maps used to create these matches.
        /// </summary>
        private IList<ExternalMapInfo> externalMapsBack;

        /// <summary>
        /// A list of the best matches in each column.
        /// </summary>
        IList<MapMatch> bestMatches;

        /// <summary>
        /// A list of all matches for each column.
        /// </summary>
        IList<MatchResults> allMatches;

        /// <summary>
        ///     An object for synchronizing ExternalMapMatchModel methods.
        /// </summary>
        public readonly object SyncRoot = new object();

        /// <summary>
        /// Contains the known matches to be used as defaults when re-loading this dialog.  Null is only used for the first time this model is used.
        /// </summary>
        IDictionary<String, ExternalMatchList> currentMatches;

        /// <summary>
        /// A map used to show example values for each criterion.
        /// </summary>
        IMapItem exampleMapBf = null;

        readonly SingleTaskExecutor<ModelInput, ModelOutput> matchExecutor;

        readonly SingleTaskExecutor<NumId, MapItemList> cacheMapsExecutor;

        // This is only meaningful when a match is in progress.  It exists because the user can change their mind about which
        // mapset they want while a query is in progress.  This field lets the query know when its work is wasted. 
        NumId nextSelectedMapSetId = NumId.INVALID_ID;

        /// <summary>
        ///     Creates a new match model.
        /// </summary>
        public MapSetMatchModel()
        {
            PreCacheMaps = false;
            // The first delegate runs the database query for the matches the in-memory pass left
            // unresolved. The second delegate applies the result and raises MatchesChanged, but
            // only if the map set is still the requested one.
            matchExecutor = new SingleTaskExecutor<ModelInput, ModelOutput>(
                input => DoGetMatchesFromDb(input),
                (input, output) =>
                {
                    // An output where both lists are null means nothing was computed, so the
                    // current results are left untouched.
                    if (output.AllMatches == null && output.BestMatches == null)
                        return;

                    if (SetOutput(input, output))
                        OnMatchesChanged(new MapSetEventArgs(input.MapSetId));
                });

            // Fills the plate store's map cache for a map set. It is started from CreateOutput
            // when PreCacheMaps is set.
            cacheMapsExecutor = new SingleTaskExecutor<NumId, MapItemList>(id => PlateStore.GetMapsForMapSet(id), null);
        }

        /// <summary>
        /// Set the results of an asynchronous match operation after verifying that the result is still desired.
        /// </summary>
        /// <param name="input">The original input for matching.</param>
        /// <param name="output">The result of the match operation.</param>
        /// <returns>true if the mapSetId is still requested and the results were updated.</returns>
        private bool SetOutput(ModelInput input, ModelOutput output)
        {
            var updated = false;
            lock (SyncRoot)
            {
                // nextSelectedMapSetId is the most recently requested map set. If the user picked
                // a different one after this input was created, this output is dropped and the
                // model keeps its current state.
                if (Equals(nextSelectedMapSetId, input.MapSetId))
                {
                    // SetInput also replaces MatchOverrides. It throws if input.MatchOverrides is
                    // null, but BuildOverrides always returns a dictionary.
                    SetInput(input);
                    AllMatches = output.AllMatches;
                    BestMatches = output.BestMatches;
                    externalMapsBack = input.ExternalMaps;
                    currentMatches = input.PreviousMatches;
                    MatchCriteria = input.Criteria;
                    exampleMapBf = input.ExampleMap;
                    updated = true;
                }
            }
            return updated;
        }


        /// <summary>
        /// Add a list of database matches to be included in the results.  These maps are known to be in the database from a previous
        /// query, and we just need to load them and update the current matches.
        /// </summary>
        /// <param name="mapSetId">The map set these matches were found in.</param>
        /// <param name="newBestMatches">map -->  external maps matching to it.</param>
        public void AddLoadedMatches(NumId mapSetId, IDictionary<NumId, IList<ExternalMapInfo>> newBestMatches) {
            var missingIds = new HashSet<NumId>();
            IDictionary<string, ExternalMatchList> previousMatches;
            IList<MapGridViewItem> knownMatches;

            lock (SyncRoot) {
                // This call becomes the latest request, so any async match still running for
                // another map set will have its output discarded by SetOutput.
                nextSelectedMapSetId = mapSetId;
                if (SelectedMapSetId != mapSetId) {
                    SelectedMapSetId = mapSetId;
                    // Flush replaces currentMatches with an empty dictionary, so a map set change
                    // starts from scratch rather than reusing another set's matches.
                    Flush(); // stale results so we don't send them when processing synch results
                }
                // A copy is taken so the entries gathered here are not visible through
                // currentMatches until the second locked block commits them.
                previousMatches = currentMatches == null ? new Dictionary<string, ExternalMatchList>() : new Dictionary<string, ExternalMatchList>(currentMatches);
                var knownMaps = CollectMapItemsWithCache(mapSetId, previousMatches.Values.SelectMany(mapList => mapList.Matches.Values));

                AppendLoadedMatches(previousMatches, knownMaps, missingIds, newBestMatches);

            }
            // The database lookup runs outside the lock so that other callers are not blocked
            // while TreeStore is queried.
            knownMatches = null;
            if (missingIds.Count > 0)
                knownMatches = TreeStore.GetMapsById(missingIds); // may or may not know of the mapset, but it will ignore that anyway
            lock (SyncRoot) {
                // This is a second check after the unlocked lookup. If the map set changed in
                // between, the gathered matches are thrown away and the model is left as the other
                // call set it.
                if (SelectedMapSetId == mapSetId) { // Don't bother doing wasted work if the user changed mapsets out from under us while we were doing this.
                    if (missingIds.Count > 0 && knownMatches != null) {
                        AppendLoadedDbMatches(previousMatches, knownMatches, newBestMatches, mapSetId);
                    }

                    // The matches are recomputed with the criteria and example map already stored
                    // in the model; only the MANUAL entries have changed.
                    var output = CreateOutput(previousMatches, MatchCriteria, mapSetId, exampleMapBf);
                    currentMatches = previousMatches;
                    allMatches = output.AllMatches;
                    bestMatches = output.BestMatches;
                }
            }
        }

        private void AppendLoadedDbMatches(IDictionary<string, ExternalMatchList> previousMatches, IList<MapGridViewItem> maps, IDictionary<NumId, IList<ExternalMapInfo>> newBestMatches, NumId mapSetId) {
            // Because these maps are from the database, the proper way to decide where to put them is by whether they're in the mapset that we passed in
            // rather than whether they're in the database at all.  If a bug happens somewhere (or the MapDao implementation changes), it would be
            // better to let the UI look a little off than to save junk in the database that we have to come back and clean up later!
            foreach (var map in maps) {
                // Every map loaded from the database has to belong to the requested map set. A
                // mismatch throws before any MANUAL entry is replaced, so maps from another set
                // never get into the results.
                if (map.MapSetId != mapSetId)
                    throw new ArgumentException("mapSetId must match the map set id for each map in newBestMatches", "mapSetId");
                IList<ExternalMapInfo> externalMapinfos;
                // The map came back from a lookup by the keys of newBestMatches, so the lookup is
                // expected to succeed. If it does not, externalMapinfos is null and the loop below
                // throws.
                newBestMatches.TryGetValue(map.MapId, out externalMapinfos);
                foreach (var emi in externalMapinfos) {
                    ExternalMatchList matchList;
                    // AppendLoadedMatches has already added an entry for every external name, so
                    // normally this only swaps the id-only placeholder for the full map item.
                    if (previousMatches.TryGetValue(emi.MapName, out matchList)) {
                        matchList.Matches[NorveRel.Match.MatchCriteria.MANUAL] = map;
                    }
                }
            }
        }

        private void AppendLoadedMatches(IDictionary<String, ExternalMatchList> previousMatches, IDictionary<NumId, IMapItem> knownMaps, HashSet<NumId> missingIds,
                                         IDictionary<NumId, IList<ExternalMapInfo>> loadedMatches) {
            foreach (var mapMatch in loadedMatches)
            {
                IMapItem map;
                if (!knownMaps.TryGetValue(mapMatch.Key, out map))
                {
                    missingIds.Add(mapMatch.Key);
                    map = new MapItem(mapMatch.Key, null);
                }

                foreach (var match in mapMatch.Value)
                {
                    ExternalMatchList existingMatchList;
                    if (!previousMatches.TryGetValue(match.MapName, out existingMatchList))
                    {
                        existingMatchList = new ExternalMatchList(match);
                        previousMatches.Add(match.MapName, existingMatchList);
                    }
                    // A loaded match always goes into the MANUAL slot and replaces any earlier
                    // manual choice for that external map name.
                    existingMatchList.Matches[NorveRel.Match.MatchCriteria.MANUAL] = map;
                }
            }
        }

        private IDictionary<NumId, IMapItem> CollectMapItemsWithCache<T>(NumId mapSetId, IEnumerable<T> items)
            where T : IMapItem {
            var mapsDict = CollectMapItems(items);
            // checkCacheOnly avoids a database round trip here, so the result can be null when the
            // map set's maps have not been cached yet.
            var cacheMaps = PlateStore.GetMapsForMapSet(mapSetId, cacheOnly: true);
            if (cacheMaps != null)
                CollectMapItems(mapsDict, cacheMaps.Maps);
            return mapsDict;
        }

        /// <summary>
        ///     Resets the model to its initial, empty state.
        /// </summary>
        private void Flush()
        {
            // Everything here must be set to non-null for the model to be "consistent", a.k.a. in its initial state.
            bestMatches = new List<MapMatch>();
            // After a flush every collection is empty instead of null. This lets Messages and the
            // BestMatches copy enumerate them without null checks.
            allMatches = new List<MatchResults>();
            externalMapsBack = new List<ExternalMapInfo>();
            currentMatches = new Dictionary<String, ExternalMatchList>();
            // Setting MatchCriteria back to null means "no selection", and the other steps then
            // fall back to ALL_CRITERIA.
            MatchCriteria = null;
            MatchOverrides = null;
            exampleMapBf = null;
        }

        /// <summary>
        ///     Creates a ModelInput object from the arguments given to PerformMatches.
        /// </summary>
        /// <param name="externalMaps">External map infos.</param>
        /// <param name="selectedMapSetId">Selected map set id.</param>
        /// <param name="criteria">Criteria to use</param>
        /// <returns>A ModelInput object representing the input to PerformMatches.</returns>
        private ModelInput CreateModelInput(IList<ExternalMapInfo> externalMaps, NumId selectedMapSetId, [CanBeNull] IList<MatchCriteria> criteria,
                                            IList<MapMatchOverride> matchOverrides)
        {
            // This will contain deep copies of the objects in its counterpart in this class
            IDictionary<string, ExternalMatchList> previousMatches = null;
            IMapItem exampleMap = null;
            lock (SyncRoot)
            {
                // Check whether the next selected map set is going to be different from the one that is
                // selected when this input is checked out.  I.e., make sure the user didn't change
                // their mind while we were trying to figure out what they wanted.
                if (selectedMapSetId == SelectedMapSetId)
                {
                    // We can go forward with this query if the user selected the map set we want
                    // (or if it still matches a call that happend before this one)
                    exampleMap = exampleMapBf;
                    if (currentMatches != null)
                    {
                        // The the ExternalMatchList objects contained in the current dictionary to the new dictionary --
                        // we'll be modifying it (so if the user starts another query, that 'next' thing we'll do with
                        // it will start from where we are now rather than from nothing), but we don't want those changes
                        // to be reflected in the result of this call until it completes with success.
                        previousMatches = new Dictionary<string, ExternalMatchList>();
                        foreach (var currentMatch in currentMatches)
                        {
                            // The criterion-to-map dictionaries are copied one level deep. The map
                            // items themselves are still shared with currentMatches.
                            IDictionary<MatchCriteria, IMapItem> criterion2MapMatch = new Dictionary<MatchCriteria, IMapItem>();
                            ExternalMatchList previousMatch;

                            foreach (var c2mm in currentMatch.Value.Matches)
                            {
                                criterion2MapMatch[c2mm.Key] = c2mm.Value;
                            }
                            previousMatch = new ExternalMatchList(currentMatch.Value.ExternalMap, criterion2MapMatch);
                            previousMatches[currentMatch.Key] = previousMatch;
                        }
                    }
                }
                else
                {
                    // The current map set matches don't apply to the new map they've picked; don't continue the
                    // pre-chaching that we were doing for the old one.
                    cacheMapsExecutor.Cancel();
                }
                // Recorded before the input is returned, so any earlier async run whose output
                // arrives later is rejected in SetOutput.
                nextSelectedMapSetId = selectedMapSetId;
                // The lists are copied so that later changes by the caller do not affect a running
                // match. The external maps are passed twice: once as the full set and once as the
                // starting list of remaining maps.
                return new ModelInput(externalMaps == null ? null : externalMaps.ToList(), selectedMapSetId, criteria == null ? null : criteria.ToList(),
                                      matchOverrides == null ? null : matchOverrides.ToList(), previousMatches, exampleMap, externalMaps == null ? null : externalMaps.ToList());
            }
        }

        /// <summary>
        ///     Match a list of external maps to the maps in the database and return possible map matches.
        /// </summary>
        /// <param name="externalMaps">
        ///     The external maps.
        /// </param>
        /// <param name="selectedMapSetId">
        ///     The ID of the map set to be searched.
        /// </param>
        /// <param name="criteria">
        ///     The criteria to be used,
        ///     used to determine whether to add a match to BestMatches.
        /// </param>
        /// <returns>
        ///     All the possible matches as a list indexed by external map number.
        /// </returns>
        public IList<MapMatch> PerformMatch(IList<ExternalMapInfo> externalMaps, NumId selectedMapSetId, [CanBeNull] IList<MatchCriteria> criteria, IList<MapMatchOverride> matchOverrides = null)
        {
            // Delegate to the instance method that does the work (synchronously); if we're doing any updating, we
            // need it to happen in one synchronized block.
            var input = CreateModelInput(externalMaps, selectedMapSetId, criteria, matchOverrides);

            ModelOutput output;
            // Done is true right away only when both the remaining maps and the missing ids are
            // empty, such as with an empty list of external maps.
            if (input.Done)
                output = new ModelOutput();
            else
            {
                // The in-memory pass returns a fresh input. Its Done flag tells whether a database
                // query is still needed.
                input = DoGetMatchesInMemory(input);

                output = input.Done ? CreateOutput(input.PreviousMatches, input.Criteria, input.MapSetId, input.ExampleMap) : DoGetMatchesFromDb(input);
            }
            // The synchronous path still goes through SetOutput, so a newer map set request made
            // meanwhile keeps this result out of the model. The matches are still returned to the
            // caller.
            SetOutput(input, output);
            return output.BestMatches;
        }
        /// <summary>
        /// Find the results in memory that we can, and kick off an asynchronous database search for the rest.
        /// </summary>
        /// <param name="externalMaps">
        /// The external maps to search for.
        /// </param>
        /// <param name="selectedMapSetId">
        /// The ID of the map set to be searched.
        /// </param>
        /// <param name="criteria">
        /// The criteria to be used, used to determine whether to add a match to BestMatches.
        /// </param>
        /// <param name="matchOverrides">
        /// Overrides for some external maps to specific maps.
        /// </param>
        public void PerformMatchAsync(IList<ExternalMapInfo> externalMaps, NumId selectedMapSetId, IList<MatchCriteria> criteria, IList<MapMatchOverride> matchOverrides = null) {
            var input = CreateModelInput(externalMaps, selectedMapSetId, criteria, matchOverrides);
            ModelOutput output = null;

            if (input.Done) {
                // Exit early if the user picked a mapset but there are no maps.
                output = new ModelOutput();
            } else {
                input = DoGetMatchesInMemory(input);

                if (input.Done) {
                    output = CreateOutput(input.PreviousMatches, input.Criteria, input.MapSetId, input.ExampleMap);
                }
            }
            if (output != null) {
                if (SetOutput(input, output))
                    OnMatchesChanged(new MapSetEventArgs(input.MapSetId));
            } else {
                // Only unresolved work goes to the executor. Its completion callback does the same
                // map set check before publishing.
                matchExecutor.Execute(input, false, null);
            }
        }


        private ModelInput DoGetMatchesInMemory(ModelInput input) {
            var externalMaps = input.ExternalMaps;
            var remainingMaps = input.RemainingMaps;
            var selectedMapSetId = input.MapSetId;
            var criteria = input.Criteria;
            var previousMatches = input.PreviousMatches;
            var matchOverrides = input.MatchOverrides;
            var exampleMap = input.ExampleMap; // May be modified by this method.

            IDictionary<string, ExternalMatchList> results;

            // With no valid map set, each external map is turned into a map item of its own under
            // NONE. No in-memory or database matching is done.
            if (!selectedMapSetId.IsValid) {
                results = GenerateMapsFromFile(externalMaps);
                // An empty remaining list and empty missing ids make this input Done, so the
                // database step is skipped.
                return new ModelInput(externalMaps, selectedMapSetId, criteria, matchOverrides, results, new HashSet<NumId>(), null, new List<ExternalMapInfo>());
            }
            results = new Dictionary<String, ExternalMatchList>();
            var missingMapIds = new HashSet<NumId>();

            // Save the previous matches -- MatchList's inside this object may be scribbled on after we return it!
            var previousMatchesDirty = RemoveManualOverrides(previousMatches);

            if (remainingMaps.Count > 0) {
                // See if any of the remaining matches are ones which we already have from previous queries the user has run on this map set.
                remainingMaps = AppendPreviousMatches(results, externalMaps, criteria, previousMatches);

                var maps = PlateStore.GetMapsForMapSet(selectedMapSetId, cacheOnly: true);
                if (maps != null) {
                    CollectMapItems(previousMatchesDirty, maps.Maps);
                }

                // The first known map becomes the example for showing each criterion's value,
                // unless an example is already set.
                AttemptToSetExampleMap(ref exampleMap, previousMatchesDirty.Values);

                // see if anything was manually assigned for which we already have a match object; generate more misses while I'm at it.
                remainingMaps = AppendMatchOverrides(results, missingMapIds, remainingMaps, matchOverrides, previousMatchesDirty);
                
            }
            // Known maps are tried before the database, so a database query is only made for maps
            // that no in-memory map satisfied under every criterion.
            if (remainingMaps.Count > 0) {
                // See if a match is based on MapName, StartPos, and EndPos -- This properly ignores values that are null.
                remainingMaps = AppendKnownMaps(results, remainingMaps, criteria, previousMatchesDirty); 
            }
            
            return new ModelInput(externalMaps, selectedMapSetId, criteria, matchOverrides, results, missingMapIds, exampleMap, remainingMaps);
        }

        /// <summary>
        ///     If there are any previously set manual overrides, remove them and return them so the user API calls still work.  Note that this is done instead of just
        ///     copying the dictionary because we are going to be scribbling over the maps afterward.
        ///     
        ///     Note that the text values in the group of manual overrides may be out of date with respect to what the current GetsMaps method returns; this doesn't
        ///     matter because they are only saved for their ids, and we should never need to compare them to database values.
        /// </summary>
        /// <param name="previousMatches"></param>
        /// <returns></returns>
        private IDictionary<NumId, IMapItem> RemoveManualOverrides(IDictionary<string, ExternalMatchList> previousMatches) {
            var result = new Dictionary<NumId, IMapItem>();
            if (previousMatches != null) {
                foreach (var previousMatch in previousMatches) {
                    // Null values are skipped. Every non-null map item under any criterion is
                    // kept, so its id can be resolved later without reloading it.
                    CollectMapItems(
                        result,
                        from match in previousMatch.Value.Matches
                        select new {match, match.Value} into a
                        where a.Value != null
                        select a.Value);
                    // Only the MANUAL entry is removed. Matches from other criteria stay, so
                    // earlier automatic work is reused.
                    previousMatch.Value.Matches.Remove(NorveRel.Match.MatchCriteria.MANUAL);
                }
            }
            return result;
        }

        /// <summary>
        ///     Search for the matches that we haven't found in previous calls.
        /// </summary>
        /// <param name="input">The input created on the work thread by the previous method.</param>
        /// <returns>The result of the query.</returns>
        private ModelOutput DoGetMatchesFromDb(ModelInput input)
        {

            var remainingMaps = input.RemainingMaps;
            var matches = input.PreviousMatches;
            var criteria = input.Criteria;
            var selectedMapSetId = input.MapSetId;
            var missingIds = input.MissingMapIds;
            var exampleMap = input.ExampleMap;

            // Load the info for any manually overridden maps that we didn't already know about.
            if (missingIds != null && missingIds.Count > 0) {
                var missingToExternal = LoadMapItems(matches, missingIds, selectedMapSetId); 
                if (missingToExternal != null) {
                    AttemptToSetExampleMap(ref exampleMap, missingToExternal.Values);
                    // The newly loaded maps are also tried as automatic candidates, which can
                    // reduce what the database query has to cover.
                    remainingMaps = AppendKnownMaps(matches, remainingMaps, criteria, missingToExternal);
                }
            }

            // Do the query for the maps that we haven't seen before.  This should be done synchronously on the thread that does the work.
            if (remainingMaps.Count > 0) {
                remainingMaps = AppendDatabaseMatches(matches, remainingMaps, criteria, selectedMapSetId, ref exampleMap);
            }

            // Make sure any that we didn't find in the database also get returned
            MarkComplete(matches, remainingMaps, criteria);

            return CreateOutput(matches, criteria, selectedMapSetId, exampleMap);
        }

        /// <summary>
        /// Make sure that the results dictionary contains a result for all of the external maps in remainingMaps 
        /// </summary>
        private void MarkComplete(IDictionary<string, ExternalMatchList> results,
            IList<ExternalMapInfo> remainingMaps,
            IList<MatchCriteria> criteria) {
            // A null criteria list means all criteria except NONE.
            criteria = criteria ?? ALL_CRITERIA;
            foreach (var entry in remainingMaps) {
                ExternalMatchList list;
                // We're going to need this match list to be filled with empty cells for each criteria.
                if (!results.TryGetValue(entry.MapName, out list)) {
                    list = new ExternalMatchList(entry);
                    results[entry.MapName] = list;
                }
                foreach (var crit in criteria) {
                    // Existing non-null matches are kept; only missing criteria get a null cell.
                    if (!list.Matches.ContainsKey(crit))
                        list.Matches[crit] = null;
                }

            }
        }

        private ModelOutput CreateOutput(IDictionary<string, ExternalMatchList> results, IList<MatchCriteria> criteria, NumId selectedMapSetId, IMapItem exampleMap) {
            IDictionary<MatchCriteria, MatchResults> allMatchResults;

            if (PreCacheMaps && selectedMapSetId.IsValid) {
                // This takes the first non-null match in any list. Its map type decides whether
                // the whole map set is worth pre-caching.
                var map = results.Values.SelectMany(lst => lst.Matches.Values, (lst, map2) => new { lst, map = map2 })
                    .Where(a => a.map != null)
                    .Select(a => a.map)
                    .FirstOrDefault();

                if (map != null) {
                    if (map.MapType == MapType.Physical || map.MapType == MapType.Genetic) {
                        cacheMapsExecutor.Execute(selectedMapSetId);
                    }
                }
            }

            // The map set ID decides the layout: real per-criterion columns for a valid set, or
            // one NONE column built from the file for an invalid one.
            if (selectedMapSetId.IsValid)
                allMatchResults = ComputeAllMatches(results, criteria, exampleMap);
            else
                allMatchResults = ComputeDummyMatches(results);
            return new ModelOutput(results, allMatchResults.Values.ToList(), FindBestMatches(allMatchResults, criteria));
        }

        private static IDictionary<MatchCriteria, MatchResults> ComputeDummyMatches(IDictionary<string, ExternalMatchList> results) {
            IList<MapMatch> matches = new List<MapMatch>();
            foreach (var pair in results) {
                // This assumes every entry has a NONE item as made by GenerateMapsFromFile. An
                // entry without one would throw KeyNotFoundException.
                matches.Add(new MapMatch(new MatchGridCell((MapGridViewItem)pair.Value.Matches[NorveRel.Match.MatchCriteria.NONE]), pair.Value.ExternalMap));
            }
            var v = new MatchResults(NorveRel.Match.MatchCriteria.NONE, null, matches, true);
            return new Dictionary<MatchCriteria, MatchResults> { { NorveRel.Match.MatchCriteria.NONE, v } };
        }

        /// <summary>
        /// Look for previous matches of given external maps.  Return the subset of the list that we didn't handle
        /// </summary>
        /// <param name="results">The results dictionary to which to add any matches found</param>
        /// <param name="externalMaps">The external maps to try to find in the previous matches</param>
        /// <param name="criteria">The criteria for matching</param>
        /// <param name="previousMatches">The dictionary of previous matches</param>
        /// <returns>The subset of the maps list for which no previous matches could be found</returns>
        private IList<ExternalMapInfo> AppendPreviousMatches(
            IDictionary<string, ExternalMatchList> results,
            IList<ExternalMapInfo> externalMaps,
            IList<MatchCriteria> criteria,
            IDictionary<string, ExternalMatchList> previousMatches) {
            if (previousMatches == null)
                return externalMaps;
            var result = new List<ExternalMapInfo>();
            criteria = criteria ?? ALL_CRITERIA;

            foreach (var map in externalMaps) {
                ExternalMatchList otherMatch;
                if (!previousMatches.TryGetValue(map.MapName, out otherMatch)) {
                    // If we didn't do a match on that particular ExternalMap previously, we need to continue to keep processing it.
                    result.Add(map);
                    continue;
                }

                // The new list shares the Matches dictionary of the previous entry, so anything
                // added for this external map later is written into that shared dictionary.
                var newList = new ExternalMatchList(map, otherMatch.Matches);
                results[map.MapName] = newList;

                // If there is not at least an entry in the ExternalMatchList for every criterion selected, keep the ExternalMap around so we can continue to process it later.
                if (!criteria.All(criterion => newList.Matches.ContainsKey(criterion))) {
                    result.Add(map);
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// Look through the list of external maps and see if there are any explicitly-overridden matches for them.
        /// </summary>
        /// <param name="results">The results so far</param>
        /// <param name="missingMapIds">The ids of maps that aren't located in memory so we have to look them up.</param>
        /// <param name="externalMaps">The external maps from the input that we need to continue to look for matches for.</param>
        /// <param name="overrides">The map of explicitly overridden matches - map of external map name --> map match info.  "Not a match" means that the map name is blank and the map id is ABSENT_ID.</param>
        /// <param name="knownMaps">A map of the maps already instantiated for which we know the id.</param>
        /// <returns>The list of external maps to continue attempting to match.</returns>
        private IList<ExternalMapInfo> AppendMatchOverrides(IDictionary<string, ExternalMatchList> results,
                                                      HashSet<NumId> missingMapIds,
                                                      IList<ExternalMapInfo> externalMaps, IDictionary<string, MapMatchOverride> overrides, IDictionary<NumId, IMapItem> knownMaps) {
            foreach (var entry in overrides) {
                // We aren't interested in processing any match overrides for maps which the user didn't pick.
                ExternalMatchList matchList;
                // Overrides are applied to external maps that already have an entry in results or
                // are still in the remaining list, which gets a new entry here. Overrides for other
                // names still take those maps out of the remaining list below.
                if (!results.TryGetValue(entry.Key, out matchList)) {
                    var externalMap = externalMaps.FirstOrDefault(m => m.MapName == entry.Key);
                    if (externalMap != null) {
                        matchList = new ExternalMatchList(externalMap);
                        results[entry.Key] = matchList;
                    }
                }
                // A "not a match" override carries no real map id, so no map is assigned or loaded for it.
                if (matchList != null && entry.Value.MapId.IsValid) {
                    IMapItem map;
                    if (!knownMaps.TryGetValue(entry.Value.MapId, out map)) {
                        map = new MapItem(entry.Value.MapId, null);
                        missingMapIds.Add(map.MapId);
                    }
                    
                    matchList.Matches[NorveRel.Match.MatchCriteria.MANUAL] = map;
                }
            }
            // Matching is by external map name. Two external maps with the same name are treated
            // as the same map.
            return externalMaps
                .Where(externalMap => !overrides.ContainsKey(externalMap.MapName))
                .ToList();
        }

        private IList<ExternalMapInfo> AppendKnownMaps(
            IDictionary<string, ExternalMatchList> results,
            IList<ExternalMapInfo> externalMaps,
            IList<MatchCriteria> criteria,
            IDictionary<NumId, IMapItem> knownMaps)
        {
            var result = new List<ExternalMapInfo>();
            criteria = criteria ?? ALL_CRITERIA;
            // Matchers are applied in the order the strategy returns them. For each criterion the
            // first known map that passes is taken, so the order of knownMaps decides ties.
            var matchers = Strategy.GetMatchers(criteria);
            var knownMapsList = knownMaps == null ? new List<IMapItem>() : knownMaps.Values.ToList();

            // For each external map, try each of the matchers until it returns true.
            foreach (var map in externalMaps)
            {
                ExternalMatchList list;
                results.TryGetValue(map.MapName, out list);

                // This criterion is decided to be the best because we only take the first criterion for which
                // we match (hand-wavy: it can be argued that if they want to prioritize the one which comes first, the
                // gui should allow them to set the order, but we consider a match using name="Mouse1" 
                // start = 2 cM end = 4 cM to be a better match than one that matches using name="Mouse1" && IS_OVERLAP(2, 4) == false).
                var succeeded = true;
                foreach (var matcher in matchers)
                {
                    var found = false;
                    foreach (var knownMap in knownMapsList)
                    {
                        if (matcher.MapComparator(knownMap, matcher.PropertyExtractor(map)))
                        {
                            if (list == null)
                            {
                                list = new ExternalMatchList(map);
                                results[map.MapName] = list;
                            }
                            list.Matches[matcher.Criterion] = knownMap;
                            found = true;
                            break;
                        }
                    }

                    // Put all of the unmatched externalMaps into this pile to continue processing
                    if (!found)
                    {
                        // Checking carries on with the other matchers, so a map can gain matches
                        // under some criteria and still be returned for the database query.
                        succeeded = false;
                        // Continue with the next of the matchers.
                    }
                }
                // A map is resolved only when every matcher found a known map. Partial matches are
                // recorded and also returned for another try.
                if (!succeeded)
                    result.Add(map);
            }
            return result;
        }

        private IList<ExternalMapInfo> AppendDatabaseMatches(
            IDictionary<string, ExternalMatchList> results,
            IList<ExternalMapInfo> externalMaps,
            IList<MatchCriteria> criteria,
            NumId selectedMapSetId, ref IMapItem exampleMap)
        {
            // The results are keyed by map id; when the same id appears more than once, the last
            // item read is kept.
            var mapsDict = CollectMapItems(TreeStore.FindMatchingMaps(selectedMapSetId, externalMaps, null).Values);
            if (mapsDict != null)
            {
                AttemptToSetExampleMap(ref exampleMap, mapsDict.Values);
                return AppendKnownMaps(results, externalMaps, criteria, mapsDict);
            }
            return externalMaps;
        }

        private void AttemptToSetExampleMap(ref IMapItem exampleMap, ICollection<IMapItem> maps) {
            // Only the first non-empty collection sets the example. Later calls leave an example
            // that is already set.
            if (exampleMap == null && maps.Count > 0) {
                exampleMap = maps.First();
            }
        }

        /// <summary>
        /// Load the actual map items for all of the explicitly-specified maps that aren't currently in the in-memory cache of results,
        /// and insert those maps (replacing the empty ones that were put in when the override was added.
        /// 
        /// Throws, as this shouldn't happen under normal operation.
        /// </summary>
        /// <param name="results">The results so far</param>
        /// <param name="missingMapIds">The IDs of the maps that we don't have outright.</param>
        /// <param name="selectedMapSetId">The ID of the selected mapset.</param>
        /// <returns>An updated dictionary of map id --> IMapItem, which contains all of the maps that we now know about</returns>
        /// <exception cref="QualaraException">Thrown if no map could be found for matching</exception>
        private IDictionary<NumId, IMapItem> LoadMapItems(IDictionary<String, ExternalMatchList> results, HashSet<NumId> missingMapIds, NumId selectedMapSetId) {
            var maps = TreeStore.GetMapsById(missingMapIds);
            // If nothing is returned the placeholders stay as they are, with ids and no names. The
            // caller then skips the known-maps pass for them.
            if (maps == null || maps.Count == 0)
                return null;

            // Make sure every map actually corresponds to the selected mapSet.
            foreach (var mapItem in maps) {
                // A loaded override that belongs to another map set aborts the whole match instead
                // of being shown.
                if (mapItem.MapSetId != selectedMapSetId)
                    throw new QualaraException(String.Format("Map {0} (MAP_ID {1}) belongs to map set ID {2} instead of the selected map set ID {3}"
                    , mapItem.MapName, mapItem.MapId, mapItem.MapSetId, selectedMapSetId));
            }
            // Put maps into a dictionary
            var mapsMap = CollectMapItems(maps);

            // We know that we have the actual map, but we don't know what external matches map to it; replace map in the entries with the correct map item.
            foreach (var externalMapInfo in results.Values) { // external map name 
                IMapItem current;
                // A MANUAL item with an empty name is taken to be an id-only placeholder. Items
                // that already have names are left as they are.
                if (externalMapInfo.Matches.TryGetValue(NorveRel.Match.MatchCriteria.MANUAL, out current) && String.IsNullOrEmpty(current.MapName)) {
                    // Keep track of the ID for the case of adding the ability to override the entire list one-by-one from the database query
                    var mapId = current.MapId;
                    // TryGetValue writes to current even when it fails, which is why the id was
                    // copied beforehand for the error message.
                    if (mapsMap.TryGetValue(current.MapId, out current)) { // dirties current.
                        externalMapInfo.Matches[NorveRel.Match.MatchCriteria.MANUAL] = current;
                    } else {
                        throw new QualaraException(String.Format("Map ID {0} was assigned to external map {1}, but was not found in the database", mapId, externalMapInfo.ExternalMap.MapName));
                    }
                    
                }
            }

            return mapsMap;
        }


        private IDictionary<MatchCriteria, MatchResults> ComputeAllMatches(IDictionary<string, ExternalMatchList> matchesDb,
            IList<MatchCriteria> selectedCriteria,
            IMapItem exampleMap) {
            // Flatten the list of all permissible matches to an array
            var dict = new LinkedDictionary<MatchCriteria, MatchResults>();

            var critrion = NorveRel.Match.MatchCriteria.MANUAL;
            var matches = new List<MapMatch>();
            bool computed = GetMatches(critrion, matches, matchesDb, dict);
            // A MANUAL column is added only if at least one external map has a manual match.
            if (computed) {
                dict[critrion] = new MatchResults(
                    critrion,
                    null,
                    matches,
                    true);
            }

            // Passing null asks for every matcher, so all criteria get a column. Selection affects
            // only whether a column is marked as selected.
            foreach (var criterion in Strategy.GetMatchers(null)) {
                critrion = criterion.Criterion;
                matches = new List<MapMatch>();
                string exampleValue = null;
                if (exampleMap != null) {
                    exampleValue = criterion.ExampleValueExtractor(exampleMap);
                }


                computed = GetMatches(critrion, matches, matchesDb, dict);

                // Without a user selection, a column is selected when it found something. With a
                // selection, only the chosen criteria are selected, even when they are empty.
                var selected = (selectedCriteria == null && computed || selectedCriteria != null && selectedCriteria.Contains(critrion));

                dict[critrion] = new MatchResults(
                    critrion,
                    exampleValue,
                    matches,
                    selected);
            }
            return dict;
        }




        /// <summary>
        /// Compute the list of all matches for a given criterion and add it to the dict.  
        /// </summary>
        /// <param name="criterion"></param>
        /// <param name="matches"></param>
        /// <param name="matchesDb"></param>
        /// <param name="dict"></param>
        /// <returns></returns>
        private static bool GetMatches(MatchCriteria criterion, List<MapMatch> matches,
            IDictionary<string, ExternalMatchList> matchesDb,
            IDictionary<MatchCriteria, MatchResults> dict) {
            var matchesFoundWithinCriterion = false;
            foreach (var entry in matchesDb.Values) {
                IMapItem map;
                entry.Matches.TryGetValue(criterion, out map);
                if (map != null)
                    matchesFoundWithinCriterion = true;
                // Every external map gets a row, even with no match, so the rows of all criterion
                // lists line up with the same external maps.
                var mapMatch = new MapMatch(new MatchGridCell((MapGridViewItem)map),
                                            entry.ExternalMap);
                matches.Add(mapMatch);
            }
            return matchesFoundWithinCriterion;
        }

        #region Utility Overloads
        // Creates dictionaries from various collections
        private static void CollectMapItems<T>(IDictionary<NumId, IMapItem> mapsDict, IEnumerable<T> items)
            where T : IMapItem
        {
            // Default items are skipped, which leaves nulls out for reference types. A later item
            // with the same MapId overwrites an earlier one.
            foreach (var map in from it in items where !Equals(it, default(T)) select it)
            {
                mapsDict[map.MapId] = map;
            }
        }

        private static IDictionary<NumId, IMapItem> CollectMapItems<T>(IEnumerable<T> items)
            where T : IMapItem
        {
            var mapsDict = new Dictionary<NumId, IMapItem>();
            CollectMapItems(mapsDict, items);
            return mapsDict;
        }
        #endregion Utility Overloads

        /// <summary>
        ///     Copies the map set, criteria and overrides of a match input to this model.
        /// </summary>
        /// <param name="input">The input of the match operation.</param>
        private void SetInput(ModelInput input)
        {
            SelectedMapSetId = input.MapSetId;
            MatchCriteria = input.Criteria;
            // This expects a non-null override dictionary. Both ModelInput constructors are given
            // one by BuildOverrides or by an earlier input.
            MatchOverrides = input.MatchOverrides.Values.ToList();
        }

        /// <summary>
        ///     Picks the best match for each external map: manual matches first, then the criteria with the most matches.
        /// </summary>
        /// <param name="allMatchResults">The match results for each criterion.</param>
        /// <param name="selectedCriteria">The criteria selected by the user; all criteria are used if none are selected.</param>
        /// <returns>The best matches, sorted by map name.</returns>
        private static IList<MapMatch> FindBestMatches(IDictionary<MatchCriteria, MatchResults> allMatchResults, ICollection<MatchCriteria> selectedCriteria)
        {
            var result = new List<MapMatch>();
            var matchedNames = new HashSet<string>();

            MatchResults manualResults;
            if (allMatchResults.TryGetValue(NorveRel.Match.MatchCriteria.MANUAL, out manualResults))
            {
                // Manual matches always come before automatic ones. The first non-null manual
                // match for an external map name is taken.
                foreach (var match in manualResults)
                {
                    if (match.MapItem != null && !matchedNames.Contains(match.ExternalMap.MapName))
                    {
                        result.Add(match);
                        matchedNames.Add(match.ExternalMap.MapName);
                    }
                }
            }

            var candidates = selectedCriteria == null || selectedCriteria.Count == 0
                ? allMatchResults.Values.Where(m => m.Criterion != NorveRel.Match.MatchCriteria.MANUAL)
                : allMatchResults.Values.Where(m => selectedCriteria.Contains(m.Criterion) && m.Criterion != NorveRel.Match.MatchCriteria.MANUAL);

            // Criteria with more matches are tried first. For example, a column with 8 matches
            // takes precedence over one with 3, and each external name is taken only once.
            foreach (var matchResults in candidates.OrderByDescending(match => match.MatchCount))
            {
                foreach (var match in matchResults)
                {
                    if (match.MapItem != null && !matchedNames.Contains(match.ExternalMap.MapName))
                    {
                        result.Add(match);
                        matchedNames.Add(match.ExternalMap.MapName);
                    }
                }
            }

            // Sorting uses the matched database map's name with natural ordering, so that, for
            // example, "Map2" comes before "Map10".
            result.Sort(MapMatchComparison);
            return result;
        }

        /// <summary>
        ///     Creates map items from the external maps themselves, used when no map set is selected.
        /// </summary>
        /// <param name="externalMaps">The external maps read from the file.</param>
        /// <returns>A dictionary of external map name --> match list holding the generated map.</returns>
        private IDictionary<string, ExternalMatchList> GenerateMapsFromFile(IList<ExternalMapInfo> externalMaps)
        {
            // Order numbers start at 1 and follow the order of the external maps in the file.
            var orderNo = 1;
            // The generated items point to a map set with an invalid id, which marks them as not
            // coming from the database.
            var mapSet = new MapSetItem { MapSetId = NumId.INVALID_ID };
            var result = new Dictionary<string, ExternalMatchList>();
            if (externalMaps != null && externalMaps.Count != 0)
            {
                foreach (var externalMap in externalMaps)
                {
                    var matchList = new ExternalMatchList(externalMap);
                    matchList.Matches[NorveRel.Match.MatchCriteria.NONE] = new MapItem
                    {
                        MapId = externalMap.MapId,
                        MapName = externalMap.MapName,
                        Start = externalMap.StartPos,
                        End = externalMap.EndPos,
                        OrderNo = orderNo,
                        MapSet = mapSet
                    };
                    // When the file has duplicate names, the last one wins and its order number
                    // still goes up.
                    result[externalMap.MapName] = matchList;
                    orderNo++;
                }
            }
            return result;
        }

        private static int MapMatchComparison(MapMatch m1, MapMatch m2)
        {
            return QualaraUtil.NaturalCompare(m1.MapItem.Map.MapName, m2.MapItem.Map.MapName, false);
        }

        /// <summary>
        ///     Cancels any running match or caching operation.
        /// </summary>
        public void Dispose()
        {
            matchExecutor.Cancel();
            cacheMapsExecutor.Cancel();
        }

        /// <summary>
        ///     A class representing the input to the PerformMatch method.
        /// </summary>
        public class PerformMatchArgs : IEquatable<PerformMatchArgs>
        {
            /// <summary>
            ///     The external maps to match.
            /// </summary>
            public readonly IList<ExternalMapInfo> ExternalMaps;

            /// <summary>
            ///     The selected map set.
            /// </summary>
            public readonly NumId MapSetId;

            /// <summary>
            ///     The criteria to use in matching.
            /// </summary>
            public readonly IList<MatchCriteria> Criteria;

            /// <summary>
            ///     The explicit overrides to be applied.
            /// </summary>
            public readonly IDictionary<string, MapMatchOverride> MatchOverrides;

            public PerformMatchArgs(IList<ExternalMapInfo> externalMaps, NumId mapSetId, IList<MatchCriteria> criteria, IDictionary<string, MapMatchOverride> matchOverrides)
            {
                ExternalMaps = externalMaps;
                MapSetId = mapSetId;
                Criteria = criteria;
                MatchOverrides = matchOverrides;
            }

            public bool Equals(PerformMatchArgs other)
            {
                if (other == null) return false;
                if (ReferenceEquals(this, other)) return true;
                // Comparison uses set equality, so two argument sets whose lists differ only in
                // order are equal. GetHashCode uses unordered hashes so that it stays consistent
                // with this.
                return MapSetId.Equals(other.MapSetId)
                       && QualaraUtil.SetsEqual<MatchCriteria>(Criteria, other.Criteria)
                       && QualaraUtil.SetsEqual<KeyValuePair<string, MapMatchOverride>>(MatchOverrides, other.MatchOverrides)
                       && QualaraUtil.SetsEqual<ExternalMapInfo>(ExternalMaps, other.ExternalMaps);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((PerformMatchArgs) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = MapSetId.GetHashCode();
                    hashCode = (hashCode*397) ^ (Criteria != null ? Criteria.GetUnorderedHashCode() : 0);
                    hashCode = (hashCode*397) ^ (MatchOverrides != null ? MatchOverrides.GetUnorderedHashCode() : 0);
                    hashCode = (hashCode*397) ^ (ExternalMaps != null ? ExternalMaps.GetUnorderedHashCode() : 0);
                    return hashCode;
                }
            }
        }

        /// <summary>
        /// An internal extended form of PerformMatchArgs that tracks state information that we need for the async method called on a multithreaded code path.
        /// </summary>
        internal class ModelInput : PerformMatchArgs
        {
            /// <summary>
            /// A mutable subset of the list of the external maps that hasn't been found yet.
            /// </summary>
            internal readonly IList<ExternalMapInfo> RemainingMaps;

            /// <summary>
            /// The previous matches already found on the side of the UI thread.  OBS: May be null.
            /// </summary>
            internal IDictionary<string, ExternalMatchList> PreviousMatches;

            /// <summary>
            /// A collection of the map ids that aren't resolved yet.
            /// </summary>
            internal readonly HashSet<NumId> MissingMapIds;

            internal readonly IMapItem ExampleMap;

            internal ModelInput(IList<ExternalMapInfo> externalMaps, NumId selectedMapSetId,
                IList<MatchCriteria> criteria, IList<MapMatchOverride> matchOverrides,
                IDictionary<string, ExternalMatchList> previousMatches, IMapItem exampleMap, IList<ExternalMapInfo> remainingMaps) : base(externalMaps, selectedMapSetId, criteria, BuildOverrides(matchOverrides)) {
                PreviousMatches = previousMatches;
                ExampleMap = exampleMap;
                // The missing ids start empty. Only the in-memory pass fills them, through the
                // other constructor.
                RemainingMaps = remainingMaps;
                MissingMapIds = new HashSet<NumId>();
            }

            public ModelInput(IList<ExternalMapInfo> externalMaps, NumId mapSetId, IList<MatchCriteria> criteria, IDictionary<string, MapMatchOverride> matchOverrides,
                IDictionary<string, ExternalMatchList> previousMatches, HashSet<NumId> missingMapIds, IMapItem exampleMap, IList<ExternalMapInfo> remainingMaps) : base(externalMaps, mapSetId, criteria, matchOverrides) {
                PreviousMatches = previousMatches;
                MissingMapIds = missingMapIds;
                ExampleMap = exampleMap;
                RemainingMaps = remainingMaps;
            }

            public bool Done {
                get {
                    // Done means nothing is left to resolve: no external maps are unmatched and no
                    // override ids are unloaded.
                    return MissingMapIds.Count == 0 && RemainingMaps.Count == 0;
                }
            }

            public static IDictionary<String, MapMatchOverride> BuildOverrides(IList<MapMatchOverride> list) {
                Dictionary<string, MapMatchOverride> dict = new Dictionary<string, MapMatchOverride>();
                if (list != null) {
                    foreach (var mapMatchOverride in list) {
                        // Overrides are keyed by the original map name. A later override for the
                        // same name replaces an earlier one.
                        dict[mapMatchOverride.OriginalMapName] = mapMatchOverride;
                    }
                }
                return dict;
            }
        }

        /// <summary>
        /// An internal class containing the results of a model run.
        /// </summary>
        internal class ModelOutput
        {
            internal readonly IDictionary<string, ExternalMatchList> Results;

            internal readonly IList<MatchResults> AllMatches;

            internal readonly IList<MapMatch> BestMatches;

            public ModelOutput(IDictionary<string, ExternalMatchList> results, IList<MatchResults> allMatches, IList<MapMatch> bestMatches)
            {
                Results = results;
                AllMatches = allMatches;
                BestMatches = bestMatches;
            }

            // Just create a blank object that indicates that no operation has been done and the whole
            // model is cleared.
            public ModelOutput() : this(new Dictionary<String, ExternalMatchList>(), new List<MatchResults>(), new List<MapMatch>()) {
            }
        }
    }
}
