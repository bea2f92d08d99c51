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
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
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
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.menuStripMain.SuspendLayout();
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
			// menuStripMain
			// 
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemFile});
			this.menuStripMain.Location = new System.Drawing.Point(0, 0);
			this.menuStripMain.Name = "menuStripMain";
			this.menuStripMain.Size = new System.Drawing.Size(1200, 24);
			this.menuStripMain.TabIndex = 0;
			// 
			// menuItemFile
			// 
			this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemExit});
			this.menuItemFile.Name = "menuItemFile";
			this.menuItemFile.Text = "&File";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Name = "menuItemExit";
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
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
			// 
			// buttonLineConnectors
			// 
			this.buttonLineConnectors.CheckOnClick = true;
			this.buttonLineConnectors.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.buttonLineConnectors.Name = "buttonLineConnectors";
			this.buttonLineConnectors.Text = "Lines";
			// 
			// buttonRibbons
			// 
			this.buttonRibbons.CheckOnClick = true;
			this.buttonRibbons.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.buttonRibbons.Name = "buttonRibbons";
			this.buttonRibbons.Text = "Ribbons";
			// 
			// statusStrip
			// 
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.statusLabel});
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
			this.tabPageQtl});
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
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1200, 800);
			this.Controls.Add(this.splitContainerMain);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.toolStripMain);
			this.Controls.Add(this.menuStripMain);
			this.MainMenuStrip = this.menuStripMain;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Garvanor";
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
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

		private System.Windows.Forms.MenuStrip menuStripMain;
		private System.Windows.Forms.ToolStripMenuItem menuItemFile;
		private System.Windows.Forms.ToolStripMenuItem menuItemExit;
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
		private System.Windows.Forms.ToolTip toolTip;
	}
}
