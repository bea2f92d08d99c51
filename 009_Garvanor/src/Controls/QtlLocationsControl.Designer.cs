namespace Garvanor.Controls
{
	partial class QtlLocationsControl
	{
		private System.ComponentModel.IContainer components = null;
		private DevExpress.XtraEditors.GroupControl groupControlQtlLocations;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private DevExpress.XtraEditors.GroupControl groupControlLocationQualifiers;
		private LandaNor.QualifierDispTable tableMappingQualifier;
		private DevExpress.XtraEditors.SimpleButton buttonDisplayMap;
		private TorleNex.Grid.QuickSearchGridEx dataGridViewLocation;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.groupControlQtlLocations = new DevExpress.XtraEditors.GroupControl();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.buttonDisplayMap = new DevExpress.XtraEditors.SimpleButton();
			this.dataGridViewLocation = new TorleNex.Grid.QuickSearchGridEx();
			this.groupControlLocationQualifiers = new DevExpress.XtraEditors.GroupControl();
			this.tableMappingQualifier = new LandaNor.QualifierDispTable();
			this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
			((System.ComponentModel.ISupportInitialize)(this.groupControlQtlLocations)).BeginInit();
			this.groupControlQtlLocations.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupControlLocationQualifiers)).BeginInit();
			this.groupControlLocationQualifiers.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
			this.splitContainerControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupControlQtlLocations
			// 
			this.groupControlQtlLocations.Controls.Add(this.tableLayoutPanel1);
			this.groupControlQtlLocations.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupControlQtlLocations.Location = new System.Drawing.Point(0, 0);
			this.groupControlQtlLocations.Name = "groupControlQtlLocations";
			this.groupControlQtlLocations.Size = new System.Drawing.Size(546, 287);
			this.groupControlQtlLocations.TabIndex = 1;
			this.groupControlQtlLocations.Text = "QTL Locations";
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.buttonDisplayMap, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.dataGridViewLocation, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 20);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(542, 265);
			this.tableLayoutPanel1.TabIndex = 3;
			// 
			// buttonDisplayMap
			// 
			this.buttonDisplayMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDisplayMap.Location = new System.Drawing.Point(439, 239);
			this.buttonDisplayMap.Name = "buttonDisplayMap";
			this.buttonDisplayMap.Size = new System.Drawing.Size(100, 23);
			this.buttonDisplayMap.TabIndex = 1;
			this.buttonDisplayMap.Text = "Display Map";
			this.buttonDisplayMap.Click += new System.EventHandler(this.buttonDisplayMap_Click);
			// 
			// dataGridViewLocation
			// 
			this.dataGridViewLocation.AutoFitColumnsOnFieldChange = false;
			this.dataGridViewLocation.CellCustomPaintHandler = null;
			this.dataGridViewLocation.CellStyleHandler = null;
			this.dataGridViewLocation.CellWidgetHandler = null;
			this.dataGridViewLocation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridViewLocation.EvenRowColor = System.Drawing.Color.Empty;
			this.dataGridViewLocation.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
			this.dataGridViewLocation.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
			this.dataGridViewLocation.GridSortHandler = null;
			this.dataGridViewLocation.Location = new System.Drawing.Point(3, 3);
			this.dataGridViewLocation.MaskedFieldNames = null;
			this.dataGridViewLocation.MultiSelect = false;
			this.dataGridViewLocation.Name = "dataGridViewLocation";
			this.dataGridViewLocation.OddRowColor = System.Drawing.Color.Empty;
			this.dataGridViewLocation.RowPinHandler = null;
			this.dataGridViewLocation.SearchEnabled = false;
			this.dataGridViewLocation.SearchText = "";
			this.dataGridViewLocation.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
			this.dataGridViewLocation.ShowModeSwitch = false;
			this.dataGridViewLocation.Size = new System.Drawing.Size(536, 230);
			this.dataGridViewLocation.TabIndex = 1;
			this.dataGridViewLocation.UseAdvancedColumnAutoFit = true;
			this.dataGridViewLocation.SelectionChanged += new System.EventHandler(this.dataGridViewLocation1_SelectionChanged);
			// 
			// groupControlLocationQualifiers
			// 
			this.groupControlLocationQualifiers.Controls.Add(this.tableMappingQualifier);
			this.groupControlLocationQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupControlLocationQualifiers.Location = new System.Drawing.Point(0, 0);
			this.groupControlLocationQualifiers.Name = "groupControlLocationQualifiers";
			this.groupControlLocationQualifiers.Size = new System.Drawing.Size(546, 205);
			this.groupControlLocationQualifiers.TabIndex = 2;
			this.groupControlLocationQualifiers.Text = "Location Qualifiers";
			// 
			// tableMappingQualifier
			// 
			this.tableMappingQualifier.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableMappingQualifier.Location = new System.Drawing.Point(2, 20);
			this.tableMappingQualifier.Name = "tableMappingQualifier";
			this.tableMappingQualifier.Size = new System.Drawing.Size(542, 183);
			this.tableMappingQualifier.TabIndex = 1;
			// 
			// splitContainerControl
			// 
			this.splitContainerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl.Horizontal = false;
			this.splitContainerControl.Location = new System.Drawing.Point(0, 0);
			this.splitContainerControl.Name = "splitContainerControl";
			this.splitContainerControl.Panel1.Controls.Add(this.groupControlQtlLocations);
			this.splitContainerControl.Panel1.Text = "Panel1";
			this.splitContainerControl.Panel2.Controls.Add(this.groupControlLocationQualifiers);
			this.splitContainerControl.Panel2.Text = "Panel2";
			this.splitContainerControl.Size = new System.Drawing.Size(546, 497);
			this.splitContainerControl.SplitterPosition = 287;
			this.splitContainerControl.TabIndex = 2;
			this.splitContainerControl.Text = "splitContainerControl1";
			// 
			// QtlLocationsControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerControl);
			this.Name = "QtlLocationsControl";
			this.Size = new System.Drawing.Size(546, 497);
			((System.ComponentModel.ISupportInitialize)(this.groupControlQtlLocations)).EndInit();
			this.groupControlQtlLocations.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.groupControlLocationQualifiers)).EndInit();
			this.groupControlLocationQualifiers.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
			this.splitContainerControl.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
