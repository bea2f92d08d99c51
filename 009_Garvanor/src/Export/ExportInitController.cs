/*
 * Builds export preview tabs for one request at a time on a background task queue.
 * BeginInitRequest first records the request in lastRequest under SyncRoot, cancelling any queued
 * task whose argument equals the previous request. It then chooses one of four Prepare methods by
 * source type. Each Prepare method wraps a work function in a WorkTaskInfo with the shared
 * progress, completion and error handlers and the optional marshalling control, and enqueues it
 * with the request as its argument. The work functions build row exporters and view models through
 * ResolveExportViewModel, which reuses saved preferences or builds defaults with options from
 * CreateFileFormatOptions. Failures come back as exceptions inside ExportInitResults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using Qualara.Exceptions;
using Qualara.Threading;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Common;
using NorveRel.DataStore;
using NorveRel.Export;
using NorveRel.Plate;
using NorveRel.Search;
using NorveRel.Sequence;
using NorveRel.Session;
using NorveRel.Tracks;
using NorveRel.Tree;
using Garvanor.IoC;


namespace Garvanor.Export
{
    /// <summary>
    /// Handles preparing export preview panels.
    /// </summary>
    public class ExportInitController : IDisposable
    {
        /// <summary>
        /// Runs the queued work functions and cancels tasks by their request argument; it is used
        /// with no null check, so it must be set before any request, cancel or Dispose call.
        /// </summary>
        public ITaskQueue TaskQueue { get; set; }
        /// <summary>
        /// The stores are read inside the queued work functions through this instance, so the
        /// values they hold when a task runs, not when it was queued, are the ones used.
        /// </summary>
        public TreeStore TreeStore { get; set; }
        public PlateStore PlateStore { get; set; }
        public ExportStore ExportStore { get; set; }
        public SequenceStore SequenceStore { get; set; }

        /// <summary>
        /// These handlers are read when a Prepare method builds its WorkTaskInfo, so replacing one
        /// afterwards affects only later requests.
        /// </summary>
        public Action<ExportInitRequest, ExportInitResults> CompletionHandler { get; set; }
        public Action<ExportInitRequest, ProgressInfo> ProgressHandler { get; set; }
        public Action<ExportInitRequest, Exception> ErrorHandler { get; set; }

        /// <summary>
        /// Guards the swap of lastRequest in ReplaceRequest; it is public, so outside code can lock
        /// on the same object.
        /// </summary>
        public readonly object SyncRoot = new object();
        /// <summary>
        /// Latest request given to BeginInitRequest, or null before the first one and after
        /// Dispose; tasks are found for cancellation by Equals against it.
        /// </summary>
        private ExportInitRequest lastRequest;
        /// <summary>
        /// Factory from Hades; map-set exports use it only to skip track types it has no exporter
        /// for, and map-set, ID list and BLAST tabs receive it.
        /// </summary>
        private readonly IRowExporterFactory rowExporterFactory;
        /// <summary>
        /// Factory that searches only the assembly defining ITrackModelRowExporter; only
        /// single-track exports use it, and their tabs receive it.
        /// </summary>
        private readonly IRowExporterFactory trackModelRowExporterFactory;
        private readonly ExportManager exportManager;

        /// <summary>
        /// Name of the one tab that the BLAST path produces.
        /// </summary>
        public const string BLAST_TAB_NAME = "Real-time BLAST";

        /// <summary>
        /// The factories and export manager come from Hades once, here; the public store and
        /// handler properties stay unset until the caller assigns them.
        /// </summary>
        public ExportInitController()
        {
            lastRequest = null;

            rowExporterFactory = Hades.Get<IRowExporterFactory>();

            trackModelRowExporterFactory = new ReflectionRowExporterFactory<ITrackModelRowExporter>
                {
                    QualaraDbFactory = Hades.Get<Qualara.Db.Factory.IQualaraDbFactory>(),
                    SearchManager = Hades.Get<SearchManager>(),
                    PropertyStore = Hades.Get<PropertyStore>(),
                    SessionLogger = Hades.Get<ISessionLogger>(),
                    SequenceStore = Hades.Get<SequenceStore>(),
                    AssembliesToLookIn = new[] { typeof(ITrackModelRowExporter).Assembly }
                };
            exportManager = Hades.Get<ExportManager>();
        }

        /// <summary>
        /// Begins request for a new export tab. This request
        /// replaces, but does not cancel, any previous requests.
        /// </summary>
        /// <param name="newInitRequest">The new init request.</param>
        /// <param name="control">An object implementing the <see cref="ISynchronizeInvoke" /> interface that
        /// can be used to marshal <see cref="WorkTaskInfo.ProgressCallback" />,
        /// <see cref="WorkTaskInfo.DoneCallback" />, and <see cref="WorkTaskInfo.ErrorCallback" /> events to the
        /// thread the control is on. Pass null to run callbacks on the worker thread, but make
        /// sure you know what you are doing if you update UI elements - WinForms is
        /// not thread safe.</param>
        public void BeginInitRequest(ExportInitRequest newInitRequest, ISynchronizeInvoke control)
        {
            // The request is recorded, and the previous one cancelled, before the new task is
            // queued, so a later cancel or replace targets this request.
            ReplaceRequest(newInitRequest);

            switch (newInitRequest.SourceType)
            {
                case ExportSourceType.MAP_SET:
                    PrepareMapSetExport(newInitRequest, control);
                    break;
                case ExportSourceType.MAP:
                    PrepareSingleTrackExport(newInitRequest, control);
                    break;
                case ExportSourceType.ID_LIST:
                    PrepareIdListExport(newInitRequest, control);
                    break;
                case ExportSourceType.BLAST_HSPS:
                    PrepareRealTimeBlastExport(newInitRequest, control);
                    break;
                // A source type outside these four queues nothing, yet the earlier request has
                // still been replaced and cancelled above.
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancels the current task. Can be called from UI threads. Make sure to respect
        /// the cancellation token in any given <see cref="WorkTaskInfo.WorkCallback" /> for this to work.
        /// </summary>
        public void CancelTask()
        {
            // With no request yet this does nothing; tasks of older requests were already
            // cancelled when ReplaceRequest replaced them.
            if (lastRequest != null)
            {
                TaskQueue.CancelByArgs<ExportInitRequest>(p => Equals(p, lastRequest));
            }
        }

        /// <summary>
        /// Cancels the queued task of the previous request, matched with object.Equals on the task
        /// argument, and then stores the new one. Passing null, as Dispose does, cancels the last
        /// request and leaves no current one.
        /// </summary>
        private void ReplaceRequest(ExportInitRequest newInitRequest)
        {
            lock (SyncRoot)
            {
                if (lastRequest != null)
                {
                    TaskQueue.CancelByArgs<ExportInitRequest>(r => Equals(lastRequest, r));
                }

                lastRequest = newInitRequest;
            }
        }

        /// <summary>
        /// Queues a task that makes one tab for each exportable track of the map set, in the order
        /// SortMapSetTrackInfo gives.
        /// </summary>
        private void PrepareMapSetExport(ExportInitRequest newInitRequest, ISynchronizeInvoke control)
        {
            Func<ExportInitRequest, ITaskStatus, ExportInitResults> action = (req, status) =>
                {
                    try
                    {
                        // The distance unit is read once from the loaded map set and reused for
                        // every track's source info.
                        var mapSet = TreeStore.LoadMapSet(req.MapSetId);
                        var distanceUnit = mapSet.DistanceUnit;

                        var tabs = new List<ExportPreviewTab>();
                        var errors = new List<Exception>();

                        var maps = MapSetUtils.SortMapSetTrackInfo(TreeStore.GetTrackIds(req.MapSetId));
                        foreach (var map in maps)
                        {
                            try
                            {
                                var trackType = map.TrackType;
                                // A track with no type, or whose type the factory gives no
                                // exporter for, gets neither a tab nor an error.
                                if (trackType == null || rowExporterFactory.GetExporter(trackType.Value) == null)
                                {
                                    continue;
                                }

                                // Only the exact string "bp" maps to BP_DU; any other unit string,
                                // including "BP", gives CM_DU.
                                var sourceInfo = new ExportSourceInfo
                                    {
                                        SourceType = ExportSourceType.MAP_SET, 
                                        TrackName = map.Name, 
                                        MapSetId = req.MapSetId,
                                        DistanceUnit = distanceUnit.Equals("bp") ? DistanceUnitTypes.BP_DU : DistanceUnitTypes.CM_DU
                                    };

                                // The tab uses a new GarvanorRowExporter; the factory lookup above
                                // served only as a filter.
                                var rowExporter = new GarvanorRowExporter(ExportStore, trackType.Value);
                                // The description joins the request's map-set name and the track
                                // name, e.g. set "S" and track "T" give "S, T".
                                var viewModel = ResolveExportViewModel(newInitRequest.MapSetName + ", " + map.Name,
                                    rowExporter.GetFixedColumns(sourceInfo).ToList(),
                                    rowExporter.GetPrimaryKeyColumn(),
                                    rowExporter.GetAllInternalColumns(),
                                    sourceInfo,
                                    trackType.Value);

                                tabs.Add(new ExportPreviewTab(map.Name, trackType.Value, viewModel, rowExporter, rowExporterFactory));
                            }
                            catch (Exception x)
                            {
                                // A failure on one track is wrapped and collected, and the loop
                                // moves on, so the other tracks still get tabs.
                                errors.Add(
                                    new QualaraException("Error while retrieving export info for track " + map.Name + ".", x));
                            }
                        }
                        return new ExportInitResults(tabs, errors);
                    }
                    catch (Exception ex)
                    {
                        // A failure outside the per-track loop, such as loading the map set or its
                        // track ids, returns no tabs and a single wrapped error.
                        return new ExportInitResults(null, new List<Exception>
                            {
                                new QualaraException("Error occured while initializing export for mapset " + req.MapSetName + ".", ex)
                            });
                    }
                };

            var workTaskInfo = new WorkTaskInfo<ExportInitRequest, ExportInitResults>(action, ProgressHandler,
                CompletionHandler, ErrorHandler, control);
            // The request is the task argument, which is how ReplaceRequest and CancelTask find
            // this task again.
            TaskQueue.EnqueueTask(workTaskInfo, newInitRequest);
        }

        /// <summary>
        /// Queues a task that makes one tab for each track model of a single map, using exporters
        /// from the track-model factory that receive both the model and a GarvanorRowExporter.
        /// </summary>
        private void PrepareSingleTrackExport(ExportInitRequest newInitRequest, ISynchronizeInvoke control)
        {
            Func<ExportInitRequest, ITaskStatus, ExportInitResults> action = (req, status) =>
                {
                    try
                    {
                        // Stored group metadata seeds the list to be sorted, so tracks are ordered
                        // together with these groups; the groups have no entry in
                        // trackModelByGroup and get no tab.
                        var allGroups = new List<GroupInfo>(PlateStore.GetGroupMetadata(req.MapId, status).Values);
                        var trackModelByGroup = new Dictionary<GroupInfo, Garvanor.Tracks.TrackModel>();

                        // Each track gets a negative id counting down from -1; three tracks get
                        // -1, -2 and -3, so their GroupInfo entries differ from each other.
                        int nextFakeNodeId = -1;

                        // Checked once the group metadata, which also receives the status, has
                        // loaded; a cancelled task returns null rather than partial results.
                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }

                        //find if this map is currently displayed
                        var mapName = string.Empty;
                        IList<Garvanor.Tracks.TrackModel> trackModels = null;
                        foreach (var p in MainForm.MapStage.GetDisplayedPlates())
                        {
                            if (p.Model.MapId == newInitRequest.MapId)
                            {
                                // The first displayed plate with this map id supplies both the
                                // track models and the map name used in the tab descriptions.
                                trackModels = p.Model.GetTrackModels();
                                mapName = p.MapItem.MapName;
                                break;
                            }
                        }

                        //if not, load map and find all tracks
                        if (trackModels == null)
                        {
                            mapName = newInitRequest.MapName;
                            // Otherwise the tracks are loaded and wrapped in models of their track
                            // types over the map's model, as a plate makes them. The map name then
                            // comes from the request.
                            var mapModel = Garvanor.Elements.TrackLoadUtils.CreateEmptyMapModel(Hades.Get<PropertyStore>().GetMapItem(newInitRequest.MapId));
                            // Track models that CreateTrackModel returns as null are dropped.
                            trackModels = PlateStore.LoadMapTracks(newInitRequest.MapId).Select(
                                    trackInfo => Garvanor.Elements.TrackLoadUtils.CreateTrackModel(trackInfo, mapModel)).Where(tm => tm != null).ToList();
                        }

                        foreach (var trackModel in trackModels)
                        {
                            // Each track model is wrapped in a GroupInfo carrying its name, parent
                            // node, order number, show-first flag and type, so it can be sorted
                            // alongside the stored groups.
                            var group = new GroupInfo(trackModel.TrackInfo.Name,
                                new NumId(nextFakeNodeId--),
                                trackModel.TrackInfo.ParentNodeId,
                                trackModel.TrackInfo.OrderNo,
                                trackModel.TrackInfo.IsShownFirst,
                                trackModel.TrackInfo.TrackType);

                            allGroups.Add(group);
                            trackModelByGroup.Add(group, trackModel);
                        }

                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }

                        var tabs = new List<ExportPreviewTab>();
                        var errors = new List<Exception>();

                        // After sorting, the GroupInfo objects are looked up again in
                        // trackModelByGroup to recover their track models.
                        var maps = MapSetUtils.SortMapSetTrackInfo(allGroups);
                        foreach (var map in maps)
                        {
                            try
                            {
                                Garvanor.Tracks.TrackModel tm;
                                // Stored groups, which have no track model, and models without a
                                // track id are skipped.
                                if (!trackModelByGroup.TryGetValue(map, out tm) || tm.TrackId == null)
                                {
                                    continue;
                                }
                                var trackType = tm.TrackType;
                                // A null exporter means the type cannot be exported, and the track
                                // is skipped; an exporter of another type fails the cast, and that
                                // failure is collected as the track's error.
                                var rowExporter = (ITrackModelRowExporter)trackModelRowExporterFactory.GetExporter(tm.TrackType);
                                if (rowExporter == null)
                                {
                                    continue;
                                }

                                // Ids, name, method and distance unit come from the track model
                                // and its map model; from the request only the map region is used.
                                var sourceInfo = new ExportSourceInfo
                                    {
                                        SourceType = ExportSourceType.SINGLE_TRACK,
                                        TrackId = tm.TrackId.Value,
                                        TrackName = tm.Name,
                                        MapRegion = req.MapRegion,
                                        MapId = tm.MapModel.MapId,
                                        MapSetId = tm.MapModel.MapSetId,
                                        Method = tm.TrackInfo.Method,
                                        DistanceUnit = tm.MapModel.DistanceUnitType
                                    };

                                // Both the inner exporter and the model are set before the
                                // exporter's column methods are called below.
                                rowExporter.Exporter = new GarvanorRowExporter(ExportStore, trackType);
                                rowExporter.TrackModel = tm;

                                // The description has three parts, e.g. set "S", map "M" and track
                                // "T" give "S, M, T".
                                var viewModel = ResolveExportViewModel(req.MapSetName + ", " + mapName + ", " + map.Name,
                                    rowExporter.GetFixedColumns(sourceInfo).ToList(),
                                    rowExporter.GetPrimaryKeyColumn(),
                                    rowExporter.GetAllInternalColumns(),
                                    sourceInfo,
                                    trackType);

                                tabs.Add(new ExportPreviewTab(map.Name, map.TrackType.Value, viewModel, rowExporter, trackModelRowExporterFactory));
                                // Cancellation is also checked after each tab, so a long map stops
                                // early, and the tabs made so far are discarded.
                                if (status != null && status.IsCancelled())
                                {
                                    return null;
                                }

                            }
                            catch (Exception x)
                            {
                                errors.Add(
                                    new QualaraException("Error while retrieving export info for track " + map.Name + ".", x));
                            }
                        }

                        return new ExportInitResults(tabs, errors);
                    }
                    catch (Exception ex)
                    {
                        return new ExportInitResults(null, new List<Exception>
                            {
                                new QualaraException("Error occured while initializing export for map " + req.MapName + ".", ex)
                            });
                    }
                };

            var workTaskInfo = new WorkTaskInfo<ExportInitRequest, ExportInitResults>(action, ProgressHandler,
                CompletionHandler, ErrorHandler, control);
            TaskQueue.EnqueueTask(workTaskInfo, newInitRequest);
        }     

        /// <summary>
        /// Queues a task that turns a list of identifiers into one tab for each selected subject
        /// type that has a track type, plus a Missing Names tab for any identifiers no tab found.
        /// </summary>
        private void PrepareIdListExport(ExportInitRequest newInitRequest, ISynchronizeInvoke control)
        {
            Func<ExportInitRequest, ITaskStatus, ExportInitResults> action = (req, status) =>
                {
                    try
                    {
                        // Each requested identifier starts as remaining and is removed when a tab
                        // reports it found; duplicates collapse into one entry, and a null list
                        // leaves none.
                        var remainingNames = new HashSet<string>();
                        if (req.Identifiers != null)
                        {
                            remainingNames.AddRange(req.Identifiers);
                        }

                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }

                        var getTabsArg = new List<GetIdListExportTabArgs>();
                        foreach (var subjectType in RELEVANT_SUBJECT_TYPES)
                        {
                            // Each value in RELEVANT_SUBJECT_TYPES whose flag is set in the
                            // requested SubjectTypes is considered.
                            if ((req.SubjectTypes & subjectType) != 0)
                            {
                                // The track type is the first one listed by the subject type's
                                // TrackTypeAttribute; a subject type with no attribute or no
                                // listed types produces no tab.
                                var attrib = ReflectionUtils.GetFirstAttribute<TrackTypeAttribute, SubjectTypes>(subjectType);
                                var trackType = attrib != null && attrib.TrackTypes != null
                                                    ? attrib.TrackTypes.FirstOrDefault()
                                                    : default(TrackType?);
                                if (trackType != null)
                                {
                                    // Stays null when no elements were resolved earlier for this
                                    // subject type, and GetIdListExportRequestTab then resolves
                                    // the identifiers from the store.
                                    ICollection<ResolvedExportElement> resolvedIds = null;
                                    if (req.ResolvedElementsBySubjectType != null)
                                    {
                                        req.ResolvedElementsBySubjectType.TryGetValue(subjectType, out resolvedIds);
                                    }

                                    // The tab name is "Found " plus the subject type's enum
                                    // description; the identifiers are also copied into a separate
                                    // list that is kept as the original list.
                                    getTabsArg.Add(new GetIdListExportTabArgs
                                        (
                                            "Found " + ReflectionUtils.GetEnumDescription(subjectType),
                                            trackType.Value,
                                            req.Identifiers, resolvedIds, req.Identifiers == null
                                                                              ? null
                                                                              : req.Identifiers.ToList(),
                                            req.ResolvedElementsBySubjectType, req.SubjectTypes
                                        ));
                                }
                            }
                        }

                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }

                        var tabs = new List<ExportPreviewTab>();
                        var errors = new List<Exception>();

                        if (getTabsArg.Count > 0)
                        {
                            // Each subject type's tab is built in parallel with PLINQ, and each
                            // item catches its own exception, so one failure does not stop the
                            // others; without AsOrdered, the tab order need not follow the subject
                            // type order.
                            var results = getTabsArg.AsParallel().Select(args =>
                                {
                                    try
                                    {
                                        IList<string> foundNames;
                                        return new GetIdListExportTabResults(GetIdListExportRequestTab(args, status, out foundNames), foundNames);
                                    }
                                    catch (Exception ex)
                                    {
                                        return new GetIdListExportTabResults(ex);
                                    }
                                });

                            // Results are consumed one at a time in this loop, so remainingNames,
                            // tabs and errors are only changed from this one thread.
                            foreach (var result in results)
                            {
                                if (result.Exception != null)
                                {
                                    errors.Add(result.Exception);
                                    continue;
                                }

                                if (result.Tab != null)
                                {
                                    tabs.Add(result.Tab);

                                    if (result.FoundNames != null && remainingNames.Count > 0)
                                    {
                                        foreach (var foundName in result.FoundNames)
                                        {
                                            // A found name removes its exact match, or failing
                                            // that its lower-case form; e.g. a found "ABC" removes
                                            // "ABC" if present, else "abc", but not a requested
                                            // "Abc".
                                            if (!remainingNames.Remove(foundName))
                                            {
                                                remainingNames.Remove(foundName.ToLowerInvariant());
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (status != null && status.IsCancelled())
                        {
                            return null;
                        }

                        // Identifiers still remaining each get a MissingNameRowObject row in a
                        // Missing Names tab, which is added after all the found tabs.
                        if (remainingNames.Count > 0)
                        {
                            var missingNameObjs = new List<object>(remainingNames.Count);
                            foreach (var s in remainingNames)
                            {
                                missingNameObjs.Add(new MissingNameRowObject(s));
                            }

                            tabs.Add(new ExportPreviewTab("Missing Names", missingNameObjs));
                        }

                        return new ExportInitResults(tabs, errors);
                    }
                    catch (Exception ex)
                    {
                        return new ExportInitResults(null, new List<Exception>
                            {
                                new QualaraException("Error while retrieving export info for the Id list.", ex)
                            });
                    }
                };

            var workTaskInfo = new WorkTaskInfo<ExportInitRequest, ExportInitResults>(action, ProgressHandler,
                CompletionHandler, ErrorHandler, control);
            TaskQueue.EnqueueTask(workTaskInfo, newInitRequest);
        }

        /// <summary>
        /// Every SubjectTypes value except NONE and ALL, computed once for the class.
        /// </summary>
        private static readonly SubjectTypes[] RELEVANT_SUBJECT_TYPES = ReflectionUtils.GetEnumValues(typeof(SubjectTypes), false).Cast<SubjectTypes>()
            .Where(t => t != SubjectTypes.NONE && t != SubjectTypes.ALL).ToArray();

        /// <summary>
        /// Queues a task that makes a single BLAST tab from the HSPs carried in the request's
        /// UserData.
        /// </summary>
        private void PrepareRealTimeBlastExport(ExportInitRequest newInitRequest, ISynchronizeInvoke control)
        {
            Func<ExportInitRequest, ITaskStatus, ExportInitResults> action = (req, status) =>
                {
                    try
                    {
                        // UserData must hold a boxed BlastHspExportArgs; the as-cast to the
                        // nullable type gives null for anything else, and that case is reported
                        // with the actual type name or "null".
                        var hspExportRequest = req.UserData as BlastHspExportArgs?;

                        if (hspExportRequest == null)
                        {
                            throw new QualaraException("Expected BlastHspExportArgs but got " + (req.UserData == null ? "null" : req.UserData.GetType().FullName));
                        }

                        var tabs = new List<ExportPreviewTab>();

                        var args = hspExportRequest.Value;
                        var rowExporter = new BlastHspRowExporter(args.BlastType, args.Hsps, SequenceStore);

                        // Only the source type and a base-pair distance unit are set; this source
                        // has no map, track or id list.
                        var sourceInfo = new ExportSourceInfo
                        {
                            SourceType = ExportSourceType.BLAST_HSPS,
                            DistanceUnit = DistanceUnitTypes.BP_DU
                        };

                        var viewModel = ResolveExportViewModel("Real-time BLAST export",
                            rowExporter.GetFixedColumns(sourceInfo).ToList(),
                            rowExporter.GetPrimaryKeyColumn(),
                            rowExporter.GetAllInternalColumns(),
                            sourceInfo,
                            TrackType.REAL_BLAST_TRACK);

                        tabs.Add(new ExportPreviewTab(BLAST_TAB_NAME, TrackType.REAL_BLAST_TRACK, viewModel, rowExporter, rowExporterFactory));

                        // The error list is null on success here, where the other paths pass a
                        // list.
                        return new ExportInitResults(tabs, null);
                    }
                    catch (Exception ex)
                    {
                        return new ExportInitResults(null, new List<Exception>
                            {
                                new QualaraException("Error while loading real-time BLAST results.", ex)
                            });
                    }
                };

            var workTaskInfo = new WorkTaskInfo<ExportInitRequest, ExportInitResults>(action, ProgressHandler,
                CompletionHandler, ErrorHandler, control);
            TaskQueue.EnqueueTask(workTaskInfo, newInitRequest);
        }

        /// <summary>
        /// Builds one ID list tab. Names and ids come from the supplied resolved elements when
        /// there are any, otherwise from resolving the identifiers in the export store. Returns
        /// null when cancelled or when no id resolves; in that case foundNames may still hold
        /// names.
        /// </summary>
        private ExportPreviewTab GetIdListExportRequestTab(GetIdListExportTabArgs args, ICancellableTask status, out IList<string> foundNames)
        {
            foundNames = new List<string>();
            var resolvedIds = new HashSet<object>();
            ICollection<KeyValuePair<string, object>> subjectsNameAndIds = null;

            if (args.ResolvedElements == null || args.ResolvedElements.Count == 0)
            {
                // ResolveIds receives the status for cancellation; a null identifier list throws
                // here, and PrepareIdListExport records that as the error for this subject type.
                subjectsNameAndIds = ExportStore.ResolveIds(args.TrackType, args.Identifiers.ToList(), status);
            }
            else
            {
                var elements = args.ResolvedElements.ToList();
                // The elements are sorted on a copy made by ToList, so the request's own
                // collection keeps its order.
                elements.Sort(new ResolvedExportElementComparer());

                subjectsNameAndIds =
                    elements.Select(
                        se => new KeyValuePair<string, object>(
                                  se.Name,
                                  se.Id.ObjectId)).ToList();
            }

            if (status != null && status.IsCancelled())
            {
                return null;
            }

            if (subjectsNameAndIds != null)
            {
                foreach (var kvp in subjectsNameAndIds)
                {
                    foundNames.Add(kvp.Key);
                    // resolvedIds is a set while foundNames is a list, so names A and B sharing
                    // one id give two found names but a single id.
                    resolvedIds.Add(kvp.Value);
                }
            }

            if (resolvedIds.Count <= 0)
            {
                return null;
            }

            if (status != null && status.IsCancelled())
            {
                return null;
            }

            var di = new ExportSourceInfo
                {
                    SourceType = ExportSourceType.ID_LIST,
                    IdentifierList = resolvedIds.ToList()
                };

            var rowExporter = new GarvanorRowExporter(ExportStore, args.TrackType);
            // The description uses the enum name, e.g. "Resolved ANNOT_TRACKs"; the total row
            // count is the number of found names, which can exceed the number of distinct ids.
            var viewModel = ResolveExportViewModel("Resolved " + args.TrackType + "s",
                rowExporter.GetFixedColumns(di).ToList(),
                rowExporter.GetPrimaryKeyColumn(),
                rowExporter.GetAllInternalColumns(),
                di,
                args.TrackType,
                totalRowCount: foundNames.Count);

            // The preferences store the GetMD5 result for the resolved id set, together with the
            // original list, the selected subject types and the elements resolved per subject
            // type.
            viewModel.Preferences.IdentifierListHash = resolvedIds.GetMD5();
            viewModel.Preferences.OriginalList = args.OriginalList;
            viewModel.Preferences.OriginalSubjectTypes = args.SelectedSubjectTypes;
            viewModel.Preferences.ResolvedIdsBySubjectType = args.ResolvedElementsBySubjectType;

            return new ExportPreviewTab(args.TabName, args.TrackType, viewModel, rowExporter, rowExporterFactory);
        }

        /// <summary>
        /// Builds a tab's view model. It reuses the preferences the export manager finds for this
        /// source, or else makes defaults. In both cases the string length is capped at 1000 and
        /// the preview row count is set, which is 1000 unless given; totalRowCount stays -1 unless
        /// a caller passes it.
        /// </summary>
        private ExportViewModel ResolveExportViewModel(string description, IList<IExportDataColumn> availableColumns, IExportDataColumn primaryKeyColumn,
            IList<IExportDataColumn> identifierColumns, ExportSourceInfo exportSourceInfo, TrackType trackType, int previewRowCount = 1000, int totalRowCount = -1)
        {
            var formatOptions = CreateFileFormatOptions(exportSourceInfo, trackType);
            var isExportingToFile = false;
            // When preferences are found, the changes below are made on the object FindPreferences
            // returned.
            var savedPrefs = exportManager.FindPreferences(exportSourceInfo);
            var showInternalIds = Properties.Settings.Default.ShowInternalIds;

            if (savedPrefs == null)
            {
                // Defaults keep only BASIC category columns, in their order in availableColumns.
                var displayedColumns = availableColumns.Where(column => column.Category == ExportDataColumnCategory.BASIC);
                if (!showInternalIds)
                {
                    // Without ShowInternalIds, the default columns exclude the internal identifier
                    // columns. Only BASIC category columns are considered at all.
                    displayedColumns = displayedColumns.Where(c => !identifierColumns.Contains(c));
                }

                // The defaults select the first format option, which CreateFileFormatOptions
                // always makes CSV, export all rows, and set no start or end id, with both bounds
                // inclusive.
                savedPrefs = new ExportPreferences
                    {
                        ExportFormatOptions = formatOptions,
                        SelectedExportFormatOptions = formatOptions[0],
                        FileExportRows = ExportPreferences.ExportRowsOption.ALL_ROWS,
                        ExportRequest = new ExportRequest
                            {
                                Columns = displayedColumns.ToList(),
                                ExportSourceInfo = exportSourceInfo,
                                StartId = null,
                                EndId = null,
                                IsEndIdInclusive = true,
                                IsStartIdInclusive = true,
                                MaxStringColumnValueLength = 1000
                            }
                    };
            }
            else
            {
                // IsExportingToFile is true only when saved preferences were found.
                isExportingToFile = true;

                var columns = savedPrefs.ExportRequest.Columns;
                //remove primary key
                if (columns.Contains(primaryKeyColumn))
                {
                    // Remove acts on the saved request's column collection, and the request is
                    // then rebuilt from it with ReplaceColumns.
                    columns.Remove(primaryKeyColumn);
                    savedPrefs.ExportRequest = savedPrefs.ExportRequest.ReplaceColumns(columns);
                }
            }

            // Applied after both branches, so found preferences also get the 1000 character cap
            // and the current preview row count.
            savedPrefs.ExportRequest.MaxStringColumnValueLength = 1000;
            savedPrefs.ExportRowCount = previewRowCount;

            return new ExportViewModel(description, primaryKeyColumn, identifierColumns)
                {
                    AllColumns = availableColumns,
                    TotalRowCount = totalRowCount,
                    Preferences = savedPrefs,
                    IsExportingToFile = isExportingToFile
                };
        }
        
        /// <summary>
        /// Every source gets CSV options first (always quoted, with a header, comma separated) and
        /// then FASTA options ("|" separator, no line splitting), so index 0 is always CSV; a
        /// third, GenBank entry is added only in the case below.
        /// </summary>
        private IList<ExportFileOptions> CreateFileFormatOptions(IExportSourceInfo info, TrackType trackType)
        {
            var vals = new List<ExportFileOptions>
            {
                new CsvExportFileOptions
                {
                    AlwaysQuoteValues = true,
                    IncludeHeader = true,
                    Separator = ','
                },
                new FastaExportFileOptions
                {
                    Separator = "|",
                    SplitLines = false
                }
            };

            if (info.SourceType == ExportSourceType.SINGLE_TRACK)
            {
                // GenBank output is offered only for single-track sources of the annotation and
                // marker types that the GenBank writer turns into features. It carries the map and
                // track ids needed to locate the data.
                if (trackType == TrackType.ANNOT_TRACK ||
                    trackType == TrackType.MARKER_TRACK ||
                    trackType == TrackType.DENSE_BP_MARKER_TRACK ||
                    trackType == TrackType.HEAT_TRACK ||
                    trackType == TrackType.GENERIC_BP_TRACK ||
                    trackType == TrackType.CYTOBAND_TRACK)
                {
                    // The GenBank options copy the source's ids, track name, map region and track
                    // method, together with the track type.
                    vals.Add(new GenbankExportFileOptions
                        {
                            MapId =  info.MapId,
                            MapSetId = info.MapSetId,
                            TrackId = info.TrackId,
                            TrackName = info.TrackName,
                            MapRegion = info.MapRegion,
                            TrackMethod = info.Method,
                            TrackType = trackType
                        });
                }
            }

            return vals;
        }

        /// <summary>
        /// Disposing cancels the last request's task and clears lastRequest; the handlers and
        /// stores are left as they are.
        /// </summary>
        public void Dispose()
        {
            ReplaceRequest(null);
        }

        /// <summary>
        /// Read-only inputs for one ID list tab, built for each subject type in
        /// PrepareIdListExport; the original list, the per-type elements and the selected flags are
        /// passed through to the tab's preferences.
        /// </summary>
        private class GetIdListExportTabArgs
        {
            public readonly string TabName;
            public readonly TrackType TrackType;
            public readonly IEnumerable<string> Identifiers;
            public readonly ICollection<ResolvedExportElement> ResolvedElements;
            public readonly IList<string> OriginalList;
            public readonly IDictionary<SubjectTypes, ICollection<ResolvedExportElement>> ResolvedElementsBySubjectType;
            public readonly SubjectTypes SelectedSubjectTypes;

            public GetIdListExportTabArgs(string tabName, TrackType trackType, IEnumerable<string> identifierList,
                ICollection<ResolvedExportElement> resolvedElements, IList<string> originalList,
                IDictionary<SubjectTypes, ICollection<ResolvedExportElement>> resolvedElementsBySubjectType,
                SubjectTypes selectedSubjectTypes)
            {
                TabName = tabName;
                TrackType = trackType;
                Identifiers = identifierList;
                ResolvedElements = resolvedElements;
                OriginalList = originalList;
                ResolvedElementsBySubjectType = resolvedElementsBySubjectType;
                SelectedSubjectTypes = selectedSubjectTypes;
            }
        }

        /// <summary>
        /// Outcome of one parallel tab build: either a tab, which may be null, with its found
        /// names, or the exception that was thrown; the constructor used decides which fields are
        /// set.
        /// </summary>
        private class GetIdListExportTabResults
        {
            public readonly ExportPreviewTab Tab;
            public readonly IList<string> FoundNames;
            public readonly Exception Exception;

            public GetIdListExportTabResults(ExportPreviewTab tab, IList<string> foundNames)
            {
                Tab = tab;
                FoundNames = foundNames;
            }

            public GetIdListExportTabResults(Exception exception)
            {
                Exception = exception;
            }
        }
    }
}
