/*
 * Lets a QuantDetailView act as an SNP chromosome view and lane manager for a SnpController,
 * mapping each lane to a view row. The constructor attaches the adapter to the controller and
 * Dispose detaches it, so those two calls bracket its life. The bitmap hooks do nothing, and lane
 * refreshes redraw the whole view.
 */
using System;
using System.Collections.Generic;
using Qualara.Common;
using Qualara.Db;
using JetBrains.Annotations;
using Garvanor.Elements.Bitmaps;
using Garvanor.Tiles.Snp;
using Garvanor.Tracks.Snp;

namespace Garvanor.Controls.Collapse.DetailView;

public class QuantDetailViewAdapter : ISnpChromView, ILaneManager, IDisposable {
  public readonly QuantDetailView View;
  public object Key { get; private set; }

  public SnpController Controller { private get; set; }

  public SnpChromModel ChromModel => View.ChromModel;

  public SnpRenderOptions SnpRenderOptions { private get; set; }

  public QuantDetailViewAdapter(
      [NotNull] QuantDetailView view,
      [NotNull] SnpController controller,
      [CanBeNull] SnpTileProvider snpTileProvider,
      object key) {
    Key = key;
    View = view;
    View.SnpTileProvider = snpTileProvider;
    Controller = controller;
    // Attaching comes last, so View and its tile provider are already set if the controller calls
    // back into the adapter.
    Controller.AttachView(this);
  }

  public void ArrangeLanes(IList<NumId> orderedLaneIds) {
    View.ArrangeRows(orderedLaneIds);
  }

  public ILaneManager SnpLaneManager => this;
  public ILaneManager CoverageLaneManager => null;
  public ILaneManager AssociationLaneManager => null;
  public bool AlwaysActive => true;

  public void RefreshView() {
    View.RefreshView();
  }

  public void AddLane(SnpChromLaneModel laneModel) {
    // Rows are keyed by the library id, so removal and reordering rely on lane ids being those
    // same ids.
    View.AddRow(laneModel.DnaLibId);
  }

  public void RemoveLane(NumId laneId) {
    View.RemoveRow(laneId);
  }

  public IEnumerable<NumId> LaneIds() {
    return View.OrderedRowIds();
  }

  public void InvalidateLaneBitmap(NumId laneId) {}

  public BitmapStack GetLaneBitmapStack(NumId laneId) {
    return null;
  }

  public void RefreshLane(NumId laneId) {
    View.RefreshView();
  }

  public void Clear() {}

  public void Dispose() {
    Controller.DetachView(this);
  }
}
