/*
 * Couples a track bar and a numeric spin box so both edit one double value. The track bar always
 * has 101 integer positions (0–100), so a fractional value is mapped onto it through Scale, which
 * is the value range divided by 100. Each editor's change handler updates the other editor, and
 * the two handle flags stop those updates from bouncing back. ValueChanged is raised once for each
 * change, whether it comes from code, the spin box or the slider. DoLayout places the min/max
 * labels and sizes the track inside panelSlider, and a paint-time second pass covers resizes that
 * it missed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace TorleNex.Common
{
    [Description("Displays a slider with numeric entry textbox to one side. Supports floating-point values via fixed point.")]
    public class NumericSlider : XtraUserControl
    {
        /// <summary>
        /// Current value; the Value setter and RescaleTrackBar clamp it into [minValue, maxValue].
        /// </summary>
        private double value;
        private double minValue;
        private double maxValue;
        private bool _autoHideLabels;

        /// <summary>
        /// Value represented by one track-bar step: (maxValue - minValue) / 100.
        /// </summary>
        private double scale;
        /// <summary>
        /// Re-entrancy guards: while false, the matching EditValueChanged handler returns at once,
        /// so programmatic updates of one editor don't echo into the other.
        /// </summary>
        private bool handleTextEvents;
        private bool handleSliderEvents;
        private bool fireEvents;

        /// <summary>
        /// Set when a resize may not have been laid out, so the next panel paint runs DoLayout
        /// again.
        /// </summary>
        private bool layoutDirty;

        /// <summary>
        /// Minimum track length in pixels before AutoHideLabels removes the labels.
        /// </summary>
        private const int HIDE_LABELS_THRESHOLD = 60;
        private const int MARGIN = 2;

        private IContainer components;
        private TableLayoutPanel layoutMain;
        private LabelControl labelMax;
        private TrackBarControl trackBar;
        private LabelControl labelMin;
        private Panel panelSlider;
        private SpinEdit spinEdit;

        /// <summary>
        /// The value displayed on the control
        /// </summary>
        [Description("The value displayed on the control")]
        [DefaultValue(0)]
        public double Value
        {
            get
            {
                return value;
            }

            set
            {
                // Out-of-range input is clamped rather than rejected, e.g. setting 150 on a 0–100
                // range stores 100.
                value = Math.Max(minValue, Math.Min(maxValue, value));

                // Only a real change updates the editors and raises ValueChanged.
                if (Math.Abs(this.value - value) > double.Epsilon)
                {
                    handleTextEvents = false;
                    handleSliderEvents = false;
                    fireEvents = false;

                    this.value = value;
                    // Truncates to a slider position, e.g. range 0–50 (Scale 0.5) and value 12.3
                    // give position (int)(12.3/0.5) = 24.
                    trackBar.Value = (int)((value - minValue) / Scale);
                    spinEdit.Value = (decimal)value;

                    handleTextEvents = true;
                    handleSliderEvents = true;
                    fireEvents = true;

                    // fireEvents was restored just above, so this raises ValueChanged exactly once
                    // for the set.
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Fires when the value is changed
        /// </summary>
        [Description("Fires when the value is changed")]
        public event EventHandler ValueChanged;

        /// <summary>
        /// The text of the label on the left side
        /// </summary>
        [Description("The text of the label on the left side")]
        [DefaultValue("0")]
        public string MinLabelText
        {
            get { return labelMin.Text; }
            set
            {
                labelMin.Text = value;
                // DoLayout reads the label widths, so changing the text reflows the track.
                DoLayout();
            }
        }

        /// <summary>
        /// The text of the label on the right side
        /// </summary>
        [Description("The text of the label on the right side")]
        [DefaultValue("100")]
        public string MaxLabelText
        {
            get { return labelMax.Text; }
            set
            {
                labelMax.Text = value;
                DoLayout();
            }
        }

        /// <summary>
        /// The minimum value allowed.
        /// </summary>
        [Description("The minimum value allowed.")]
        public double MinValue
        {
            get
            {
                return minValue;
            }

            set
            {
                // Writing the current value again does nothing, and the track is not rescaled.
                if (Math.Abs(minValue - value) > double.Epsilon)
                {
                    minValue = value;
                    spinEdit.Properties.MinValue = (decimal)value;
                    // The range changed, so the value-per-step and thumb position must be
                    // recomputed.
                    RescaleTrackBar();
                }
            }
        }

        /// <summary>
        /// The maximum value allowed.
        /// </summary>
        [Description("The maximum value allowed.")]
        public double MaxValue
        {
            get
            {
                return maxValue;
            }

            set
            {
                if (Math.Abs(maxValue - value) > double.Epsilon)
                {
                    maxValue = value;
                    spinEdit.Properties.MaxValue = (decimal)value;
                    RescaleTrackBar();
                }
            }
        }

        /// <summary>
        /// Shows/hides the up/down buttons
        /// </summary>
        [Description("Shows/hides the up/down buttons")]
        [DefaultValue(true)]
        public bool ShowArrowButtons
        {
            get
            {
                // Reports true if any spin button is visible; the setter shows or hides them all
                // together.
                return spinEdit.Properties.Buttons.Cast<EditorButton>().Any(b => b.Visible);
            }
            set
            {
                foreach (EditorButton b in spinEdit.Properties.Buttons)
                    b.Visible = value;
            }
        }

        /// <summary>
        /// Automatically hides labels when the slider gets too small
        /// </summary>
        [Description("Automatically hides labels when the slider gets too small")]
        public bool AutoHideLabels
        {
            get
            {
                return _autoHideLabels;
            }
            set
            {
                _autoHideLabels = value;
                DoLayout();
            }
        }

        /// <summary>
        /// Hidden from the designer so it is never serialized; RescaleTrackBar overwrites it
        /// whenever MinValue or MaxValue changes.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        private void RescaleTrackBar()
        {
            // Divides by 100 because the track bar's Maximum is 100; e.g. range 10–20 gives a
            // scale of 0.1, and the arrow buttons then step by one track position.
            scale = (maxValue - minValue) / 100.0;

            spinEdit.Properties.Increment = (decimal)scale;

            // Keep the stored value inside the new range and move the thumb to match it.
            double clamped = Math.Max(minValue, Math.Min(maxValue, value));
            // Only a value that actually moved because of the new range raises ValueChanged.
            bool changed = Math.Abs(clamped - value) > double.Epsilon;

            handleTextEvents = false;
            handleSliderEvents = false;

            value = clamped;
            trackBar.Value = (int)((value - minValue) / scale);
            spinEdit.Value = (decimal)value;

            handleTextEvents = true;
            handleSliderEvents = true;

            if (changed)
                OnValueChanged();
        }

        private void spinEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (!handleTextEvents)
                return;

            handleSliderEvents = false;

            // Takes the spin box value as typed; the slider position is derived from it with
            // truncation.
            value     = (double)spinEdit.Value;
            // handleSliderEvents is false here, so moving the thumb does not call
            // trackBar_EditValueChanged.
            trackBar.Value = (int)((value - minValue) / Scale);

            handleSliderEvents = true;

            OnValueChanged();
        }

        private void trackBar_EditValueChanged(object sender, EventArgs e)
        {
            if (!handleSliderEvents)
                return;

            handleTextEvents = false;

            // Inverse of the mapping in the Value setter, e.g. Min 0, Scale 0.5, position 24 gives
            // 12.0, so a thumb drag can only produce multiples of Scale above minValue.
            value = minValue + (trackBar.Value * Scale);
            spinEdit.Value = (decimal)value;

            handleTextEvents = true;

            OnValueChanged();
        }

        protected virtual void OnValueChanged()
        {
            // ValueChanged is raised only while fireEvents is true; the Value setter clears it
            // during its own control updates.
            if (fireEvents)
                ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds the child controls, sets a 0–1 range and turns all event handling on before the
        /// first layout.
        /// </summary>
        public NumericSlider()
        {
            InitializeComponent();

            // These defaults give a range of 1 and a Scale of 0.01, matching what RescaleTrackBar
            // computes once MinValue or MaxValue is set.
            scale = 0.01;

            minValue = 0.0;
            maxValue = 1.0;

            handleTextEvents = true;
            handleSliderEvents = true;
            fireEvents = true;

            layoutDirty = true;

            // Initial layout:
            DoLayout();
        }

        private void panelSlider_SizeChanged(object sender, EventArgs e)
        {
            DoLayout();

            // DoLayout fails if called while Windows Forms is processing a layout event (probably locking something)
            // so we do a second pass of layout if it didn't happen.
            layoutDirty = true;
        }

        /// <summary>
        /// Position labels and resize the track bar
        /// </summary>
        private void DoLayout()
        {
            // If we render the trackbar with <4 pixels width, it crops off the left and right side. So we make sure there's no cropping.
            int totalMovableLength = Math.Max(1, panelSlider.Width - 4);

            // Gap kept between each label and the track.
            int margin = MARGIN;

            // Determine the length of the track based on the label widths and margins.            
            bool hasMinText = !string.IsNullOrEmpty(labelMin.Text);
            bool hasMaxText = !string.IsNullOrEmpty(labelMax.Text);
            
            int trackLength = totalMovableLength;
            int trackOffset = 0;

            if (hasMinText)
            {
                labelMin.Visible = true;
                // The min label sits left of the track, so it both shortens the track and pushes
                // it right.
                trackLength -= labelMin.Width + margin;
                trackOffset = labelMin.Width + margin;
            }
            else
                labelMin.Visible = false;

            if (hasMaxText)
            {
                labelMax.Visible = true;
                trackLength -= labelMax.Width + margin;
            }
            else
                labelMax.Visible = false;

            // Example: panel width 127 gives 123 movable pixels; with label widths 6 and 18 the
            // track is 123 - 8 - 20 = 95, offset 8, so labels stay unless 95 < 60.
            if (AutoHideLabels && trackLength < HIDE_LABELS_THRESHOLD)
            {
                labelMin.Visible = false;
                labelMax.Visible = false;
                trackLength = totalMovableLength;
                trackOffset = 0;
            }
            else
            {
                PositionLabel(labelMin, margin);
                // Right label starts one margin after the track end, e.g. 8 + 95 + 2 = 105.
                PositionLabel(labelMax, trackOffset + trackLength + margin);
            }

            trackBar.Size = new Size(trackLength, Math.Max(1, panelSlider.Height));

            // Shift slider up a little so that it's centered with the label text rather than a few pixels off.
            const int trackBarVerticalOffset = 3;
            trackBar.Location = new Point(margin + trackOffset, 0 - trackBarVerticalOffset);

            // Marks the layout as current so panelSlider_Paint skips the second pass.
            layoutDirty = false;
        }

        /// <summary>
        /// Position/show/hide a label on the slider area.
        /// </summary>
        private void PositionLabel(LabelControl label, int offset)
        {
            // Hidden labels keep their old location.
            if (!label.Visible)
                return;

            // Centres the label vertically, e.g. (26 - 13) / 2 = 6.
            label.Location = new Point(offset, (panelSlider.Height - label.Height) / 2);
        }

        private void panelSlider_Paint(object sender, PaintEventArgs e)
        {
            // DoLayout fails if called while Windows Forms is processing a layout event (probably locking something)
            // so we do a second pass of layout if it didn't happen.
            if (layoutDirty)
                DoLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style setup: the slider panel takes the stretching column and the spin box an
        /// auto-sized one, and the track bar's Maximum of 100 is the divisor RescaleTrackBar
        /// assumes.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutMain = new TableLayoutPanel();
            this.spinEdit = new SpinEdit();
            this.panelSlider = new Panel();
            this.labelMax = new LabelControl();
            this.trackBar = new TrackBarControl();
            this.labelMin = new LabelControl();
            this.layoutMain.SuspendLayout();
            ((ISupportInitialize)(this.spinEdit.Properties)).BeginInit();
            this.panelSlider.SuspendLayout();
            ((ISupportInitialize)(this.trackBar)).BeginInit();
            ((ISupportInitialize)(this.trackBar.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 2;
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            this.layoutMain.Controls.Add(this.spinEdit, 1, 0);
            this.layoutMain.Controls.Add(this.panelSlider, 0, 0);
            this.layoutMain.Dock = DockStyle.Fill;
            this.layoutMain.Location = new Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 1;
            this.layoutMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.layoutMain.Size = new Size(198, 26);
            this.layoutMain.TabIndex = 0;
            // 
            // spinEdit
            // 
            this.spinEdit.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.spinEdit.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.spinEdit.Location = new Point(130, 3);
            this.spinEdit.MinimumSize = new Size(20, 0);
            this.spinEdit.Name = "spinEdit";
            this.spinEdit.Properties.Buttons.AddRange(new EditorButton[] {
                new EditorButton(ButtonPredefines.Combo)});
            this.spinEdit.Size = new Size(65, 20);
            this.spinEdit.TabIndex = 3;
            this.spinEdit.EditValueChanged += new EventHandler(this.spinEdit_EditValueChanged);
            // 
            // panelSlider
            // 
            this.panelSlider.Controls.Add(this.labelMax);
            this.panelSlider.Controls.Add(this.trackBar);
            this.panelSlider.Controls.Add(this.labelMin);
            this.panelSlider.Dock = DockStyle.Fill;
            this.panelSlider.Location = new Point(0, 0);
            this.panelSlider.Margin = new Padding(0);
            this.panelSlider.Name = "panelSlider";
            this.panelSlider.Size = new Size(127, 26);
            this.panelSlider.TabIndex = 5;
            this.panelSlider.SizeChanged += new EventHandler(this.panelSlider_SizeChanged);
            this.panelSlider.Paint += new PaintEventHandler(this.panelSlider_Paint);
            // 
            // labelMax
            // 
            this.labelMax.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.labelMax.Location = new Point(109, 0);
            this.labelMax.Name = "labelMax";
            this.labelMax.Size = new Size(18, 13);
            this.labelMax.TabIndex = 2;
            this.labelMax.Text = "100";
            // 
            // trackBar
            // 
            this.trackBar.EditValue = 0;
            this.trackBar.Location = new Point(6, 0);
            this.trackBar.Margin = new Padding(0);
            this.trackBar.Name = "trackBar";
            this.trackBar.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBar.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackBar.Properties.Maximum = 100;
            this.trackBar.Properties.TickFrequency = 10;
            this.trackBar.Size = new Size(121, 45);
            this.trackBar.TabIndex = 0;
            this.trackBar.Value = 0;
            this.trackBar.EditValueChanged += new EventHandler(this.trackBar_EditValueChanged);
            // 
            // labelMin
            // 
            this.labelMin.Location = new Point(0, 0);
            this.labelMin.Name = "labelMin";
            this.labelMin.Size = new Size(6, 13);
            this.labelMin.TabIndex = 1;
            this.labelMin.Text = "0";
            // 
            // NumericSlider
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "NumericSlider";
            this.Size = new Size(198, 26);
            this.layoutMain.ResumeLayout(false);
            ((ISupportInitialize)(this.spinEdit.Properties)).EndInit();
            this.panelSlider.ResumeLayout(false);
            this.panelSlider.PerformLayout();
            ((ISupportInitialize)(this.trackBar.Properties)).EndInit();
            ((ISupportInitialize)(this.trackBar)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
