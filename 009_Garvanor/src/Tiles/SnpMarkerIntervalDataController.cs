/*
 * Joins genotype SNP data with marker names at the same positions by running a
 * GenotypeSnpIntervalDataController and a MarkerIntervalDataController side by side. SequenceRange
 * is passed to both controllers. The track model goes only to the marker controller, and the
 * sequence, lanes and tile provider go only to the SNP controller. Each controller's
 * BusyStateChanged updates its own flag here. Whenever CheckBusy finds neither controller busy,
 * SnpMarkerData is rebuilt from both results before IsBusy is cleared. Exceptions from either
 * controller are raised again through this object's ExceptionOccured.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Qualara.Collections.Generic;
using Qualara.Common;
using Qualara.GUI;
using Qualara.Threading;
using NorveRel.SnpModels;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks;
using Garvanor.Tracks.Snp;

namespace Garvanor.Tiles {
  public class SnpMarkerIntervalDataController : IDisposable {
    public SnpMarkerIntervalDataController() {
      genotypeSnpIntervalDataController = new GenotypeSnpIntervalDataController();
      markerIntervalDataController = new MarkerIntervalDataController();

      // With the position-only comparer, the set holds at most one entry per position.
      snpMarkerData = new HashSet<SnpMarkerData>(Garvanor.Tiles.SnpMarkerData.DefaultComparer);

      genotypeSnpIntervalDataController.BusyStateChanged += genotypeSnpIntervalDataController_BusyStateChanged;
      genotypeSnpIntervalDataController.ExceptionOccured += controller_ExceptionOccured;
      markerIntervalDataController.BusyStateChanged += markerIntervalDataController_BusyStateChanged;
      markerIntervalDataController.ExceptionOccured += controller_ExceptionOccured;
    }

    public TrackModel TrackModel {
      get => markerIntervalDataController.TrackModel;
      set => markerIntervalDataController.TrackModel = value;
    }

    /// <summary>
    ///   Gets/Sets the range of positions for which marker position data is to be aggregated.
    /// </summary>
    public Interval SequenceRange {
      get => markerIntervalDataController.SequenceRange;
      set {
        markerIntervalDataController.SequenceRange = value;
        genotypeSnpIntervalDataController.SequenceRange = value;
      }
    }

    public string Sequence {
      get => genotypeSnpIntervalDataController.Sequence;
      set => genotypeSnpIntervalDataController.Sequence = value;
    }

    /// <summary>
    ///   Retrieves all marker position data that is available.
    /// </summary>
    public IDictionary<int, ICollection<string>> MarkerNamePositionData {
      get => markerIntervalDataController.MarkerNamePositionData;
    }

    /// <summary>
    ///   Occurs when the busy state changes
    /// </summary>
    public event EventHandler<EventArgs> BusyStateChanged;

    /// <summary>
    ///   Occurs when any exception occurs in any of the background tasks
    /// </summary>
    public event EventHandler<ExceptionEventArgs> ExceptionOccured;

    public IList<SnpChromLaneModel> SnpChromeLanes {
      get => genotypeSnpIntervalDataController.SnpChromeLanes;
      set => genotypeSnpIntervalDataController.SnpChromeLanes = value;
    }

    public SnpTileProvider SnpTileProvider {
      get => genotypeSnpIntervalDataController.SnpTileProvider;
      set => genotypeSnpIntervalDataController.SnpTileProvider = value;
    }

    public ICollection<GenotypeSnpData> SnpPositionData {
      get => genotypeSnpIntervalDataController.SnpPositionData;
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
    /// Mirrors the SNP controller's busy state. A change triggers CheckBusy, which may rebuild the
    /// combined data.
    /// </summary>
    public bool SnpControllerBusy {
      get => snpControllerBusy;
      private set {
        if (snpControllerBusy == value) {
          return;
        }
        snpControllerBusy = value;
        CheckBusy();
      }
    }
    public bool MarkerControllerBusy {
      get => markerControllerBusy;
      private set {
        if (markerControllerBusy == value) {
          return;
        }
        markerControllerBusy = value;
        CheckBusy();
      }
    }

    public HashSet<SnpMarkerData> SnpMarkerData {
      get => snpMarkerData;
    }

    private void CombineMarkerAndSnpData() {
      snpMarkerData.Clear();
      snpMarkerData.AddRange(SnpMarkerUtils.CombineSnpAndMarkerData(SnpPositionData, MarkerNamePositionData));
    }

    /// <summary>
    /// When neither controller is busy, the combined data is rebuilt even if IsBusy was already
    /// false. This keeps SnpMarkerData current before BusyStateChanged fires. While either
    /// controller is busy, the last combined set is kept unchanged.
    /// </summary>
    private void CheckBusy() {
      if (MarkerControllerBusy || SnpControllerBusy) {
        IsBusy = true;
        return;
      }

      CombineMarkerAndSnpData();
      IsBusy = false;
    }

    private void controller_ExceptionOccured(object sender, ExceptionEventArgs e) {
      OnExceptionOccured(e.Exception);
    }

    private void markerIntervalDataController_BusyStateChanged(object sender, EventArgs e) {
      MarkerControllerBusy = markerIntervalDataController.IsBusy;
    }

    private void genotypeSnpIntervalDataController_BusyStateChanged(object sender, EventArgs e) {
      SnpControllerBusy = genotypeSnpIntervalDataController.IsBusy;
    }

    private void OnBusyStateChanged() {
      BusyStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnExceptionOccured(Exception exception) {
      ExceptionOccured?.Invoke(this, new ExceptionEventArgs(exception));
    }

    /// <summary>
    /// Disposes both inner controllers.
    /// </summary>
    public void Dispose() {
      markerIntervalDataController.Dispose();
      genotypeSnpIntervalDataController.Dispose();
    }

    private Interval sequenceRange;

    private bool isBusy;
    private bool snpControllerBusy;
    private bool markerControllerBusy;

    private readonly GenotypeSnpIntervalDataController genotypeSnpIntervalDataController;
    private readonly MarkerIntervalDataController markerIntervalDataController;

    private readonly HashSet<SnpMarkerData> snpMarkerData;
  }

  /// <summary>
  /// Holds one SNP position with its reference nucleotide, its genotype calls and any marker names
  /// found there. Instance equality compares Position and ReferenceNuc, while DefaultComparer
  /// compares Position only.
  /// </summary>
  public class SnpMarkerData : IEquatable<SnpMarkerData> {
    private class SnpMarkerDataComparer : IEqualityComparer<SnpMarkerData> {
      public bool Equals(SnpMarkerData x, SnpMarkerData y) {
        if (x == null) {
          return y == null;
        } 
        if (y == null) {
          return false;
        } 
        return x.Position == y.Position;
      }

      public int GetHashCode(SnpMarkerData obj) {
        if (obj == null) {
          return 0;
        }
        return obj.Position.GetHashCode();
      }
    }

    public static readonly IEqualityComparer<SnpMarkerData> DefaultComparer = new SnpMarkerDataComparer();

    public int Position { get; private set; }
    public string ReferenceNuc { get; private set; }
    public ICollection<string> MarkerNames { get; private set; }
    public IDictionary<GenotypeKey, string> GenotypeSnps { get; private set; }

    /// <summary>
    /// Copies the genotype pairs into a dictionary whose factory supplies an empty string.
    /// MarkerNames stays null when no markers were found at the position.
    /// </summary>
    public SnpMarkerData(int position, string referenceNuc, ICollection<KeyValuePair<GenotypeKey, string>> genotypeSnps, ICollection<string> markerNames = null) {
      Position = position;
      ReferenceNuc = referenceNuc;
      MarkerNames = markerNames;

      GenotypeSnps = new SafeDictionary<GenotypeKey, string>(() => string.Empty);
      if ((genotypeSnps != null) && (genotypeSnps.Count > 0)) {
        GenotypeSnps.AddRange(genotypeSnps);
      }
    }
  
    public bool Equals(SnpMarkerData other) {
      if (other == null) {
        return false;
      }
      return Position == other.Position && ReferenceNuc == other.ReferenceNuc;
    }

    public override bool Equals(object obj) {
      if (obj == null) {
        return false;
      }
      if (ReferenceEquals(this, obj)) {
        return true;
      }
      return obj is SnpMarkerData && Equals((SnpMarkerData) obj);
    }

    /// <summary>
    /// Combines both fields compared by Equals. The unchecked block lets Position multiplied by 397
    /// wrap around instead of throwing.
    /// </summary>
    public override int GetHashCode() {
      unchecked {
        return (Position.GetHashCode() * 397) ^ ReferenceNuc.GetHashCode();
      }
    }
  }

  public static class SnpMarkerUtils {
    /// <summary>
    /// Builds one entry per SNP and attaches the marker names stored at the same position, if any.
    /// Because the result set uses the position-only comparer, a later SNP at an already used
    /// position is not added, and the first one is kept.
    /// </summary>
    public static ICollection<SnpMarkerData> CombineSnpAndMarkerData(ICollection<GenotypeSnpData> genotypeSnps, IDictionary<int, ICollection<string>> markerNamesByPosition) {
      var result = new HashSet<SnpMarkerData>(SnpMarkerData.DefaultComparer);
      foreach (var genotypeSnp in genotypeSnps) {
        ICollection<string> markerNames = null;
        if (markerNamesByPosition.ContainsKey(genotypeSnp.Position)) {
          markerNames = markerNamesByPosition[genotypeSnp.Position];
        }
        result.Add(new SnpMarkerData(genotypeSnp.Position, genotypeSnp.ReferenceNuc, genotypeSnp.GenotypeSnps, markerNames));
      }
      return result;
    }
  }
}
