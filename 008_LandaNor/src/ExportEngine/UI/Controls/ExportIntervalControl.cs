/*
 * Lets the user choose a sub-range of a numeric bounds interval, using a range slider and From, To
 * and Length spin boxes that are kept in step. The bounds and the chosen region are stored as
 * IntervalD values. An edit in any input becomes a new region through SetExportInterval, which
 * raises MapRegionChanged. UpdateRangeControl and UpdateSpinControls then redraw every input from
 * the stored values. Two flags make the change handlers ignore the control writes done during
 * those redraws, and IsExportingToFile disables every input while it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Qualara.GUI;
using DevExpress.Utils;

namespace LandaNor.ExportEngine.UI.Controls
{
    [Description("Presents the user with controls to modify the export interval.")]
    public class ExportIntervalControl : XtraUserControl
    {
        /// <summary>
        /// These defaults fill in when the bounds or the region is null, and they seed both values
        /// in the constructor.
        /// </summary>
        private const int DEFAULT_RANGE_CONTROL_MIN = 0;
        private const int DEFAULT_RANGE_CONTROL_MAX = 1000;
        private const int DEFAULT_EXPORT_INTERVAL_START = 0;
        private const int DEFAULT_EXPORT_INTERVAL_END = 1000;
        private IntervalD intervalBounds;
        private bool isExportingToFile;
        private IntervalD mapRegion;
        private IContainer components;
        private TableLayoutPanel tableLayoutMain;
        private LabelControl labelFrom;
        private LabelControl labelTo;
        private LabelControl labelLength;
        private SpinEdit spinEditFrom;
        private SpinEdit spinEditTo;
        private SpinEdit spinEditLength;
        private SimpleButton buttonSelectAll;
        private RangeTrackBarControl rangeControlInterval;
        /// <summary>
        /// Cleared around code that writes the slider, so rangeControlInterval_EditValueChanged
        /// treats that write as not coming from the user.
        /// </summary>
        private bool handleRangeControlChangedEvent = true;
        /// <summary>
        /// Does the same for the three spin boxes while UpdateSpinControls writes their values and
        /// limits.
        /// </summary>
        private bool handleSpinControlsChangedEvent = true;

        [Description("Handles the map region changed event.")]
        public event EventHandler<EventArgs> MapRegionChanged;

        public ExportIntervalControl()
		{
			InitializeComponent();

            mapRegion = new IntervalD(DEFAULT_EXPORT_INTERVAL_START, DEFAULT_EXPORT_INTERVAL_END);
            intervalBounds = new IntervalD(DEFAULT_RANGE_CONTROL_MIN, DEFAULT_RANGE_CONTROL_MAX);
        }

        [Description("The bounds of the selected interval.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IntervalD IntervalBounds {
            get {
                return intervalBounds;
            }
            set {
                SetIntervalBounds(value);
            }
        }

        [Description("Whether or not an export to file task is executing.")]
        public bool IsExportingToFile {
            get {
                return isExportingToFile;
            }
            set {
                // Setting the current value again does nothing, so the inputs' enabled state is
                // left alone.
                if (isExportingToFile == value)
                    return;

                isExportingToFile = value;
                IsExportingToFileChanged();
            }
        }

        [Description("The region of the map to export, if exporting a single track.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IntervalD MapRegion {
            get { return mapRegion; }
            set {
                if (Equals(mapRegion, value))
                    return;

                mapRegion = value;

                // The event is raised only after the slider and the spin boxes show the new
                // region.
                handleRangeControlChangedEvent = false;

                UpdateRangeControl();
                UpdateSpinControls();

                handleRangeControlChangedEvent = true;
                OnMapRegionChanged();
            }
        }

        public void EnableDisableControls(bool enabled) {
            // A running export overrides the caller, so EnableDisableControls(true) during an
            // export still leaves all five inputs disabled.
            enabled &= !isExportingToFile;

            rangeControlInterval.Enabled = enabled;
            spinEditFrom.Enabled = enabled;
            spinEditLength.Enabled = enabled;
            spinEditTo.Enabled = enabled;
            buttonSelectAll.Enabled = enabled;
        }

        private void IsExportingToFileChanged() {
            // When an export ends, all five inputs are enabled again, even if a caller had
            // disabled them earlier.
            EnableDisableControls(!isExportingToFile);
        }

        private void SetIntervalBounds(IntervalD newIntervalBounds) {
            // A null, invalid or equal bounds value is ignored and the old bounds stay. mapRegion
            // is not changed here, and no event is raised.
            if (newIntervalBounds == null || !newIntervalBounds.IsValid ||
                Equals(intervalBounds, newIntervalBounds))
                return;

            intervalBounds = newIntervalBounds;

            handleRangeControlChangedEvent = false;

            UpdateRangeControl();
            UpdateSpinControls();

            handleRangeControlChangedEvent = true;
        }

        /// <summary>
        /// Stores the region and raises the event but redraws nothing, so each caller redraws the
        /// controls right after this call.
        /// </summary>
        private void SetExportInterval(IntervalD newMapRegion) {
            if (Equals(mapRegion, newMapRegion)) {
                return;
            }

            mapRegion = newMapRegion;

            OnMapRegionChanged();
        }

        private void UpdateRangeControl() {
            // The slider and spin boxes show 1-based positions while intervalBounds and mapRegion
            // are 0-based, so every value shown is the stored value plus one and every value read
            // back is minus one, so with bounds 0..999 the slider runs 1..1000, as the To box does.
            rangeControlInterval.Properties.Minimum = (intervalBounds != null) ? (int)intervalBounds.Left + 1 : DEFAULT_RANGE_CONTROL_MIN + 1;
            rangeControlInterval.Properties.Maximum = (intervalBounds != null) ? (int)intervalBounds.Right + 1 : DEFAULT_RANGE_CONTROL_MAX + 1;
            // The tick is 10 to the power of the truncated log10(Length) minus one, with a lowest
            // power of 1. For example, a Length of 5000 gives 100, and a Length of 50 gives 10.
            rangeControlInterval.Properties.TickFrequency = (int)Math.Pow(10, Math.Max(1, (int)(Math.Log(intervalBounds.Length, 10) - 1)));

            // This method sets the flag back to true at its end in every case, whatever value it
            // had before the call.
            handleRangeControlChangedEvent = false;

            rangeControlInterval.Value = new TrackBarRange(
                (MapRegion != null) ? (int)MapRegion.Left + 1 : DEFAULT_EXPORT_INTERVAL_START + 1,
                (MapRegion != null) ? (int)MapRegion.Right + 1 : DEFAULT_EXPORT_INTERVAL_END + 1
                );

            handleRangeControlChangedEvent = true;
        }

        private void UpdateSpinControls() {
            handleSpinControlsChangedEvent = false;

            // With null bounds, the From box keeps a floor of 0, and the To and Length boxes are
            // effectively unlimited.
            if (intervalBounds != null) {
                spinEditFrom.Properties.MinValue = (int)intervalBounds.Left + 1;
                spinEditTo.Properties.MaxValue = (int)intervalBounds.Right + 1;
                // The bounds' Length plus one is used because the Length box counts both ends.
                spinEditLength.Properties.MaxValue = (int)intervalBounds.Length + 1;
            }
            else {
                spinEditFrom.Properties.MinValue = DEFAULT_RANGE_CONTROL_MIN;
                spinEditTo.Properties.MaxValue = int.MaxValue;
                spinEditLength.Properties.MaxValue = int.MaxValue;
            }

            double to = (mapRegion != null) ? mapRegion.Right + 1 : DEFAULT_RANGE_CONTROL_MAX + 1;
            double fm = (mapRegion != null) ? mapRegion.Left + 1 : DEFAULT_RANGE_CONTROL_MIN + 1;

            // Each box limits the other to the current region: for the region 9..49, shown as
            // 10..50, From can go no higher than 50 and To no lower than 10, so the two cannot
            // cross.
            spinEditFrom.Properties.MaxValue = (int)to;
            spinEditTo.Properties.MinValue = (int)fm;
            spinEditFrom.EditValue = fm;
            spinEditTo.EditValue = to;
            // For example, a region shown as 10..50 gives a Length of 41.
            spinEditLength.Value = (int)(to - fm + 1);

            // The spin step reuses the slider's tick, so UpdateRangeControl must run before this
            // method for the step to match the current bounds.
            spinEditFrom.Properties.Increment = spinEditTo.Properties.Increment = spinEditLength.Properties.Increment =
                rangeControlInterval.Properties.TickFrequency;

            handleSpinControlsChangedEvent = true;
        }

        private void rangeControlInterval_EditValueChanged(object sender, EventArgs e)
        {
            if (!handleRangeControlChangedEvent)
                return;

            // The slider's shown positions are converted back to stored 0-based values before the
            // region is replaced, and then both inputs are redrawn.
            SetExportInterval(new IntervalD(rangeControlInterval.Value.Minimum - 1, rangeControlInterval.Value.Maximum - 1));
            UpdateRangeControl();
            UpdateSpinControls();
        }

        private void spinEditFrom_EditValueChanged(object sender, EventArgs e) {
            if (!handleSpinControlsChangedEvent)
                return;

            // Both boxes are read, so changing From keeps the current To and changing To keeps the
            // current From.
            SetExportInterval(new IntervalD(Convert.ToInt32(spinEditFrom.EditValue) - 1,
                Convert.ToInt32(spinEditTo.EditValue) - 1
                ));

            UpdateRangeControl();
            UpdateSpinControls();
        }

        private void spinEditTo_EditValueChanged(object sender, EventArgs e) {
            if (!handleSpinControlsChangedEvent)
                return;
            
            SetExportInterval(new IntervalD(Convert.ToInt32(spinEditFrom.EditValue) - 1,
                Convert.ToInt32(spinEditTo.EditValue) - 1));

            UpdateRangeControl();
            UpdateSpinControls();
        }

        private void spinEditLength_EditValueChanged(object sender, EventArgs e) {
            if (!handleSpinControlsChangedEvent)
                return;

            // A Length edit keeps From fixed and moves only the end of the region.
            int fm = Convert.ToInt32(spinEditFrom.EditValue) - 1;
            int length = Convert.ToInt32(spinEditLength.EditValue);

            // The Length box counts both ends, so a shown length of 10 from position 0 produces
            // 0..9.
            SetExportInterval(new IntervalD(fm, fm + length - 1));

            UpdateRangeControl();
            UpdateSpinControls();
        }

        private void buttonSelectAll_Click(object sender, EventArgs e) {
            // The region becomes the bounds object itself, and the event is raised only if the
            // region differs from the bounds.
            SetExportInterval(intervalBounds);

            UpdateRangeControl();
            UpdateSpinControls();
        }

        private void ExportIntervalControl_Load(object sender, EventArgs e) {
            // Syncs the inputs with any bounds and region set before the control first loads, but
            // skips this in the designer or while either value is null.
            if (intervalBounds == null || MapRegion == null || GuiUtils.IsDesignMode(this))
                return;

            UpdateRangeControl();
            UpdateSpinControls();
        }

        private void OnMapRegionChanged() {
            // Does nothing when the event has no subscribers.
            MapRegionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a table of seven columns and two rows, with the slider across the top row and the
        /// labels, spin boxes and button in the bottom row. The slider reports its changes in
        /// buffered mode with a 250 ms delay, and the spin boxes accept whole numbers only.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.labelFrom = new DevExpress.XtraEditors.LabelControl();
            this.labelTo = new DevExpress.XtraEditors.LabelControl();
            this.labelLength = new DevExpress.XtraEditors.LabelControl();
            this.spinEditFrom = new DevExpress.XtraEditors.SpinEdit();
            this.spinEditTo = new DevExpress.XtraEditors.SpinEdit();
            this.spinEditLength = new DevExpress.XtraEditors.SpinEdit();
            this.buttonSelectAll = new DevExpress.XtraEditors.SimpleButton();
            this.rangeControlInterval = new DevExpress.XtraEditors.RangeTrackBarControl();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditFrom.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditTo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangeControlInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangeControlInterval.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 7;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.Controls.Add(this.labelFrom, 0, 1);
            this.tableLayoutMain.Controls.Add(this.labelTo, 2, 1);
            this.tableLayoutMain.Controls.Add(this.labelLength, 4, 1);
            this.tableLayoutMain.Controls.Add(this.spinEditFrom, 1, 1);
            this.tableLayoutMain.Controls.Add(this.spinEditTo, 3, 1);
            this.tableLayoutMain.Controls.Add(this.spinEditLength, 5, 1);
            this.tableLayoutMain.Controls.Add(this.buttonSelectAll, 6, 1);
            this.tableLayoutMain.Controls.Add(this.rangeControlInterval, 0, 0);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 2;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(493, 79);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // labelFrom
            // 
            this.labelFrom.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelFrom.Location = new System.Drawing.Point(3, 59);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new System.Drawing.Size(28, 13);
            this.labelFrom.TabIndex = 0;
            this.labelFrom.Text = "From:";
            // 
            // labelTo
            // 
            this.labelTo.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelTo.Location = new System.Drawing.Point(135, 59);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(16, 13);
            this.labelTo.TabIndex = 1;
            this.labelTo.Text = "To:";
            // 
            // labelLength
            // 
            this.labelLength.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelLength.Location = new System.Drawing.Point(255, 59);
            this.labelLength.Name = "labelLength";
            this.labelLength.Size = new System.Drawing.Size(37, 13);
            this.labelLength.TabIndex = 2;
            this.labelLength.Text = "Length:";
            // 
            // spinEditFrom
            // 
            this.spinEditFrom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinEditFrom.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditFrom.Location = new System.Drawing.Point(37, 56);
            this.spinEditFrom.Name = "spinEditFrom";
            this.spinEditFrom.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditFrom.Properties.IsFloatValue = false;
            this.spinEditFrom.Properties.Mask.EditMask = "N0";
            this.spinEditFrom.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.spinEditFrom.Size = new System.Drawing.Size(92, 20);
            this.spinEditFrom.TabIndex = 3;
            this.spinEditFrom.EditValueChanged += new System.EventHandler(this.spinEditFrom_EditValueChanged);
            // 
            // spinEditTo
            // 
            this.spinEditTo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinEditTo.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditTo.Location = new System.Drawing.Point(157, 56);
            this.spinEditTo.Name = "spinEditTo";
            this.spinEditTo.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditTo.Properties.IsFloatValue = false;
            this.spinEditTo.Properties.Mask.EditMask = "N0";
            this.spinEditTo.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.spinEditTo.Size = new System.Drawing.Size(92, 20);
            this.spinEditTo.TabIndex = 4;
            this.spinEditTo.EditValueChanged += new System.EventHandler(this.spinEditTo_EditValueChanged);
            // 
            // spinEditLength
            // 
            this.spinEditLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinEditLength.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditLength.Location = new System.Drawing.Point(298, 56);
            this.spinEditLength.Name = "spinEditLength";
            this.spinEditLength.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditLength.Properties.IsFloatValue = false;
            this.spinEditLength.Properties.Mask.EditMask = "N0";
            this.spinEditLength.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.spinEditLength.Size = new System.Drawing.Size(92, 20);
            this.spinEditLength.TabIndex = 5;
            this.spinEditLength.EditValueChanged += new System.EventHandler(this.spinEditLength_EditValueChanged);
            // 
            // buttonSelectAll
            // 
            this.buttonSelectAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonSelectAll.Location = new System.Drawing.Point(405, 56);
            this.buttonSelectAll.Name = "buttonSelectAll";
            this.buttonSelectAll.Size = new System.Drawing.Size(75, 20);
            this.buttonSelectAll.TabIndex = 6;
            this.buttonSelectAll.Text = "Select All";
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            // 
            // rangeControlInterval
            // 
            this.tableLayoutMain.SetColumnSpan(this.rangeControlInterval, 7);
            this.rangeControlInterval.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rangeControlInterval.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 0);
            this.rangeControlInterval.Location = new System.Drawing.Point(3, 3);
            this.rangeControlInterval.Name = "rangeControlInterval";
            this.rangeControlInterval.Properties.EditValueChangedDelay = 250;
            this.rangeControlInterval.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Buffered;
            this.rangeControlInterval.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.rangeControlInterval.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.rangeControlInterval.Properties.TickStyle = System.Windows.Forms.TickStyle.Both;
            this.rangeControlInterval.Size = new System.Drawing.Size(487, 47);
            this.rangeControlInterval.TabIndex = 7;
            this.rangeControlInterval.EditValueChanged += new System.EventHandler(this.rangeControlInterval_EditValueChanged);
            // 
            // ExportIntervalControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "ExportIntervalControl";
            this.Size = new System.Drawing.Size(493, 79);
            this.Load += new System.EventHandler(this.ExportIntervalControl_Load);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditFrom.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditTo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangeControlInterval.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangeControlInterval)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
