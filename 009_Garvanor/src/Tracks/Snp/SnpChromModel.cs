/*
 * Models a SNP chromosome as a dictionary of lanes keyed by NumId, plus the id of one highlighted
 * lane. Setting that id raises HighlightedTrackChanged with the old and new values, but only when
 * the id actually changes. Each lane carries its origin, display names, optional low-resolution
 * chunk and coverage data, and a recursive reader-writer lock. For each kind of low-resolution
 * data, a lane lets callers register a one-shot callback. The callback runs at once if the data is
 * already set, or else on the next matching load event. SnpIncr pairs a position with an
 * increment.
 */
using Qualara.Db;
using Qualara.Threading;
using NorveRel.CommonModels;
using NorveRel.SnpModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Garvanor.Tracks.Snp
{

  public class TrackChangedEventArgs : EventArgs
  {
    public readonly NumId OldDnaLibId;
    public readonly NumId NewDnaLibId;
    public TrackChangedEventArgs(NumId oldDnaLibId, NumId newDnaLibId)
    {
      OldDnaLibId = oldDnaLibId;
      NewDnaLibId = newDnaLibId;
    }
  }
  
  public class SnpChromModel : NgsBaseChromModel
  {
    public readonly Dictionary<NumId, SnpChromLaneModel> Lanes;
    private NumId highlightedDnaLibId;

    public event HighlightedTrackChangedHandler HighlightedTrackChanged;
    public event EventHandler TrackColorsChanged;

    public NumId HighlightedDnaLibId
    {
      get { return highlightedDnaLibId; }

      set
      {
        // Assigning the id that is already highlighted does nothing, so repeated assignments do
        // not re-fire HighlightedTrackChanged.
        if (highlightedDnaLibId != value)
        {
          var oldValue = highlightedDnaLibId;
          highlightedDnaLibId = value;
          HighlightedTrackChanged?.Invoke(this,
                                           new TrackChangedEventArgs(oldValue, value));
        }
      }
    }
    
    public SumMaxBin MaxCoverage { get; set; }

    public IInterpolatedScoreModel SnpScoreModel { get; set; }

    /// <summary>
    /// SupportsRecursion lets a thread that already holds this lock acquire it again instead of
    /// throwing.
    /// </summary>
    public readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(
     LockRecursionPolicy.SupportsRecursion);

    public SnpChromModel(NumId genomeDnaId) : base(genomeDnaId)
    {
      Lanes = new Dictionary<NumId, SnpChromLaneModel>();
      SnpScoreModel = null;
    }
    
    /// <summary>
    /// Clears the highlight only if the given lane is the highlighted one. For example, if 5 is
    /// highlighted, a call with 7 returns false and leaves 5 in place. Clearing goes through the
    /// property, so HighlightedTrackChanged fires with the old id and INVALID_ID.
    /// </summary>
    public bool ClearHighlightedTrack(NumId dnaLibId)
    {
      if (HighlightedDnaLibId == dnaLibId)
      {
        HighlightedDnaLibId = NumId.INVALID_ID;
        return true;
      }
      return false;
    }

    protected virtual void OnHighlightedTrackChanged(TrackChangedEventArgs e)
    {
      var handler = HighlightedTrackChanged;
      handler?.Invoke(this, e);
    }
    
    public event EventHandler LanesChanged;
    public virtual void OnTrackColorsChanged(EventArgs e)
    {
      TrackColorsChanged?.Invoke(this, e);
    }

    public virtual void OnLanesChanged(EventArgs e)
    {
      LanesChanged?.Invoke(this, e);
    }
  }


  public struct SnpIncr
  {
    public readonly int Pos;
    public readonly int Incr;
    public SnpIncr(int pos, int incr)
    {
      Pos = pos;
      Incr = incr;
    }
  }

  public class SnpChromLaneModel : ILaneWithOrigin
  {
    public readonly NumId DnaLibId;
    public readonly SnpChromModel ChromModel;
    public Origin Origin { get; private set; }
    public bool IsDatabase()
    {
      return Origin.IsDatabase(Origin);
    }
    public NumId LaneId
    {
      get { return DnaLibId; }
    }
    public string LocalName { get; private set; }
    public string Name
    {
      get
      {
        // A positive DublicateOrderNo is appended in parentheses: LocalName "S1" with 2 gives "S1
        // (2)", while zero or a negative number gives just "S1".
        return LocalName + (DublicateOrderNo > 0 ? " (" + DublicateOrderNo.ToString() + ")" : "" );
      }
    }

    /// <summary>
    /// Non-database lanes also show their origin file name in parentheses, and database lanes show
    /// LocalName alone.
    /// </summary>
    public string FullName { get { return LocalName + (!Origin.IsDatabase(Origin) ? " (" + Origin.OriginFileName + ")" : ""); } }
    public bool IsSelected;
    public int DublicateOrderNo;
    public Color? BackgroundColor { get; set; }

    public LowResSnpModel LowResChunks
    { 
      get;
      set;
    }

    private event EventHandler LowResChunksLoaded;
 
    public IList<int> VariantSnpPositions { get; set; }
    public readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(
      LockRecursionPolicy.SupportsRecursion);

    public LowResCoverageModel LowResCoverage { get; set; }

    public bool HaveLowResCoverage { get { return LowResCoverage != null; } }

    private event EventHandler LowResCoverageLoaded;

    public float? DistanceToRef { get; set; }

    public GenotypeKey GenotypeKey
    {
      get;
    }
    
    public SnpChromLaneModel(SnpChromModel chromModel, NumId dnaLibId, string name, Origin origin)
    {
      DnaLibId = dnaLibId;
      LocalName = name;
      ChromModel = chromModel;
      Origin = origin;
      // GenotypeKey is built once here from the origin and the lane id; it has no setter, so it
      // never changes afterwards.
      GenotypeKey = new GenotypeKey(origin, LaneId);
    }

    /// <summary>
    /// The null check and the subscription both happen under this lane's write lock. If the chunks
    /// are already present, the handler is called only after the lock has been released.
    /// </summary>
    public void WhenLowResChunksLoaded(EventHandler handler)
    {
      bool runNow = false;
      using (rwLock.AcquireWrite("SnpChromLaneModel.WhenLowResChunksLoaded"))
      {
        if (LowResChunks != null)
        {
          runNow = true;
        }
        else
        {
          // The wrapper is declared as null first so that the lambda can refer to itself and
          // unsubscribe. Because of this, each registration fires at most once through the event.
          EventHandler wrapper = null;
          wrapper = (s, e) =>
          {
            LowResChunksLoaded -= wrapper;
            handler(s, e);
          };
          LowResChunksLoaded += wrapper;
        }
      }

      if (runNow)
      {
        handler(this, new EventArgs());
      }
    }

    /// <summary>
    /// Later waiters run at once only if LowResChunks is non-null. Assigning it before raising this
    /// event therefore keeps those waiters from waiting for a raise that has already happened.
    /// </summary>
    public virtual void OnLowResChunksLoaded(EventArgs e)
    {
      LowResChunksLoaded?.Invoke(this, e);
    }

    /// <summary>
    /// Follows the same one-shot pattern as WhenLowResChunksLoaded, but checks LowResCoverage and
    /// uses the LowResCoverageLoaded event.
    /// </summary>
    public void WhenLowResCoverageLoaded(EventHandler handler)
    {
      bool runNow = false;
      using (rwLock.AcquireWrite("SnpChromLaneModel.WhenLowResCoverageLoaded"))
      {
        if (LowResCoverage != null)
        {
          runNow = true;
        }
        else
        {
          EventHandler wrapper = null;
          wrapper = (s, e) =>
          {
            LowResCoverageLoaded -= wrapper;
            handler(s, e);
          };
          LowResCoverageLoaded += wrapper;
        }
      }

      // The callback is invoked outside the write lock.
      if (runNow)
      {
        handler(this, new EventArgs());
      }
    }

    public virtual void OnLowResCoverageLoaded(EventArgs e)
    {
      LowResCoverageLoaded?.Invoke(this, e);
    }
  }
}
