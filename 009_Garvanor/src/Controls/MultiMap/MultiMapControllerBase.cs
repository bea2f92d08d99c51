/*
 * Provides the shared engine of a multi-map controller: it registers views, queues background
 * tasks and reports their progress, busy state and errors back to those views. Every task goes
 * through EnqueueTask, which wraps the work, progress and completion handlers and adds the task's
 * weight to the running total; SignalTaskDone or HandleTaskError later counts it as finished.
 * Views hear of changes through UpdateViews, which filters the flags by each view's supported
 * updates and runs the call on the UI thread via ParentControl. A change to the ribbon settings
 * clears existing ribbons and queues clustering for each non-empty connector set. The results are
 * written back into ConnectorSets.
 */
using System;
using Qualara;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using JetBrains.Annotations;
using Qualara.Collections;
using Qualara.Common;
using Qualara.Threading;
using NorveRel.MultiMap;
using NorveRel.Session;
using static NorveRel.CommonModels.Maps;
using Qualara.Statistics.Clustering;

namespace Garvanor.Controls.MultiMap
{
  /// <summary>
  /// Subclasses fix TTask, whose Weight drives the progress and busy counters.
  /// </summary>
  public abstract class MultiMapControllerBase<TC, TTask> : IGarvanorMultiMapControllerBase
                                                     where TC : class where TTask : IMultiMapTask
  {
    /// <summary>
    /// Guards the counters, the progress map, the view list, the last error and the ribbon
    /// settings; calls into views are made after it is released.
    /// </summary>
    private readonly object SyncRoot = new object();

    protected readonly IList<IMultiMapView> Views;
    /// <summary>
    /// Holds the sum of the weights of tasks enqueued since the last reset, not a task count.
    /// CompletedTaskCount sums the weights of finished tasks, and both fall to zero together once
    /// completed reaches running.
    /// </summary>
    protected int RunningTaskCount;
    protected int CompletedTaskCount;
    protected bool Disposed;
    protected IDictionary<ConnectorSetKey, ConnectorSet> ConnectorSets;

    public ISessionLogger Logger { get; set; }
    public ISynchronizeInvoke ParentControl { get; set; }

    private ITaskQueue _queue;
    public ITaskQueue Queue
    {
      get { return _queue; }
      set
      {
        // Assigning the same queue again returns early, so the existing DAO bucket is not
        // recreated.
        if (_queue == value)
          return;
        _queue = value;
        if (value != null)
          DaoBucket = value.CreateBucket(1, DAO_BUCKET_NAME);
      }
    }

    /// <summary>
    /// Holds the latest progress each running task has reported, keyed by the task argument. An
    /// entry is removed when its task reports null progress or finishes.
    /// </summary>
    private readonly IDictionary<object, ProgressInfo> progressByTask;
    protected const string DAO_BUCKET_NAME = "MultiMapController.DAO";
    protected IBucket DaoBucket;

    protected MultiMapControllerBase()
    {
      // Marker and annotation tracks each get a handler that points back to this controller;
      // GetTrackTypeHandler picks from this list.
      trackTypeHandlers = new List<KeyValuePair<TrackType, IMultiMapTrackTypeHandler>>
      {
        new KeyValuePair<TrackType, IMultiMapTrackTypeHandler>(TrackType.MARKER_TRACK, new MarkerMultiMapTrackTypeHandler { Parent = this }),
        new KeyValuePair<TrackType, IMultiMapTrackTypeHandler>(TrackType.ANNOT_TRACK, new AnnotMultiMapTrackTypeHandler { Parent = this })
      };
      Views = new List<IMultiMapView>();
      ConnectorSets = new Dictionary<ConnectorSetKey, ConnectorSet>();
      RunningTaskCount = 0;
      CompletedTaskCount = 0;
      progressByTask = new Dictionary<object, ProgressInfo>();
      Disposed = false;
      _clusteringOptions = new ConnectorClusteringOptions();
      _enableRibbons = false;
    }

    public abstract MultiMapStore MultiMapStore { get; set; }

    public ProgressInfo Progress
    {
      get
      {
        lock (SyncRoot)
        {
          if (RunningTaskCount == 0)
            return null;

          // Finished weight counts as full progress, while each running task adds the fraction it
          // has reported. For example, completed weight 2, running weight 5 and one task at 30 of
          // 100 gives 32 of 105.
          var progress = CompletedTaskCount;
          var max = RunningTaskCount;
          foreach (var taskProgress in progressByTask.Values)
          {
            progress += taskProgress.Progress;
            max += taskProgress.Maximum;
          }
          return RunningTaskCount == 0 ? null : new ProgressInfo(progress, max);
        }
      }
    }

    public virtual bool Busy
    {
      get
      {
        lock (SyncRoot)
          return RunningTaskCount > 0;
      }
    }

    private Exception _lastError;
    public Exception LastError
    {
      get
      {
        lock (SyncRoot)
          return _lastError;
      }
    }

    /// <summary>
    /// Views are notified only when an error was actually present, and only after the lock is
    /// released.
    /// </summary>
    public void ClearError()
    {
      bool changed = false;
      lock (SyncRoot)
      {
        if (_lastError != null)
        {
          _lastError = null;
          changed = true;
        }
      }
      if (changed)
        UpdateViews(MultiMapUpdate.Busy);
    }

    protected ConnectorClusteringOptions _clusteringOptions;

    public virtual ConnectorClusteringOptions ClusteringOptions
    {
      get { lock (SyncRoot) return (ConnectorClusteringOptions)_clusteringOptions?.Clone(); }
      // Keeps the current ribbon switch and replaces only the options; the resulting flags go to
      // the views.
      set { UpdateViews(SetRibbonOptions(_enableRibbons, value)); }
    }

    protected bool _enableRibbons;
    
    public virtual bool EnableRibbons
    {
      get { lock (SyncRoot) return _enableRibbons; }
      set { UpdateViews(SetRibbonOptions(value, _clusteringOptions)); }
    }

    /// <summary>
    /// Applies the settings and returns the flags for UpdateViews. While ribbons are on and options
    /// were given, it also queues clustering for connector sets that have no ribbons.
    /// </summary>
    protected MultiMapUpdate SetRibbonOptions(bool enableRibbons, ConnectorClusteringOptions clusteringOptions)
    {
      MultiMapUpdate updateFlags = MultiMapUpdate.None;
      lock (SyncRoot)
      {
        updateFlags = DoSetRibbonOptions(enableRibbons, clusteringOptions);
        // if ribbon options changed and ribbons are enabled, queue clustering response in background
        if (_enableRibbons && clusteringOptions != null)
          QueueClusterConnectors();
      }
      return updateFlags;
    }

    protected MultiMapUpdate DoSetRibbonOptions(bool enableRibbons, ConnectorClusteringOptions clusteringOptions)
    {
      MultiMapUpdate updateFlags = MultiMapUpdate.None;
      bool optionsChanged = false;
      // A null options value is replaced by default options, so the options compared and stored
      // here are never null.
      var newOptions = clusteringOptions ?? new ConnectorClusteringOptions();
      if (!Equals(_clusteringOptions, newOptions))
      {
        optionsChanged = true;
        updateFlags |= MultiMapUpdate.RibbonOptions;
        _clusteringOptions = newOptions;
      }
      // Switching ribbons on or off raises both Ribbons and RibbonOptions; changing only the
      // options raises RibbonOptions alone.
      if (!Equals(enableRibbons, _enableRibbons))
      {
        _enableRibbons = enableRibbons;
        updateFlags |= MultiMapUpdate.Ribbons | MultiMapUpdate.RibbonOptions;
        optionsChanged = true;
      }
      // Any change drops the existing ribbons, so they are recomputed with the new settings.
      if (optionsChanged)
        ClearClusters();
      return updateFlags;
    }

    protected RibbonHighlight _pinnedRibbon;

    public virtual RibbonHighlight PinnedRibbon
    {
      get { return _pinnedRibbon; }
      set
      {
        if (!Equals(_pinnedRibbon, value))
          _pinnedRibbon = value;
        UpdateViews(MultiMapUpdate.PinnedRibbons);
      }
    }

    /// <summary>
    /// Cancels pending clustering before setting Ribbons to null; sets with null Ribbons are
    /// exactly the ones QueueClusterConnectors picks up again.
    /// </summary>
    protected virtual void ClearClusters()
    {
      CancelQueueClusterConnectors();
      foreach (var connectorSet in ConnectorSets.Values)
      {
        if (connectorSet != null)
          connectorSet.Ribbons = null;
      }
    }

    protected virtual void QueueClusterConnectors()
    {
      lock (SyncRoot)
      {
        if (!_enableRibbons)
          return;
        // Every qualifying set is enqueued inside the disposable Suspend scope of the queue.
        using (Queue.Suspend())
        {
          foreach (var pair in ConnectorSets)
          {
            // Only sets with at least one connector and no ribbons yet are clustered; a null
            // Connectors collection counts as zero.
            if (pair.Value != null && pair.Value.Ribbons == null && (pair.Value.Connectors?.Count ?? 0) > 0)
              DoQueueClusterConnectorsBetween(pair.Key);
          }
        }
      }
    }

    protected virtual void DoQueueClusterConnectorsBetween(ConnectorSetKey key)
    {
      // Under the lock, the work part reads the set's connectors and clones the options, then
      // clusters them outside the lock. A missing set, no connectors or null options give null,
      // and the completion part then returns None.
      EnqueueTask<TTask, ClusterConnectorsResult?>((arg, status) =>
      {
        ICollection<ILineConnector> connectors;
        ConnectorClusteringOptions clusteringOptions;
        lock (SyncRoot)
        {
          if (!ConnectorSets.TryGetValue(key, out ConnectorSet connectorSet))
            return null;

          connectors = connectorSet.Connectors;
          if (connectors == null || connectors.Count == 0)
            return null;

          clusteringOptions = (ConnectorClusteringOptions)_clusteringOptions?.Clone();
          if (clusteringOptions == null)
            return null;
        }
        return MultiMapUtils.ClusterConnectors(clusteringOptions, connectors);
      }, (arg, tuple) =>
      {
        if (!tuple.HasValue)
          return MultiMapUpdate.None;

        var result = tuple.Value;
        lock (SyncRoot)
        {
          // The set is looked up again by the task's key because it may have been removed while
          // clustering ran.
          if (!ConnectorSets.TryGetValue(GetConnectorSetKey(arg), out ConnectorSet connectorSet))
            return MultiMapUpdate.None;

          connectorSet.Ribbons = result.Ribbons;
          connectorSet.NoiseConnectors = result.Noise;

          return MultiMapUpdate.Ribbons;
        }
      }, CreateClusterConnectorsTask(key, 1), false);
    }

    protected abstract void CancelQueueClusterConnectors();
    protected abstract TTask CreateClusterConnectorsTask(ConnectorSetKey key, int weight);
    protected abstract ConnectorSetKey GetConnectorSetKey(TTask task);

    /// <summary>
    /// Returns false for a view that is already registered. Initialize runs on every call, before
    /// that check, and the view's parent is set outside the lock.
    /// </summary>
    public virtual bool AddView(IMultiMapView view)
    {
      lock (SyncRoot)
      {
        CheckDisposed();
        Initialize();
        if (Views.Contains(view))
          return false;
        Views.Add(view);
      }
      view.ParentController = this;
      view.Update(~MultiMapUpdate.Busy); // add all updates, except UI status
      return true;
    }
    protected abstract void Initialize();

    /// <summary>
    /// Returns false when the view was not registered; ParentController is cleared only when the
    /// removal succeeds.
    /// </summary>
    public virtual bool RemoveView(IMultiMapView view)
    {
      lock (SyncRoot)
      {
        CheckDisposed();
        if (!Views.Remove(view))
          return false;
      }
      view.ParentController = null;
      return true;
    }

    /// <summary>
    /// Copies the matching views under the lock, then updates each one through
    /// ParentControl.OnUiThread without holding SyncRoot. A view whose SupportedUpdates shares no
    /// bit with the update is skipped.
    /// </summary>
    protected virtual void UpdateViews(MultiMapUpdate update)
    {
      if (update == MultiMapUpdate.None)
        return;

      var views = new List<IMultiMapView>(Views.Count);
      lock (SyncRoot)
      {
        views.AddRange(Views.Where(v => 0 != (v.SupportedUpdates & update)));
      }
      foreach (var view in views)
        ParentControl.OnUiThread(() => view.Update(update));
    }

    public abstract bool SetInverted(IVarietyLine line, bool inverted);

    public abstract void Dispose();

    protected void CheckDisposed()
    {
      if (Disposed)
        throw new InvalidOperationException("The MultiMapController was disposed");
    }

    /// <summary>
    /// The task info runs the caller's completion handler and then SignalTaskDone, sends errors to
    /// HandleTaskError, and its last callback signals done with only Progress. Loading tasks go to
    /// DaoBucket with a null synchronizing target; other tasks pass ParentControl. The repeatable
    /// flag is passed on negated.
    /// </summary>
    protected WorkTaskInfo<TArg, TResult> EnqueueTask<TArg, TResult>(
      [NotNull] Func<TArg, ITaskStatus, TResult> workHandler,
      [CanBeNull] Func<TArg, TResult, MultiMapUpdate> completionHandler, TArg arg, bool isLoadingTask,
      Func<TArg, ProgressInfo, MultiMapUpdate> internalProgressHandler = null, bool repeatable = false)
      where TArg : TTask
    {
      var update = MultiMapUpdate.None;
      WorkTaskInfo<TArg, TResult> taskInfo;
      lock (SyncRoot)
      {
        taskInfo = new WorkTaskInfo<TArg, TResult>(
          workHandler, ChainProgressHandler(internalProgressHandler), (a, result) =>
          {
            var updateFlags = completionHandler?.Invoke(a, result) ?? MultiMapUpdate.None;
            SignalTaskDone(a, updateFlags);

            (arg as VarietyLineTask)?.Tracker?.Dispose();
          }, (a, ex) => HandleTaskError(a, ex), isLoadingTask ? null : ParentControl,
          !repeatable, a => SignalTaskDone(a, MultiMapUpdate.Progress));

        if (arg is VarietyLineTask vlTask)
          vlTask.Tracker = SessionLogger.TrackPerformance(Logger, "MultiMap: " + vlTask.Name, vlTask.UserText);

        // The counters change only when the queue accepts the task, and Busy is raised only for
        // the first weighted task. For example, running weight 0 plus a task of weight 1 yields
        // Progress and Busy; a second task then yields Progress only.
        if (Queue.EnqueueTask(taskInfo, arg, true, isLoadingTask ? DaoBucket : null))
        {
          update |= MultiMapUpdate.Progress;
          if (RunningTaskCount <= 0 && arg.Weight > 0)
            update |= MultiMapUpdate.Busy;
          RunningTaskCount += arg.Weight;
        }
      }
      UpdateViews(update);
      return taskInfo;
    }

    /// <summary>
    /// If the internal handler throws, the finally block still calls SignalTaskProgress, with None
    /// flags.
    /// </summary>
    private Action<TArg, ProgressInfo> ChainProgressHandler<TArg>(Func<TArg, ProgressInfo, MultiMapUpdate> internalProgressHandler)
      where TArg : TTask
    {
      // NOTE: Beware of heavy UI thread up-calls in passed in progress handler
      if (internalProgressHandler == null)
        return (a, p) => SignalTaskProgress(a, p, MultiMapUpdate.None);

      return (a, p) =>
             {
               // handle progress of MultiMap's inner processing of MultiMap task, then standard progress update
               MultiMapUpdate updateFlags = MultiMapUpdate.None;
               try
               {
                 updateFlags = internalProgressHandler(a, p);
               }
               finally
               {
                 SignalTaskProgress(a, p, updateFlags);
               }
             };
    }

    /// <summary>
    /// A task of weight zero only loses its progress entry and leaves the counters alone. When
    /// completed weight reaches running weight, for example 5 of 5, both reset to zero and Busy is
    /// raised so that views see the idle state.
    /// </summary>
    protected void SignalTaskDone(TTask task, MultiMapUpdate extraFlags)
    {
      var update = extraFlags;
      lock (SyncRoot)
      {
        progressByTask.Remove(task);
        if (task.Weight > 0)
        {
          CompletedTaskCount += task.Weight;
          update |= MultiMapUpdate.Progress;

          if (CompletedTaskCount >= RunningTaskCount)
          {
            if (RunningTaskCount > 0)
              update |= MultiMapUpdate.Busy;
            CompletedTaskCount = RunningTaskCount = 0;
          }
        }
      }
      UpdateViews(update);
    }

    private void SignalTaskProgress<TArg>(TArg arg, ProgressInfo p, MultiMapUpdate extraFlags)
    {
      bool statusChanged = false;
      lock (SyncRoot)
      {
        // A null progress removes the entry. Views are told only when an entry really existed, or
        // when the progress or maximum differs from the stored one.
        if (p == null)
          statusChanged = progressByTask.Remove(arg);
        else
        {
          progressByTask.TryGetValue(arg, out ProgressInfo previousProgress);
          progressByTask[arg] = p;
          statusChanged = previousProgress == null || previousProgress.Progress != p.Progress || previousProgress.Maximum != p.Maximum;
        }
      }
      if (statusChanged)
        UpdateViews(MultiMapUpdate.Progress | extraFlags);
    }

    /// <summary>
    /// Keeps only the most recent exception and logs it asynchronously. It then closes the task as
    /// though it had finished, so the weight counters still add up.
    /// </summary>
    protected void HandleTaskError(TTask task, Exception exception)
    {
      lock (SyncRoot)
        _lastError = exception;

      var exceptionMessage = exception.FullMessage();
      SessionLogger.LogExceptionAsync(Logger, exception, "MultiMap task " + task + " failed: " + exceptionMessage);

      SignalTaskDone(task, MultiMapUpdate.Busy);
    }

    protected bool IsMarkerTrack(IVarietyLine nonRefLine)
    {
      return IsMarkerTrack(nonRefLine.TrackType);
    }

    /// <summary>
    /// Unknown track types are treated as marker tracks.
    /// </summary>
    protected static bool IsMarkerTrack(TrackType trackType)
    {
      return trackType == TrackType.Unknown || trackType.IsMarkerTrack();
    }

    private readonly ICollection<KeyValuePair<TrackType, IMultiMapTrackTypeHandler>> trackTypeHandlers;

    [NotNull]
    protected IMultiMapTrackTypeHandler GetTrackTypeHandler(TrackType trackType)
    {
      // For marker types, the first handler whose key is a marker track is used, so all
      // marker-like types share that handler. Other types need an exact key match, or an
      // ArgumentException is thrown.
      var trackHandler = IsMarkerTrack(trackType) ? trackTypeHandlers.FirstOrDefault(kvp => IsMarkerTrack(kvp.Key)).Value : trackTypeHandlers.FirstOrDefault(kvp => kvp.Key == trackType).Value;
      if (trackHandler == null)
        throw new ArgumentException("Unexpected MultiMap track type: " + trackType, nameof(trackType));
      return trackHandler;
    }
  }
}
