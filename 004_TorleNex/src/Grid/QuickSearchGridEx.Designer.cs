namespace TorleNex.Grid
{
	partial class QuickSearchGridEx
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
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.radioGroupMode = new DevExpress.XtraEditors.RadioGroup();
			this.grid = new DevExpress.XtraGrid.GridControl();
			this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.toolTipCell = new DevExpress.Utils.ToolTipController();
			this.textBoxSearch = new TorleNex.Common.FindPanelEx();
			this.mainSpinner = new Qualara.GUI.TransparentSpinnerControl();
			this.layoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.radioGroupMode.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 2;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.Controls.Add(this.radioGroupMode, 1, 0);
			this.layoutMain.Controls.Add(this.grid, 0, 1);
			this.layoutMain.Controls.Add(this.textBoxSearch, 0, 0);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 2;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.Size = new System.Drawing.Size(591, 457);
			this.layoutMain.TabIndex = 1;
			// 
			// radioGroupMode
			// 
			this.radioGroupMode.EditValue = false;
			this.radioGroupMode.Location = new System.Drawing.Point(443, 1);
			this.radioGroupMode.Margin = new System.Windows.Forms.Padding(1);
			this.radioGroupMode.Name = "radioGroupMode";
			this.radioGroupMode.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
			this.radioGroupMode.Properties.Appearance.Options.UseBackColor = true;
			this.radioGroupMode.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.radioGroupMode.Properties.Columns = 2;
			this.radioGroupMode.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(false, "Simple"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(true, "Advanced")});
			this.radioGroupMode.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
			this.radioGroupMode.Size = new System.Drawing.Size(147, 25);
			this.radioGroupMode.TabIndex = 9;
			this.radioGroupMode.EditValueChanged += new System.EventHandler(this.radioGroupMode_EditValueChanged);
			// 
			// grid
			// 
			this.layoutMain.SetColumnSpan(this.grid, 2);
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.Location = new System.Drawing.Point(3, 30);
			this.grid.MainView = this.gridView;
			this.grid.Name = "grid";
			this.grid.Size = new System.Drawing.Size(585, 424);
			this.grid.TabIndex = 0;
			this.grid.ToolTipController = this.toolTipCell;
			this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
			this.grid.Load += new System.EventHandler(this.grid_Load);
			this.grid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.grid_MouseDown);
			this.grid.MouseMove += new System.Windows.Forms.MouseEventHandler(this.grid_MouseMove);
			this.grid.Resize += new System.EventHandler(this.grid_Resize);
			// 
			// gridView
			// 
			this.gridView.Appearance.FocusedRow.BackColor = System.Drawing.SystemColors.Highlight;
			this.gridView.Appearance.FocusedRow.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.gridView.Appearance.FocusedRow.Options.UseBackColor = true;
			this.gridView.Appearance.FocusedRow.Options.UseForeColor = true;
			this.gridView.Appearance.SelectedRow.BackColor = System.Drawing.SystemColors.Highlight;
			this.gridView.Appearance.SelectedRow.ForeColor = System.Drawing.SystemColors.HighlightText;
			this.gridView.Appearance.SelectedRow.Options.UseBackColor = true;
			this.gridView.Appearance.SelectedRow.Options.UseForeColor = true;
			this.gridView.GridControl = this.grid;
			this.gridView.Name = "gridView";
			this.gridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
			this.gridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
			this.gridView.OptionsBehavior.AllowIncrementalSearch = true;
			this.gridView.OptionsBehavior.AutoPopulateColumns = false;
			this.gridView.OptionsBehavior.Editable = false;
			this.gridView.OptionsFind.AllowFindPanel = false;
			this.gridView.OptionsMenu.EnableColumnMenu = false;
			this.gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridView.OptionsSelection.EnableAppearanceHideSelection = false;
			this.gridView.OptionsSelection.MultiSelect = true;
			this.gridView.OptionsView.ShowGroupPanel = false;
			this.gridView.RowCellClick += new DevExpress.XtraGrid.Views.Grid.RowCellClickEventHandler(this.gridView_RowCellClick);
			this.gridView.CustomDrawColumnHeader += new DevExpress.XtraGrid.Views.Grid.ColumnHeaderCustomDrawEventHandler(this.gridView_CustomDrawColumnHeader);
			this.gridView.CustomDrawRowIndicator += new DevExpress.XtraGrid.Views.Grid.RowIndicatorCustomDrawEventHandler(this.gridView_CustomDrawRowIndicator);
			this.gridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridView_CustomDrawCell);
			this.gridView.ColumnWidthChanged += new DevExpress.XtraGrid.Views.Base.ColumnEventHandler(this.gridView_ColumnWidthChanged);
			this.gridView.SelectionChanged += new DevExpress.Data.SelectionChangedEventHandler(this.gridView_SelectionChanged);
			this.gridView.EndSorting += new System.EventHandler(this.gridView_EndSorting);
			this.gridView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridView_FocusedRowChanged);
			this.gridView.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridView_CustomColumnSort);
			this.gridView.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this.gridView_CustomUnboundColumnData);
			this.gridView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gridView_KeyUp);
			this.gridView.DoubleClick += new System.EventHandler(this.gridView_DoubleClick);
			this.gridView.ColumnFilterChanged += new System.EventHandler(this.gridView_FilterChanged);
			// 
			// toolTipCell
			// 
			this.toolTipCell.ToolTipType = DevExpress.Utils.ToolTipType.Standard;
			this.toolTipCell.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(this.toolTipCell_GetActiveObjectInfo);
			// 
			// textBoxSearch
			// 
			this.textBoxSearch.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxSearch.Location = new System.Drawing.Point(3, 3);
			this.textBoxSearch.LookAndFeel.UseDefaultLookAndFeel = false;
			this.textBoxSearch.Name = "textBoxSearch";
			this.textBoxSearch.Size = new System.Drawing.Size(436, 21);
			this.textBoxSearch.TabIndex = 11;
			this.textBoxSearch.SearchTextChanged += new System.EventHandler(this.textBoxSearch_SearchTextChanged);
			this.textBoxSearch.EllipsisButtonClicked += new System.EventHandler(this.textBoxSearch_EllipsisButtonClicked);
			// 
			// mainSpinner
			// 
			this.mainSpinner.BackColor = System.Drawing.Color.Transparent;
			this.mainSpinner.BladeThickness = 3;
			this.mainSpinner.FirstBladeColor = System.Drawing.Color.Black;
			this.mainSpinner.InnerRadius = 12;
			this.mainSpinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
			this.mainSpinner.Location = new System.Drawing.Point(49, 49);
			this.mainSpinner.Name = "mainSpinner";
			this.mainSpinner.OuterRadius = 24;
			this.mainSpinner.Size = new System.Drawing.Size(52, 52);
			this.mainSpinner.TabIndex = 2;
			this.mainSpinner.Text = "Loading...";
			this.mainSpinner.Visible = false;
			// 
			// QuickSearchGridEx
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.mainSpinner);
			this.Controls.Add(this.layoutMain);
			this.Name = "QuickSearchGridEx";
			this.Size = new System.Drawing.Size(591, 457);
			this.layoutMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.radioGroupMode.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private DevExpress.XtraEditors.RadioGroup radioGroupMode;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView;
		private Qualara.GUI.TransparentSpinnerControl mainSpinner;
		private Common.FindPanelEx textBoxSearch;
		private DevExpress.Utils.ToolTipController toolTipCell;
		public DevExpress.XtraGrid.GridControl grid;
	}
}
