namespace Garvanor
{
	partial class MainForm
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.barManager = new DevExpress.XtraBars.BarManager(this.components);
			this.barMainMenu = new DevExpress.XtraBars.Bar();
			this.barSubItemFile = new DevExpress.XtraBars.BarSubItem();
			this.barButtonOpenFile = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonFileManager = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonExit = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonSearch = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonTraitOntologyBrowser = new DevExpress.XtraBars.BarButtonItem();
			this.barSubItemBookmarks = new DevExpress.XtraBars.BarSubItem();
			this.barSubItemTools = new DevExpress.XtraBars.BarSubItem();
			this.barButtonExportTasks = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonExportMarkerDetails = new DevExpress.XtraBars.BarButtonItem();
			this.barButtonSettings = new DevExpress.XtraBars.BarButtonItem();
			this.barSubItemHelp = new DevExpress.XtraBars.BarSubItem();
			this.barButtonAbout = new DevExpress.XtraBars.BarButtonItem();
			this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
			this.toolStripMain = new System.Windows.Forms.ToolStrip();
			this.buttonHorizontalView = new System.Windows.Forms.ToolStripButton();
			this.buttonLineConnectors = new System.Windows.Forms.ToolStripButton();
			this.buttonRibbons = new System.Windows.Forms.ToolStripButton();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainerMain = new System.Windows.Forms.SplitContainer();
			this.tabControlMain = new DevExpress.XtraTab.XtraTabControl();
			this.tabPageMapAlign = new DevExpress.XtraTab.XtraTabPage();
			this.tabPageMultiMap = new DevExpress.XtraTab.XtraTabPage();
			this.tabPageSnp = new DevExpress.XtraTab.XtraTabPage();
			this.tabPageQtl = new DevExpress.XtraTab.XtraTabPage();
			this.tabPageExpression = new DevExpress.XtraTab.XtraTabPage();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
			this.toolStripMain.SuspendLayout();
			this.statusStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
			this.splitContainerMain.Panel1.SuspendLayout();
			this.splitContainerMain.Panel2.SuspendLayout();
			this.splitContainerMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tabControlMain)).BeginInit();
			this.tabControlMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// barManager
			// 
			this.barManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
			this.barMainMenu});
			this.barManager.DockControls.Add(this.barDockControlTop);
			this.barManager.Form = this;
			this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
			this.barSubItemFile,
			this.barButtonOpenFile,
			this.barButtonFileManager,
			this.barButtonExit,
			this.barButtonSearch,
			this.barButtonTraitOntologyBrowser,
			this.barSubItemBookmarks,
			this.barSubItemTools,
			this.barButtonExportTasks,
			this.barButtonExportMarkerDetails,
			this.barButtonSettings,
			this.barSubItemHelp,
			this.barButtonAbout});
			// 
			// barMainMenu
			// 
			this.barMainMenu.BarName = "Main menu";
			this.barMainMenu.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
			this.barMainMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemFile),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSearch),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonTraitOntologyBrowser),
			new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemBookmarks),
			new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemTools),
			new DevExpress.XtraBars.LinkPersistInfo(this.barSubItemHelp)});
			this.barMainMenu.OptionsBar.UseWholeRow = true;
			this.barMainMenu.Text = "Main menu";
			// 
			// barSubItemFile
			// 
			this.barSubItemFile.Caption = "&File";
			this.barSubItemFile.Name = "barSubItemFile";
			this.barSubItemFile.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonOpenFile),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonFileManager),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonExit, true)});
			// 
			// barButtonOpenFile
			// 
			this.barButtonOpenFile.Caption = "Open External Files...";
			this.barButtonOpenFile.Name = "barButtonOpenFile";
			this.barButtonOpenFile.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonOpenFile_ItemClick);
			// 
			// barButtonFileManager
			// 
			this.barButtonFileManager.Caption = "External File Manager...";
			this.barButtonFileManager.Name = "barButtonFileManager";
			this.barButtonFileManager.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonFileManager_ItemClick);
			// 
			// barButtonExit
			// 
			this.barButtonExit.Caption = "E&xit";
			this.barButtonExit.Name = "barButtonExit";
			this.barButtonExit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonExit_ItemClick);
			// 
			// barButtonSearch
			// 
			this.barButtonSearch.Caption = "&Search";
			this.barButtonSearch.Name = "barButtonSearch";
			this.barButtonSearch.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonSearch_ItemClick);
			// 
			// barButtonTraitOntologyBrowser
			// 
			this.barButtonTraitOntologyBrowser.Caption = "Trait Ontology Browser...";
			this.barButtonTraitOntologyBrowser.Name = "barButtonTraitOntologyBrowser";
			this.barButtonTraitOntologyBrowser.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonTraitOntologyBrowser_ItemClick);
			// 
			// barSubItemBookmarks
			// 
			this.barSubItemBookmarks.Caption = "&Bookmarks";
			this.barSubItemBookmarks.Name = "Bookmarks";
			// 
			// barSubItemTools
			// 
			this.barSubItemTools.Caption = "&Tools";
			this.barSubItemTools.Name = "barSubItemTools";
			this.barSubItemTools.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonExportTasks),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonExportMarkerDetails),
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonSettings, true)});
			// 
			// barButtonExportTasks
			// 
			this.barButtonExportTasks.Caption = "Export Tasks...";
			this.barButtonExportTasks.Name = "barButtonExportTasks";
			this.barButtonExportTasks.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonExportTasks_ItemClick);
			// 
			// barButtonExportMarkerDetails
			// 
			this.barButtonExportMarkerDetails.Caption = "Export Marker Details...";
			this.barButtonExportMarkerDetails.Name = "barButtonExportMarkerDetails";
			this.barButtonExportMarkerDetails.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonExportMarkerDetails_ItemClick);
			// 
			// barButtonSettings
			// 
			this.barButtonSettings.Caption = "Settings...";
			this.barButtonSettings.Name = "barButtonSettings";
			this.barButtonSettings.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonSettings_ItemClick);
			// 
			// barSubItemHelp
			// 
			this.barSubItemHelp.Caption = "&Help";
			this.barSubItemHelp.Name = "barSubItemHelp";
			this.barSubItemHelp.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
			new DevExpress.XtraBars.LinkPersistInfo(this.barButtonAbout)});
			// 
			// barButtonAbout
			// 
			this.barButtonAbout.Caption = "About...";
			this.barButtonAbout.Name = "barButtonAbout";
			this.barButtonAbout.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.barButtonAbout_ItemClick);
			// 
			// barDockControlTop
			// 
			this.barDockControlTop.CausesValidation = false;
			this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
			this.barDockControlTop.Manager = this.barManager;
			// 
			// toolStripMain
			// 
			this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.buttonHorizontalView,
			this.buttonLineConnectors,
			this.buttonRibbons});
			this.toolStripMain.Location = new System.Drawing.Point(0, 24);
			this.toolStripMain.Name = "toolStripMain";
			this.toolStripMain.Size = new System.Drawing.Size(1200, 25);
			this.toolStripMain.TabIndex = 1;
			// 
			// buttonHorizontalView
			// 
			this.buttonHorizontalView.CheckOnClick = true;
			this.buttonHorizontalView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.buttonHorizontalView.Name = "buttonHorizontalView";
			this.buttonHorizontalView.Text = "Horizontal view";
			this.buttonHorizontalView.CheckedChanged += new System.EventHandler(this.buttonHorizontalView_CheckedChanged);
			// 
			// buttonLineConnectors
			// 
			this.buttonLineConnectors.Checked = true;
			this.buttonLineConnectors.CheckOnClick = true;
			this.buttonLineConnectors.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.buttonLineConnectors.Name = "buttonLineConnectors";
			this.buttonLineConnectors.Text = "Lines";
			this.buttonLineConnectors.CheckedChanged += new System.EventHandler(this.buttonLineConnectors_CheckedChanged);
			// 
			// buttonRibbons
			// 
			this.buttonRibbons.CheckOnClick = true;
			this.buttonRibbons.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.buttonRibbons.Name = "buttonRibbons";
			this.buttonRibbons.Text = "Ribbons";
			this.buttonRibbons.CheckedChanged += new System.EventHandler(this.buttonRibbons_CheckedChanged);
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.statusLabel});
			// its height stays when the text is cleared (Mono's strip fits its items: an empty label has none)
			this.statusStrip.AutoSize = false;
			this.statusStrip.Location = new System.Drawing.Point(0, 778);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(1200, 22);
			this.statusStrip.TabIndex = 3;
			// 
			// statusLabel
			// 
			this.statusLabel.Name = "statusLabel";
			this.statusLabel.Spring = true;
			this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// splitContainerMain
			// 
			this.splitContainerMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerMain.Location = new System.Drawing.Point(0, 49);
			this.splitContainerMain.Name = "splitContainerMain";
			// 
			// splitContainerMain.Panel2
			// 
			this.splitContainerMain.Panel2.Controls.Add(this.tabControlMain);
			this.splitContainerMain.Size = new System.Drawing.Size(1200, 729);
			this.splitContainerMain.SplitterDistance = 300;
			this.splitContainerMain.TabIndex = 2;
			// 
			// tabControlMain
			// 
			this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlMain.Name = "tabControlMain";
			this.tabControlMain.TabIndex = 0;
			this.tabControlMain.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
			this.tabPageMapAlign,
			this.tabPageMultiMap,
			this.tabPageSnp,
			this.tabPageQtl,
			this.tabPageExpression});
			// 
			// tabPageMapAlign
			// 
			this.tabPageMapAlign.Name = "tabPageMapAlign";
			this.tabPageMapAlign.Text = "Map Align";
			// 
			// tabPageMultiMap
			// 
			this.tabPageMultiMap.Name = "tabPageMultiMap";
			this.tabPageMultiMap.Text = "Multi Map";
			// 
			// tabPageSnp
			// 
			this.tabPageSnp.Name = "tabPageSnp";
			this.tabPageSnp.Text = "SNP";
			// 
			// tabPageQtl
			// 
			this.tabPageQtl.Name = "tabPageQtl";
			this.tabPageQtl.Text = "QTL";
			// 
			// tabPageExpression
			// 
			this.tabPageExpression.Name = "tabPageExpression";
			this.tabPageExpression.Text = "Expression";
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1200, 800);
			this.Controls.Add(this.splitContainerMain);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.toolStripMain);
			this.Controls.Add(this.barDockControlTop);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Garvanor";
			((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
			this.toolStripMain.ResumeLayout(false);
			this.toolStripMain.PerformLayout();
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.splitContainerMain.Panel1.ResumeLayout(false);
			this.splitContainerMain.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
			this.splitContainerMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tabControlMain)).EndInit();
			this.tabControlMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private DevExpress.XtraBars.BarManager barManager;
		private DevExpress.XtraBars.Bar barMainMenu;
		private DevExpress.XtraBars.BarSubItem barSubItemFile;
		private DevExpress.XtraBars.BarButtonItem barButtonOpenFile;
		private DevExpress.XtraBars.BarButtonItem barButtonFileManager;
		private DevExpress.XtraBars.BarButtonItem barButtonExit;
		private DevExpress.XtraBars.BarButtonItem barButtonSearch;
		private DevExpress.XtraBars.BarButtonItem barButtonTraitOntologyBrowser;
		private DevExpress.XtraBars.BarSubItem barSubItemBookmarks;
		private DevExpress.XtraBars.BarSubItem barSubItemTools;
		private DevExpress.XtraBars.BarButtonItem barButtonExportTasks;
		private DevExpress.XtraBars.BarButtonItem barButtonExportMarkerDetails;
		private DevExpress.XtraBars.BarButtonItem barButtonSettings;
		private DevExpress.XtraBars.BarSubItem barSubItemHelp;
		private DevExpress.XtraBars.BarButtonItem barButtonAbout;
		private DevExpress.XtraBars.BarDockControl barDockControlTop;
		private System.Windows.Forms.ToolStrip toolStripMain;
		private System.Windows.Forms.ToolStripButton buttonHorizontalView;
		private System.Windows.Forms.ToolStripButton buttonLineConnectors;
		private System.Windows.Forms.ToolStripButton buttonRibbons;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel statusLabel;
		private System.Windows.Forms.SplitContainer splitContainerMain;
		private DevExpress.XtraTab.XtraTabControl tabControlMain;
		private DevExpress.XtraTab.XtraTabPage tabPageMapAlign;
		public DevExpress.XtraTab.XtraTabPage tabPageMultiMap;
		private DevExpress.XtraTab.XtraTabPage tabPageSnp;
		private DevExpress.XtraTab.XtraTabPage tabPageQtl;
		private DevExpress.XtraTab.XtraTabPage tabPageExpression;
		private System.Windows.Forms.ToolTip toolTip;
	}
}
