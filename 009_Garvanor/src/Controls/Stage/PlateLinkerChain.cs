/*
 * Holds the progress of testing one plate link against a sequence of linkers. The original link
 * stays unchanged and is used for matching, while DirtyLink is a working clone that Reset
 * recreates. FromPlate, ToPlate and ToString read the clone when it exists and the original
 * otherwise. State, the current linker and the loaded connectors are public volatile fields
 * advanced from outside.
 */
using Qualara;
using Qualara.Common;
using Qualara.Db;
using Qualara.Diagnostics;
using Qualara.Threading;
using NorveRel.Plate.Link;
using NorveRel.Session;
using NorveRel.Tracks;
using Garvanor.Elements;
using Garvanor.Elements.Tracks;
using Garvanor.Tracks;
using System.Collections.Generic;

namespace Garvanor.Controls.Stage
{
  class PlateLinkerChain
  {
    public enum Status : int
    {
      TEST_CAN_LINK = 0,
      TEST_READY_TO_LOAD,
      TEST_READY_TO_LINK,
      DONE
    }

    /// <summary>
    /// Starts at the constructor's initialState, which is TEST_CAN_LINK unless given, and Reset
    /// returns it there.
    /// </summary>
    public volatile Status State;

    private readonly PlateLink Link;

    public volatile PlateLink DirtyLink;

    public volatile IPlateLinker CurrentLinker;

    /// <summary>
    /// Stored as passed rather than copied, and Reset does not touch it.
    /// </summary>
    public readonly LinkedList<IPlateLinker> RemainingLinkers;

    public volatile object LoadedConnectors;

    public Qualara.Common.PerformanceTracker PerformanceTracker;

    public PlateLinkerChain(PlateLink link, LinkedList<IPlateLinker> remainingLinkers, Status initialState = Status.TEST_CAN_LINK)
    {
      Link = link;
      CurrentLinker = null;
      RemainingLinkers = remainingLinkers;
      State = initialState;
    }

    public void Reset()
    {
      State = Status.TEST_CAN_LINK;
      CurrentLinker = null;
      // A fresh clone discards every change from the previous attempt. The constructor leaves
      // DirtyLink null, so reads fall back to the original until then.
      DirtyLink = (PlateLink)Link.Clone();
    }
    
    public bool Matches(Plate plate, Garvanor.Elements.Tracks.Track track = null)
    {
      // Every Matches overload compares against the original link, so edits to DirtyLink never
      // change matching.
      return Link.Matches(plate, track);
    }
    
    public bool Matches(Plate fromPlate, Plate toPlate)
    {
      return Link.Matches(fromPlate, toPlate);
    }
    
    public bool Matches(PlateLink link)
    {
      return Link.Matches(link);
    }
    
    public bool Matches(PlateLinkerChain other)
    {
      return Matches(other.Link);
    }

    public Plate FromPlate
    {
      get { return (DirtyLink ?? Link).FromPlate; }
    }

    public Plate ToPlate
    {
      get { return (DirtyLink ?? Link).ToPlate; }
    }

    public PlateLink OriginalLink
    {
      get { return Link; }
    }

    public override string ToString()
    {
      PlateLink l = DirtyLink ?? Link;
      return 
        $"[{FromPlate.FullName} x {ToPlate.FullName}, linker {CurrentLinker}, active {FormatTrack(l.FromTrack)} x {FormatTrack(l.ToTrack)}]";
    }

    private static string FormatTrack(Garvanor.Elements.Tracks.Track t)
    {
      if (t == null)
      {
        return "null";
      }

      string result = t.Name;
      if (t.Model?.TrackId != null)
      {
        result += "." + t.Model.TrackId.Value.ToString();
      }

      // ?? binds tighter than ?:, so a missing Model counts as not loaded. Example: a track named
      // Main whose model has TrackId 7 and is loaded gives "Main.7.Loaded", and without a model it
      // gives "Main...".
      result += t.Model?.IsLoaded ?? false ? ".Loaded" : "...";
      return result;
    }
  }
}
