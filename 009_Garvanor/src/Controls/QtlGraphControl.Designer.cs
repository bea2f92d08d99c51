namespace Garvanor.Controls {
    partial class QtlGraphControl {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.splitVertical = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.listViewColors = new System.Windows.Forms.ListView();
            this.studyMapSetsControl = new Garvanor.Controls.QTL.StudyMapSetsControl();
            this.layoutBottom = new System.Windows.Forms.TableLayoutPanel();
            this.panelGraphsContainer = new System.Windows.Forms.Panel();
            this.spinnerMaps = new Qualara.GUI.TransparentSpinnerControl();
            this.panelGraphs = new System.Windows.Forms.Panel();
            this.layoutButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonShowHideMaps = new DevExpress.XtraEditors.SimpleButton();
            this.btnRemoveUnselected = new DevExpress.XtraEditors.SimpleButton();
            this.btnDisplayMaps = new DevExpress.XtraEditors.SimpleButton();
            this.btnSelectAll = new DevExpress.XtraEditors.SimpleButton();
            this.buttonHideQTLs = new DevExpress.XtraEditors.SimpleButton();
            this.buttonBack = new DevExpress.XtraEditors.SimpleButton();
            this.linkLabelTooManyMaps = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            ((System.ComponentModel.ISupportInitialize)(this.splitVertical)).BeginInit();
            this.splitVertical.Panel1.SuspendLayout();
            this.splitVertical.Panel2.SuspendLayout();
            this.splitVertical.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.layoutBottom.SuspendLayout();
            this.panelGraphsContainer.SuspendLayout();
            this.layoutButtons.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitVertical
            // 
            this.splitVertical.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.splitVertical.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitVertical.Location = new System.Drawing.Point(0, 0);
            this.splitVertical.Name = "splitVertical";
            this.splitVertical.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitVertical.Panel1.Controls.Add(this.tableLayoutPanel1);
            this.splitVertical.Panel1MinSize = 170;
            this.splitVertical.Panel2.Controls.Add(this.layoutBottom);
            this.splitVertical.Panel2.Controls.Add(this.statusStrip);
            this.splitVertical.Size = new System.Drawing.Size(921, 672);
            this.splitVertical.SplitterDistance = 204;
            this.splitVertical.SplitterWidth = 2;
            this.splitVertical.TabIndex = 0;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.listViewColors, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.studyMapSetsControl, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(917, 200);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // listViewColors
            // 
            this.listViewColors.BackColor = System.Drawing.Color.LightGray;
            this.listViewColors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewColors.HideSelection = false;
            this.listViewColors.Location = new System.Drawing.Point(3, 123);
            this.listViewColors.Name = "listViewColors";
            this.listViewColors.Size = new System.Drawing.Size(911, 74);
            this.listViewColors.TabIndex = 2;
            this.listViewColors.UseCompatibleStateImageBehavior = false;
            this.listViewColors.View = System.Windows.Forms.View.List;
            // 
            // studyMapSetsControl
            // 
            this.studyMapSetsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.studyMapSetsControl.Location = new System.Drawing.Point(3, 3);
            this.studyMapSetsControl.Name = "studyMapSetsControl";
            this.studyMapSetsControl.Size = new System.Drawing.Size(911, 114);
            this.studyMapSetsControl.TabIndex = 3;
            this.studyMapSetsControl.StudySelectionChanged += new System.EventHandler(this.studyMapSetsControl_SelectionChanged);
            this.studyMapSetsControl.SelectedMapSetChanged += new System.EventHandler(this.studyMapSetsControl_SelectedMapSetChanged);
            // 
            // layoutBottom
            // 
            this.layoutBottom.ColumnCount = 1;
            this.layoutBottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutBottom.Controls.Add(this.panelGraphsContainer, 0, 0);
            this.layoutBottom.Controls.Add(this.layoutButtons, 0, 1);
            this.layoutBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutBottom.Location = new System.Drawing.Point(0, 0);
            this.layoutBottom.Name = "layoutBottom";
            this.layoutBottom.RowCount = 2;
            this.layoutBottom.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutBottom.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutBottom.Size = new System.Drawing.Size(917, 440);
            this.layoutBottom.TabIndex = 2;
            // 
            // panelGraphsContainer
            // 
            this.panelGraphsContainer.AutoScroll = true;
            this.panelGraphsContainer.Controls.Add(this.spinnerMaps);
            this.panelGraphsContainer.Controls.Add(this.panelGraphs);
            this.panelGraphsContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGraphsContainer.Location = new System.Drawing.Point(3, 3);
            this.panelGraphsContainer.Name = "panelGraphsContainer";
            this.panelGraphsContainer.Size = new System.Drawing.Size(911, 403);
            this.panelGraphsContainer.TabIndex = 3;
            // 
            // spinnerMaps
            // 
            this.spinnerMaps.BackColor = System.Drawing.Color.Transparent;
            this.spinnerMaps.BladeThickness = 3;
            this.spinnerMaps.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinnerMaps.FirstBladeColor = System.Drawing.Color.Black;
            this.spinnerMaps.InnerRadius = 12;
            this.spinnerMaps.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinnerMaps.Location = new System.Drawing.Point(0, 0);
            this.spinnerMaps.Name = "spinnerMaps";
            this.spinnerMaps.OuterRadius = 24;
            this.spinnerMaps.Size = new System.Drawing.Size(911, 403);
            this.spinnerMaps.TabIndex = 2;
            this.spinnerMaps.Text = "Loading...";
            this.spinnerMaps.Visible = false;
            // 
            // panelGraphs
            // 
            this.panelGraphs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelGraphs.Location = new System.Drawing.Point(0, 0);
            this.panelGraphs.Margin = new System.Windows.Forms.Padding(0);
            this.panelGraphs.Name = "panelGraphs";
            this.panelGraphs.Size = new System.Drawing.Size(587, 403);
            this.panelGraphs.TabIndex = 1;
            this.panelGraphs.Paint += new System.Windows.Forms.PaintEventHandler(this.panelGraphs_Paint);
            this.panelGraphs.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelGraphs_MouseClick);
            this.panelGraphs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelGraphs_MouseDown);
            this.panelGraphs.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelGraphs_MouseMove);
            this.panelGraphs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelGraphs_MouseUp);
            // 
            // layoutButtons
            // 
            this.layoutButtons.ColumnCount = 7;
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.Controls.Add(this.buttonShowHideMaps, 3, 1);
            this.layoutButtons.Controls.Add(this.btnRemoveUnselected, 4, 1);
            this.layoutButtons.Controls.Add(this.btnDisplayMaps, 6, 1);
            this.layoutButtons.Controls.Add(this.btnSelectAll, 5, 1);
            this.layoutButtons.Controls.Add(this.buttonHideQTLs, 1, 1);
            this.layoutButtons.Controls.Add(this.buttonBack, 0, 1);
            this.layoutButtons.Controls.Add(this.linkLabelTooManyMaps, 2, 1);
            this.layoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutButtons.Location = new System.Drawing.Point(0, 409);
            this.layoutButtons.Margin = new System.Windows.Forms.Padding(0);
            this.layoutButtons.Name = "layoutButtons";
            this.layoutButtons.RowCount = 2;
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.Size = new System.Drawing.Size(917, 31);
            this.layoutButtons.TabIndex = 4;
            // 
            // buttonShowHideMaps
            // 
            this.buttonShowHideMaps.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonShowHideMaps.Enabled = false;
            this.buttonShowHideMaps.Location = new System.Drawing.Point(388, 5);
            this.buttonShowHideMaps.Name = "buttonShowHideMaps";
            this.buttonShowHideMaps.Size = new System.Drawing.Size(124, 23);
            this.buttonShowHideMaps.TabIndex = 5;
            this.buttonShowHideMaps.Text = "Show/Hide Maps...";
            this.buttonShowHideMaps.Click += new System.EventHandler(this.buttonShowHideMaps_Click);
            // 
            // btnRemoveUnselected
            // 
            this.btnRemoveUnselected.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnRemoveUnselected.Enabled = false;
            this.btnRemoveUnselected.Location = new System.Drawing.Point(518, 5);
            this.btnRemoveUnselected.Name = "btnRemoveUnselected";
            this.btnRemoveUnselected.Size = new System.Drawing.Size(143, 23);
            this.btnRemoveUnselected.TabIndex = 4;
            this.btnRemoveUnselected.Text = "Remove Unselected Maps";
            this.btnRemoveUnselected.Click += new System.EventHandler(this.btnRemoveUnselected_Click);
            // 
            // btnDisplayMaps
            // 
            this.btnDisplayMaps.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnDisplayMaps.Enabled = false;
            this.btnDisplayMaps.Location = new System.Drawing.Point(786, 5);
            this.btnDisplayMaps.Name = "btnDisplayMaps";
            this.btnDisplayMaps.Size = new System.Drawing.Size(128, 23);
            this.btnDisplayMaps.TabIndex = 0;
            this.btnDisplayMaps.Text = "Display Selected Maps";
            this.btnDisplayMaps.Click += new System.EventHandler(this.btnDisplayMaps_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnSelectAll.Enabled = false;
            this.btnSelectAll.Location = new System.Drawing.Point(667, 5);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(113, 23);
            this.btnSelectAll.TabIndex = 1;
            this.btnSelectAll.Text = "Select All with QTLs";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // buttonHideQTLs
            // 
            this.buttonHideQTLs.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonHideQTLs.Enabled = false;
            this.buttonHideQTLs.Location = new System.Drawing.Point(117, 5);
            this.buttonHideQTLs.Name = "buttonHideQTLs";
            this.buttonHideQTLs.Size = new System.Drawing.Size(116, 23);
            this.buttonHideQTLs.TabIndex = 6;
            this.buttonHideQTLs.Text = "Show/Hide QTLs...";
            this.buttonHideQTLs.Click += new System.EventHandler(this.buttonHideQTLs_Click);
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonBack.Enabled = false;
            this.buttonBack.ImageOptions.Image = global::Garvanor.Properties.Resources.go_previous;
            this.buttonBack.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.buttonBack.Location = new System.Drawing.Point(3, 5);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(108, 23);
            this.buttonBack.TabIndex = 7;
            this.buttonBack.Text = "Back to browser";
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // linkLabelTooManyMaps
            // 
            this.linkLabelTooManyMaps.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.linkLabelTooManyMaps.Appearance.ForeColor = System.Drawing.Color.Red;
            this.linkLabelTooManyMaps.Appearance.LinkColor = System.Drawing.Color.Red;
            this.linkLabelTooManyMaps.Appearance.Options.UseForeColor = true;
            this.linkLabelTooManyMaps.Appearance.Options.UseLinkColor = true;
            this.linkLabelTooManyMaps.Cursor = System.Windows.Forms.Cursors.Hand;
            this.linkLabelTooManyMaps.Location = new System.Drawing.Point(239, 10);
            this.linkLabelTooManyMaps.Name = "linkLabelTooManyMaps";
            this.linkLabelTooManyMaps.Size = new System.Drawing.Size(233, 13);
            this.linkLabelTooManyMaps.TabIndex = 8;
            this.linkLabelTooManyMaps.Text = "Cannot display All maps, click here for more info.";
            this.linkLabelTooManyMaps.Click += new System.EventHandler(this.linkLabelTooManyMaps_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 440);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(917, 22);
            this.statusStrip.TabIndex = 0;
            this.statusStrip.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // helpProvider1
            // 
            this.helpProvider1.HelpNamespace = global::Garvanor.Properties.Settings.Default.HelpUrl + "/QTLBrowser.html";
            // 
            // QtlGraphControl
            // 
            this.helpProvider1.SetShowHelp(this, true);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitVertical);
            this.DoubleBuffered = true;
            this.Name = "QtlGraphControl";
            this.Size = new System.Drawing.Size(921, 672);
            this.Load += new System.EventHandler(this.QtlGraphControl_Load);
            this.SizeChanged += new System.EventHandler(this.QtlGraphControl_SizeChanged);
            this.VisibleChanged += new System.EventHandler(this.QtlGraphControl_VisibleChanged);
            this.splitVertical.Panel1.ResumeLayout(false);
            this.splitVertical.Panel2.ResumeLayout(false);
            this.splitVertical.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitVertical)).EndInit();
            this.splitVertical.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.layoutBottom.ResumeLayout(false);
            this.panelGraphsContainer.ResumeLayout(false);
            this.layoutButtons.ResumeLayout(false);
            this.layoutButtons.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.SplitContainer splitVertical;
        private System.Windows.Forms.ListView listViewColors;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.Panel panelGraphs;
        private System.Windows.Forms.Panel panelGraphsContainer;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private DevExpress.XtraEditors.SimpleButton btnSelectAll;
        private DevExpress.XtraEditors.SimpleButton btnDisplayMaps;
        private System.Windows.Forms.TableLayoutPanel layoutBottom;
        private DevExpress.XtraEditors.SimpleButton btnRemoveUnselected;
        private DevExpress.XtraEditors.SimpleButton buttonShowHideMaps;
        private DevExpress.XtraEditors.SimpleButton buttonHideQTLs;
        private Qualara.GUI.TransparentSpinnerControl spinnerMaps;
        private System.Windows.Forms.TableLayoutPanel layoutButtons;
        private DevExpress.XtraEditors.SimpleButton buttonBack;
        private Garvanor.Controls.QTL.StudyMapSetsControl studyMapSetsControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl linkLabelTooManyMaps;
        private System.Windows.Forms.HelpProvider helpProvider1;
    }
}
