namespace Garvanor.Controls.MultiMap
{
    partial class HeaderControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel1 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel2 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel3 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel4 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel5 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel6 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel7 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel8 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel9 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel10 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel11 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel12 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel13 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel14 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel15 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel16 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel17 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel18 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel19 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel20 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel21 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel22 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel23 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel24 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel25 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel26 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel27 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel28 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel29 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel30 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.trackBarSlope = new DevExpress.XtraEditors.TrackBarControl();
            this.labelSlopeSensitivity = new DevExpress.XtraEditors.LabelControl();
            this.buttonSelectLines = new DevExpress.XtraEditors.SimpleButton();
            this.trackBarConnectorAlpha = new DevExpress.XtraEditors.TrackBarControl();
            this.trackBarMarkerAlpha = new DevExpress.XtraEditors.TrackBarControl();
            this.spinEditStart = new DevExpress.XtraEditors.SpinEdit();
            this.spinEditEnd = new DevExpress.XtraEditors.SpinEdit();
            this.labelColorBalance = new DevExpress.XtraEditors.LabelControl();
            this.labelConnectorVisibility = new DevExpress.XtraEditors.LabelControl();
            this.labelSelectionStart = new DevExpress.XtraEditors.LabelControl();
            this.labelSelectionEnd = new DevExpress.XtraEditors.LabelControl();
            this.buttonUpdateSelection = new DevExpress.XtraEditors.SimpleButton();
            this.buttonExportRegion = new DevExpress.XtraEditors.SimpleButton();
            this.labelExport = new DevExpress.XtraEditors.LabelControl();
            this.buttonExportAll = new DevExpress.XtraEditors.SimpleButton();
            this.buttonMatrix = new DevExpress.XtraEditors.SimpleButton();
            this.errorLabel = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.dropdownRibbons = new DropdownRibbonOptionsControl();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSlope)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSlope.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarConnectorAlpha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarConnectorAlpha.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMarkerAlpha)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMarkerAlpha.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditStart.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditEnd.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 15;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.22222F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.22222F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 22.22222F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66666F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66666F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.Controls.Add(this.trackBarSlope, 5, 1);
            this.tableLayoutMain.Controls.Add(this.labelSlopeSensitivity, 5, 0);
            this.tableLayoutMain.Controls.Add(this.buttonSelectLines, 0, 1);
            this.tableLayoutMain.Controls.Add(this.trackBarConnectorAlpha, 4, 1);
            this.tableLayoutMain.Controls.Add(this.trackBarMarkerAlpha, 3, 1);
            this.tableLayoutMain.Controls.Add(this.spinEditStart, 9, 1);
            this.tableLayoutMain.Controls.Add(this.spinEditEnd, 10, 1);
            this.tableLayoutMain.Controls.Add(this.labelColorBalance, 3, 0);
            this.tableLayoutMain.Controls.Add(this.labelConnectorVisibility, 4, 0);
            this.tableLayoutMain.Controls.Add(this.labelSelectionStart, 9, 0);
            this.tableLayoutMain.Controls.Add(this.labelSelectionEnd, 10, 0);
            this.tableLayoutMain.Controls.Add(this.buttonUpdateSelection, 11, 1);
            this.tableLayoutMain.Controls.Add(this.buttonExportRegion, 13, 1);
            this.tableLayoutMain.Controls.Add(this.labelExport, 13, 0);
            this.tableLayoutMain.Controls.Add(this.buttonExportAll, 14, 1);
            this.tableLayoutMain.Controls.Add(this.buttonMatrix, 1, 1);
            this.tableLayoutMain.Controls.Add(this.errorLabel, 2, 1);
            this.tableLayoutMain.Controls.Add(this.dropdownRibbons, 7, 1);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 3;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.Size = new System.Drawing.Size(1024, 246);
            this.tableLayoutMain.TabIndex = 0;
            this.tableLayoutMain.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutMain_Paint);
            // 
            // trackBarSlope
            // 
            this.trackBarSlope.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarSlope.Location = new System.Drawing.Point(407, 16);
            this.trackBarSlope.Name = "trackBarSlope";
            this.trackBarSlope.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBarSlope.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            trackBarLabel1.Label = "1";
            trackBarLabel1.Value = 1;
            trackBarLabel2.Label = "2";
            trackBarLabel2.Value = 2;
            trackBarLabel3.Label = "3";
            trackBarLabel3.Value = 3;
            trackBarLabel4.Label = "4";
            trackBarLabel4.Value = 4;
            trackBarLabel5.Label = "5";
            trackBarLabel5.Value = 5;
            trackBarLabel6.Label = "6";
            trackBarLabel6.Value = 6;
            trackBarLabel7.Label = "7";
            trackBarLabel7.Value = 7;
            trackBarLabel8.Label = "8";
            trackBarLabel8.Value = 8;
            trackBarLabel9.Label = "9";
            trackBarLabel9.Value = 9;
            trackBarLabel10.Label = "10";
            trackBarLabel10.Value = 10;
            this.trackBarSlope.Properties.Labels.AddRange(new DevExpress.XtraEditors.Repository.TrackBarLabel[] {
            trackBarLabel1,
            trackBarLabel2,
            trackBarLabel3,
            trackBarLabel4,
            trackBarLabel5,
            trackBarLabel6,
            trackBarLabel7,
            trackBarLabel8,
            trackBarLabel9,
            trackBarLabel10});
            this.trackBarSlope.Properties.LargeChange = 10;
            this.trackBarSlope.Properties.Maximum = 50;
            this.trackBarSlope.Properties.Minimum = -50;
            this.trackBarSlope.Properties.ShowValueToolTip = true;
            this.trackBarSlope.Properties.SmallChange = 5;
            this.trackBarSlope.Properties.TickFrequency = 5;
            this.trackBarSlope.Size = new System.Drawing.Size(127, 45);
            this.trackBarSlope.TabIndex = 20;
            this.trackBarSlope.Value = 0;
            this.trackBarSlope.EditValueChanged += new System.EventHandler(this.trackBarSlope_EditValueChanged);
            // 
            // labelSlopeSensitivity
            // 
            this.labelSlopeSensitivity.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labelSlopeSensitivity.Location = new System.Drawing.Point(442, 0);
            this.labelSlopeSensitivity.Margin = new System.Windows.Forms.Padding(0);
            this.labelSlopeSensitivity.Name = "labelSlopeSensitivity";
            this.labelSlopeSensitivity.Size = new System.Drawing.Size(57, 13);
            this.labelSlopeSensitivity.TabIndex = 19;
            this.labelSlopeSensitivity.Text = "Collinearity:";
            // 
            // buttonSelectLines
            // 
            this.buttonSelectLines.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonSelectLines.Location = new System.Drawing.Point(3, 16);
            this.buttonSelectLines.Name = "buttonSelectLines";
            this.buttonSelectLines.Size = new System.Drawing.Size(74, 21);
            this.buttonSelectLines.TabIndex = 0;
            this.buttonSelectLines.Text = "Edit maps...";
            this.buttonSelectLines.Click += new System.EventHandler(this.buttonSelectLines_Click);
            // 
            // trackBarConnectorAlpha
            // 
            this.trackBarConnectorAlpha.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarConnectorAlpha.EditValue = 5;
            this.trackBarConnectorAlpha.Location = new System.Drawing.Point(274, 16);
            this.trackBarConnectorAlpha.Name = "trackBarConnectorAlpha";
            this.trackBarConnectorAlpha.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBarConnectorAlpha.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            trackBarLabel11.Label = "1";
            trackBarLabel11.Value = 1;
            trackBarLabel12.Label = "2";
            trackBarLabel12.Value = 2;
            trackBarLabel13.Label = "3";
            trackBarLabel13.Value = 3;
            trackBarLabel14.Label = "4";
            trackBarLabel14.Value = 4;
            trackBarLabel15.Label = "5";
            trackBarLabel15.Value = 5;
            trackBarLabel16.Label = "6";
            trackBarLabel16.Value = 6;
            trackBarLabel17.Label = "7";
            trackBarLabel17.Value = 7;
            trackBarLabel18.Label = "8";
            trackBarLabel18.Value = 8;
            trackBarLabel19.Label = "9";
            trackBarLabel19.Value = 9;
            trackBarLabel20.Label = "10";
            trackBarLabel20.Value = 10;
            this.trackBarConnectorAlpha.Properties.Labels.AddRange(new DevExpress.XtraEditors.Repository.TrackBarLabel[] {
            trackBarLabel11,
            trackBarLabel12,
            trackBarLabel13,
            trackBarLabel14,
            trackBarLabel15,
            trackBarLabel16,
            trackBarLabel17,
            trackBarLabel18,
            trackBarLabel19,
            trackBarLabel20});
            this.trackBarConnectorAlpha.Properties.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarConnectorAlpha.Size = new System.Drawing.Size(127, 45);
            this.trackBarConnectorAlpha.TabIndex = 2;
            this.trackBarConnectorAlpha.Value = 5;
            this.trackBarConnectorAlpha.EditValueChanged += new System.EventHandler(this.trackBarConnectorAlpha_EditValueChanged);
            // 
            // trackBarMarkerAlpha
            // 
            this.trackBarMarkerAlpha.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.trackBarMarkerAlpha.EditValue = 5;
            this.trackBarMarkerAlpha.Location = new System.Drawing.Point(141, 16);
            this.trackBarMarkerAlpha.Name = "trackBarMarkerAlpha";
            this.trackBarMarkerAlpha.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackBarMarkerAlpha.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            trackBarLabel21.Label = "1";
            trackBarLabel21.Value = 1;
            trackBarLabel22.Label = "2";
            trackBarLabel22.Value = 2;
            trackBarLabel23.Label = "3";
            trackBarLabel23.Value = 3;
            trackBarLabel24.Label = "4";
            trackBarLabel24.Value = 4;
            trackBarLabel25.Label = "5";
            trackBarLabel25.Value = 5;
            trackBarLabel26.Label = "6";
            trackBarLabel26.Value = 6;
            trackBarLabel27.Label = "7";
            trackBarLabel27.Value = 7;
            trackBarLabel28.Label = "8";
            trackBarLabel28.Value = 8;
            trackBarLabel29.Label = "9";
            trackBarLabel29.Value = 9;
            trackBarLabel30.Label = "10";
            trackBarLabel30.Value = 10;
            this.trackBarMarkerAlpha.Properties.Labels.AddRange(new DevExpress.XtraEditors.Repository.TrackBarLabel[] {
            trackBarLabel21,
            trackBarLabel22,
            trackBarLabel23,
            trackBarLabel24,
            trackBarLabel25,
            trackBarLabel26,
            trackBarLabel27,
            trackBarLabel28,
            trackBarLabel29,
            trackBarLabel30});
            this.trackBarMarkerAlpha.Properties.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarMarkerAlpha.Size = new System.Drawing.Size(127, 45);
            this.trackBarMarkerAlpha.TabIndex = 5;
            this.trackBarMarkerAlpha.Value = 5;
            this.trackBarMarkerAlpha.EditValueChanged += new System.EventHandler(this.trackBarMarkerAlpha_EditValueChanged);
            // 
            // spinEditStart
            // 
            this.spinEditStart.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.spinEditStart.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditStart.Enabled = false;
            this.spinEditStart.Location = new System.Drawing.Point(643, 17);
            this.spinEditStart.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.spinEditStart.Name = "spinEditStart";
            this.spinEditStart.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditStart.Properties.DisplayFormat.FormatString = "N0";
            this.spinEditStart.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinEditStart.Properties.EditFormat.FormatString = "N0";
            this.spinEditStart.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinEditStart.Properties.IsFloatValue = false;
            this.spinEditStart.Properties.Mask.EditMask = "N00";
            this.spinEditStart.Size = new System.Drawing.Size(93, 20);
            this.spinEditStart.TabIndex = 8;
            this.spinEditStart.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.spinEdit_KeyPress);
            // 
            // spinEditEnd
            // 
            this.spinEditEnd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.spinEditEnd.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.spinEditEnd.Enabled = false;
            this.spinEditEnd.Location = new System.Drawing.Point(742, 17);
            this.spinEditEnd.Margin = new System.Windows.Forms.Padding(3, 4, 3, 3);
            this.spinEditEnd.Name = "spinEditEnd";
            this.spinEditEnd.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditEnd.Properties.DisplayFormat.FormatString = "N0";
            this.spinEditEnd.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinEditEnd.Properties.EditFormat.FormatString = "N0";
            this.spinEditEnd.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.spinEditEnd.Properties.IsFloatValue = false;
            this.spinEditEnd.Properties.Mask.EditMask = "N00";
            this.spinEditEnd.Size = new System.Drawing.Size(93, 20);
            this.spinEditEnd.TabIndex = 9;
            this.spinEditEnd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.spinEdit_KeyPress);
            // 
            // labelColorBalance
            // 
            this.labelColorBalance.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labelColorBalance.Location = new System.Drawing.Point(150, 0);
            this.labelColorBalance.Margin = new System.Windows.Forms.Padding(0);
            this.labelColorBalance.Name = "labelColorBalance";
            this.labelColorBalance.Size = new System.Drawing.Size(108, 13);
            this.labelColorBalance.TabIndex = 4;
            this.labelColorBalance.Text = "Feature color balance:";
            // 
            // labelConnectorVisibility
            // 
            this.labelConnectorVisibility.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labelConnectorVisibility.Location = new System.Drawing.Point(290, 0);
            this.labelConnectorVisibility.Margin = new System.Windows.Forms.Padding(0);
            this.labelConnectorVisibility.Name = "labelConnectorVisibility";
            this.labelConnectorVisibility.Size = new System.Drawing.Size(94, 13);
            this.labelConnectorVisibility.TabIndex = 3;
            this.labelConnectorVisibility.Text = "Connector visibility:";
            // 
            // labelSelectionStart
            // 
            this.labelSelectionStart.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labelSelectionStart.Location = new System.Drawing.Point(653, 0);
            this.labelSelectionStart.Margin = new System.Windows.Forms.Padding(0);
            this.labelSelectionStart.Name = "labelSelectionStart";
            this.labelSelectionStart.Size = new System.Drawing.Size(73, 13);
            this.labelSelectionStart.TabIndex = 7;
            this.labelSelectionStart.Text = "Selection start:";
            // 
            // labelSelectionEnd
            // 
            this.labelSelectionEnd.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.labelSelectionEnd.Location = new System.Drawing.Point(754, 0);
            this.labelSelectionEnd.Margin = new System.Windows.Forms.Padding(0);
            this.labelSelectionEnd.Name = "labelSelectionEnd";
            this.labelSelectionEnd.Size = new System.Drawing.Size(68, 13);
            this.labelSelectionEnd.TabIndex = 7;
            this.labelSelectionEnd.Text = "Selection end:";
            // 
            // buttonUpdateSelection
            // 
            this.buttonUpdateSelection.Enabled = false;
            this.buttonUpdateSelection.Location = new System.Drawing.Point(841, 16);
            this.buttonUpdateSelection.Name = "buttonUpdateSelection";
            this.buttonUpdateSelection.Size = new System.Drawing.Size(45, 21);
            this.buttonUpdateSelection.TabIndex = 10;
            this.buttonUpdateSelection.Text = "&Update";
            this.buttonUpdateSelection.Click += new System.EventHandler(this.buttonUpdateSelection_Click);
            // 
            // buttonExportRegion
            // 
            this.buttonExportRegion.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.buttonExportRegion.Location = new System.Drawing.Point(897, 16);
            this.buttonExportRegion.Name = "buttonExportRegion";
            this.buttonExportRegion.Size = new System.Drawing.Size(73, 21);
            this.buttonExportRegion.TabIndex = 11;
            this.buttonExportRegion.Text = "&Selection...";
            this.buttonExportRegion.Click += new System.EventHandler(this.buttonExportRegion_Click);
            // 
            // labelExport
            // 
            this.labelExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.tableLayoutMain.SetColumnSpan(this.labelExport, 2);
            this.labelExport.Location = new System.Drawing.Point(941, 0);
            this.labelExport.Margin = new System.Windows.Forms.Padding(0);
            this.labelExport.Name = "labelExport";
            this.labelExport.Size = new System.Drawing.Size(36, 13);
            this.labelExport.TabIndex = 15;
            this.labelExport.Text = "Export:";
            // 
            // buttonExportAll
            // 
            this.buttonExportAll.Location = new System.Drawing.Point(976, 16);
            this.buttonExportAll.Name = "buttonExportAll";
            this.buttonExportAll.Size = new System.Drawing.Size(42, 21);
            this.buttonExportAll.TabIndex = 12;
            this.buttonExportAll.Text = "&All...";
            this.buttonExportAll.Click += new System.EventHandler(this.buttonExportAll_Click);
            // 
            // buttonMatrix
            // 
            this.buttonMatrix.ImageOptions.Image = global::Garvanor.Properties.Resources.DotMatrix;
            this.buttonMatrix.Location = new System.Drawing.Point(83, 16);
            this.buttonMatrix.Name = "buttonMatrix";
            this.buttonMatrix.Size = new System.Drawing.Size(22, 21);
            this.buttonMatrix.TabIndex = 17;
            this.buttonMatrix.Click += new System.EventHandler(this.buttonMatrix_Click);
            // 
            // errorLabel
            // 
            this.errorLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.errorLabel.Appearance.ForeColor = System.Drawing.Color.Red;
            this.errorLabel.Appearance.LinkColor = System.Drawing.Color.Red;
            this.errorLabel.Appearance.Options.UseForeColor = true;
            this.errorLabel.Appearance.Options.UseLinkColor = true;
            this.errorLabel.Appearance.Options.UseVisitedColor = true;
            this.errorLabel.Appearance.VisitedColor = System.Drawing.Color.Red;
            this.errorLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.errorLabel.Location = new System.Drawing.Point(111, 16);
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.Size = new System.Drawing.Size(24, 13);
            this.errorLabel.TabIndex = 18;
            this.errorLabel.Text = "Error";
            this.errorLabel.Visible = false;
            // 
            // dropdownRibbons
            // 
            this.dropdownRibbons.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.dropdownRibbons.Location = new System.Drawing.Point(548, 16);
            this.dropdownRibbons.Name = "dropdownRibbons";
            this.dropdownRibbons.Size = new System.Drawing.Size(81, 22);
            this.dropdownRibbons.TabIndex = 21;
            // 
            // HeaderControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "HeaderControl";
            this.Size = new System.Drawing.Size(1024, 246);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSlope.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarSlope)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarConnectorAlpha.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarConnectorAlpha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMarkerAlpha.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarMarkerAlpha)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditStart.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditEnd.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.SimpleButton buttonSelectLines;
        private DevExpress.XtraEditors.TrackBarControl trackBarConnectorAlpha;
        private DevExpress.XtraEditors.LabelControl labelConnectorVisibility;
        private DevExpress.XtraEditors.LabelControl labelColorBalance;
        private DevExpress.XtraEditors.TrackBarControl trackBarMarkerAlpha;
        private DevExpress.XtraEditors.LabelControl labelSelectionStart;
        private DevExpress.XtraEditors.LabelControl labelSelectionEnd;
        private DevExpress.XtraEditors.SpinEdit spinEditStart;
        private DevExpress.XtraEditors.SpinEdit spinEditEnd;
        private DevExpress.XtraEditors.SimpleButton buttonUpdateSelection;
        private DevExpress.XtraEditors.SimpleButton buttonExportRegion;
        private DevExpress.XtraEditors.SimpleButton buttonExportAll;
        private DevExpress.XtraEditors.LabelControl labelExport;
        private DevExpress.XtraEditors.SimpleButton buttonMatrix;
        private DevExpress.XtraEditors.HyperlinkLabelControl errorLabel;
        private DevExpress.XtraEditors.TrackBarControl trackBarSlope;
        private DevExpress.XtraEditors.LabelControl labelSlopeSensitivity;
        private DropdownRibbonOptionsControl dropdownRibbons;
    }
}
