/*
 * Base model for a display track. It wraps a TrackInfo that supplies the id, order, name, style
 * and description. It also holds the marker intervals and the loaded nucleotide range, and guards
 * the load state, display mode and validity with one SyncRoot lock. UpdateNucRange compares a
 * requested range with the loaded one and discards old chunks that lie outside the new range. It
 * then queues a load with the PlateController, and OnLoadedNucRangeChanged later ends the
 * performance tracker that the update started. WhenLoaded waiters run once when IsLoaded becomes
 * true, or at once if the track is already loaded. Per-name color maps can be read from, applied
 * to or reset across the intervals, and any change raises ColorsChanged.
 */
using Qualara.Common;
using Qualara.Db;
using Qualara.GUI;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.Highlight;
using NorveRel.Plate;
using NorveRel.Session;
using NorveRel.Tracks;
using LandaNor.Balloon;
using Garvanor.Controls.Stage;
using Garvanor.Elements.TrackPanels;
using Garvanor.Files;
using Garvanor.IoC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace Garvanor.Tracks
{
  [TrackType(TrackType.Unknown)]
  public class TrackModel : ITrackModel, IDisposable
  {
    /// <summary>
    /// Guards isValid, displayMode, the load flags, loadedNucRange, the replacement of Intervals
    /// and the performance tracker. The DisplayMode and IsLoaded setters raise their events only
    /// after releasing it.
    /// </summary>
    public readonly object SyncRoot = new object();

    private bool isValid;

    private TrackLabelPlacementStyle trackLabelPlacementStyle;
    public TrackLabelInfoStyle TrackLabelInfoStyle;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public ISessionLogger Logger { get; set; }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public PlateController PlateController { get; set; }

    public string OriginalFileName { get; set; }

    protected DisplayMode displayMode = DisplayMode.DEFAULT;

    private bool _isLoaded;

    private bool _isLoading;

    public TrackType TrackType = TrackType.Unknown;

    protected Interval loadedNucRange;

    public bool IsValid
    {
      get
      {
        lock (SyncRoot)
        {
          return isValid;
        }
      }
      set
      {
        lock (SyncRoot)
        {
          isValid = value;
        }
        // ExternalFileChanged fires on every assignment, even when the value is unchanged, and it
        // fires outside the lock.
        OnExternalFileChanged();
      }
    }

    public NumId? TrackId
    {
      get { return TrackInfo.TrackId; }
    }

    public int? OrderNo
    {
      get { return TrackInfo.OrderNo; }
      // Assigning null is ignored, so the existing order is kept.
      set { if (value != null) { TrackInfo.OrderNo = value.Value; } }
    }

    public bool IsShownFirst => TrackInfo.IsShownFirst;

    public TrackStyle Style { get { return TrackInfo.Style; } }

    public string Name
    {
      get { return TrackInfo.Name; }
      set { TrackInfo.Name = value; }
    }
    
    public TrackLabelPlacementStyle TrackLabelPlacementStyle
    {
      get { return trackLabelPlacementStyle; }
      set { trackLabelPlacementStyle = value; OnLabelChanged(); }
    }

    public string Label => Name;

    public string ExtraLabel
    {
      get
      {
        var text = "";
        // Statistics mode formats the count with group separators in the current culture, so 12345
        // becomes "Feature count: 12,345" in an English culture. With no count, the label is
        // empty.
        if (TrackLabelInfoStyle == TrackLabelInfoStyle.Statistics)
        {
          if (ElementCount.HasValue)
          {
            text += $"Feature count: {ElementCount.Value:N0}";
          }
        }
        else if (TrackLabelInfoStyle == TrackLabelInfoStyle.Description)
        {
          if (!string.IsNullOrEmpty(Description))
          {
            var p = Description.IndexOf("\n");
            // Only the first line is shown: "abc\ndef" gives "abc". A newline at index 0 fails p >
            // 0, so in that case the whole description is kept.
            var description = p > 0 ? Description.Substring(0, p) : Description;
            text += description;
          }
        }
        return text;
      }
    }
    
    public string Description
    {
      get { return TrackInfo.Description; }
      set  { TrackInfo.Description = value; }
    }
    
    public int? ElementCount { get; set; }

    public virtual DisplayMode DisplayMode
    {
      get
      {
        lock (SyncRoot)
        {
          return displayMode;
        }
      }
      set
      {
        // The change is detected inside the lock, and DisplayModeChanged is raised after the lock
        // is released, so handlers run without SyncRoot held.
        var oldDataChangedDisplayModel = false;
        lock (SyncRoot)
        {
          if (displayMode != value)
          {
            displayMode = value;
            oldDataChangedDisplayModel = true;
          }
        }
        if (oldDataChangedDisplayModel)
        {
          OnDisplayModeChanged();
        }
      }
    }

    public bool IsLoadingStarted
    {
      get
      {
        lock (SyncRoot)
        {
          return _isLoading;
        }
      }
      set
      {
        lock (SyncRoot)
        {
          _isLoading = value;
        }
      }
    }

    public virtual bool IsLoaded
    {
      get
      {
        lock (SyncRoot)
        {
          return _isLoaded;
        }
      }
      set
      {
        EventHandler act = null;
        lock (SyncRoot)
        {
          // Assigning the current value is a no-op, so waiters fire only on a false-to-true
          // transition.
          if (_isLoaded == value) return;

          _isLoaded = value;
          if (value)
          {
            // The waiters are detached under the lock and invoked outside it, so each WhenLoaded
            // handler runs once. Setting the flag back to false does not restore them.
            act = onLoaded;
            onLoaded = null;
          }
        }
        act?.Invoke(this, EventArgs.Empty);
      }
    }

    private event EventHandler onLoaded;
    public event EventHandler<LoadedNucRangeArgs> LoadedNucRangeChanged;
    public event EventHandler<LoadedNucRangeArgs> LoadedNucRangeChanging;
    public event EventHandler<LoadedNucRangeArgs> LoadNucRangeCancelled;
    public event EventHandler ColorsChanged;


    public virtual string GetStatusText(object dto)
    {
      return null;
    }

    public virtual Balloon CreateBalloon(Point mouseLocation, object dto, Balloon currentBalloon)
    {
      return mouseLocation.CreateTitleBalloon(dto, currentBalloon);
    }

    public MapModel MapModel { get; set; }

    public IList<MarkerIntervalModel> Intervals { get; protected set; }
    public ICollection<NumId> DuplicateMarkerIds { get; protected set; }
    public bool IsShown { get; set; }
    public bool HasBubble { get; set; }

    /// <summary>
    /// Returns null if there are no intervals. When fully loaded, it returns a lazy enumeration
    /// that runs after the lock has been released. When only partly loaded, it returns a list built
    /// under the lock, provided the loaded range contains the search range truncated to int
    /// (100.7–250.3 becomes 100–250). Otherwise it returns null.
    /// </summary>
    public virtual IEnumerable<IItemHighlight> GetFeaturesInRange(IntervalD modelRange)
    {
      lock (SyncRoot)
      {
        if (Intervals == null)
        {
          return null;
        }
        if (_isLoaded)
        {
          return FindIntervalsInRange(modelRange);
        }
        var searchInterval = new Interval((int)modelRange.Left, (int)modelRange.Right);
        if (loadedNucRange.Contains(searchInterval))
        {
          return FindIntervalsInRange(modelRange).ToList();
        }
      }
      return null;
    }

    /// <summary>
    /// The early break assumes Intervals are sorted by ascending Left. The first interval that does
    /// not touch the range and starts to the right of its Left ends the scan.
    /// </summary>
    protected virtual IEnumerable<IItemHighlight> FindIntervalsInRange(IntervalD modelRange)
    {
      foreach (var interval in Intervals)
      {
        if (interval.Touches(modelRange))
        {
          yield return new MarkerInfo(interval.MarkerId)
          {
            MappingId = interval.MappingId,
            TrackId = TrackId,
          };
        }
        else if (interval.Left > modelRange.Left)
        {
          break;
        }
      }
    }

    public virtual Interval LoadedNucRange
    {
      get
      {
        lock (SyncRoot)
        {
          return loadedNucRange;
        }
      }
      protected internal set
      {
        lock (SyncRoot)
        {
          loadedNucRange = value;
        }
      }
    }
    public event EventHandler DisplayModeChanged;
    private event EventHandler ExternalFileChanged;
    public event EventHandler LabelChanged;

    /// <summary>
    /// If the track is already invalid, the handler runs at once and is not subscribed. Otherwise
    /// removing before adding keeps the same delegate from being subscribed twice.
    /// </summary>
    public void WhenExternalFileChanged(EventHandler handler)
    {
      lock (SyncRoot)
      {
        if (!isValid)
        {
          handler(this, EventArgs.Empty);
          return;
        }
        ExternalFileChanged -= handler;
        ExternalFileChanged += handler;
      }
    }

    public bool IsFiltered { get; set; }

    public TrackInfo TrackInfo { get; set; }

    public TrackModel()
    {
      HasBubble = true;
      TrackInfo = new TrackInfo();
      Intervals = new List<MarkerIntervalModel>();
      // Services are resolved only outside the designer, so at design time Logger and
      // PlateController stay null.
      if (!GuiUtils.IsDesignMode())
      {
        Logger = Hades.Get<ISessionLogger>();
        PlateController = Hades.Get<PlateController>();
      }
      UpdateNucRangeTracker = null;
      isValid = true;
      IsFiltered = false;
    }

    public TrackModel(TrackInfo info, MapModel mapModel) : this()
    {
      Intervals = new List<MarkerIntervalModel>();
      IsLoaded = false;
      TrackInfo = new TrackInfo(info);
      MapModel = mapModel;
      isValid = true;
    }

    public bool HasValidTrackId()
    {
      // Requires a TrackInfo, a non-null id and an id that reports itself valid.
      return TrackInfo != null && TrackId != null && TrackId.Value.IsValid;
    }

    public static bool HasValidTrackId(TrackModel tm)
    {
      return tm.HasValidTrackId();
    }

    /// <summary>
    /// This does nothing in the base class; subclasses that hold loaded chunks override it to drop
    /// the data for the given range.
    /// </summary>
    public virtual void DiscardNucRange(Interval nucRange)
    {
    }

    /// <summary>
    /// A null handler is ignored. If the track is loaded, the handler runs at once outside the
    /// lock; otherwise it waits for the next time IsLoaded becomes true.
    /// </summary>
    public void WhenLoaded(EventHandler handler)
    {
      if (handler == null) return;
      bool runNow = false;
      lock (SyncRoot)
      {
        if (_isLoaded)
        {
          runNow = true;
        }
        else
        {
          onLoaded += handler;
        }
      }
      if (runNow)
      {
        handler(this, EventArgs.Empty);
      }
    }

    public void CancelWhenLoaded(EventHandler handler)
    {
      if (handler == null) return;
      lock (SyncRoot)
      {
        onLoaded -= handler;
      }
    }

    public virtual void MergeTrackData(NorveRel.Plate.ITrackData trackData)
    {
      // ElementCount is taken from any track data and becomes null when trackData is null.
      // Intervals are replaced only for GenericBpTrackData that has high-resolution markers.
      ElementCount = trackData?.ElementCount;
      if (!(trackData is GenericBpTrackData bptd))
        return;
      if (bptd.HasHighRes)
      {
        lock (SyncRoot)
        {
          Intervals = bptd.Markers;
        }
      }
    }

    /// <summary>
    /// Updates loaded "data chunks" based on the new <paramref name="newNucRange"/>; data outside the new
    /// <paramref name="newNucRange"/> are discarded; then, a track-specific data loading operation is
    /// queued for the new range
    /// </summary>
    /// <param name="newNucRange">the new nucleotide range to be loaded</param>
    public virtual bool UpdateNucRange(Interval newNucRange)
    {
      var oldNucRange = Interval.EmptyInterval;

      lock (SyncRoot)
      {
        // A tracker is started only when none is pending, so it measures from the first update
        // until OnLoadedNucRangeChanged ends it.
        if (UpdateNucRangeTracker == null)
        {
          UpdateNucRangeTracker = SessionLogger.TrackPerformance(Logger, GetType().Name + "." + nameof(UpdateNucRange), newNucRange);
        }

        oldNucRange = LoadedNucRange;
        // When a non-empty loaded range runs the other way, the new range's ends are swapped to
        // match it. For example, a new range (100, 200) becomes (200, 100).
        if (!Interval.IsNullOrEmpty(oldNucRange) && oldNucRange.Ori != newNucRange.Ori)
        {
          // previously loaded interval is in the same space but with opposite orientation
          newNucRange = new Interval(newNucRange.End, newNucRange.Start);
        }

        // An unchanged range returns false and queues nothing.
        if (Equals(oldNucRange, newNucRange))
        {
          return false;
        }
      }

      lock (SyncRoot)
      {
        DiscardNucRangeChunks(oldNucRange, newNucRange);
      }
      PlateController.QueueLoadNucRange(this, new[] { newNucRange });
      return true;
    }

    /// <summary>
    /// Discards the loaded data chunks, if any, within the ranges assigned <paramref name="oldNucRange"/> but NOT in <paramref name="newNucRange"/>;
    /// The method discards subranges of <paramref name="oldNucRange"/> only
    /// </summary>
    /// <param name="oldNucRange">by definition, this is subrange of LoadedSpace</param>
    /// <param name="newNucRange">by definition, this may possibly not partially intersect with <paramref name="oldNucRange"/></param>
    public virtual void DiscardNucRangeChunks(Interval oldNucRange, Interval newNucRange)
    {
      lock (SyncRoot)
      {
        // An empty old range, such as on a first load, means there is nothing to discard.
        if (!Interval.IsNullOrEmpty(oldNucRange))
        {
          foreach (var intv in oldNucRange.Minus(newNucRange))
          {
            DiscardNucRange(intv);
          }
        }
      }
    }
    
    public virtual void OnLoadNucRangeCancelled(LoadedNucRangeArgs e)
    {
      LoadNucRangeCancelled?.Invoke(this, e);
    }

    public virtual void OnLoadedNucRangeChanging(LoadedNucRangeArgs e)
    {
      LoadedNucRangeChanging?.Invoke(this, e);
    }

    public virtual void OnLoadedNucRangeChanged(LoadedNucRangeArgs e)
    {
      LoadedNucRangeChanged?.Invoke(this, e);
      // The event is raised first. Then the tracker is ended and cleared, so the next
      // UpdateNucRange starts a new one.
      lock (SyncRoot)
      {
        if (UpdateNucRangeTracker != null)
        {
          SessionLogger.EndTrackPerformance(Logger, UpdateNucRangeTracker);
          UpdateNucRangeTracker = null;
        }
      }
    }

    private PerformanceTracker UpdateNucRangeTracker;

    protected virtual void OnExternalFileChanged()
    {
      ExternalFileChanged?.Invoke(this, EventArgs.Empty);
    }
    
    protected virtual void OnLabelChanged() 
    {
      LabelChanged?.Invoke(this, EventArgs.Empty);
    }

    public bool Matches(Type modelType, string modelName)
    {
      // Requires the exact runtime type, so a subclass does not match, and an ordinal,
      // case-sensitive name match.
      return GetType() == modelType && Equals(Name, modelName);
    }

    public bool Matches(TrackModel other)
    {
      if (other == null)
      {
        return false;
      }
      return Matches(other.GetType(), other.Name);
    }

    public virtual void Dispose()
    {
      // Cancels any range loads still queued for this track.
      PlateController.CancelLoadNucRange(this);
    }

    public virtual void HandleExternalFileChanged(object sender, FileRecordEventArgs e)
    {
      // Only the RecordChanged flag invalidates the track, and it then raises ExternalFileChanged
      // through the IsValid setter.
      if ((e.Events & FileRecordEventArgs.EventType.RecordChanged) != 0)
      {
        IsValid = false;
      }
    }

    protected virtual void OnDisplayModeChanged()
    {
      DisplayModeChanged?.Invoke(this, EventArgs.Empty);
    }

    public virtual IDictionary<string, Color> GetColorsPerElementName()
    {
      var colorPerName = new Dictionary<string, Color>();
      // Elements without a name or color are skipped, and if names repeat, the last element's
      // color wins.
      foreach (var m in Intervals.Where(e => !string.IsNullOrEmpty(e.Name) && e.Color != Color.Empty))
      {
        colorPerName[m.Name] = m.Color;
      }
      return colorPerName;
    }

    public virtual bool UpdateColors(IDictionary<string, Color> colorPerElement)
    {
      // An empty map returns false at once. Only named elements found in the map with a different
      // color are updated, and every other element keeps its color.
      if (colorPerElement.Count == 0) return false;
      var dirty = false;
      foreach (var m in Intervals)
      {
        if (m.Name != null && colorPerElement.TryGetValue(m.Name, out var color) && m.Color != color)
        {
          m.Color = color;
          dirty = true;
        }
      }
      if (dirty)
      {
        OnColorsChanged();
      }
      return dirty;
    }

    public virtual bool ResetColors(IDictionary<string, Color> colorPerElement)
    {
      var dirty = false;
      foreach (var m in Intervals)
      {
        // Unlike UpdateColors, elements that are unnamed or missing from the map are set to
        // Color.Empty.
        if (m.Name == null || !colorPerElement.TryGetValue(m.Name, out var color)) color = Color.Empty;
        if (m.Color != color)
        {
          m.Color = color;
          dirty = true;
        }
      }
      if (dirty)
      {
        OnColorsChanged();
      }
      return dirty;
    }

    protected virtual void OnColorsChanged()
    {
      ColorsChanged?.Invoke(this, new EventArgs());
    }

    public static readonly IComparer<TrackModel> ORDER_COMPARER = new TrackModelOrderNoComparer();

    public override string ToString()
    {
      return $"[{TrackId}: {Name} ({TrackType}), Vis={IsShown}, ISF={IsShownFirst}, BUB={HasBubble}]";
    }

    public bool IsHighlighted;

    /// <summary>
    /// True only for a track read from a file whose type is still Unknown.
    /// </summary>
    public virtual bool IsColorProvider => OriginalFileName != null && TrackType == TrackType.Unknown;
  }

  public class LoadedNucRangeArgs : EventArgs
  {
    public IList<Interval> Fragments { get; set; }
  }

  internal class TrackModelOrderNoComparer : IComparer<TrackModel>
  {
    /// <summary>
    /// Tracks that are null or have no OrderNo sort after ordered ones. For example, orders 3, null
    /// and 1 sort as 1, 3, null.
    /// </summary>
    public int Compare(TrackModel x, TrackModel y)
    {
      var xOrder = x?.OrderNo;
      var yOrder = y?.OrderNo;
      if (yOrder == null)
      {
        return xOrder == null ? 0 : -1;
      }
      return xOrder == null ? 1 : xOrder.Value.CompareTo(yOrder.Value);
    }
  }
}
