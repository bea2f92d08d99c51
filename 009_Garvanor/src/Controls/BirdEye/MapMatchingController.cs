/*
 * Matches external map names against the maps of a selected map set and pushes the outcome to
 * attached views. Setting the external map infos, map set id, criteria or prefixes feeds a
 * single-task executor. Its work delegate runs the matcher when a request is carried, then loads
 * the map set name and up to MATCH_LIMIT maps. Its completion delegate stores the result, settles
 * the criteria, refreshes the name comparison model, raises MatchingComplete and notifies views.
 * Views register through AttachView and receive, through OnUiThread, only the item flags they
 * support; the small argument and result classes carry data between the two delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Qualara;
using Qualara.Db;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Match;
using NorveRel.Plate;
using NorveRel.Tree;

namespace Garvanor.Controls.BirdEye
{
    /// <summary>
    /// This object provides matching results to its attached views. Attach the views you wish to receive
    /// information from this controller. Most of the controller's properties will cause a refresh of the 
    /// views when updated.
    /// </summary>
    public class MapMatchingController : IDisposable
    {
        /// <summary>
        /// Caps both the maps loaded per map set and the internal names put into the comparison
        /// model.
        /// </summary>
        private const int MATCH_LIMIT = 100;

        public event EventHandler<MatchEventArgs> MatchingComplete;

        public TreeStore TreeStore { get; set; }
        public PlateStore PlateStore { get; set; }
        public CriteriaMapMatcher CriteriaMapMatcher { get; set; }

        /// <summary>
        /// Null until a matching run completes, and null again after ResetResult.
        /// </summary>
        public IList<MapMatch> BestMatches => result?.Matches;
        public IList<MatchResults> AllMatches => result?.MatchResults;

        /// <summary>
        /// Changing the id discards the prefixes, cancels any running task and resets the selection
        /// to just the default criterion. That assignment goes through SelectedCriteria, so if the
        /// selection already equals only the default, the setter returns early and no reload
        /// starts. Assigning the same id does nothing.
        /// </summary>
        public NumId MapSetId
        {
            get { return mapSetId; }
            set
            {
                if (mapSetId == value)
                    return;
                mapSetId = value;
                prefixes = new PrefixSet();
                matchMapsExecutor.Cancel();
                SelectedCriteria = new List<MatchCriteria>() { defaultCriterion };
            }
        }

        public string MapSetName { get; private set; }

        public MatchCriteria DefaultCriterion
        {
            get { return defaultCriterion; }
            set
            {
                defaultCriterion = value;
                SelectedCriteria = new List<MatchCriteria>() { defaultCriterion };
            }
        }

        /// <summary>
        /// Equal sequences, or both null, are ignored. While a task runs, it is cancelled and
        /// MatchMaps is called with the new selection. Otherwise best matches are recomputed from
        /// the existing result and the map set's names are refreshed in place. When the store
        /// returns no maps, a task that only loads the name and maps runs instead.
        /// </summary>
        public IList<MatchCriteria> SelectedCriteria
        {
            get { return selectedCriteria; }
            set
            {
                if (
                    (selectedCriteria == null && value == null) ||
                    (selectedCriteria != null && value != null && selectedCriteria.SequenceEqual(value))
                )
                    return;

                if (Busy)
                {
                    matchMapsExecutor.Cancel();
                    selectedCriteria = value;
                    MatchMaps();
                }
                else
                {
                    selectedCriteria = value;

                    // Skipped for dummy results and when no result exists yet; only the best-match
                    // list is recomputed, not a new search.
                    if (!isDummyMatches && selectedCriteria != null && selectedCriteria.Count > 0 && (result != null))
                        result.Matches = CriteriaMapMatcher.GetBestMatches(result, selectedCriteria);

                    //the user might have decided to submit 'Compare' button before SelectedCriteria
                    //It allows to execute based on existing data
                    if (mapSetId.IsValid)
                    {
                        var maps = PlateStore.GetMapsForMapSet(mapSetId, MATCH_LIMIT, true);
                        if (maps != null && maps.TotalCount > 0)
                        {
                            UpdateNameComparisonInternalModel(maps);
                            // The false flag tells listeners this is a refresh, not a new matching
                            // result.
                            if (MatchingComplete != null)
                                MatchingComplete(this, new MatchEventArgs(result, false));
                            if (BestMatches != null)
                            {
                                //matching can be aborted while running, so BestMatches is null
                                OnStateChanged(ExternalFileItems.BestMatches | ExternalFileItems.MatchCriteria | ExternalFileItems.Chromosomes);
                            }
                        }
                        else
                        {
                            // Loads the map set name and maps without running the matcher; its
                            // completion notifies MatchCriteria and ParseResult views rather than
                            // AllMatches.
                            matchMapsExecutor.Execute(new PerformMatchArg(mapSetId), false);
                        }
                    }
                }
            }
        }

        public NameComparisonModel NameComparisonModel { get; private set; }

        /// <summary>
        /// Setting the infos refreshes only the external name list and notifies ParseResult views;
        /// matching starts only through MatchMaps.
        /// </summary>
        public ICollection<ExternalMapInfo> ExternalMapInfos
        {
            get { return externalMapInfos; }
            set
            {
                externalMapInfos = value;
                UpdateNameComparisonExternalModel();
                OnStateChanged(ExternalFileItems.ParseResult);
            }
        }

        /// <summary>
        /// Reads and writes the title of the external name list directly.
        /// </summary>
        public string ExternalFileName
        {
            get
            {
                return NameComparisonModel.ExternalContigs.Title;
            }
            set
            {
                NameComparisonModel.ExternalContigs.Title = value;
            }
        }


        /// <summary>
        /// Latest matcher output, shared by the properties and both executor callbacks.
        /// </summary>
        private CriteriaMapMatchResult result;
        private bool busy;
        /// <summary>
        /// Set from the last result; when true, a selection change does not recompute best matches.
        /// </summary>
        private bool isDummyMatches;
        private readonly LinkedSet<IEditableMapView> views;
        private NumId mapSetId;
        private IList<MatchCriteria> selectedCriteria;
        private MatchCriteria defaultCriterion;
        private PrefixSet prefixes;
        private ICollection<ExternalMapInfo> externalMapInfos;
        private readonly SingleTaskExecutor<PerformMatchArg, PerformMatchResults> matchMapsExecutor;

       
        public bool Busy => busy;

        public MapMatchingController()
        {
            views = new LinkedSet<IEditableMapView>();
            prefixes = new PrefixSet();
            mapSetId = NumId.INVALID_ID;

            isDummyMatches = false;
            externalMapInfos = null;

            defaultCriterion = MatchCriteria.NONE;
            selectedCriteria = new List<MatchCriteria>() { defaultCriterion };
            NameComparisonModel = new NameComparisonModel();

            matchMapsExecutor = new SingleTaskExecutor<PerformMatchArg, PerformMatchResults>(
                args =>
                {
                    // This local hides the field; the field is only assigned in the completion
                    // callback.
                    CriteriaMapMatchResult result = null;
                    if (args.DoMatching)
                        result = CriteriaMapMatcher.FindMatches(args.Request);

                    // The id carried by the request is used here, so the task loads the map set
                    // it was started for.
                    NumId taskMapSetId = args.MapSetId;
                    // An invalid id yields an empty name, which the completion callback shows as
                    // Unknown.
                    string mapSetName = taskMapSetId.IsValid ? TreeStore.GetMapSetName(taskMapSetId) : "";
                    MapItemList maps = PlateStore.GetMapsForMapSet(taskMapSetId, MATCH_LIMIT, false);
                    return new PerformMatchResults(result, mapSetName, maps);
                },
                (args, performMatchResults) =>
                {
                    // A null task result ends the callback without touching busy or the views.
                    if (performMatchResults == null)
                        return;
                    // DoMatching is derived from the matcher result being non-null, so a run whose
                    // matcher returned null takes the name-only branches below.
                    if (performMatchResults.DoMatching)
                    {
                        result = performMatchResults.Result;
                        isDummyMatches = result.IsDummyData;

                        // With no selection, or with a first criterion whose integer value is -1,
                        // the selection is taken from the matcher's own IsSelected flags. Each
                        // selected entry overwrites the previous one, so if criteria B and C are
                        // both flagged, the selection becomes just C. The field is written
                        // directly, so the SelectedCriteria setter and its reload do not run.
                        if (selectedCriteria == null || selectedCriteria.Count <= 0 || ((int)selectedCriteria[0] == -1 && AllMatches != null))
                        {
                            foreach (MatchResults matchResult in AllMatches.Where(matchResult => matchResult.IsSelected))
                                selectedCriteria = new List<MatchCriteria>() { matchResult.Criterion };
                        }
                        else if (!selectedCriteria.Contains(DefaultCriterion))
                        {
                            // A selection without the default criterion re-ranks the best matches
                            // for those criteria.
                            result.Matches = CriteriaMapMatcher.GetBestMatches(result, selectedCriteria);
                        }
                    }

                    // The same name becomes both MapSetName and the internal list title.
                    NameComparisonModel.InternalMaps.Title = MapSetName = string.IsNullOrEmpty(performMatchResults.MapSetName) ? "Unknown" : performMatchResults.MapSetName;
                    UpdateNameComparisonInternalModel(performMatchResults.Maps);

                    if (MatchingComplete != null)
                        MatchingComplete(this, new MatchEventArgs(result, performMatchResults.DoMatching));
                    // Busy is cleared before views are notified, so they see the idle state.
                    busy = false;
                    // A matching run refreshes the match lists; a name-only load refreshes the
                    // criteria and parse-result views.
                    if (performMatchResults.DoMatching)
                        OnStateChanged(ExternalFileItems.BestMatches | ExternalFileItems.AllMatches | ExternalFileItems.Chromosomes);
                    else
                        OnStateChanged(ExternalFileItems.BestMatches | ExternalFileItems.MatchCriteria | ExternalFileItems.ParseResult);
                },
            
                // update busy indicator
                b =>
                {
                    // Every change of the executor's busy state is pushed to views that support
                    // the Busy item.
                    busy = b;
                    OnStateChanged(ExternalFileItems.Busy);
                }) { AlwaysExecute = true };
        }

        /// <summary>
        /// Throws when the view belongs to another controller. A view already attached here is not
        /// updated again, since the controller and the full update are applied only when TryAdd
        /// succeeds.
        /// </summary>
        public void AttachView(IEditableMapView view)
        {
            if (view.MatchingController != null && view.MatchingController != this)
                throw new QualaraException("View " + view + " is already attached to another contig matching controller " + view.MatchingController);

            if (views.TryAdd(view))
            {
                view.MatchingController = this;
                view.Update(ExternalFileItems.All);
            }
        }

        public void DetachViews(params IEditableMapView[] viewsToDetach)
        {
            foreach (IEditableMapView view in viewsToDetach)
                DetachView(view);
        }

        /// <summary>
        /// Does nothing until external map infos are set. Each call drops the previous result, so
        /// BestMatches and AllMatches read null until the new run completes.
        /// </summary>
        public void MatchMaps()
        {
            if (externalMapInfos == null)
                return;

            ResetResult();

            busy = false;
            // The request snapshots the infos, map set id, current selection and prefixes, so
            // later changes need a new call.
            CriteriaMapMatchRequest request = new CriteriaMapMatchRequest(externalMapInfos.ToList(), mapSetId, null, null, this.selectedCriteria)
            {
                
                ContigPrefix = prefixes.Contig,
                MapNamePrefix = prefixes.Name,
                MapAccessionPrefix = prefixes.Accession
            };

            matchMapsExecutor.Execute(new PerformMatchArg(request, mapSetId));
        }

        public void ResetResult()
        {
            result = null;
        }

        public void Dispose()
        {
            matchMapsExecutor.Cancel();
            DetachViews(views.ToArray());
        }

        /// <summary>
        /// The map name prefix goes into Accession when the first selected criterion is ACCESSION,
        /// and into Name otherwise. For example, with [ACCESSION] selected, UpdatePrefixes("chr",
        /// "AC") yields Contig chr and Accession AC. An unchanged prefix set keeps the current
        /// result; any change cancels the running task and rematches.
        /// </summary>
        public void UpdatePrefixes(string contigPrefix, string mapNamePrefix)
        {
            PrefixSet newPrefixes = new PrefixSet { Contig = contigPrefix};

            //default match criteria is -1; can not do simply if (defaultCriteria.Count > 0 && defaultCriteria[0] == MatchCriteria.ACCESSION), because an exception is thrown

            if (selectedCriteria != null && selectedCriteria.Count > 0 && MatchCriteria.ACCESSION.Equals(selectedCriteria[0]))
                newPrefixes.Accession = mapNamePrefix;
            else
                newPrefixes.Name = mapNamePrefix;

            if (prefixes.Equals(newPrefixes))
                return;

            matchMapsExecutor.Cancel();
            prefixes = newPrefixes;
            MatchMaps();
        }

        /// <summary>
        /// Each matching view is updated through OnUiThread, and views that are not Controls are
        /// skipped. view2 gives each closure its own copy of the loop variable.
        /// </summary>
        private void OnStateChanged(ExternalFileItems items)
        {
            foreach (IEditableMapView view in GetViews(items))
            {
                IEditableMapView view2 = view;
                (view as Control)?.OnUiThread(() => view2.Update(items));
            }
        }

        /// <summary>
        /// A view is chosen when its SupportedItems flags overlap the given flags; ToList takes a
        /// snapshot of the set.
        /// </summary>
        private IList<IEditableMapView> GetViews(ExternalFileItems items)
        {
            return views.Where(v => (v.SupportedItems & items) != 0).ToList();
        }

        /// <summary>
        /// A view with no controller is still removed, while one bound to another controller raises
        /// an exception.
        /// </summary>
        private void DetachView(IEditableMapView view)
        {
            if (view.MatchingController != null && view.MatchingController != this)
                throw new QualaraException("View " + view +
                                       " is not registered to this contig matching controller.");

            views.Remove(view);
            view.MatchingController = null;
        }

        private void UpdateNameComparisonExternalModel()
        {
            if (externalMapInfos != null)
                NameComparisonModel.ExternalContigs.Update(externalMapInfos.Select(externalMap => externalMap.MapName),
                    prefixes.Contig);
        }

        /// <summary>
        /// The external list is refreshed first, so both lists use the current prefixes. Internal
        /// entries are accessions when ACCESSION leads the selection and map names otherwise, cut
        /// to MATCH_LIMIT and paired with the matching prefix. A null list or null Maps gives an
        /// empty list.
        /// </summary>
        private void UpdateNameComparisonInternalModel(MapItemList mapsFromDb)
        {
            UpdateNameComparisonExternalModel();

            var accessionSelected = selectedCriteria != null && selectedCriteria.Count > 0 && MatchCriteria.ACCESSION.Equals(selectedCriteria[0]);

            IEnumerable<string> mapNames = mapsFromDb?.Maps == null ? new string[] { } : 
                mapsFromDb.Maps.Take(MATCH_LIMIT).Select(map => accessionSelected ? map.MapAccession : map.MapName);

            NameComparisonModel.InternalMaps.Update(mapNames, accessionSelected ? prefixes.Accession : prefixes.Name);
        }
    }


    /// <summary>
    /// NewMatchingResult is true only when a matcher run produced the result; refreshes from a
    /// selection change pass false.
    /// </summary>
    public class MatchEventArgs : EventArgs
    {
        public readonly CriteriaMapMatchResult Result;
        public readonly bool NewMatchingResult;

        public MatchEventArgs(CriteriaMapMatchResult result, bool newResult)
        {
            Result = result;
            NewMatchingResult = newResult;
        }
    }

    /// <summary>
    /// Holds the internal and external name lists shown side by side.
    /// </summary>
    public class NameComparisonModel
    {
        public NameListModel InternalMaps { get; set; }
        public NameListModel ExternalContigs { get; set; }

        public NameComparisonModel()
        {
            InternalMaps = new NameListModel();
            ExternalContigs = new NameListModel();
        }
    }

    public class NameListModel
    {
        public string Title { get; set; }
        public IList<string> MapNames { get; set; }
        public string Prefix { get; set; }

        /// <summary>
        /// Replaces the names and the prefix together; the title is kept.
        /// </summary>
        public void Update(IEnumerable<string> mapNames, string prefix)
        {
            MapNames = QualaraUtil.CastList<string>(mapNames);
            Prefix = prefix;
        }
    }

    /// <summary>
    /// Has two shapes: with a request it asks for a matcher run, and with only an id it asks for
    /// the name and maps alone.
    /// </summary>
    internal class PerformMatchArg
    {
        public bool DoMatching { get; private set; }
        public CriteriaMapMatchRequest Request { get; set; }
        public NumId MapSetId { get; set; }

        public PerformMatchArg(CriteriaMapMatchRequest request, NumId mapSetId)
        {
            Request = request;
            MapSetId = mapSetId;
            DoMatching = true;
        }

        public PerformMatchArg(NumId mapSetId)
        {
            MapSetId = mapSetId;
            DoMatching = false;
        }
    }

    internal class PerformMatchResults
    {
        public bool DoMatching { get; private set; }
        public CriteriaMapMatchResult Result { get; set; }
        public string MapSetName { get; set; }
        public MapItemList Maps { get; set; }
       
        /// <summary>
        /// DoMatching follows whether a result exists, not what was requested.
        /// </summary>
        public PerformMatchResults(CriteriaMapMatchResult result, string mapSetName, MapItemList maps)
        {
            Result = result;
            MapSetName = mapSetName;
            Maps = maps;
            DoMatching = result != null;
        }

    }
}
