/*
 * Collects marker names by sequence position for the current range, so callers can look up which
 * markers start at each position. Setting TrackModel or SequenceRange clears earlier results and
 * starts a new load. Markers come from the track model's intervals when the model has no tile
 * provider, or otherwise from ready tiles plus later AnyTileReady events. Each batch is grouped by
 * position in a queued background task, and its completion handler merges the names into
 * MarkerNamePositionData and records which intervals are covered. IsBusy stays true until the
 * covered intervals join into one interval that contains the whole range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.CommonModels;
using Garvanor.Tiles.Marker;
using Garvanor.Tracks;

namespace Garvanor.Tiles {
  public class MarkerIntervalDataController : IDisposable {
    /// <summary>
    ///   Construct a marker position provider, which aggregates marker positions with matching names.
    /// </summary>
    public MarkerIntervalDataController() {
      // The queue comes from the IoC container; every load below is enqueued on it, so it must be
      // set before a track model or range is assigned.
      Queue = IoC.Hades.Get<ITaskQueue>();
      processedMarkerIntervals = new List<Interval>();

      // The factory supplies an empty array as the value for a position that is not yet a key.
      markerNamePositionData = new SafeDictionary<int, ICollection<string>>(() => new string[0]);

      // One task definition is reused for every load: Execute groups markers off the caller's
      // thread, and Complete or Error are passed QualaraTaskQueue.SyncContext.
      loadMarkerDataTask = new WorkTaskInfo<RetrieveMarkerNameArgs, IDictionary<int, ICollection<string>>>(
        loadMarkerDataTask_Execute
        , null
        , loadMarkerDataTask_Complete
        , loadMarkerDataTask_Error
        , QualaraTaskQueue.SyncContext
      );
    }

    public ITaskQueue Queue { get; set; }

    /// <summary>
    /// Sets the track model that is used to load markers.
    /// </summary>
    public TrackModel TrackModel {
      get {
        lock (trackModelSync) {
          return trackModel;
        }
      }
      // Moves the LoadedNucRangeChanged subscription from the old model to the new one. A
      // DenseBpMarkerTrackModel also moves the AnyTileReady subscription to its tile provider. Any
      // other model drops the provider, so RetrieveMarkerData falls back to reading the model's
      // intervals.
      set {
        DenseBpMarkerTrackModel denseBpMarkerTrackModel;
        lock (trackModelSync) {
          if (trackModel == value) {
            return;
          }
          if (trackModel != null) {
            trackModel.LoadedNucRangeChanged -= TrackModel_LoadedNucRangeChanged;
          }
          trackModel = value;
          if (trackModel != null) {
            trackModel.LoadedNucRangeChanged += TrackModel_LoadedNucRangeChanged;
          }

          denseBpMarkerTrackModel = trackModel as DenseBpMarkerTrackModel;
        }
        if (denseBpMarkerTrackModel != null) {
          lock (markerTileProviderSync) {
            // If the provider is unchanged, or the new provider is null, the setter returns before
            // RetrieveMarkerData, so no reload starts.
            if (markerTileProvider == denseBpMarkerTrackModel.TileProvider) {
              return;
            }
            if (markerTileProvider != null) {
              markerTileProvider.AnyTileReady -= markerTileProvider_AnyTileReady;
            }
            markerTileProvider = denseBpMarkerTrackModel.TileProvider;
            if (markerTileProvider == null) {
              return;
            }
            markerTileProvider.AnyTileReady += markerTileProvider_AnyTileReady;
          }
        } else {
          lock (markerTileProviderSync) {
            if (markerTileProvider != null) {
              markerTileProvider.AnyTileReady -= markerTileProvider_AnyTileReady;
              markerTileProvider = null;
            }
          }
        }
        RetrieveMarkerData();
      }
    }

    /// <summary>
    ///   Gets/Sets the range of positions for which marker position data is to be aggregated.
    /// </summary>
    public Interval SequenceRange {
      get {
        lock (sequenceRangeSync) {
          return sequenceRange;
        }
      }
      set {
        lock (sequenceRangeSync) {
          if (Equals(sequenceRange, value)) {
            return;
          }
          sequenceRange = value;
        }

        RetrieveMarkerData();
      }
    }

    public bool IsBusy {
      get => isBusy;
      private set {
        if (isBusy == value) {
          return;
        }
        isBusy = value;
        OnBusyStateChanged();
      }
    }

    /// <summary>
    ///   Retrieves all marker position data that is available.
    /// </summary>
    public IDictionary<int, ICollection<string>> MarkerNamePositionData {
      get {
        lock (markerNamePositionDataSync) {
          return markerNamePositionData;
        }
      }
    }

    /// <summary>
    ///   Occurs when the busy state changes
    /// </summary>
    public event EventHandler<EventArgs> BusyStateChanged;

    /// <summary>
    ///   Occurs when any exception occurs in any of the background tasks
    /// </summary>
    public event EventHandler<ExceptionEventArgs> ExceptionOccured;

    private readonly object trackModelSync = new object();
    private readonly object markerTileProviderSync = new object();
    private readonly object markerNamePositionDataSync = new object();
    private readonly object sequenceRangeSync = new object();

    private IDictionary<int, ICollection<string>> loadMarkerDataTask_Execute(RetrieveMarkerNameArgs args,
      ITaskStatus status) {
      // Runs on the task queue. A marker is placed at the smaller of BpLeft and BpRight, and it is
      // kept only if that position lies within the range, both ends included.
      if (sequenceRange == null) {
        return null;
      }
      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }

      // The factory gives each new position a SortedSet with invariant-culture ordering, so names
      // at one position are sorted and stored once.
      var markerPositionsMap =
        new SafeDictionary<int, ICollection<string>>(() => new SortedSet<string>(StringComparer.InvariantCulture));

      foreach (var marker in args.Markers) {
        // For example, with a range of 100–300, a marker with BpLeft 250 and BpRight 120 is placed
        // at 120 and kept, while a marker with BpLeft 90 and BpRight 310 is placed at 90 and
        // dropped.
        var position = marker.BpLeft <= marker.BpRight ? marker.BpLeft : marker.BpRight;
        if (position >= overallSequenceRange.Start && position <= overallSequenceRange.End) {
          markerPositionsMap[position].Add(marker.Name);
        }
      }

      return markerPositionsMap;
    }

    private void
      loadMarkerDataTask_Complete(RetrieveMarkerNameArgs args, IDictionary<int, ICollection<string>> markerNamesByPosition) {
      // Results are dropped when the range changed after the task was queued. Without this check,
      // markers from an old range would be merged into the new one.
      if ((args.OverallSequenceRange == null) || (markerNamesByPosition == null)) {
        return;
      }
      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }
      if (!Equals(overallSequenceRange, args.OverallSequenceRange)) {
        return;
      }

      // The covered intervals are recorded before CheckBusy runs, so the busy test can see this
      // batch.
      processedMarkerIntervals.AddRange(args.TaskIntervals);
      UpdateMarkerData(markerNamesByPosition);
      CheckBusy();
    }

    private void loadMarkerDataTask_Error(RetrieveMarkerNameArgs args, Exception exception) {
      // A failed task records no coverage, so CheckBusy leaves the controller busy until a later
      // load covers the range.
      CheckBusy();
      OnExceptionOccured(exception);
    }

    /// <summary>
    /// Starts a fresh load: nothing happens until both a range and a track model are set.
    /// </summary>
    private void RetrieveMarkerData() {
      if (sequenceRange == null) {
        return;
      }
      if (trackModel == null) {
        return;
      }
      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }

      // This path has no tiles. If the model is fully loaded or already covers the range, one task
      // is queued over all its intervals. Otherwise UpdateNucRange is called, and
      // TrackModel_LoadedNucRangeChanged queues the task once the loaded range covers the
      // requested one.
      if (markerTileProvider == null) {
        markerNamePositionData.Clear();
        processedMarkerIntervals.Clear();
        lock (trackModelSync) {
          if (trackModel.IsLoaded || (trackModel.LoadedNucRange != null && trackModel.LoadedNucRange.Contains(overallSequenceRange))) {
            // The collections were just cleared, so CheckBusy sets IsBusy to true before the task
            // is queued.
            CheckBusy();
            Queue.EnqueueTask(loadMarkerDataTask, new RetrieveMarkerNameArgs(overallSequenceRange, trackModel.Intervals));
            return;
          }
          trackModel.UpdateNucRange(overallSequenceRange);
          return;
        }
      }
      RetrieveMarkerTiles();
    }

    /// <summary>
    /// Reads markers from the tiles that are ready now and sends them as one task, with the ready
    /// tiles' ranges as its coverage. Tiles that become ready later arrive through
    /// markerTileProvider_AnyTileReady.
    /// </summary>
    private void RetrieveMarkerTiles() {
      if (sequenceRange == null) {
        return;
      }
      if (markerTileProvider == null) {
        return;
      }

      markerNamePositionData.Clear();
      processedMarkerIntervals.Clear();

      CheckBusy();

      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }

      var markersInRange = new List<LightMarkerIntervalModel>(); 
      IEnumerable<MarkerTrackTile> tiles;
      lock (markerTileProviderSync) {
        tiles = markerTileProvider.GetTiles(overallSequenceRange);
      }

      var readyTileRanges = new List<Interval>();
      foreach (var tile in tiles) {
        if (tile.IsReady) {
          markersInRange.AddRange(tile.GetMarkersInRange(overallSequenceRange, false));
          readyTileRanges.Add(tile.NucRange);
        }
      }

      // If no tile is ready, no task runs and no coverage is recorded.
      if (readyTileRanges.Count > 0) {
        Queue.EnqueueTask(loadMarkerDataTask, new RetrieveMarkerNameArgs(overallSequenceRange, markersInRange, readyTileRanges));
      }
    }

    /// <summary>
    /// Merges one task's result into the shared dictionary under its lock. For example, if position
    /// 120 holds {"a"} and the new result has {"a","b"} there, only "b" is added. A position not
    /// seen before takes the task's collection itself.
    /// </summary>
    private void UpdateMarkerData(IDictionary<int, ICollection<string>> markerNamesByPosition) {
      lock (markerNamePositionDataSync) {
        if ((markerNamesByPosition != null) && (markerNamesByPosition.Count > 0)) {
          // Results are merged. Each completed task adds its names to whatever earlier tasks
          // stored.
          foreach (var entry in markerNamesByPosition) {
            if (markerNamePositionData.ContainsKey(entry.Key)) {
              var names = markerNamePositionData[entry.Key];
              foreach (var name in entry.Value) {
                if (!names.Contains(name)) {
                  names.Add(name);
                }
              }
            } else {
              markerNamePositionData[entry.Key] = entry.Value;
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles the deferred load requested by UpdateNucRange. It only acts for the current model,
    /// and only once that model's loaded range contains the whole requested range.
    /// </summary>
    private void TrackModel_LoadedNucRangeChanged(object sender, LoadedNucRangeArgs e) {
      if (sequenceRange == null) {
        return;
      }

      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }

      TrackModel trackModelLocal;
      lock (trackModel) {
        trackModelLocal = trackModel;
      }
      if (ReferenceEquals(trackModelLocal, sender)) {
        if (!trackModelLocal.LoadedNucRange.Contains(overallSequenceRange)) {
          return;
        }
        CheckBusy();

        Queue.EnqueueTask(loadMarkerDataTask, new RetrieveMarkerNameArgs(overallSequenceRange, trackModelLocal.Intervals));
      }
    }

    /// <summary>
    /// Events from a provider other than the current one are ignored. Each ready tile queues its
    /// own task, whose coverage is that tile's range.
    /// </summary>
    private void markerTileProvider_AnyTileReady(object sender, TileReadyEventArgs e) {
      if (sequenceRange == null) {
        return;
      }

      if (markerTileProvider != sender) {
        return;
      }

      var tile = e.Tile as MarkerTrackTile;
      if (tile == null) {
        return;
      }

      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }
      var markers = tile.GetMarkersInRange(overallSequenceRange, false);

      CheckBusy();
      Queue.EnqueueTask(loadMarkerDataTask, new RetrieveMarkerNameArgs(overallSequenceRange, markers, new List<Interval>(){tile.NucRange}));
    }

    private void CheckBusy() {
      IsBusy = !FinishedProcessingMarkerIntervals();
    }

    /// <summary>
    /// Returns false when nothing has been processed. Otherwise it joins the processed intervals
    /// using IntervalUtils.ConcatenateFragments, with every fragment valued true and a combiner
    /// that accepts any pair. Processing is finished only if this yields exactly one interval and
    /// that interval contains the current range.
    /// </summary>
    private bool FinishedProcessingMarkerIntervals() {
      if (processedMarkerIntervals.Count == 0) {
        return false;
      }

      var intervalResultList = IntervalUtils.ConcatenateFragments(processedMarkerIntervals.Select(pmi => new KeyValuePair<Interval, bool>(pmi, true)).ToList(), (b, b1) => true).ToList();

      if ((intervalResultList.Count) != 1) {
        return false;
      }

      Interval overallSequenceRange;
      lock (sequenceRangeSync) {
        overallSequenceRange = new Interval(sequenceRange.Start, sequenceRange.End);
      }
      if (intervalResultList.Count == 1) {
        return intervalResultList[0].Key.Contains(overallSequenceRange);
      }

      return false;
    }

    private void OnBusyStateChanged() {
      BusyStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnExceptionOccured(Exception exception) {
      ExceptionOccured?.Invoke(this, new ExceptionEventArgs(exception));
    }

    /// <summary>
    /// Detaches the AnyTileReady and LoadedNucRangeChanged handlers from the current provider and
    /// track model.
    /// </summary>
    public void Dispose() {
      lock (markerTileProviderSync) {
        if (markerTileProvider != null) {
          markerTileProvider.AnyTileReady -= markerTileProvider_AnyTileReady;
        }
      }

      lock (trackModelSync) {
        if (trackModel == null) {
          return;
        }
        trackModel.LoadedNucRangeChanged -= TrackModel_LoadedNucRangeChanged;
      }
    }

    private MarkerTileProvider markerTileProvider;
    private TrackModel trackModel;
    private Interval sequenceRange;

    private bool isBusy;

    private readonly IDictionary<int, ICollection<string>> markerNamePositionData;

    private readonly IList<Interval> processedMarkerIntervals;
    private readonly IWorkTaskInfo loadMarkerDataTask;

    /// <summary>
    /// Carries the data for one queued task. OverallSequenceRange is the range at the time the task
    /// was queued, and TaskIntervals is what the task counts as covered. When no intervals are
    /// passed, the whole range counts as covered, which is the case for loads from the track model.
    /// </summary>
    private class RetrieveMarkerNameArgs {
      public readonly Interval OverallSequenceRange;
      public readonly IEnumerable<IBpMarkerIntervalModel> Markers;
      public readonly IList<Interval> TaskIntervals;

      public RetrieveMarkerNameArgs(Interval overallSequenceRange, IEnumerable<IBpMarkerIntervalModel> markers, IList<Interval> taskIntervals = null) {
        OverallSequenceRange = overallSequenceRange;
        Markers = markers;
        TaskIntervals = taskIntervals ?? new List<Interval>(){overallSequenceRange};
      }
    }
  }
}
