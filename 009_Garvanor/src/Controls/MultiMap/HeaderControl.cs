/*
 * Provides the header strip of the multi-map view: three sliders push connector visibility, marker
 * color ratio and collinearity sensitivity to the Stage, and two spin editors let the user type a
 * selected span. The parent controller calls Update with change flags, which refreshes the spin
 * editors from the selected or temporary span and enables the editing and export buttons once a
 * valid maximum span is known. Going the other way, the IMultiMapTuning setters move the sliders
 * with handleEvents off, so a programmatic change is not sent back to the Stage. A paint handler
 * draws a bracket over the two export buttons.
 */
using Qualara.Common;
using Qualara.GUI;
using Qualara.Statistics.Clustering;
using NorveRel.CommonModels;
using static NorveRel.CommonModels.Maps;
using NorveRel.MultiMap;
using TorleNex.Common;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Garvanor.Common;
using Garvanor.IoC;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Garvanor.Controls.MultiMap
{
    public partial class HeaderControl : XtraUserControl, IMultiMapView, IMultiMapTuning
    {
        private static readonly Brush OUTLINE_BRUSH = Brushes.Gray;
        string IMultiMapView.Name
        {
            get
            {
                return Name;
            }
        }

        private IMultiMapController _parentController;
        private IntervalD maxSpan;
        /// <summary>
        /// While false, the slider change handlers return at once; it is cleared only around the
        /// programmatic slider updates in the IMultiMapTuning setters.
        /// </summary>
        private bool handleEvents;
        private readonly MultiMapErrorMessageController errorLabelController;
        /// <summary>
        /// Length in pixels of the two vertical legs that DrawBracket draws down from the bracket's
        /// top line.
        /// </summary>
        private const int BRACKET_HEIGHT = 3;

        #region Interface implementations

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMultiMapTuning Stage { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SelectLinesFormLauncher SelectLinesFormLauncher { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MultiMapMatrixFormLauncher MultiMapMatrixFormLauncher { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IMultiMapControllerBase ParentController
        {
            get => _parentController;
            // Does nothing in the designer or when the same controller is set again. Otherwise the
            // error label controller and the ribbon dropdown are detached from the old controller
            // and attached to the new one, so those sub-views follow this control. A value that is
            // not an IMultiMapController throws ArgumentException.
            set
            {
                if (GuiUtils.IsDesignMode(this))
                {
                    return;
                }
                if (_parentController == value)
                {
                    return;
                }

                _parentController?.RemoveView(errorLabelController);
                _parentController?.RemoveView(dropdownRibbons);

                if (value != null && !(value is IMultiMapController))
                {
                    throw new ArgumentException("Expected IMultimapController but got " + value.GetType().Name, nameof(value));
                }
                _parentController = (IMultiMapController) value;

                _parentController?.AddView(errorLabelController);
                _parentController?.AddView(dropdownRibbons);
            }
        }

        #endregion // IMultiMapView members


        public HeaderControl()
        {
            InitializeComponent();

            // This must run after InitializeComponent, because it wraps errorLabel, which does not
            // exist until then.
            errorLabelController = new MultiMapErrorMessageController(new DevExpressHyperLinkLabel(errorLabel), this, nameof(MultiMapErrorMessageController));
            ControlExtensions.SetDoubleBuffered(tableLayoutMain);
            Hades.AutoWire(this);
            maxSpan = null;

            // Set last, so slider events raised during construction are ignored.
            handleEvents = true;
        }

        private void trackBarConnectorAlpha_EditValueChanged(object _, EventArgs __)
        {
            // The slider runs from 0 to Maximum, so dividing gives a fraction from 0 to 1; for
            // example, 5 of 10 gives 0.5. The Maximum check avoids dividing by zero.
            if (!handleEvents || Stage == null || trackBarConnectorAlpha.Properties.Maximum == 0)
            {
                return;
            }
            
            Stage.SetConnectorVisibility((double) trackBarConnectorAlpha.Value / trackBarConnectorAlpha.Properties.Maximum);
        }

        private void trackBarMarkerAlpha_EditValueChanged(object _, EventArgs __)
        {
            if (!handleEvents)
            {
                return;
            }
            Stage?.SetRedBlueMarkerRatio((double) trackBarMarkerAlpha.Value / trackBarMarkerAlpha.Properties.Maximum);
        }

        private void trackBarSlope_EditValueChanged(object sender, EventArgs e)
        {
            if (!handleEvents)
            {
                return;
            }

            // The slider range is -50 to 50, so the fraction sent runs from -1 to 1; for example,
            // -25 gives -0.5.
            Stage?.SetConnectorSlopeSensitivity((double)trackBarSlope.Value / trackBarSlope.Properties.Maximum);
        }

        private void buttonSelectLines_Click(object sender, EventArgs e)
        {
            SelectLinesFormLauncher.Show((f, isNew) => f.ShowFreeSelection(Stage));
        }

        public MultiMapUpdate SupportedUpdates
        {
            get
            {
                // Reports every update flag except the bits set in 0x1010.
                return ~(MultiMapUpdate)0x1010;
            }
        }

        public void Update(MultiMapUpdate updates)
        {
            if (ParentController == null)
            {
                return;
            }

            // A SelectedSpan change takes precedence: the temporary span is shown only when
            // SelectedSpan is not among the flags.
            if ((updates & MultiMapUpdate.SelectedSpan) != 0)
            {
                IntervalD selectedSpan = _parentController.SelectedSpan;
                if (selectedSpan != null)
                {
                    SetRangeText(selectedSpan);
                }
            }
            else if ((updates & MultiMapUpdate.TempSelectedSpan) > 0)
            {
                IntervalD selectedSpan = _parentController.TempSelectedSpan;
                if (selectedSpan != null)
                {
                    SetRangeText(selectedSpan);
                }
            }

            // The maximum span and the button states are refreshed only on a SelectedSpan update,
            // so maxSpan stays null until the first such update arrives.
            if ((updates & MultiMapUpdate.SelectedSpan) != 0)
            {
                maxSpan = _parentController.MaxSpan;
                EnableButtons(maxSpan?.IsValid ?? false);
                if (maxSpan != null && maxSpan.Length > 0)
                {
                    // The spin step is one twentieth of the full span; for example, a span of 5000
                    // gives an increment of 250 for both editors.
                    spinEditEnd.Properties.Increment = spinEditStart.Properties.Increment = (decimal)(maxSpan.Length / 20);
                }
            }
        }

        private void SetRangeText(IntervalD selectedSpan)
        {
            if (ParentController == null)
            {
                return;
            }
            // The editors show coordinates shifted by the controller's bias, and UpdateSelection
            // subtracts that bias again before using a typed value.
            int bias = _parentController.GetCoordinateBias();
            spinEditStart.EditValue = selectedSpan.Start + bias;
            spinEditEnd.EditValue = selectedSpan.End + bias;
        }

        private void EnableButtons(bool value)
        {
            spinEditStart.Enabled = value;
            spinEditEnd.Enabled = value;
            buttonUpdateSelection.Enabled = value;
            buttonExportRegion.Enabled = value;
            buttonExportAll.Enabled = value;
        }

        private void buttonExportRegion_Click(object sender, EventArgs e)
        {
            Hades.Get<MultiMapExportFormLauncher>()?.Show(_parentController, this, true);
        }

        private void buttonExportAll_Click(object sender, EventArgs e)
        {
            Hades.Get<MultiMapExportFormLauncher>()?.Show(_parentController, this, false);
        }

        private void buttonUpdateSelection_Click(object sender, EventArgs e)
        {
            UpdateSelection();
        }

        /// <summary>
        /// Applies the current selection settings to the selected span.
        /// The selection is adjusted (if needed) to fit in the data sequence's range.
        /// The two UI elements for selection editing are adjusted to the final
        /// selection values being used.
        /// </summary>
        private void UpdateSelection()
        {
            // With no maximum span known, both editors are reset to 0 and no selection is sent.
            if (maxSpan != null)
            {
                int bias = _parentController.GetCoordinateBias();
                const int MIN_SELECTION_POSITIONS1 = 100;
                const int MIN_SELECTION_POSITIONS0 = 1;
                // A bias of 1 enforces a minimum width of 100 positions; any other bias enforces a
                // minimum of 1.
                float minSelectionPositions = bias == 1 ? MIN_SELECTION_POSITIONS1 : MIN_SELECTION_POSITIONS0;
                double start = (double) spinEditStart.Value - bias;
                double end = (double) spinEditEnd.Value - bias;
                // Each endpoint outside the maximum span is replaced by that span's nearest bound
                // of the same role; the two ends are then swapped if they are reversed, and the
                // span is widened only at its end, which is capped at maxSpan.End. Example: span
                // [0,5000], bias 1, typed 1001 and 1050 gives 1000 and 1049; the width of 49 is
                // below 100, so end becomes min(1100, 5000) = 1100, and the editors show 1001 and
                // 1101.
                if (!maxSpan.Contains(start)) {
                    start = maxSpan.Start;
                }
                if (!maxSpan.Contains(end)) {
                    end = maxSpan.End;
                }
                if (end < start)
                {
                    double tmp = end;
                    end = start;
                    start = tmp;
                }
                if (end - start < minSelectionPositions) {
                    end = Math.Min(start + minSelectionPositions, maxSpan.End);
                }
                spinEditStart.Value = (decimal) (start + bias);
                spinEditEnd.Value = (decimal) (end + bias);
                // The zoom flag is set before the span, so the controller sees it when the new
                // span is applied.
                _parentController.ZoomOnSelectedSpan = true;
                _parentController.SetSelectedSpan(new IntervalD(start, end));
            }
            else
            {
                spinEditStart.Value = 0;
                spinEditEnd.Value = 0;
            }
        }

        private void spinEdit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // If you hit Return in the xxxEdit boxes try to update the selection
            if (e.KeyChar == '\r')
            {
                UpdateSelection();
            }
        }

        private void tableLayoutMain_Paint(object sender, PaintEventArgs e)
        {
            DrawBracket(e.Graphics, buttonExportRegion,  buttonExportAll);
        }

        private void DrawBracket(Graphics g, params Control[] controls) {
            // A column of -1 means the control is not placed in the table; such controls are
            // skipped. If none are placed, nothing is drawn.
            TableLayoutPanelCellPosition[] positions = controls.Select(c => tableLayoutMain.GetPositionFromControl(c)).ToArray();
            int left = int.MaxValue;
            int right = int.MinValue;
            int top = int.MaxValue;
            int bottom = int.MinValue;
            foreach (TableLayoutPanelCellPosition p in positions) {
                if (p.Column != -1) {
                    if (p.Column < left) left = p.Column;
                    if (p.Column > right) right = p.Column;
                    if (p.Row < top) top = p.Row;
                    if (p.Row > bottom) bottom = p.Row;
                }
            }
            if (left == int.MaxValue) {
                // No valid cells
                return;
            }
            int xStart = 0;
            int xEnd = 0;
            int sum = 0;
            int[] columnWidths = tableLayoutMain.GetColumnWidths();
            // Pixel edges are found by summing column widths from column 0. xStart is the sum
            // before the leftmost column, and xEnd is the last pixel of the rightmost column. For
            // example, with widths 10, 20 and 30 and columns 1 to 2, the result is 10 to 59. Rows
            // are handled the same way below.
            for (int col = 0; col <= right; col++) {
                int width = columnWidths[col];
                if (col == left) {
                    xStart = sum;
                }
                sum += width;
                if (col == right) {
                    xEnd = sum - 1;
                }
            }
            int yStart = 0;
            int yEnd = 0;
            sum = 0;
            int[] rowHeights = tableLayoutMain.GetRowHeights();
            for (int row = 0; row <= bottom; row++) {
                int height = rowHeights[row];
                if (row == top) {
                    yStart = sum;
                }
                sum += height;
                if (row == bottom) {
                    yEnd = sum - 1;
                }
            }
            Rectangle bounds = Rectangle.FromLTRB(xStart, yStart, xEnd, yEnd);
            // Draws a one-pixel top line across the covered cells, plus a leg of BRACKET_HEIGHT
            // pixels down from each end.
            g.FillRectangle(OUTLINE_BRUSH, bounds.Left, bounds.Top, bounds.Width, 1);
            g.FillRectangle(OUTLINE_BRUSH, bounds.Left, bounds.Top, 1, BRACKET_HEIGHT);
            g.FillRectangle(OUTLINE_BRUSH, bounds.Right, bounds.Top, 1, BRACKET_HEIGHT);
        }

        private void buttonMatrix_Click(object sender, EventArgs e)
        {
            MultiMapMatrixFormLauncher.Show(ParentController);
        }

        #region IMultiMapTuning members

        public void ResetPositions() {}

        public bool AutoArrangeOnLineEdit
        {
            get { return Stage?.AutoArrangeOnLineEdit ?? false; }
            // With no Stage the getter reports false and the setter has no effect.
            set { if (Stage != null) Stage.AutoArrangeOnLineEdit = value; }
        }

        public void SetConnectorVisibility(double alphaFactor)
        {
            // Events are switched off so that moving the slider here does not call the Stage back
            // through trackBarConnectorAlpha_EditValueChanged.
            handleEvents = false;
            // The factor is truncated when converted to a slider position; for example, 0.57 times
            // a Maximum of 10 gives 5.
            trackBarConnectorAlpha.Value = (int)(alphaFactor * trackBarConnectorAlpha.Properties.Maximum);
            handleEvents = true;
        }

        public void SetRedBlueMarkerRatio(double ratio)
        {
            handleEvents = false;
            trackBarMarkerAlpha.Value = (int)(ratio * trackBarMarkerAlpha.Properties.Maximum);
            handleEvents = true;
        }

        public void SetConnectorSlopeSensitivity(double sensitivity)
        {
            handleEvents = false;
            // Unlike the two setters above, this one rounds; for example, 0.337 times 50 is 16.85,
            // which gives 17.
            trackBarSlope.Value = (int)Math.Round(sensitivity * trackBarSlope.Properties.Maximum);
            handleEvents = true;
        }

        #endregion

        public IDictionary<TrackType, ConnectorClusteringOptions> ManualClusteringOptions {
            // Both this property and the setter below pass straight through to the ribbon
            // dropdown, which holds the clustering options.
            get { return dropdownRibbons.ManualClusteringOptions; }
        }

        public void SetManualClusteringOptions(MultiMapClusteringOptions restoredOptions) {
            dropdownRibbons.SetManualClusteringOptions(restoredOptions);
        }
    }
}
