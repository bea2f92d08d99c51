namespace Garvanor.Controls.Expression
{
	partial class ScatterPlotControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.xyChart = new LandaNor.XYChart();
            this.layoutTools = new System.Windows.Forms.TableLayoutPanel();
            this.layoutSlider = new System.Windows.Forms.TableLayoutPanel();
            this.trackBarThreshold = new System.Windows.Forms.TrackBar();
            this.labelThreshold = new System.Windows.Forms.Label();
            this.textBoxThreshold = new System.Windows.Forms.TextBox();
            this.panelGrid = new System.Windows.Forms.Panel();
            this.gridAnnots = new Qualara.GUI.QuickSearchGrid.QuickSearchGridView();
            this.labelTooMany = new System.Windows.Forms.Label();
            this.layoutToolButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonDisplayMap = new DevExpress.XtraEditors.SimpleButton();
            this.buttonCopy = new System.Windows.Forms.Button();
            this.groupDispMode = new DevExpress.XtraEditors.GroupControl();
            this.radioGroupDisplayMode = new TorleNex.DevEx.RadioGroupEx();
            this.checkLog = new TorleNex.DevEx.CheckBoxEx();
            this.lasso = new Qualara.GUI.Lasso();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.layoutTools.SuspendLayout();
            this.layoutSlider.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarThreshold)).BeginInit();
            this.panelGrid.SuspendLayout();
            this.layoutToolButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupDispMode)).BeginInit();
            this.groupDispMode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupDisplayMode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkLog.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Margin = new System.Windows.Forms.Padding(0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.xyChart);
            this.splitContainer.Panel1.SizeChanged += new System.EventHandler(this.splitContainer_Panel1_SizeChanged);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.layoutTools);
            this.splitContainer.Size = new System.Drawing.Size(835, 461);
            this.splitContainer.SplitterDistance = 491;
            this.splitContainer.TabIndex = 0;
            // 
            // xyChart
            // 
            this.xyChart.BackColor = System.Drawing.Color.White;
            this.xyChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xyChart.IsLog = false;
            this.xyChart.Location = new System.Drawing.Point(0, 0);
            this.xyChart.Margin = new System.Windows.Forms.Padding(0);
            this.xyChart.MinimumSize = new System.Drawing.Size(100, 80);
            this.xyChart.Model = null;
            this.xyChart.Name = "xyChart";
            this.xyChart.SelectedIds = null;
            this.xyChart.Size = new System.Drawing.Size(491, 461);
            this.xyChart.TabIndex = 0;
            this.xyChart.XAxisColor = System.Drawing.Color.Black;
            this.xyChart.YAxisColor = System.Drawing.Color.Black;
            // 
            // layoutTools
            // 
            this.layoutTools.ColumnCount = 1;
            this.layoutTools.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutTools.Controls.Add(this.layoutSlider, 0, 2);
            this.layoutTools.Controls.Add(this.panelGrid, 0, 3);
            this.layoutTools.Controls.Add(this.layoutToolButtons, 0, 4);
            this.layoutTools.Controls.Add(this.groupDispMode, 0, 0);
            this.layoutTools.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutTools.Location = new System.Drawing.Point(0, 0);
            this.layoutTools.Margin = new System.Windows.Forms.Padding(0);
            this.layoutTools.Name = "layoutTools";
            this.layoutTools.RowCount = 5;
            this.layoutTools.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTools.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTools.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.layoutTools.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutTools.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutTools.Size = new System.Drawing.Size(340, 461);
            this.layoutTools.TabIndex = 0;
            // 
            // layoutSlider
            // 
            this.layoutSlider.ColumnCount = 3;
            this.layoutSlider.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutSlider.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 72.92419F));
            this.layoutSlider.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.07581F));
            this.layoutSlider.Controls.Add(this.trackBarThreshold, 1, 1);
            this.layoutSlider.Controls.Add(this.labelThreshold, 0, 1);
            this.layoutSlider.Controls.Add(this.textBoxThreshold, 2, 1);
            this.layoutSlider.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutSlider.Location = new System.Drawing.Point(0, 58);
            this.layoutSlider.Margin = new System.Windows.Forms.Padding(0);
            this.layoutSlider.Name = "layoutSlider";
            this.layoutSlider.RowCount = 3;
            this.layoutSlider.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutSlider.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 66.66666F));
            this.layoutSlider.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutSlider.Size = new System.Drawing.Size(340, 2);
            this.layoutSlider.TabIndex = 2;
            // 
            // trackBarThreshold
            // 
            this.trackBarThreshold.Dock = System.Windows.Forms.DockStyle.Top;
            this.trackBarThreshold.Location = new System.Drawing.Point(67, -3);
            this.trackBarThreshold.Maximum = 100;
            this.trackBarThreshold.Name = "trackBarThreshold";
            this.trackBarThreshold.Size = new System.Drawing.Size(195, 1);
            this.trackBarThreshold.TabIndex = 3;
            this.trackBarThreshold.TickFrequency = 10;
            this.trackBarThreshold.Visible = false;
            this.trackBarThreshold.ValueChanged += new System.EventHandler(this.trackBarThreshold_ValueChanged);
            // 
            // labelThreshold
            // 
            this.labelThreshold.AutoSize = true;
            this.labelThreshold.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelThreshold.Location = new System.Drawing.Point(3, -6);
            this.labelThreshold.Name = "labelThreshold";
            this.labelThreshold.Size = new System.Drawing.Size(58, 1);
            this.labelThreshold.TabIndex = 4;
            this.labelThreshold.Text = "Threshold:";
            this.labelThreshold.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.labelThreshold.Visible = false;
            // 
            // textBoxThreshold
            // 
            this.textBoxThreshold.AcceptsReturn = true;
            this.textBoxThreshold.AllowDrop = true;
            this.textBoxThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxThreshold.Location = new System.Drawing.Point(268, -3);
            this.textBoxThreshold.Name = "textBoxThreshold";
            this.textBoxThreshold.Size = new System.Drawing.Size(69, 21);
            this.textBoxThreshold.TabIndex = 5;
            this.textBoxThreshold.Text = "0";
            this.textBoxThreshold.Visible = false;
            this.textBoxThreshold.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxThreshold_KeyPress);
            // 
            // panelGrid
            // 
            this.panelGrid.Controls.Add(this.gridAnnots);
            this.panelGrid.Controls.Add(this.labelTooMany);
            this.panelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGrid.Location = new System.Drawing.Point(0, 60);
            this.panelGrid.Margin = new System.Windows.Forms.Padding(0);
            this.panelGrid.Name = "panelGrid";
            this.panelGrid.Size = new System.Drawing.Size(340, 370);
            this.panelGrid.TabIndex = 3;
            // 
            // gridAnnots
            // 
            this.gridAnnots.AdvancedMode = false;
            this.gridAnnots.DataMember = "";
            this.gridAnnots.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridAnnots.LinkColor = System.Drawing.Color.Transparent;
            this.gridAnnots.Location = new System.Drawing.Point(0, 0);
            this.gridAnnots.MaskedFields = null;
            this.gridAnnots.Name = "gridAnnots";
            this.gridAnnots.ReFilterDelay = 500;
            this.gridAnnots.RowHeight = 15;
            this.gridAnnots.SearchEnabled = true;
            this.gridAnnots.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridAnnots.ShowModeSwitch = true;
            this.gridAnnots.Size = new System.Drawing.Size(340, 370);
            this.gridAnnots.TabIndex = 6;
            this.gridAnnots.VisitedLinkColor = System.Drawing.Color.Transparent;
            this.gridAnnots.SelectionChanged += new System.EventHandler(this.gridAnnots_SelectionChanged);
            this.gridAnnots.CellLinkClicked += new Qualara.GUI.QuickSearchGrid.QuickSearchGridView.CellLinkClickedHandler(this.gridAnnots_CellLinkClicked);
            // 
            // labelTooMany
            // 
            this.labelTooMany.BackColor = System.Drawing.SystemColors.Control;
            this.labelTooMany.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelTooMany.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTooMany.Location = new System.Drawing.Point(0, 0);
            this.labelTooMany.Margin = new System.Windows.Forms.Padding(0);
            this.labelTooMany.Name = "labelTooMany";
            this.labelTooMany.Size = new System.Drawing.Size(340, 370);
            this.labelTooMany.TabIndex = 1;
            this.labelTooMany.Text = "Too many points selected";
            this.labelTooMany.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelTooMany.Visible = false;
            // 
            // layoutToolButtons
            // 
            this.layoutToolButtons.ColumnCount = 3;
            this.layoutToolButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutToolButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutToolButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutToolButtons.Controls.Add(this.buttonDisplayMap, 2, 0);
            this.layoutToolButtons.Controls.Add(this.buttonCopy, 1, 0);
            this.layoutToolButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutToolButtons.Location = new System.Drawing.Point(0, 430);
            this.layoutToolButtons.Margin = new System.Windows.Forms.Padding(0);
            this.layoutToolButtons.Name = "layoutToolButtons";
            this.layoutToolButtons.RowCount = 1;
            this.layoutToolButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutToolButtons.Size = new System.Drawing.Size(340, 31);
            this.layoutToolButtons.TabIndex = 4;
            // 
            // buttonDisplayMap
            // 
            this.buttonDisplayMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayMap.Location = new System.Drawing.Point(262, 3);
            this.buttonDisplayMap.Name = "buttonDisplayMap";
            this.buttonDisplayMap.Size = new System.Drawing.Size(75, 23);
            this.buttonDisplayMap.TabIndex = 7;
            this.buttonDisplayMap.Text = "Display Map";
            this.buttonDisplayMap.Click += new System.EventHandler(this.buttonDisplayMap_Click);
            // 
            // buttonCopy
            // 
            this.buttonCopy.Location = new System.Drawing.Point(3, 3);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(75, 23);
            this.buttonCopy.TabIndex = 8;
            this.buttonCopy.Text = "Copy";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Visible = false;
            // 
            // groupDispMode
            // 
            this.groupDispMode.Controls.Add(this.radioGroupDisplayMode);
            this.groupDispMode.Controls.Add(this.checkLog);
            this.groupDispMode.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupDispMode.Location = new System.Drawing.Point(3, 3);
            this.groupDispMode.Name = "groupDispMode";
            this.groupDispMode.Size = new System.Drawing.Size(334, 52);
            this.groupDispMode.TabIndex = 6;
            this.groupDispMode.Text = "Display Mode";
            // 
            // radioGroupDisplayMode
            // 
            this.radioGroupDisplayMode.Location = new System.Drawing.Point(5, 23);
            this.radioGroupDisplayMode.Name = "radioGroupDisplayMode";
            this.radioGroupDisplayMode.Properties.Columns = 3;
            this.radioGroupDisplayMode.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Raw"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "MA"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "MA/Z")});
            this.radioGroupDisplayMode.Size = new System.Drawing.Size(149, 27);
            this.radioGroupDisplayMode.TabIndex = 5;
            this.radioGroupDisplayMode.SelectedIndexChanged += new System.EventHandler(this.radioGroupDisplayMode_SelectedIndexChanged);
            // 
            // checkLog
            // 
            this.checkLog.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkLog.Location = new System.Drawing.Point(160, 27);
            this.checkLog.Name = "checkLog";
            this.checkLog.Properties.Caption = "Use log scale";
            this.checkLog.Size = new System.Drawing.Size(101, 19);
            this.checkLog.TabIndex = 9;
            this.checkLog.CheckedChanged += new System.EventHandler(this.checkLog_CheckedChanged);
            // 
            // lasso
            // 
            this.lasso.ClickRadius = 0;
            this.lasso.Color = System.Drawing.Color.CornflowerBlue;
            this.lasso.DistanceThreshold = 4;
            this.lasso.LassoClosed += new System.EventHandler(this.lasso_LassoClosed);
            // 
            // ScatterPlotControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Name = "ScatterPlotControl";
            this.Size = new System.Drawing.Size(835, 461);
            this.Load += new System.EventHandler(this.ScatterPlotControl_Load);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.layoutTools.ResumeLayout(false);
            this.layoutSlider.ResumeLayout(false);
            this.layoutSlider.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarThreshold)).EndInit();
            this.panelGrid.ResumeLayout(false);
            this.layoutToolButtons.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupDispMode)).EndInit();
            this.groupDispMode.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupDisplayMode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkLog.Properties)).EndInit();
            this.ResumeLayout(false);

		}

		#endregion
		
		private System.Windows.Forms.SplitContainer splitContainer;
		private LandaNor.XYChart xyChart;
		private System.Windows.Forms.TableLayoutPanel layoutTools;
		private Qualara.GUI.QuickSearchGrid.QuickSearchGridView gridAnnots;
		private System.Windows.Forms.TableLayoutPanel layoutSlider;
		private System.Windows.Forms.TrackBar trackBarThreshold;
		private System.Windows.Forms.Label labelThreshold;
		private Qualara.GUI.Lasso lasso;
		private System.Windows.Forms.TextBox textBoxThreshold;
		private System.Windows.Forms.Panel panelGrid;
		private System.Windows.Forms.Label labelTooMany;
		private System.Windows.Forms.TableLayoutPanel layoutToolButtons;
		private DevExpress.XtraEditors.SimpleButton buttonDisplayMap;
		private System.Windows.Forms.Button buttonCopy;
		private System.Windows.Forms.ToolTip toolTip1;
        public TorleNex.DevEx.CheckBoxEx checkLog;
        private TorleNex.DevEx.RadioGroupEx radioGroupDisplayMode;
        private DevExpress.XtraEditors.GroupControl groupDispMode;
    }
}
