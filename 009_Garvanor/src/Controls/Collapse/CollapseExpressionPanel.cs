/*
 * Heat-map panel showing one side of the expression comparison; the controller creates one for
 * controls and one for treatments. It keeps the combo model and lane models the controller passes
 * through SetLanes, and the base class reads them through the ComboModel and LaneModels overrides.
 * Lanes are first created in the constructor from the controller's lane lists, each as a
 * CollapseExpressionLane. The context menu adds an item that opens the controller's sample-editing
 * form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Expression;
using TorleNex;
using TorleNex.Menu;
using Qualara.Common;
using NorveRel.Tracks;
using Garvanor.Controls.Expression;
using Garvanor.Elements;
using Garvanor.Tiles.Quant;
using Garvanor.Tracks;
using Garvanor.Tracks.Quant;

namespace Garvanor.Controls.Collapse {
  [SupportedDisplayModes(NorveRel.CommonModels.DisplayMode.HEAT_MAP)]
  [HasOverlay(true)]
  [TrackType]
  public class CollapseExpressionPanel : CollapseQuantPanel {
    /// <summary>
    /// Largest nucleotide span per tile, assigned to MaxTileNucSpan in the constructor.
    /// </summary>
    public const int MAX_NUC_SPAN = 1500000;
    private readonly CollapseExpressionController controller;
    //The expression genes have two associated models in the other controls.
    //We mimic it by having the lane models as well as the combo model in this control.
    private IQuantLaneModel comboModel;
    private IList<IQuantLaneModel> laneModels;

    public override bool IsStrandAgnostic {
      get { return true; }
    }

    public bool IsControl { get; private set; }

    /// <summary>
    /// The title is "Expression Control" or "Expression"; the control panel starts collapsed.
    /// </summary>
    public CollapseExpressionPanel(CollapseExpressionController controller, bool isControl, CollapseContainerControl containerControl)
      : base(controller.TrackModel, "Expression" + (isControl ? " Control" : ""), containerControl, controller.TileProvider, false) {
      Model = controller.TrackModel;
      this.controller = controller;
      IsControl = IsCollapsed = isControl;
      MaxTileNucSpan = MAX_NUC_SPAN;
      HeatMapMode = true;

      // comboModel and laneModels stay null until the controller's RebuildPanels calls SetLanes
      // after both panels are built.
      CreateLanes(
        isControl
          ? controller.GetControlLanes().Select(l => l.LaneId) 
          : controller.GetTreatmentLanes().Select(l => l.LaneId)
        );
    }

    private void selectSamplesMenuItem_Click(object sender, EventArgs e) {
      controller.ShowPopupSamplesForm();
    }
    protected override CollapseQuantLane CreateLane(IQuantLaneModel laneModel, CollapseContainerControl parentContainer, string label) {
      return new CollapseExpressionLane(laneModel, parentContainer, label);
    }

    protected override IQuantLaneModel ComboModel {
      get { return comboModel; }
    }

    protected override IEnumerable<IQuantLaneModel> LaneModels {
      get { return laneModels; }
    }

    public void SetLanes(IQuantLaneModel newComboModel, IList<IQuantLaneModel> newLaneModels) {
      comboModel = newComboModel;
      laneModels = newLaneModels;
    }

    public override IEnumerable<ICrsMenuItem> GetMenuItems(System.Drawing.Point mouseScreenPoint) {
      // Falls back to a new list when the base items cannot be cast.
      var ret = QualaraUtil.CastList<ICrsMenuItem>(base.GetMenuItems(mouseScreenPoint)) ?? new List<ICrsMenuItem>();
      ret.Add(new QualaraMenuItem("Edit samples...", "Properties", selectSamplesMenuItem_Click, 10));
      return ret;
    }

    public virtual void UpdateLocalScale() {
      var scale = controller.TileProvider.GetLocalPeakScale(ParentContainer.SeqRange);
      // Applies ControlScale and then TreatmentScale to this same panel, whichever side it shows.
      UpdateLocalScale(scale.ControlScale);
      UpdateLocalScale(scale.TreatmentScale);
    }
  }
}
