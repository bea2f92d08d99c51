namespace Garvanor.Controls.MultiMap {
    partial class SelectLinesForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectLinesForm));
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.splitterMapSet = new DevExpress.XtraEditors.SplitContainerControl();
            this.layoutMapSet = new System.Windows.Forms.TableLayoutPanel();
            this.mapSetTreeControl = new LandaNor.MapSetTreeControl();
            this.labelTrackType = new System.Windows.Forms.Label();
            this.comboBoxTrackType = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this.splitterMatrix = new DevExpress.XtraEditors.SplitContainerControl();
            this.splitterGrid = new DevExpress.XtraEditors.SplitContainerControl();
            this.layoutAddRemove = new System.Windows.Forms.TableLayoutPanel();
            this.groupAvailableLines = new DevExpress.XtraEditors.GroupControl();
            this.gridAvailable = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonAdd = new DevExpress.XtraEditors.SimpleButton();
            this.buttonRemove = new DevExpress.XtraEditors.SimpleButton();
            this.checkBoxAutoConnect = new TorleNex.DevEx.CheckBoxEx();
            this.buttonClear = new DevExpress.XtraEditors.SimpleButton();
            this.checkBoxAutoArrange = new DevExpress.XtraEditors.CheckEdit();
            this.groupSelectedLines = new DevExpress.XtraEditors.GroupControl();
            this.gridSelected = new TorleNex.Grid.QuickSearchGridEx();
            this.groupBoxMatrix = new DevExpress.XtraEditors.GroupControl();
            this.multiPlotControl = new TorleNex.MatrixChart.MultiPlotControl();
            this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            this.labelPrompt = new DevExpress.XtraEditors.LabelControl();
            this.buttonOk = new DevExpress.XtraEditors.SimpleButton();
            this.labelError = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMapSet)).BeginInit();
            this.splitterMapSet.SuspendLayout();
            this.layoutMapSet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMatrix)).BeginInit();
            this.splitterMatrix.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterGrid)).BeginInit();
            this.splitterGrid.SuspendLayout();
            this.layoutAddRemove.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupAvailableLines)).BeginInit();
            this.groupAvailableLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAutoConnect.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAutoArrange.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupSelectedLines)).BeginInit();
            this.groupSelectedLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxMatrix)).BeginInit();
            this.groupBoxMatrix.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 3;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.Controls.Add(this.splitterMapSet, 0, 1);
            this.layoutMain.Controls.Add(this.buttonCancel, 2, 2);
            this.layoutMain.Controls.Add(this.labelPrompt, 0, 0);
            this.layoutMain.Controls.Add(this.buttonOk, 1, 2);
            this.layoutMain.Controls.Add(this.labelError, 0, 2);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 3;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(1008, 561);
            this.layoutMain.TabIndex = 0;
            // 
            // splitterMapSet
            // 
            this.layoutMain.SetColumnSpan(this.splitterMapSet, 3);
            this.splitterMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterMapSet.Location = new System.Drawing.Point(3, 27);
            this.splitterMapSet.Name = "splitterMapSet";
            this.splitterMapSet.Panel1.Controls.Add(this.layoutMapSet);
            this.splitterMapSet.Panel1.Text = "Panel1";
            this.splitterMapSet.Panel2.Controls.Add(this.splitterMatrix);
            this.splitterMapSet.Panel2.Text = "Panel2";
            this.splitterMapSet.Size = new System.Drawing.Size(1002, 505);
            this.splitterMapSet.SplitterPosition = 211;
            this.splitterMapSet.TabIndex = 1;
            this.splitterMapSet.Text = "splitContainerControl1";
            // 
            // layoutMapSet
            // 
            this.layoutMapSet.ColumnCount = 2;
            this.layoutMapSet.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMapSet.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMapSet.Controls.Add(this.mapSetTreeControl, 0, 1);
            this.layoutMapSet.Controls.Add(this.labelTrackType, 0, 0);
            this.layoutMapSet.Controls.Add(this.comboBoxTrackType, 1, 0);
            this.layoutMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMapSet.Location = new System.Drawing.Point(0, 0);
            this.layoutMapSet.Margin = new System.Windows.Forms.Padding(0);
            this.layoutMapSet.Name = "layoutMapSet";
            this.layoutMapSet.RowCount = 2;
            this.layoutMapSet.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMapSet.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMapSet.Size = new System.Drawing.Size(211, 505);
            this.layoutMapSet.TabIndex = 1;
            // 
            // mapSetTreeControl
            // 
            this.mapSetTreeControl.AllowRecursiveNodeChecking = false;
            this.layoutMapSet.SetColumnSpan(this.mapSetTreeControl, 2);
            this.mapSetTreeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetTreeControl.Location = new System.Drawing.Point(3, 29);
            this.mapSetTreeControl.Name = "mapSetTreeControl";
            this.mapSetTreeControl.ShowCheckboxes = false;
            this.mapSetTreeControl.Size = new System.Drawing.Size(205, 473);
            this.mapSetTreeControl.TabIndex = 0;
            this.mapSetTreeControl.MapSetSelected += new System.EventHandler<NorveRel.Tree.MapSetTreeItemSelectedEventArgs>(this.mapSetTreeControl_MapSetSelected);
            // 
            // labelTrackType
            // 
            this.labelTrackType.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelTrackType.AutoSize = true;
            this.labelTrackType.Location = new System.Drawing.Point(3, 6);
            this.labelTrackType.Name = "labelTrackType";
            this.labelTrackType.Size = new System.Drawing.Size(88, 13);
            this.labelTrackType.TabIndex = 1;
            this.labelTrackType.Text = "Show Maps with:";
            // 
            // comboBoxTrackType
            // 
            this.comboBoxTrackType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxTrackType.Location = new System.Drawing.Point(97, 3);
            this.comboBoxTrackType.Name = "comboBoxTrackType";
            this.comboBoxTrackType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxTrackType.Size = new System.Drawing.Size(111, 20);
            this.comboBoxTrackType.TabIndex = 2;
            this.comboBoxTrackType.SelectedIndexChanged += new System.EventHandler(this.comboBoxTrackType_SelectedIndexChanged);
            // 
            // splitterMatrix
            // 
            this.splitterMatrix.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            this.splitterMatrix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterMatrix.Location = new System.Drawing.Point(0, 0);
            this.splitterMatrix.Name = "splitterMatrix";
            this.splitterMatrix.Panel1.Controls.Add(this.splitterGrid);
            this.splitterMatrix.Panel1.Text = "Panel1";
            this.splitterMatrix.Panel2.Controls.Add(this.groupBoxMatrix);
            this.splitterMatrix.Panel2.Text = "Panel2";
            this.splitterMatrix.Size = new System.Drawing.Size(786, 505);
            this.splitterMatrix.SplitterPosition = 500;
            this.splitterMatrix.TabIndex = 1;
            this.splitterMatrix.Text = "splitContainerControl1";
            this.splitterMatrix.SplitGroupPanelCollapsed += new DevExpress.XtraEditors.SplitGroupPanelCollapsedEventHandler(this.splitterMatrix_SplitGroupPanelCollapsed);
            // 
            // splitterGrid
            // 
            this.splitterGrid.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel2;
            this.splitterGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterGrid.Horizontal = false;
            this.splitterGrid.Location = new System.Drawing.Point(0, 0);
            this.splitterGrid.Margin = new System.Windows.Forms.Padding(0);
            this.splitterGrid.Name = "splitterGrid";
            this.splitterGrid.Panel1.Controls.Add(this.layoutAddRemove);
            this.splitterGrid.Panel1.Text = "Panel1";
            this.splitterGrid.Panel2.Controls.Add(this.groupSelectedLines);
            this.splitterGrid.Panel2.Text = "Panel2";
            this.splitterGrid.Size = new System.Drawing.Size(500, 505);
            this.splitterGrid.SplitterPosition = 260;
            this.splitterGrid.TabIndex = 0;
            this.splitterGrid.Text = "splitContainerControl1";
            // 
            // layoutAddRemove
            // 
            this.layoutAddRemove.ColumnCount = 5;
            this.layoutAddRemove.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutAddRemove.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutAddRemove.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutAddRemove.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutAddRemove.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutAddRemove.Controls.Add(this.groupAvailableLines, 0, 0);
            this.layoutAddRemove.Controls.Add(this.buttonAdd, 2, 1);
            this.layoutAddRemove.Controls.Add(this.buttonRemove, 3, 1);
            this.layoutAddRemove.Controls.Add(this.checkBoxAutoConnect, 0, 1);
            this.layoutAddRemove.Controls.Add(this.buttonClear, 4, 1);
            this.layoutAddRemove.Controls.Add(this.checkBoxAutoArrange, 1, 1);
            this.layoutAddRemove.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutAddRemove.Location = new System.Drawing.Point(0, 0);
            this.layoutAddRemove.Margin = new System.Windows.Forms.Padding(0);
            this.layoutAddRemove.Name = "layoutAddRemove";
            this.layoutAddRemove.RowCount = 2;
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutAddRemove.Size = new System.Drawing.Size(500, 260);
            this.layoutAddRemove.TabIndex = 1;
            // 
            // groupAvailableLines
            // 
            this.layoutAddRemove.SetColumnSpan(this.groupAvailableLines, 5);
            this.groupAvailableLines.Controls.Add(this.gridAvailable);
            this.groupAvailableLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupAvailableLines.Location = new System.Drawing.Point(3, 3);
            this.groupAvailableLines.Name = "groupAvailableLines";
            this.groupAvailableLines.Size = new System.Drawing.Size(494, 225);
            this.groupAvailableLines.TabIndex = 0;
            this.groupAvailableLines.Text = "Available Maps";
            // 
            // gridAvailable
            // 
            this.gridAvailable.CellCustomPaintHandler = null;
            this.gridAvailable.CellStyleHandler = null;
            this.gridAvailable.CellWidgetHandler = null;
            this.gridAvailable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridAvailable.EvenRowColor = System.Drawing.Color.Empty;
            this.gridAvailable.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridAvailable.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridAvailable.GridSortHandler = null;
            this.gridAvailable.Location = new System.Drawing.Point(2, 20);
            this.gridAvailable.MaskedFieldNames = null;
            this.gridAvailable.Name = "gridAvailable";
            this.gridAvailable.OddRowColor = System.Drawing.Color.Empty;
            this.gridAvailable.RowPinHandler = null;
            this.gridAvailable.SearchText = "";
            this.gridAvailable.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridAvailable.ShowAdvancedGroupPanel = false;
            this.gridAvailable.Size = new System.Drawing.Size(490, 203);
            this.gridAvailable.TabIndex = 0;
            this.gridAvailable.SelectionChanged += new System.EventHandler(this.gridAvailable_SelectionChanged);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAdd.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("buttonAdd.ImageOptions.Image")));
            this.buttonAdd.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleRight;
            this.buttonAdd.Location = new System.Drawing.Point(218, 234);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "&Add";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRemove.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("buttonRemove.ImageOptions.Image")));
            this.buttonRemove.Location = new System.Drawing.Point(299, 234);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 2;
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // checkBoxAutoConnect
            // 
            this.checkBoxAutoConnect.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxAutoConnect.Location = new System.Drawing.Point(3, 236);
            this.checkBoxAutoConnect.Name = "checkBoxAutoConnect";
            this.checkBoxAutoConnect.Properties.AutoWidth = true;
            this.checkBoxAutoConnect.Properties.Caption = "Auto connect";
            this.checkBoxAutoConnect.Size = new System.Drawing.Size(86, 19);
            this.checkBoxAutoConnect.TabIndex = 3;
            this.checkBoxAutoConnect.ToolTip = "Automatically connect newly added Maps to reference";
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonClear.ImageOptions.Image = global::Garvanor.Properties.Resources.removeSmall1;
            this.buttonClear.ImageOptions.Location = DevExpress.XtraEditors.ImageLocation.MiddleLeft;
            this.buttonClear.Location = new System.Drawing.Point(422, 234);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(75, 23);
            this.buttonClear.TabIndex = 4;
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // checkBoxAutoArrange
            // 
            this.checkBoxAutoArrange.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBoxAutoArrange.EditValue = true;
            this.checkBoxAutoArrange.Location = new System.Drawing.Point(95, 236);
            this.checkBoxAutoArrange.Name = "checkBoxAutoArrange";
            this.checkBoxAutoArrange.Properties.AutoWidth = true;
            this.checkBoxAutoArrange.Properties.Caption = "Auto arrange";
            this.checkBoxAutoArrange.Size = new System.Drawing.Size(86, 19);
            this.checkBoxAutoArrange.TabIndex = 5;
            this.checkBoxAutoArrange.ToolTip = "Automatically rearrange all Maps in the view when a new Map is added";
            this.checkBoxAutoArrange.CheckedChanged += new System.EventHandler(this.checkBoxAutoArrange_CheckedChanged);
            // 
            // groupSelectedLines
            // 
            this.groupSelectedLines.Controls.Add(this.gridSelected);
            this.groupSelectedLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupSelectedLines.Location = new System.Drawing.Point(0, 0);
            this.groupSelectedLines.Name = "groupSelectedLines";
            this.groupSelectedLines.Size = new System.Drawing.Size(500, 240);
            this.groupSelectedLines.TabIndex = 1;
            this.groupSelectedLines.Text = "Selected Maps";
            // 
            // gridSelected
            // 
            this.gridSelected.CellCustomPaintHandler = null;
            this.gridSelected.CellStyleHandler = null;
            this.gridSelected.CellWidgetHandler = null;
            this.gridSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSelected.EvenRowColor = System.Drawing.Color.Empty;
            this.gridSelected.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridSelected.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridSelected.GridSortHandler = null;
            this.gridSelected.Location = new System.Drawing.Point(2, 20);
            this.gridSelected.MaskedFieldNames = null;
            this.gridSelected.Name = "gridSelected";
            this.gridSelected.OddRowColor = System.Drawing.Color.Empty;
            this.gridSelected.RowPinHandler = null;
            this.gridSelected.SearchText = "";
            this.gridSelected.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridSelected.ShowAdvancedGroupPanel = false;
            this.gridSelected.Size = new System.Drawing.Size(496, 218);
            this.gridSelected.TabIndex = 0;
            this.gridSelected.SelectionChanged += new System.EventHandler(this.gridSelected_SelectionChanged);
            this.gridSelected.DelKeyPressed += new System.EventHandler(this.gridSelected_DelKeyPressed);
            // 
            // groupBoxMatrix
            // 
            this.groupBoxMatrix.Controls.Add(this.multiPlotControl);
            this.groupBoxMatrix.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxMatrix.Location = new System.Drawing.Point(0, 0);
            this.groupBoxMatrix.Name = "groupBoxMatrix";
            this.groupBoxMatrix.Size = new System.Drawing.Size(281, 505);
            this.groupBoxMatrix.TabIndex = 1;
            this.groupBoxMatrix.Text = "Dot Plot";
            // 
            // multiPlotControl
            // 
            this.multiPlotControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.multiPlotControl.Location = new System.Drawing.Point(2, 20);
            this.multiPlotControl.Name = "multiPlotControl";
            this.multiPlotControl.ShowScreenshotButton = true;
            this.multiPlotControl.Size = new System.Drawing.Size(277, 483);
            this.multiPlotControl.TabIndex = 0;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(930, 538);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 20);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "&Close";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelPrompt
            // 
            this.labelPrompt.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelPrompt.Appearance.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPrompt.Appearance.Options.UseFont = true;
            this.layoutMain.SetColumnSpan(this.labelPrompt, 4);
            this.labelPrompt.Location = new System.Drawing.Point(480, 3);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(47, 18);
            this.labelPrompt.TabIndex = 4;
            this.labelPrompt.Text = "Prompt";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(849, 538);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 20);
            this.buttonOk.TabIndex = 5;
            this.buttonOk.Text = "&Ok";
            this.buttonOk.Visible = false;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // labelError
            // 
            this.labelError.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelError.Appearance.ForeColor = System.Drawing.Color.Red;
            this.labelError.Appearance.LinkColor = System.Drawing.Color.Red;
            this.labelError.Appearance.Options.UseForeColor = true;
            this.labelError.Appearance.Options.UseLinkColor = true;
            this.labelError.Appearance.Options.UseVisitedColor = true;
            this.labelError.Appearance.VisitedColor = System.Drawing.Color.Red;
            this.labelError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.labelError.Location = new System.Drawing.Point(3, 541);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(24, 13);
            this.labelError.TabIndex = 6;
            this.labelError.Text = "Error";
            this.labelError.Visible = false;
            // 
            // SelectLinesForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(1008, 561);
            this.Controls.Add(this.layoutMain);
            this.Name = "SelectLinesForm";
            this.ShowIcon = false;
            this.Text = "Select Maps";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectLinesForm_FormClosing);
            this.Shown += new System.EventHandler(this.SelectLinesForm_Shown);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMapSet)).EndInit();
            this.splitterMapSet.ResumeLayout(false);
            this.layoutMapSet.ResumeLayout(false);
            this.layoutMapSet.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxTrackType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMatrix)).EndInit();
            this.splitterMatrix.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitterGrid)).EndInit();
            this.splitterGrid.ResumeLayout(false);
            this.layoutAddRemove.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupAvailableLines)).EndInit();
            this.groupAvailableLines.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAutoConnect.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAutoArrange.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupSelectedLines)).EndInit();
            this.groupSelectedLines.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxMatrix)).EndInit();
            this.groupBoxMatrix.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.SplitContainerControl splitterMapSet;
        private DevExpress.XtraEditors.SplitContainerControl splitterGrid;
        private DevExpress.XtraEditors.GroupControl groupAvailableLines;
        private DevExpress.XtraEditors.GroupControl groupSelectedLines;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        private LandaNor.MapSetTreeControl mapSetTreeControl;
        private TorleNex.Grid.QuickSearchGridEx gridAvailable;
        private TorleNex.Grid.QuickSearchGridEx gridSelected;
        private System.Windows.Forms.TableLayoutPanel layoutAddRemove;
        private DevExpress.XtraEditors.SimpleButton buttonAdd;
        private DevExpress.XtraEditors.SimpleButton buttonRemove;
        private DevExpress.XtraEditors.LabelControl labelPrompt;
        private TorleNex.DevEx.CheckBoxEx checkBoxAutoConnect;
        private DevExpress.XtraEditors.SimpleButton buttonClear;
        private DevExpress.XtraEditors.SimpleButton buttonOk;
        private System.Windows.Forms.TableLayoutPanel layoutMapSet;
        private System.Windows.Forms.Label labelTrackType;
        private DevExpress.XtraEditors.ImageComboBoxEdit comboBoxTrackType;
        private DevExpress.XtraEditors.SplitContainerControl splitterMatrix;
        private DevExpress.XtraEditors.GroupControl groupBoxMatrix;
        private TorleNex.MatrixChart.MultiPlotControl multiPlotControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl labelError;
        private DevExpress.XtraEditors.CheckEdit checkBoxAutoArrange;
    }
}
