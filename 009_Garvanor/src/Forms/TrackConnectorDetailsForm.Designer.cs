namespace Garvanor.Forms
{
	partial class TrackConnectorDetailsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Garvanor.Forms.TrackConnectorDetailsForm));
            this.tabControlMain = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageBasic = new DevExpress.XtraTab.XtraTabPage();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxToLocation = new TorleNex.DevEx.TextBoxEx();
            this.textBoxToMap = new TorleNex.DevEx.TextBoxEx();
            this.textBoxToMapSet = new TorleNex.DevEx.TextBoxEx();
            this.labelTo = new System.Windows.Forms.Label();
            this.textBoxFromLocation = new TorleNex.DevEx.TextBoxEx();
            this.textBoxFromMap = new TorleNex.DevEx.TextBoxEx();
            this.textBoxFromMapSet = new TorleNex.DevEx.TextBoxEx();
            this.labelFrom = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new TorleNex.DevEx.TextBoxEx();
            this.gridQualifiers = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonZoomFrom = new DevExpress.XtraEditors.SimpleButton();
            this.buttonZoomTo = new DevExpress.XtraEditors.SimpleButton();
            this.buttonZoomBoth = new DevExpress.XtraEditors.SimpleButton();
            this.layoutOuter = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.tabControlQualifiers = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageRibbonQualifiers = new DevExpress.XtraTab.XtraTabPage();
            this.tabPageMapQualifiers = new DevExpress.XtraTab.XtraTabPage();
            this.mapQualifiersControl = new Garvanor.Controls.MapQualifiersControl();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlMain)).BeginInit();
            this.tabControlMain.SuspendLayout();
            this.tabPageBasic.SuspendLayout();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxToLocation.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxToMap.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxToMapSet.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFromLocation.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFromMap.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFromMapSet.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxName.Properties)).BeginInit();
            this.layoutOuter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlQualifiers)).BeginInit();
            this.tabControlQualifiers.SuspendLayout();
            this.tabPageRibbonQualifiers.SuspendLayout();
            this.tabPageMapQualifiers.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControlMain
            // 
            this.tabControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlMain.Location = new System.Drawing.Point(3, 3);
            this.tabControlMain.Name = "tabControlMain";
            this.tabControlMain.SelectedTabPage = this.tabPageBasic;
            this.tabControlMain.Size = new System.Drawing.Size(632, 333);
            this.tabControlMain.TabIndex = 1;
            this.tabControlMain.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageBasic});
            // 
            // tabPageBasic
            // 
            this.tabPageBasic.Controls.Add(this.layoutMain);
            this.tabPageBasic.Name = "tabPageBasic";
            this.tabPageBasic.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageBasic.Size = new System.Drawing.Size(630, 308);
            this.tabPageBasic.Text = "Basic Properties";
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 5;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.92036F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 19.11505F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 47.9646F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.Controls.Add(this.textBoxToLocation, 3, 2);
            this.layoutMain.Controls.Add(this.textBoxToMap, 2, 2);
            this.layoutMain.Controls.Add(this.textBoxToMapSet, 1, 2);
            this.layoutMain.Controls.Add(this.labelTo, 0, 2);
            this.layoutMain.Controls.Add(this.textBoxFromLocation, 3, 1);
            this.layoutMain.Controls.Add(this.textBoxFromMap, 2, 1);
            this.layoutMain.Controls.Add(this.textBoxFromMapSet, 1, 1);
            this.layoutMain.Controls.Add(this.labelFrom, 0, 1);
            this.layoutMain.Controls.Add(this.labelName, 0, 0);
            this.layoutMain.Controls.Add(this.textBoxName, 1, 0);
            this.layoutMain.Controls.Add(this.buttonZoomFrom, 4, 1);
            this.layoutMain.Controls.Add(this.buttonZoomTo, 4, 2);
            this.layoutMain.Controls.Add(this.buttonZoomBoth, 1, 3);
            this.layoutMain.Controls.Add(this.tabControlQualifiers, 0, 4);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(3, 3);
            this.layoutMain.Margin = new System.Windows.Forms.Padding(5);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 5;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Size = new System.Drawing.Size(624, 302);
            this.layoutMain.TabIndex = 0;
            // 
            // textBoxToLocation
            // 
            this.textBoxToLocation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxToLocation.Location = new System.Drawing.Point(324, 65);
            this.textBoxToLocation.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxToLocation.Name = "textBoxToLocation";
            this.textBoxToLocation.Properties.ReadOnly = true;
            this.textBoxToLocation.Size = new System.Drawing.Size(244, 20);
            this.textBoxToLocation.TabIndex = 9;
            // 
            // textBoxToMap
            // 
            this.textBoxToMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxToMap.Location = new System.Drawing.Point(223, 65);
            this.textBoxToMap.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxToMap.Name = "textBoxToMap";
            this.textBoxToMap.Properties.ReadOnly = true;
            this.textBoxToMap.Size = new System.Drawing.Size(91, 20);
            this.textBoxToMap.TabIndex = 8;
            // 
            // textBoxToMapSet
            // 
            this.textBoxToMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxToMapSet.Location = new System.Drawing.Point(49, 65);
            this.textBoxToMapSet.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxToMapSet.Name = "textBoxToMapSet";
            this.textBoxToMapSet.Properties.ReadOnly = true;
            this.textBoxToMapSet.Size = new System.Drawing.Size(164, 20);
            this.textBoxToMapSet.TabIndex = 7;
            // 
            // labelTo
            // 
            this.labelTo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTo.AutoSize = true;
            this.labelTo.Location = new System.Drawing.Point(18, 60);
            this.labelTo.Name = "labelTo";
            this.labelTo.Size = new System.Drawing.Size(23, 30);
            this.labelTo.TabIndex = 6;
            this.labelTo.Text = "To:";
            this.labelTo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxFromLocation
            // 
            this.textBoxFromLocation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxFromLocation.Location = new System.Drawing.Point(324, 35);
            this.textBoxFromLocation.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxFromLocation.Name = "textBoxFromLocation";
            this.textBoxFromLocation.Properties.ReadOnly = true;
            this.textBoxFromLocation.Size = new System.Drawing.Size(244, 20);
            this.textBoxFromLocation.TabIndex = 5;
            // 
            // textBoxFromMap
            // 
            this.textBoxFromMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxFromMap.Location = new System.Drawing.Point(223, 35);
            this.textBoxFromMap.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxFromMap.Name = "textBoxFromMap";
            this.textBoxFromMap.Properties.ReadOnly = true;
            this.textBoxFromMap.Size = new System.Drawing.Size(91, 20);
            this.textBoxFromMap.TabIndex = 4;
            // 
            // textBoxFromMapSet
            // 
            this.textBoxFromMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxFromMapSet.Location = new System.Drawing.Point(49, 35);
            this.textBoxFromMapSet.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxFromMapSet.Name = "textBoxFromMapSet";
            this.textBoxFromMapSet.Properties.ReadOnly = true;
            this.textBoxFromMapSet.Size = new System.Drawing.Size(164, 20);
            this.textBoxFromMapSet.TabIndex = 3;
            // 
            // labelFrom
            // 
            this.labelFrom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelFrom.AutoSize = true;
            this.labelFrom.Location = new System.Drawing.Point(6, 30);
            this.labelFrom.Name = "labelFrom";
            this.labelFrom.Size = new System.Drawing.Size(35, 30);
            this.labelFrom.TabIndex = 2;
            this.labelFrom.Text = "From:";
            this.labelFrom.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelName
            // 
            this.labelName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(3, 0);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 30);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "Name:";
            this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxName
            // 
            this.layoutMain.SetColumnSpan(this.textBoxName, 3);
            this.textBoxName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxName.Location = new System.Drawing.Point(49, 5);
            this.textBoxName.Margin = new System.Windows.Forms.Padding(5);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Properties.ReadOnly = true;
            this.textBoxName.Size = new System.Drawing.Size(519, 20);
            this.textBoxName.TabIndex = 1;
            // 
            // gridQualifiers
            // 
            this.gridQualifiers.CellCustomPaintHandler = null;
            this.gridQualifiers.CellStyleHandler = null;
            this.gridQualifiers.CellWidgetHandler = null;
            this.gridQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridQualifiers.EvenRowColor = System.Drawing.Color.Empty;
            this.gridQualifiers.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridQualifiers.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridQualifiers.GridSortHandler = null;
            this.gridQualifiers.Location = new System.Drawing.Point(0, 0);
            this.gridQualifiers.MaskedFieldNames = null;
            this.gridQualifiers.Name = "gridQualifiers";
            this.gridQualifiers.OddRowColor = System.Drawing.Color.Empty;
            this.gridQualifiers.RowPinHandler = null;
            this.gridQualifiers.SearchEnabled = false;
            this.gridQualifiers.SearchText = "";
            this.gridQualifiers.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridQualifiers.Size = new System.Drawing.Size(616, 153);
            this.gridQualifiers.TabIndex = 15;
            // 
            // buttonZoomFrom
            // 
            this.buttonZoomFrom.Location = new System.Drawing.Point(576, 33);
            this.buttonZoomFrom.Name = "buttonZoomFrom";
            this.buttonZoomFrom.Size = new System.Drawing.Size(44, 23);
            this.buttonZoomFrom.TabIndex = 6;
            this.buttonZoomFrom.Text = "Zoom";
            this.buttonZoomFrom.Click += new System.EventHandler(this.buttonZoomFrom_Click);
            // 
            // buttonZoomTo
            // 
            this.buttonZoomTo.Location = new System.Drawing.Point(576, 63);
            this.buttonZoomTo.Name = "buttonZoomTo";
            this.buttonZoomTo.Size = new System.Drawing.Size(44, 23);
            this.buttonZoomTo.TabIndex = 10;
            this.buttonZoomTo.Text = "Zoom";
            this.buttonZoomTo.Click += new System.EventHandler(this.buttonZoomTo_Click);
            // 
            // buttonZoomBoth
            // 
            this.buttonZoomBoth.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonZoomBoth.Location = new System.Drawing.Point(47, 93);
            this.buttonZoomBoth.Name = "buttonZoomBoth";
            this.buttonZoomBoth.Size = new System.Drawing.Size(168, 22);
            this.buttonZoomBoth.TabIndex = 13;
            this.buttonZoomBoth.Text = "Zoom both maps";
            this.buttonZoomBoth.Click += new System.EventHandler(this.buttonZoomBoth_Click);
            // 
            // layoutOuter
            // 
            this.layoutOuter.ColumnCount = 1;
            this.layoutOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutOuter.Controls.Add(this.tabControlMain, 0, 0);
            this.layoutOuter.Controls.Add(this.buttonClose, 0, 1);
            this.layoutOuter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutOuter.Location = new System.Drawing.Point(0, 0);
            this.layoutOuter.Name = "layoutOuter";
            this.layoutOuter.RowCount = 2;
            this.layoutOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutOuter.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutOuter.Size = new System.Drawing.Size(638, 368);
            this.layoutOuter.TabIndex = 2;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(281, 342);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 16;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // tabControlQualifiers
            // 
            this.layoutMain.SetColumnSpan(this.tabControlQualifiers, 5);
            this.tabControlQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlQualifiers.Location = new System.Drawing.Point(3, 121);
            this.tabControlQualifiers.Name = "tabControlQualifiers";
            this.tabControlQualifiers.SelectedTabPage = this.tabPageRibbonQualifiers;
            this.tabControlQualifiers.Size = new System.Drawing.Size(618, 178);
            this.tabControlQualifiers.TabIndex = 14;
            this.tabControlQualifiers.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageRibbonQualifiers,
            this.tabPageMapQualifiers});
            // 
            // tabPageRibbonQualifiers
            // 
            this.tabPageRibbonQualifiers.Controls.Add(this.gridQualifiers);
            this.tabPageRibbonQualifiers.Name = "tabPageRibbonQualifiers";
            this.tabPageRibbonQualifiers.Size = new System.Drawing.Size(616, 153);
            this.tabPageRibbonQualifiers.Text = "Connector Qualifiers";
            // 
            // tabPageMapQualifiers
            // 
            this.tabPageMapQualifiers.Controls.Add(this.mapQualifiersControl);
            this.tabPageMapQualifiers.Name = "tabPageMapQualifiers";
            this.tabPageMapQualifiers.Size = new System.Drawing.Size(616, 153);
            this.tabPageMapQualifiers.Text = "Connected Map Qualifiers";
            // 
            // mapQualifiersControl
            // 
            this.mapQualifiersControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapQualifiersControl.Location = new System.Drawing.Point(0, 0);
            this.mapQualifiersControl.Name = "mapQualifiersControl";
            this.mapQualifiersControl.Size = new System.Drawing.Size(616, 153);
            this.mapQualifiersControl.TabIndex = 0;
            // 
            // TrackConnectorDetailsForm
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(638, 368);
            this.Controls.Add(this.layoutOuter);
            this.IconOptions.Icon = ((System.Drawing.Icon)(resources.GetObject("TrackConnectorDetailsForm.IconOptions.Icon")));
            this.IconOptions.ShowIcon = false;
            this.Name = "TrackConnectorDetailsForm";
            this.ShowInTaskbar = false;
            this.Text = "Connector Details";
            this.Load += new System.EventHandler(this.TrackConnectorDetailsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlMain)).EndInit();
            this.tabControlMain.ResumeLayout(false);
            this.tabPageBasic.ResumeLayout(false);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxToLocation.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxToMap.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxToMapSet.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFromLocation.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFromMap.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxFromMapSet.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxName.Properties)).EndInit();
            this.layoutOuter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlQualifiers)).EndInit();
            this.tabControlQualifiers.ResumeLayout(false);
            this.tabPageRibbonQualifiers.ResumeLayout(false);
            this.tabPageMapQualifiers.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		private DevExpress.XtraTab.XtraTabControl	tabControlMain;
		private DevExpress.XtraTab.XtraTabPage		tabPageBasic;
		private System.Windows.Forms.TableLayoutPanel	layoutMain;
		private System.Windows.Forms.TableLayoutPanel	layoutOuter;
		private TorleNex.DevEx.TextBoxEx	textBoxToLocation;
		private TorleNex.DevEx.TextBoxEx	textBoxToMap;
		private TorleNex.DevEx.TextBoxEx	textBoxToMapSet;
		private System.Windows.Forms.Label	labelTo;
		private TorleNex.DevEx.TextBoxEx	textBoxFromLocation;
		private TorleNex.DevEx.TextBoxEx	textBoxFromMap;
		private TorleNex.DevEx.TextBoxEx	textBoxFromMapSet;
		private System.Windows.Forms.Label	labelFrom;
		private System.Windows.Forms.Label	labelName;
		private TorleNex.DevEx.TextBoxEx	textBoxName;
		private TorleNex.Grid.QuickSearchGridEx	gridQualifiers;
		private DevExpress.XtraEditors.SimpleButton	buttonClose;
		private DevExpress.XtraEditors.SimpleButton	buttonZoomFrom;
		private DevExpress.XtraEditors.SimpleButton	buttonZoomTo;
		private DevExpress.XtraEditors.SimpleButton	buttonZoomBoth;
		private DevExpress.XtraTab.XtraTabControl	tabControlQualifiers;
		private DevExpress.XtraTab.XtraTabPage		tabPageRibbonQualifiers;
		private DevExpress.XtraTab.XtraTabPage	tabPageMapQualifiers;
		private Garvanor.Controls.MapQualifiersControl	mapQualifiersControl;
	}
}
