/*
 * Hosts a MultiPlot controller on a drawing panel together with a zoom bar, a cell-size
 * normalization bar, scroll bars and an optional screenshot button. The constructor builds the
 * child controls, creates the MultiPlot and attaches the panel and bars to it, so the controller
 * drives them from then on. Changes to the cell under the mouse become hover hints through the
 * replaceable ToolTipHandler delegate. Width normalization is saved and restored as
 * invariant-culture text, and disabling the control grays out the plot.
 */
using Qualara;
using Qualara.GUI;
using Qualara.Threading;
using TorleNex.Common;
using TorleNex.GraphicsDX;
using DevExpress.Utils;
using System.ComponentModel;
using System.Windows.Forms;

namespace TorleNex.MatrixChart
{
    /// <summary>
    /// A convenience control that contains all the graphical elements needed for the <see cref="MultiPlot"/> controller.
    /// </summary>
    [Description("A convenience control that contains all the graphical elements needed for the MultiPlot controller")]
    public class MultiPlotControl : DevExpress.XtraEditors.XtraUserControl, ISavedStateProvider
    {
        /// <summary>
        /// The constructor sets this to null, which turns hover hints off. Assign
        /// DefaultToolTipHandler or a custom function; returning null or empty hides the hint.
        /// </summary>
        public ToolTipHandler ToolTipHandler;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public readonly MultiPlot MultiPlot;

        [Description("Shows/hides the zoom bar")]
        [DefaultValue(true)]
        public bool ShowZoomBar
        {
            get { return zoomBar.Visible; }
            // The getter reads only the bar, but the setter also toggles the "Zoom:" label so the
            // two stay in step.
            set { zoomBar.Visible = value; labelZoom.Visible = value; }
        }

        [Description("Shows/hides the row/column width normalization bar")]
        [DefaultValue(true)]
        public bool ShowNormBar
        {
            get { return trackBarNorm.Visible; }
            // Both icon labels flanking the normalization bar are shown or hidden together with
            // it.
            set { trackBarNorm.Visible = value; labelNormLeft.Visible = value; labelNormRight.Visible = value; }
        }

        [Description("Shows/hides the Screenshot button")]
        [DefaultValue(false)]
        public bool ShowScreenshotButton
        {
            get { return this.buttonScreenshot.Visible; }
            set { this.buttonScreenshot.Visible = value; }
        }

        [Description("If positive, will not refresh the control more often than this many millisecodnds; this cuts down on unnecessary rendering and flicker. Default is 0 (disable this feature)")]
        [DefaultValue(0)]
        public long RefreshCooldownMillis
        {
            get { return this.panelPlot.RefreshCooldownMillis; }
            // Forwarded to the drawing panel. The constructor sets it to 55 after
            // InitializeComponent.
            set { this.panelPlot.RefreshCooldownMillis = value; }
        }

        private System.ComponentModel.IContainer components = null;

        public MultiPlotControl()
        {
            // This must run first, because the panel, bars and scroll bars it creates are handed
            // to the Attach calls below.
            InitializeComponent();

            this.ToolTipHandler = null;
            this.MultiPlot = new MultiPlot()
            {
                BorderColor = System.Drawing.Color.Gray,
                CellHeaderColor = System.Drawing.Color.MidnightBlue,
            };
            this.panelPlot.RefreshCooldownMillis = 55L; // comment out if panner/zoomer flashing is too annoying
            this.MultiPlot.Attach(this.panelPlot, true);
            this.MultiPlot.AttachZoomBar(new DevExZoomBar(this.zoomBar, 1000000));
            this.MultiPlot.AttachNormBar(new DevExTrackBar(this.trackBarNorm, 100));
            this.MultiPlot.AttachScrollBars(new DevExScrollBar(this.hScrollBarPlot), new DevExScrollBar(this.vScrollBarPlot));

            // Subscribed after all attachments, so hints react to the fully wired plot.
            this.MultiPlot.CellUnderMouseChanged += MultiPlot_CellUnderMouseChanged;
        }

        /// <summary>
        /// Returns null for an empty cell. Names are read only from LayoutOptions, and any other
        /// option type counts as unnamed. Column "Age" with row "Income" gives "Age\n
        /// vs.\nIncome". A column name alone is returned as is; otherwise the row name is returned,
        /// which may be null and so show no hint.
        /// </summary>
        public static string DefaultToolTipHandler(IMultiPlot multiPot, EmbeddedCell ec)
        {
            if (ec.IsEmpty)
                return null;
            var rowOpts = multiPot.GetRowOptions(ec.Row);
            var colOpts = multiPot.GetColumnOptions(ec.Column);
            string rN = rowOpts is LayoutOptions ? ((LayoutOptions)rowOpts).Name : null;
            string cN = colOpts is LayoutOptions ? ((LayoutOptions)colOpts).Name : null;
            if (!string.IsNullOrEmpty(rN) && !string.IsNullOrEmpty(cN))
            {
                return cN + "\n  vs.\n" + rN;
            }
            else if (!string.IsNullOrEmpty(cN))
            {
                return cN;
            }
            else
            {
                return rN;
            }
        }

        private void MultiPlot_CellUnderMouseChanged(object sender, PlotCellEventArgs e)
        {
            // With no handler, the method returns without hiding a hint that is already shown.
            if (this.ToolTipHandler == null)
                return;
            var tip = this.ToolTipHandler(this.MultiPlot, e.NewCell);
            if (string.IsNullOrEmpty(tip))
            {
                this.toolTipController.HideHint();
                return;
            }
            // The mouse location is treated as client coordinates of this control and converted to
            // screen coordinates for the hint position.
            var xy = this.PointToScreen(e.MouseLocation);
            this.toolTipController.ShowHint(tip, xy);
        }

        private void buttonScreenshot_Click(object sender, System.EventArgs e)
        {
            this.ShowScreenshotForm();
        }

        /// <summary>
        /// The dialog's default size fits the plot's current screen rectangle. The form calls
        /// multipPlot_Screenshot through SaveHandler, and the using block disposes it after the
        /// modal dialog closes.
        /// </summary>
        public void ShowScreenshotForm()
        {
            using (SaveScreenshotForm f = new SaveScreenshotForm(
                ScreenshotOptions.FitToScreen(this.MultiPlot.ScreenRect.Width, this.MultiPlot.ScreenRect.Height)))
            {
                f.SaveHandler = new SaveScreenshotForm.SaveScreenshotHandler(this.multipPlot_Screenshot);
                f.ShowDialog(this);
            }
        }

        private void multipPlot_Screenshot(ScreenshotOptions options, ICancellableTask status)
        {
            // Renders off screen at the requested pixel size and 96 DPI, using the panel's
            // background color. BeginDraw, render and EndDraw must finish before the bitmap is
            // written to the file.
            using (var g = BitmapGraphicsDXGDI.ForPlatform(options.WidthPix, options.HeightPix, 96))
            {
                g.BgColor = this.panelPlot.BackColor;
                g.BeginDraw(false);
                this.MultiPlot.RenderScreenshot(g, new System.Drawing.Rectangle(0, 0, g.Width, g.Height), true);
                g.EndDraw();
                using (var fs = System.IO.File.Create(options.OutputPath))
                {
                    // The runtime type picks the writer: the Direct2D bitmap saves itself, and
                    // otherwise the GDI bitmap is written as PNG.
                    if (g is BitmapGraphicsDX2D g2d) g2d.SaveBitmap(fs); else BitmapGraphicsDXGDI.GdiBitmapOf(g).Save(fs, System.Drawing.Imaging.ImageFormat.Png);
                    fs.Flush();
                }
            }
        }

        #region ISavedStateProvider Members

        public bool CollectControlState(out object state)
        {
            // Invariant culture makes the text locale-independent, so 0.5 is always stored as
            // "0.5".
            state = this.MultiPlot.WidthNormalization.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return false;
        }

        public void RestoreControlState(object state)
        {
            // A null, empty or unparsable state leaves the current normalization unchanged.
            // Parsing uses the same invariant culture that CollectControlState writes with.
            string s = state != null ? state.ToString() : null;
            double v;
            if (!string.IsNullOrEmpty(s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v))
            {
                this.MultiPlot.WidthNormalization = v;
            }
        }

        #endregion

        private void MultiPlotControl_EnabledChanged(object sender, System.EventArgs e)
        {
            // Wired to EnabledChanged in InitializeComponent, so the plot grays out whenever the
            // control is disabled.
            this.MultiPlot.GrayOut = !this.Enabled;
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiPlotControl));
            this.layoutPlot = new System.Windows.Forms.TableLayoutPanel();
            this.vScrollBarPlot = new DevExpress.XtraEditors.VScrollBar();
            this.hScrollBarPlot = new DevExpress.XtraEditors.HScrollBar();
            this.panelPlot = new GraphicsDXControl();
            this.labelZoom = new DevExpress.XtraEditors.LabelControl();
            this.zoomBar = new DevExpress.XtraEditors.ZoomTrackBarControl();
            this.labelNormLeft = new DevExpress.XtraEditors.LabelControl();
            this.labelNormRight = new DevExpress.XtraEditors.LabelControl();
            this.trackBarNorm = new DevExpress.XtraEditors.TrackBarControl();
            this.toolTipController = new DevExpress.Utils.ToolTipController();
            this.buttonScreenshot = new DevExpress.XtraEditors.SimpleButton();
            this.layoutPlot.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.zoomBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.zoomBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarNorm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarNorm.Properties)).BeginInit();
            this.SuspendLayout();
            //
            // layoutPlot
            //
            this.layoutPlot.ColumnCount = 6;
            this.layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
            this.layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPlot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutPlot.Controls.Add(this.vScrollBarPlot, 5, 0);
            this.layoutPlot.Controls.Add(this.hScrollBarPlot, 0, 1);
            this.layoutPlot.Controls.Add(this.buttonScreenshot, 5, 2);
            this.layoutPlot.Controls.Add(this.panelPlot, 0, 0);
            this.layoutPlot.Controls.Add(this.labelZoom, 0, 2);
            this.layoutPlot.Controls.Add(this.zoomBar, 1, 2);
            this.layoutPlot.Controls.Add(this.labelNormLeft, 2, 2);
            this.layoutPlot.Controls.Add(this.labelNormRight, 4, 2);
            this.layoutPlot.Controls.Add(this.trackBarNorm, 3, 2);
            this.layoutPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPlot.Location = new System.Drawing.Point(0, 0);
            this.layoutPlot.Margin = new System.Windows.Forms.Padding(0);
            this.layoutPlot.Name = "layoutPlot";
            this.layoutPlot.RowCount = 3;
            this.layoutPlot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutPlot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutPlot.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutPlot.Size = new System.Drawing.Size(574, 357);
            this.layoutPlot.TabIndex = 9;
            //
            // vScrollBarPlot
            //
            this.vScrollBarPlot.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.vScrollBarPlot.Location = new System.Drawing.Point(553, 3);
            this.vScrollBarPlot.Name = "vScrollBarPlot";
            this.vScrollBarPlot.Size = new System.Drawing.Size(17, 305);
            this.vScrollBarPlot.TabIndex = 1;
            //
            // hScrollBarPlot
            //
            this.hScrollBarPlot.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutPlot.SetColumnSpan(this.hScrollBarPlot, 5);
            this.hScrollBarPlot.Location = new System.Drawing.Point(0, 311);
            this.hScrollBarPlot.Margin = new System.Windows.Forms.Padding(0);
            this.hScrollBarPlot.Name = "hScrollBarPlot";
            this.hScrollBarPlot.Size = new System.Drawing.Size(550, 17);
            this.hScrollBarPlot.TabIndex = 2;
            //
            // panelPlot
            //
            this.panelPlot.Appearance.BackColor = System.Drawing.Color.White;
            this.panelPlot.Appearance.Options.UseBackColor = true;
            this.panelPlot.CalculateTimePerFrame = false;
            this.layoutPlot.SetColumnSpan(this.panelPlot, 5);
            this.panelPlot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPlot.Location = new System.Drawing.Point(0, 0);
            this.panelPlot.Margin = new System.Windows.Forms.Padding(0);
            this.panelPlot.MessageLogger = null;
            this.panelPlot.MillisecondsPerFrameAverage = ((long)(0));
            this.panelPlot.Name = "panelPlot";
            this.panelPlot.Size = new System.Drawing.Size(550, 311);
            this.panelPlot.TabIndex = 5;
            //
            // labelZoom
            //
            this.labelZoom.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelZoom.Location = new System.Drawing.Point(3, 336);
            this.labelZoom.Name = "labelZoom";
            this.labelZoom.Size = new System.Drawing.Size(30, 13);
            this.labelZoom.TabIndex = 9;
            this.labelZoom.Text = "Zoom:";
            //
            // zoomBar
            //
            this.zoomBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.zoomBar.EditValue = null;
            this.zoomBar.Location = new System.Drawing.Point(39, 331);
            this.zoomBar.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            this.zoomBar.Name = "zoomBar";
            this.zoomBar.Properties.LargeChange = 100;
            this.zoomBar.Properties.Maximum = 1000;
            this.zoomBar.Properties.Middle = 500;
            this.zoomBar.Properties.ScrollThumbStyle = DevExpress.XtraEditors.Repository.ScrollThumbStyle.Default;
            this.zoomBar.Properties.SmallChange = 100;
            this.zoomBar.Size = new System.Drawing.Size(240, 23);
            this.zoomBar.TabIndex = 3;
            //
            // labelNormLeft
            //
            this.labelNormLeft.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelNormLeft.Appearance.Image = global::TorleNex.Properties.Resources.matrix_proportional_16;
            this.labelNormLeft.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelNormLeft.Appearance.Options.UseImage = true;
            this.labelNormLeft.Appearance.Options.UseImageAlign = true;
            this.labelNormLeft.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
            this.labelNormLeft.Location = new System.Drawing.Point(290, 332);
            this.labelNormLeft.Name = "labelNormLeft";
            this.labelNormLeft.Size = new System.Drawing.Size(63, 20);
            this.labelNormLeft.TabIndex = 6;
            this.labelNormLeft.Text = "Cell size:";
            this.labelNormLeft.ToolTip = "Proportional cell size";
            //
            // labelNormRight
            //
            this.labelNormRight.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelNormRight.Appearance.Image = global::TorleNex.Properties.Resources.matrix_equal_16;
            this.labelNormRight.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelNormRight.Appearance.Options.UseImage = true;
            this.labelNormRight.Appearance.Options.UseImageAlign = true;
            this.labelNormRight.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this.labelNormRight.Location = new System.Drawing.Point(526, 332);
            this.labelNormRight.Name = "labelNormRight";
            this.labelNormRight.Size = new System.Drawing.Size(21, 20);
            this.labelNormRight.TabIndex = 8;
            this.labelNormRight.ToolTip = "Equal cell size";
            //
            // trackBarNorm
            //
            this.trackBarNorm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarNorm.EditValue = null;
            this.trackBarNorm.Location = new System.Drawing.Point(356, 332);
            this.trackBarNorm.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.trackBarNorm.Name = "trackBarNorm";
            this.trackBarNorm.Properties.AutoSize = false;
            this.trackBarNorm.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBarNorm.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackBarNorm.Properties.Maximum = 20;
            this.trackBarNorm.Properties.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarNorm.Size = new System.Drawing.Size(164, 21);
            this.trackBarNorm.TabIndex = 7;
            //
            // toolTipController
            //
            this.toolTipController.AllowHtmlText = true;
            this.toolTipController.InitialDelay = 250;
            //
            // buttonScreenshot
            //
            this.buttonScreenshot.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonScreenshot.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("buttonScreenshot.ImageOptions.Image")));
            this.buttonScreenshot.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.buttonScreenshot.Location = new System.Drawing.Point(553, 334);
            this.buttonScreenshot.Margin = new System.Windows.Forms.Padding(1);
            this.buttonScreenshot.Name = "buttonScreenshot";
            this.buttonScreenshot.Size = new System.Drawing.Size(17, 17);
            this.buttonScreenshot.TabIndex = 4;
            this.buttonScreenshot.ToolTip = "Take Screenshot";
            this.buttonScreenshot.Visible = false;
            this.buttonScreenshot.Click += new System.EventHandler(this.buttonScreenshot_Click);
            //
            // MultiPlotControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutPlot);
            this.Name = "MultiPlotControl";
            this.Size = new System.Drawing.Size(574, 357);
            this.EnabledChanged += new System.EventHandler(this.MultiPlotControl_EnabledChanged);
            this.layoutPlot.ResumeLayout(false);
            this.layoutPlot.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.zoomBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.zoomBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarNorm.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarNorm)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutPlot;
        private DevExpress.XtraEditors.VScrollBar vScrollBarPlot;
        private DevExpress.XtraEditors.HScrollBar hScrollBarPlot;
        private DevExpress.XtraEditors.ZoomTrackBarControl zoomBar;
        private DevExpress.Utils.ToolTipController toolTipController;
        private DevExpress.XtraEditors.SimpleButton buttonScreenshot;
        private GraphicsDXControl panelPlot;
        private DevExpress.XtraEditors.LabelControl labelNormLeft;
        private DevExpress.XtraEditors.TrackBarControl trackBarNorm;
        private DevExpress.XtraEditors.LabelControl labelNormRight;
        private DevExpress.XtraEditors.LabelControl labelZoom;
    } // class MultiPlotControl
} // namespace TorleNex.MatrixChart
