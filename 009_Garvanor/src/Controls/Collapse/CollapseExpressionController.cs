/*
 * Splits the track's expression lanes into a control set and a treatment set, using the picked
 * samples and the selected control cluster, and hands both sets to two panels and to the shared
 * tile provider. The constructor builds both panels, then fills them through RebuildPanels and
 * attaches handlers in HookEvents. Changes to picked samples, clusters or any sample's properties
 * only mark the tile provider dirty. Lanes are rebuilt when the sample-editing form closes. When
 * any tile becomes ready, the local peak scales are pushed into both panels and they are
 * repainted. Dispose detaches the handlers attached in HookEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Qualara.Collections.Generic;
using NorveRel.Expression;
using Garvanor.Controls.Expression;
using Garvanor.Elements;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;
using Qualara.GUI;

namespace Garvanor.Controls.Collapse {
  public class CollapseExpressionController : IDisposable {
    private readonly CollapseContainerControl parentContainer;
    public readonly ExpressionTileProvider TileProvider;
    private EditSamplesForm popupForm;
    public readonly ExprChromModelAdapter TrackModel;
    public ExpressionControlModel Model { get; private set; }
    public CollapseExpressionPanel ControlsPanel { get; private set; }
    public CollapseExpressionPanel TreatmentsPanel { get; private set; }
    private readonly SynthExpressionLaneModel controlComboModel;
    private readonly SynthExpressionLaneModel treatmentComboModel;

    /// <summary>
    /// Used by the treatment panel whenever control lanes exist, running from the under-expressed
    /// to the over-expressed color.
    /// </summary>
    private static readonly TwoToneGradient EXPRESSION_GRADIENT = new TwoToneGradient(Globals.UNDER_EXPRESSED_COLOR, Globals.OVER_EXPRESSED_COLOR);
    /// <summary>
    /// White-to-black ramp, always used by the control panel and used by the treatment panel while
    /// no control lanes exist.
    /// </summary>
    private static readonly TwoToneGradient MONOTONE_GRADIENT = new TwoToneGradient(System.Drawing.Color.White, System.Drawing.Color.Black);

    public CollapseExpressionController(ExpressionControlModel model, ExprChromModelAdapter trackModel, CollapseContainerControl parentContainer) {
      Model = model;
      popupForm = null;
      this.parentContainer = parentContainer;
      TrackModel = trackModel;
      // The cast throws InvalidCastException if the track model's provider is any other type.
      TileProvider = (ExpressionTileProvider)trackModel.TileProvider;
      controlComboModel = new SynthExpressionLaneModel(trackModel.ExprChromModel.GenomeDnaId, "Expression Control");
      treatmentComboModel = new SynthExpressionLaneModel(trackModel.ExprChromModel.GenomeDnaId, "Differential Expression");
      ControlsPanel = new CollapseExpressionPanel(this, true, parentContainer) { Model = controlComboModel, Name = controlComboModel.Name, HeatMapGradient = MONOTONE_GRADIENT };
      TreatmentsPanel = new CollapseExpressionPanel(this, false, parentContainer) { Model = treatmentComboModel, Name = treatmentComboModel.Name};
      // RebuildPanels calls SetLanes on both panels, so it can only run once both panels above
      // have been assigned.
      RebuildPanels();
      HookEvents();
    }

    private void SetPanelColors() {
      // Example: picking a control cluster that yields two lanes switches treatments to the
      // two-tone gradient; an empty control set reverts them to monotone.
      TreatmentsPanel.HeatMapGradient = ControlsPanel.Lanes.Count>0 ? EXPRESSION_GRADIENT : MONOTONE_GRADIENT;
    }

    /// <summary>
    /// At most one form is open at a time; a second call only brings the existing form to the
    /// front.
    /// </summary>
    public void ShowPopupSamplesForm() {
      if(popupForm==null) {
        popupForm = new EditSamplesForm(Model);
        // On close the panels are rebuilt under a wait cursor and the field is cleared, so the
        // next call creates a fresh form.
        popupForm.FormClosed += (s, e2) => {
                                  parentContainer.UseWaitCursor = true;
                                  RebuildPanels();
                                  parentContainer.UseWaitCursor = false;
                                  popupForm = null;
                                };
        popupForm.Show(parentContainer);
      }
      popupForm.BringToFront();
    }

    /// <summary>
    /// Control lanes are picked samples in the control cluster; with no control cluster selected
    /// the set is empty.
    /// </summary>
    public IEnumerable<IQuantLaneModel> GetControlLanes() {
      var cluster = Model.ClusterSelectionModel.ControlCluster;
      var pickedSamples = Model.PickedSamples;
      return FilterLanes(l => cluster != null && pickedSamples.Contains(l.SampleItem) && l.SampleItem.Cluster == cluster);
    }

    /// <summary>
    /// Treatment lanes are picked samples outside the control cluster, or every picked sample when
    /// no cluster is selected, so the two sets never share a lane.
    /// </summary>
    public IEnumerable<IQuantLaneModel> GetTreatmentLanes() {
      var cluster = Model.ClusterSelectionModel.ControlCluster;
      var pickedSamples = Model.PickedSamples;
      return FilterLanes(l => pickedSamples.Contains(l.SampleItem) && (cluster == null || l.SampleItem.Cluster != cluster));
    }

    /// <summary>
    /// Both lists are materialized once so the provider and the panels see identical lanes; the
    /// casts hold because FilterLanes only yields ExprChromLaneModel items. Models are stored
    /// before lane controls are rebuilt, and colors are set last so they reflect the new control
    /// count.
    /// </summary>
    private void RebuildPanels() {
      var controlLanes = GetControlLanes().ToList();
      var treatmentLanes = GetTreatmentLanes().ToList();
      TileProvider.SetLanes(controlLanes.Cast<ExprChromLaneModel>().ToList(), treatmentLanes.Cast<ExprChromLaneModel>().ToList());
      ControlsPanel.SetLanes(controlComboModel, controlLanes);
      TreatmentsPanel.SetLanes(treatmentComboModel, treatmentLanes);
      ControlsPanel.RebuildLanes(controlLanes.Select(l => l.LaneId));
      TreatmentsPanel.RebuildLanes(treatmentLanes.Select(l => l.LaneId));
      SetPanelColors();
    }

    private IList<IQuantLaneModel> FilterLanes(Func<ExprChromLaneModel, bool> predicate) {
      // OfType drops lane models of other types before the predicate runs.
      return TrackModel.LaneModels.OfType<ExprChromLaneModel>().Where(predicate).Cast<IQuantLaneModel>().ToList();
    }

    private void HookEvents() {
      Model.PickedSamples.ListChanged += setDirtyFlag;
      Model.ClusterSelectionModel.ClustersChanged += setDirtyFlag;
      // Only samples present at this moment get a handler; a sample in both collections gets two.
      foreach(var s in Model.AvailableSamples)
        s.PropertyChanged += setDirtyFlag;
      foreach(var s in Model.PickedSamples)
        s.PropertyChanged += setDirtyFlag;
      TileProvider.AnyTileReady += tileProvider_AnyTileReady;
    }

    /// <summary>
    /// Mirrors HookEvents, iterating the collections as they stand when this runs.
    /// </summary>
    private void UnHookEvents() {
      Model.PickedSamples.ListChanged -= setDirtyFlag;
      Model.ClusterSelectionModel.ClustersChanged -= setDirtyFlag;
      foreach(var s in Model.AvailableSamples)
        s.PropertyChanged -= setDirtyFlag;
      foreach(var s in Model.PickedSamples)
        s.PropertyChanged -= setDirtyFlag;
      TileProvider.AnyTileReady -= tileProvider_AnyTileReady;
    }

    void tileProvider_AnyTileReady(object sender, Tiles.TileReadyEventArgs e) {
      // Scales are computed for the container's current visible range; a null result leaves both
      // panels unchanged.
      var scale = TileProvider.GetLocalPeakScale(parentContainer.SeqRange);
      if (scale != null) {
        ControlsPanel.UpdateLocalScale(scale.ControlScale);
        ControlsPanel.Invalidate();
        TreatmentsPanel.UpdateLocalScale(scale.TreatmentScale);
        TreatmentsPanel.Invalidate();
      }
    }

    private void setDirtyFlag(object sender, EventArgs e) {
      // Only flags the provider; no panel is rebuilt here.
      TileProvider.MarkDirty();
    }

    public void Dispose() {
      UnHookEvents();
    }
  }
}
