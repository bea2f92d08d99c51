using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using Qualara.Common;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.Config;
using NorveRel.Plate;
using NorveRel.Plate.Link;
using NorveRel.Sequence;
using NorveRel.Session;
using Garvanor.Controls.Bookmarks;
using Garvanor.Elements;
using Garvanor.Elements.Connector;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using Garvanor.UserSettings;

namespace Garvanor.Controls.Stage
{
    /// <summary>
    /// Loads plates, their tracks and the tracks' ranges on the task queue, and links plates with
    /// connectors and ribbons, handing the results to the map stage on its own thread.
    /// </summary>
    public class PlateController
    {
        private const LoadPlateOptions PLATE_ITEMS = LoadPlateOptions.MapMetadata | LoadPlateOptions.TrackMetadata | LoadPlateOptions.GroupMetaData;

        private readonly object syncRoot = new object();
        private readonly List<PlateLinkerChain> waitingChains = new List<PlateLinkerChain>();
        private readonly Dictionary<NumId, PlateBookmarkState> pendingBookmarkStates = new Dictionary<NumId, PlateBookmarkState>();

        public ITaskQueue Queue { get; set; }
        public PlateStore PlateStore { get; set; }
        public TrackLinkStore TrackLinkStore { get; set; }
        public ISessionLogger Logger { get; set; }
        public IBucket PlateLoadingBucket { get; set; }
        public PlateLinkManager PlateLinkManager { get; set; }
        public IConfigFileLoader ConfigFileLoader { get; set; }
        public SequenceStore SequenceStore { get; set; }
        public UserSettingsManager UserSettingsManager { get; set; }

        public event EventHandler<ConnectorsCreatedEventArgs> ConnectorsCreated;
        public event EventHandler<RibbonsCreatedEventArgs> RibbonsCreated;

        private class NucRangeArgs
        {
            public TrackModel Model;
            public Interval NucRange;
        }

        private class RibbonArgs
        {
            public Plate Plate1;
            public Plate Plate2;
        }

        private class ChainArgs
        {
            public MapStage MapStage;
            public PlateLinkerChain Chain;
        }

        #region Plates and tracks

        /// <summary>
        /// Loads the map's metadata, track list and groups, then fills the plate and loads its
        /// tracks' data.
        /// </summary>
        public void LoadPlateAsync(MapStage mapStage, Plate plate, ShowMapInfo info)
        {
            var args = new LoadPlateArgs(mapStage, plate) { ShowMapInfo = info, NucRange = ToNucRange(info?.SeqRange) };
            var task = new WorkTaskInfo<LoadPlateArgs, PlateData>(
                (a, status) => PlateStore.LoadPlateData(a.ShowMapInfo.MapItem, null, PLATE_ITEMS, LoadPlateOptions.None, a.NucRange, status),
                null,
                PopulatePlate,
                (a, ex) => Trace.TraceError("Loading map {0} failed: {1}", a.Plate.MapId, ex),
                mapStage);
            Queue.EnqueueTask(task, args, true, PlateLoadingBucket);
        }

        public void CancelLoadPlate(MapStage mapStage, Plate plate)
        {
            Queue.CancelByArgs<LoadPlateArgs>(a => a.Plate == plate);
            Queue.CancelByArgs<NucRangeArgs>(a => a.Model.MapModel == plate.Model);
            lock (syncRoot)
            {
                waitingChains.RemoveAll(c => c.Matches(plate));
            }
        }

        private void PopulatePlate(LoadPlateArgs args, PlateData data)
        {
            Plate plate = args.Plate;
            ShowMapInfo info = args.ShowMapInfo;
            IMapItem mapItem = data.MapItem ?? info.MapItem;

            plate.CreateMapModel(mapItem);
            plate.Name = mapItem.MapName ?? plate.Name;
            // a map of the database spans its own extent; ShowMapInfo's extents are what is shown of it first
            if ((mapItem.Start == null || mapItem.End == null) && info.MapExtents != null && info.MapExtents.IsValid)
            {
                plate.Model.MinCoord = info.MapExtents.Start;
                plate.Model.MaxCoord = info.MapExtents.End;
            }
            else if (mapItem.Start != null && mapItem.End != null)
            {
                plate.Model.MinCoord = mapItem.Start.Value;
                plate.Model.MaxCoord = mapItem.End.Value;
            }
            plate.Groups = data.Groups;

            var trackModels = (data.TrackItems ?? new List<TrackInfo>())
                .Select(ti => TrackLoadUtils.CreateTrackModel(ti, plate.Model))
                .Where(tm => tm != null)
                .Concat(info.ExtraTracks ?? new List<TrackModel>())
                .ToList();
            lock (plate.Model.SyncRoot)
            {
                plate.Model.TrackModels.AddRange(trackModels);
            }
            foreach (TrackModel trackModel in trackModels)
            {
                // the extra tracks (a SNP, expression or BLAST run track) come without their map and are shown;
                // the others as the user last left them on the stage (IsShownFirst where the user changed nothing)
                trackModel.MapModel = plate.Model;
                args.MapStage.UserSettingsManager.AddDefaultDbVisibility(mapItem, trackModel.Name, trackModel.IsShownFirst || info.ExtraTracks?.Contains(trackModel) == true);
                trackModel.IsShown = args.MapStage.UserSettingsManager.IsTrackVisible(mapItem, trackModel.Name, true)
                    || info.ExtraTracks?.Contains(trackModel) == true
                    || (info.TracksToUnhide != null && trackModel.TrackId != null && info.TracksToUnhide.Contains(trackModel.TrackId.Value));
                // the display mode the user chose for it (Define default tracks…); AUTO ("Default") keeps the track's own
                DisplayMode displayMode = args.MapStage.UserSettingsManager.GetDisplayMode(mapItem, trackModel.Name, true);
                if (displayMode != DisplayMode.AUTO)
                    trackModel.DisplayMode = displayMode;
            }

            plate.CreateTrackPanel();
            plate.AddRulerTrack();
            plate.ReplaceAllTracks(trackModels);
            foreach (Track track in plate.GetTracks().Where(t => t != plate.RulerTrack))
            {
                track.IsVisible = track.Model.IsShown;
                if (track is GenericBpTrack bpTrack)
                    bpTrack.SuppressAutoArrange = info.SuppressAutoArrange;
            }
            plate.DistributeTracks(false);
            plate.IsLoaded = true;
            // laid out at its start width when added; now its tracks give its width
            if (!info.SuppressAutoArrange)
                args.MapStage.AutoArrangeIfNeeded();

            plate.ZoomTo(info.MapExtents);
            LandBookmark(args.MapStage, plate, info);

            foreach (Track track in plate.GetTracks().Where(t => t.Model != null && t.Model.HasValidTrackId() && !t.Model.IsLoaded))
            {
                LoadTrackAsync(plate, track, data);
            }
            BuildTracksThatCameWithData(plate);
            // record this map usage (its map set goes first under Recently Used), as ShowMap does for a shown map
            args.MapStage.UserSettingsManager.MapUsed(plate.MapId, mapItem.MapSetId);
        }

        /// <summary>
        /// What a show-map request asks of a loaded plate, with the bookmark state waiting for its map
        /// (RestoreBookmark): on a plate just loaded and on one the stage already showed.
        /// </summary>
        internal void LandBookmark(MapStage mapStage, Plate plate, ShowMapInfo info)
        {
            PlateBookmarkState bookmarkState;
            lock (syncRoot)
            {
                if (pendingBookmarkStates.TryGetValue(plate.MapId, out bookmarkState))
                {
                    pendingBookmarkStates.Remove(plate.MapId);
                }
            }
            if (bookmarkState != null)
            {
                // a plate already shown moves to the bookmarked place as a new one lands there
                if (!info.LandingPix.IsEmpty)
                    plate.Location = info.LandingPix;
                plate.IsInverted = bookmarkState.IsInverted;
                // at the bookmarked place (the request's landing), the bookmarked zoom shows the range that was on screen
                plate.ScaleY = bookmarkState.ScaleY;
                // its BLAST run tracks, kept with their results, come back as the request's extra tracks
                foreach (TrackModel blastTrack in bookmarkState.TrackPropertiesList?.Select(p => p.GetCustomTrackModel(plate.MapId)).Where(m => m != null) ?? Enumerable.Empty<TrackModel>())
                    info.ExtraTracks.Add(blastTrack);
            }
            plate.ConfigureMapOptions(info);
            // the tracks the bookmark showed, the others hidden, each at its bookmarked width once built (its build sets its own)
            if (bookmarkState?.TrackList != null)
            {
                mapStage.ShowOnlyGivenTracksOnPlate(plate, bookmarkState.TrackList.Select(k => k.TrackId).ToList());
                for (int i = 0; i < Math.Min(bookmarkState.TrackList.Count, bookmarkState.TrackPropertiesList?.Count ?? 0); i++)
                {
                    TrackKey key = bookmarkState.TrackList[i];
                    TrackProperties properties = bookmarkState.TrackPropertiesList[i];
                    plate.GetTracks().FirstOrDefault(t => t.Model != null && (key.TrackId.IsValid ? Equals(t.Model.TrackId, key.TrackId) : t.Model.Name == key.CustomFileId))
                        ?.WhenReady((t, e) => { properties.ApplyTrackProperties(t); plate.DistributeTracks(false); });
                }
            }
        }

        /// <summary>
        /// Tracks that came with their data (a BLAST run's hits, a file's features) build their
        /// elements as a loaded track does.
        /// </summary>
        internal static void BuildTracksThatCameWithData(Plate plate)
        {
            foreach (Track track in plate.GetTracks().Where(t => t != plate.RulerTrack && t.Model != null && t.Model.IsLoaded))
            {
                BuildElements(plate, track);
            }
        }

        /// <summary>
        /// Builds a loaded track's elements; a track that builds them in the background (RefineHighRes
        /// false) marks itself ready once they are built.
        /// </summary>
        internal static void BuildElements(Plate plate, Track track)
        {
            track.CreateLowResElements();
            if (!track.IsReady && track.RefineHighRes(plate))
                track.IsReady = true;
        }

        /// <summary>
        /// Loads one track's data (over the plate's range) and hands it to the track's model.
        /// </summary>
        public void LoadTrackAsync(Plate plate, Track track, PlateData previousPlateData = null)
        {
            if (!(plate.DrawingControl is MapStage mapStage) || track.Model == null || !track.Model.HasValidTrackId())
            {
                return;
            }
            var args = new LoadTrackArgs(mapStage, plate, track) { PreviousPlateData = previousPlateData };
            var task = new WorkTaskInfo<LoadTrackArgs, PlateData>(
                (a, status) => PlateStore.RefinePlateData(
                    a.PreviousPlateData ?? new PlateData { MapItem = a.Plate.MapItem },
                    new[] { a.TrackId }, LoadPlateOptions.HighResTracks, LoadPlateOptions.HighResTracksOnDisk, a.NucRange, status),
                null,
                (a, data) =>
                {
                    ITrackData trackData;
                    if (data?.TrackData != null && data.TrackData.TryGetValue(a.TrackId, out trackData) && trackData != null)
                    {
                        a.Track.Model.MergeTrackData(trackData);
                    }
                    a.Track.Model.IsLoaded = true;
                    BuildElements(a.Plate, a.Track);
                    a.Plate.Invalidate();
                    a.Track.WhenReady((t, e) => RetryWaitingChains(a.MapStage, a.Plate));
                },
                (a, ex) => Trace.TraceError("Loading track {0} failed: {1}", a.TrackId, ex),
                mapStage);
            Queue.EnqueueTask(task, args, true, PlateLoadingBucket);
        }

        public void CancelLoadTrack(Plate plate, Track track)
        {
            Queue.CancelByArgs<LoadTrackArgs>(a => a.Plate == plate && a.Track == track);
        }

        /// <summary>
        /// Loads the given ranges of a track and merges each into the model as it arrives.
        /// </summary>
        public void QueueLoadNucRange(TrackModel trackModel, IEnumerable<Interval> nucRanges)
        {
            if (!trackModel.HasValidTrackId())
            {
                return;
            }
            foreach (Interval nucRange in nucRanges)
            {
                var task = new WorkTaskInfo<NucRangeArgs, PlateData>(
                    (a, status) => PlateStore.RefinePlateData(
                        new PlateData { MapItem = a.Model.MapModel.MapItem },
                        new[] { a.Model.TrackId.Value }, LoadPlateOptions.HighResTracks, LoadPlateOptions.HighResTracksOnDisk, a.NucRange, status),
                    null,
                    (a, data) =>
                    {
                        ITrackData trackData;
                        if (data?.TrackData != null && data.TrackData.TryGetValue(a.Model.TrackId.Value, out trackData) && trackData != null)
                        {
                            a.Model.MergeTrackData(trackData);
                        }
                    },
                    (a, ex) => Trace.TraceError("Loading range {0} of track {1} failed: {2}", a.NucRange, a.Model.TrackId, ex),
                    null,
                    false);
                Queue.EnqueueTask(task, new NucRangeArgs { Model = trackModel, NucRange = nucRange }, true, PlateLoadingBucket);
            }
        }

        public void CancelLoadNucRange(TrackModel trackModel)
        {
            Queue.CancelByArgs<NucRangeArgs>(a => a.Model == trackModel);
        }

        /// <summary>
        /// Shows the named tracks of the map's plate, if the plate is on the stage.
        /// </summary>
        public void ShowTracksAsync(MapStage mapStage, NumId mapId, IEnumerable<string> trackNames)
        {
            Plate plate = mapStage.GetDisplayedPlates().FirstOrDefault(p => p.MapId == mapId);
            if (plate?.Model == null)
            {
                return;
            }
            var names = new HashSet<string>(trackNames);
            foreach (Track track in plate.GetTracks().Where(t => t.Model != null && names.Contains(t.Model.Name) && !t.IsVisible).ToList())
            {
                plate.ShowHideTrack(track.Model, true);
                LoadTrackAsync(plate, track);
            }
        }

        #endregion

        #region Connectors

        /// <summary>
        /// Tries the linkers in turn for the pair of plates; the first one that finds connectors
        /// links the plates. A linker that waits on unloaded tracks is tried again when a track of
        /// either plate has loaded.
        /// </summary>
        public void ConnectPlatesAsync(MapStage mapStage, Plate plate1, Plate plate2)
        {
            var chain = new PlateLinkerChain(new PlateLink(plate1, plate2), new LinkedList<IPlateLinker>(CreateLinkers()));
            chain.Reset();
            RunChain(mapStage, chain);
        }

        /// <summary>
        /// Connects every shown plate of the first map with every shown plate of the second.
        /// </summary>
        public void ConnectPlatesAsync(MapStage mapStage, NumId mapId1, NumId mapId2)
        {
            if (mapStage == null)
            {
                return;
            }
            var plates = mapStage.GetDisplayedPlates().ToList();
            foreach (Plate plate1 in plates.Where(p => p.MapId == mapId1))
            {
                foreach (Plate plate2 in plates.Where(p => p.MapId == mapId2 && p != plate1))
                {
                    ConnectPlatesAsync(mapStage, plate1, plate2);
                }
            }
        }

        /// <summary>
        /// Counts in the background the connectors between two tracks of shown plates: shared
        /// markers of two marker tracks, marker links of an annotation track and a marker track,
        /// linked genes of two annotation tracks. False when either track is not on the stage,
        /// so that no callback will follow.
        /// </summary>
        public bool CountConnectorsAsync(MapStage mapStage, NumId mapId1, string trackName1, NumId mapId2, string trackName2,
            Action<TrackModel, TrackModel, int> complete, Action<TrackModel, TrackModel> cancelled)
        {
            TrackModel model1 = FindTrackModel(mapStage, mapId1, trackName1);
            TrackModel model2 = FindTrackModel(mapStage, mapId2, trackName2);
            if (model1?.TrackId == null || model2?.TrackId == null || Queue == null || TrackLinkStore == null)
            {
                return false;
            }
            var task = new WorkTaskInfo<Tuple<TrackModel, TrackModel>, int>(
                (a, status) => CountConnectors(a.Item1, a.Item2),
                null,
                (a, count) => complete?.Invoke(a.Item1, a.Item2, count),
                (a, e) =>
                {
                    Logger?.LogExceptionAsync(e, "Counting connectors");
                    cancelled?.Invoke(a.Item1, a.Item2);
                },
                mapStage,
                true,
                a => cancelled?.Invoke(a.Item1, a.Item2));
            return Queue.EnqueueTask(task, Tuple.Create(model1, model2), true, PlateLoadingBucket);
        }

        private int CountConnectors(TrackModel model1, TrackModel model2)
        {
            NumId id1 = model1.TrackId.Value;
            NumId id2 = model2.TrackId.Value;
            bool marker1 = Maps.IsMarkerTrack(model1.TrackType);
            bool marker2 = Maps.IsMarkerTrack(model2.TrackType);
            bool annot1 = model1.TrackType == Maps.TrackType.ANNOT_TRACK;
            bool annot2 = model2.TrackType == Maps.TrackType.ANNOT_TRACK;
            if (marker1 && marker2)
            {
                return TrackLinkStore.GetConnectedMarkerIds(id1, id2)?.Count ?? 0;
            }
            if (annot1 && marker2)
            {
                return TrackLinkStore.GetAnnotToMarkerConnectorsForTracks(id1, id2)?.Count ?? 0;
            }
            if (marker1 && annot2)
            {
                return TrackLinkStore.GetAnnotToMarkerConnectorsForTracks(id2, id1)?.Count ?? 0;
            }
            if (annot1 && annot2)
            {
                return TrackLinkStore.GetLinkedAnnotsForTracks(id1, id2)?.LinkedAnnots?.Count ?? 0;
            }
            return 0;
        }

        private static TrackModel FindTrackModel(MapStage mapStage, NumId mapId, string trackName)
        {
            return mapStage?.GetDisplayedPlates()
                .Where(p => p.MapId == mapId && p.Model != null)
                .SelectMany(p => p.GetTracks())
                .Select(t => t.Model)
                .FirstOrDefault(m => m != null && m.Name == trackName);
        }

        public void ClearLineConnectors(MapStage mapStage, NumId mapId1, NumId mapId2)
        {
            if (mapStage == null)
            {
                return;
            }
            var plates = mapStage.GetDisplayedPlates().ToList();
            foreach (Plate plate1 in plates.Where(p => p.MapId == mapId1))
            {
                foreach (Plate plate2 in plates.Where(p => p.MapId == mapId2))
                {
                    mapStage.RemoveConnectors(plate1, plate2);
                }
            }
        }

        private IEnumerable<IPlateLinker> CreateLinkers()
        {
            var linkers = new PlateLinkerImplBase[]
            {
                new ScaffoldPlateLinker(),
                new HeatMapPlateLinker(),
                new MarkerMarkerPlateLinker(),
                new AnnotMarkerPlateLinker(),
                new AnnotAnnotPlateLinker(),
                new AnnotOrthologPlateLinker(),
                new UnknownPlateLinker()
            };
            foreach (PlateLinkerImplBase linker in linkers)
            {
                linker.TrackLinkStore = TrackLinkStore;
                linker.PlateStore = PlateStore;
            }
            return linkers;
        }

        private void RunChain(MapStage mapStage, PlateLinkerChain chain)
        {
            while (chain.State != PlateLinkerChain.Status.DONE)
            {
                PlateLink link = chain.DirtyLink;
                switch (chain.State)
                {
                    case PlateLinkerChain.Status.TEST_CAN_LINK:
                        if (chain.RemainingLinkers.Count == 0)
                        {
                            chain.State = PlateLinkerChain.Status.DONE;
                            break;
                        }
                        IPlateLinker next = chain.RemainingLinkers.First.Value;
                        chain.RemainingLinkers.RemoveFirst();
                        if (next.CanLink(link))
                        {
                            chain.CurrentLinker = next;
                            chain.State = PlateLinkerChain.Status.TEST_READY_TO_LOAD;
                        }
                        else
                        {
                            chain.Reset();
                        }
                        break;

                    case PlateLinkerChain.Status.TEST_READY_TO_LOAD:
                        if (!chain.CurrentLinker.ReadyToLoadConnectors(link))
                        {
                            Wait(chain);
                            return;
                        }
                        LoadConnectorsAsync(mapStage, chain);
                        return;

                    case PlateLinkerChain.Status.TEST_READY_TO_LINK:
                        if (!chain.CurrentLinker.ReadyToLinkPlates(link, chain.LoadedConnectors))
                        {
                            Wait(chain);
                            return;
                        }
                        IList<ConnectorElement> connectors = chain.CurrentLinker.LinkPlates(link, chain.LoadedConnectors);
                        chain.State = PlateLinkerChain.Status.DONE;
                        ConnectorsCreated?.Invoke(this, new ConnectorsCreatedEventArgs
                        {
                            FromTrack = link.FromTrack,
                            ToTrack = link.ToTrack,
                            Connectors = connectors
                        });
                        break;
                }
            }
        }

        private void LoadConnectorsAsync(MapStage mapStage, PlateLinkerChain chain)
        {
            var task = new WorkTaskInfo<ChainArgs, object>(
                (a, status) => a.Chain.CurrentLinker.LoadConnectors(a.Chain.DirtyLink),
                null,
                (a, loaded) =>
                {
                    if (a.Chain.CurrentLinker.IsEmpty(loaded))
                    {
                        // This linker found nothing: the next one tries the original link.
                        a.Chain.Reset();
                    }
                    else
                    {
                        a.Chain.LoadedConnectors = loaded;
                        a.Chain.State = PlateLinkerChain.Status.TEST_READY_TO_LINK;
                    }
                    RunChain(a.MapStage, a.Chain);
                },
                (a, ex) => Trace.TraceError("Linking {0} failed: {1}", a.Chain, ex),
                mapStage,
                false);
            Queue.EnqueueTask(task, new ChainArgs { MapStage = mapStage, Chain = chain }, true, PlateLoadingBucket);
        }

        private void Wait(PlateLinkerChain chain)
        {
            lock (syncRoot)
            {
                if (!waitingChains.Contains(chain))
                {
                    waitingChains.Add(chain);
                }
            }
        }

        private void RetryWaitingChains(MapStage mapStage, Plate plate)
        {
            List<PlateLinkerChain> ready;
            lock (syncRoot)
            {
                ready = waitingChains.Where(c => c.Matches(plate)).ToList();
                waitingChains.RemoveAll(ready.Contains);
            }
            foreach (PlateLinkerChain chain in ready)
            {
                RunChain(mapStage, chain);
            }
        }

        /// <summary>
        /// Loads the synteny ribbons between the two plates' maps.
        /// </summary>
        public void LoadRibbonsAsync(Plate plate1, Plate plate2)
        {
            var task = new WorkTaskInfo<RibbonArgs, IList<TrackRibbonList>>(
                (a, status) => TrackLinkStore.GetTrackRibbonConnectors(a.Plate1.MapId, a.Plate2.MapId),
                null,
                (a, ribbonLists) =>
                {
                    // Read by map pair, a list knows its tracks but not its from map.
                    List<Track> tracks = a.Plate1.GetTracks().Concat(a.Plate2.GetTracks()).ToList();
                    foreach (TrackRibbonList ribbonList in ribbonLists ?? new List<TrackRibbonList>())
                    {
                        Track fromTrack = tracks.FirstOrDefault(t => t.Model?.TrackId == ribbonList.FromTrackId);
                        Track toTrack = tracks.FirstOrDefault(t => t.Model?.TrackId == ribbonList.ToTrackId);
                        if (fromTrack != null && toTrack != null && ribbonList.Ribbons != null)
                        {
                            RibbonsCreated?.Invoke(this, new RibbonsCreatedEventArgs { FromTrack = fromTrack, ToTrack = toTrack, Ribbons = ribbonList.Ribbons.ToList() });
                        }
                    }
                },
                (a, ex) => Trace.TraceError("Loading ribbons of {0} and {1} failed: {2}", a.Plate1.MapId, a.Plate2.MapId, ex),
                plate1.DrawingControl);
            Queue.EnqueueTask(task, new RibbonArgs { Plate1 = plate1, Plate2 = plate2 }, true, PlateLoadingBucket);
        }

        /// <summary>
        /// The links the two maps' tracks allow, by track name.
        /// </summary>
        public TrackLinkMatrix GetAvailableLinks(MapStage mapStage, NumId fromMapId, NumId toMapId, ICancellableTask status)
        {
            TrackIdLinkMatrix byId = TrackLinkStore.GetAllowedLinks(fromMapId, toMapId);
            if (byId == null || status.IsCancelled())
            {
                return null;
            }
            var names = new Dictionary<NumId, string>();
            foreach (TrackInfo info in PlateStore.LoadMapTracks(fromMapId).Concat(PlateStore.LoadMapTracks(toMapId)))
            {
                if (info.TrackId != null)
                {
                    names[info.TrackId.Value] = info.Name;
                }
            }
            var result = new TrackLinkMatrix(byId.RowMapId, byId.ColumnMapId);
            foreach (var cell in byId)
            {
                if (names.TryGetValue(cell.Row, out string rowName) && names.TryGetValue(cell.Column, out string columnName))
                {
                    result.Set(rowName, columnName, cell.Cell);
                }
            }
            return result;
        }

        #endregion

        #region Bookmarks

        /// <summary>
        /// Opens the bookmarked maps where the bookmark placed them; each plate gets its zoom and
        /// orientation back once loaded.
        /// </summary>
        public void RestoreBookmark(MapStage mapStage, MapStageBookmarkState state)
        {
            if (state?.PlateStates == null)
            {
                return;
            }
            var task = new WorkTaskInfo<MapStageBookmarkState, IList<IMapItem>>(
                (s, status) => s.PlateStates.Select(ps => PlateStore.LoadMapItem(ps.MapId)).ToList(),
                null,
                (s, mapItems) =>
                {
                    Rectangle visible = mapStage.ClientRectangle;
                    for (int i = 0; i < mapItems.Count; i++)
                    {
                        PlateBookmarkState plateState = s.PlateStates[i];
                        if (mapItems[i] == null)
                        {
                            continue;
                        }
                        lock (syncRoot)
                        {
                            pendingBookmarkStates[plateState.MapId] = plateState;
                        }
                        // pinned, as the other openers of several maps pin theirs, so that the
                        // next ShowMap does not remove it with the unpinned maps
                        mapStage.SetMapPinned(mapItems[i].MapId, true);
                        mapStage.ShowMap(new ShowMapInfo(mapItems[i])
                        {
                            LandingPix = new PointF(plateState.StageRelativeLocation.X * visible.Width - visible.X,
                                                    plateState.StageRelativeLocation.Y * visible.Height - visible.Y),
                            SuppressAutoArrange = true
                        });
                    }
                },
                (s, ex) => Trace.TraceError("Restoring the map stage bookmark failed: {0}", ex),
                mapStage);
            Queue.EnqueueTask(task, state, true, PlateLoadingBucket);
        }

        #endregion

        private static Interval ToNucRange(IntervalD range)
        {
            return range == null ? null : new Interval((int)range.Left, (int)range.Right);
        }
    }
}
