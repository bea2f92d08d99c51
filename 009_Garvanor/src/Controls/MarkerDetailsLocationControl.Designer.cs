namespace Garvanor.Controls
{
    partial class MarkerDetailsLocationControl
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

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.groupControlMappingQualifiers = new DevExpress.XtraEditors.GroupControl();
            this.tableMappingQualifier = new LandaNor.QualifierDispTable();
            this.groupControlGrid = new DevExpress.XtraEditors.GroupControl();
            this.layoutLocationsGrid = new System.Windows.Forms.TableLayoutPanel();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.chooseColumnsButton = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplay = new DevExpress.XtraEditors.SimpleButton();
            this.buttonMultiMap = new DevExpress.XtraEditors.SimpleButton();
            this.fieldSessionSaver = new Qualara.GUI.QuickSearchGrid.DataSourceSessionSaver();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlMappingQualifiers)).BeginInit();
            this.groupControlMappingQualifiers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlGrid)).BeginInit();
            this.groupControlGrid.SuspendLayout();
            this.layoutLocationsGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.groupControlMappingQualifiers, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.groupControlGrid, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.MinimumSize = new System.Drawing.Size(0, 150);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(645, 373);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // groupControlMappingQualifiers
            // 
            this.groupControlMappingQualifiers.Controls.Add(this.tableMappingQualifier);
            this.groupControlMappingQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlMappingQualifiers.Location = new System.Drawing.Point(3, 189);
            this.groupControlMappingQualifiers.Name = "groupControlMappingQualifiers";
            this.groupControlMappingQualifiers.Size = new System.Drawing.Size(639, 181);
            this.groupControlMappingQualifiers.TabIndex = 9;
            this.groupControlMappingQualifiers.Text = "Mapping Qualifiers";
            // 
            // tableMappingQualifier
            // 
            this.tableMappingQualifier.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableMappingQualifier.Location = new System.Drawing.Point(2, 21);
            this.tableMappingQualifier.Name = "tableMappingQualifier";
            this.tableMappingQualifier.Size = new System.Drawing.Size(635, 158);
            this.tableMappingQualifier.TabIndex = 0;
            // 
            // groupControlGrid
            // 
            this.groupControlGrid.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.groupControlGrid.Controls.Add(this.layoutLocationsGrid);
            this.groupControlGrid.Controls.Add(this.fieldSessionSaver);
            this.groupControlGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlGrid.Location = new System.Drawing.Point(3, 3);
            this.groupControlGrid.Name = "groupControlGrid";
            this.groupControlGrid.ShowCaption = false;
            this.groupControlGrid.Size = new System.Drawing.Size(639, 180);
            this.groupControlGrid.TabIndex = 10;
            // 
            // layoutLocationsGrid
            // 
            this.layoutLocationsGrid.ColumnCount = 4;
            this.layoutLocationsGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutLocationsGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutLocationsGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutLocationsGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutLocationsGrid.Controls.Add(this.grid, 0, 0);
            this.layoutLocationsGrid.Controls.Add(this.chooseColumnsButton, 2, 1);
            this.layoutLocationsGrid.Controls.Add(this.buttonDisplay, 3, 1);
            this.layoutLocationsGrid.Controls.Add(this.buttonMultiMap, 0, 1);
            this.layoutLocationsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutLocationsGrid.Location = new System.Drawing.Point(2, 2);
            this.layoutLocationsGrid.Margin = new System.Windows.Forms.Padding(0);
            this.layoutLocationsGrid.Name = "layoutLocationsGrid";
            this.layoutLocationsGrid.RowCount = 2;
            this.layoutLocationsGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutLocationsGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutLocationsGrid.Size = new System.Drawing.Size(635, 176);
            this.layoutLocationsGrid.TabIndex = 9;
            // 
            // grid
            // 
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.layoutLocationsGrid.SetColumnSpan(this.grid, 4);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.grid.GridSortHandler = null;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.LookAndFeel.UseDefaultLookAndFeel = false;
            this.grid.Margin = new System.Windows.Forms.Padding(0);
            this.grid.MaskedFieldNames = null;
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.SearchEnabled = false;
            this.grid.SearchText = "";
            this.grid.ShowAdvancedGroupPanel = false;
            this.grid.ShowModeSwitch = false;
            this.grid.Size = new System.Drawing.Size(635, 147);
            this.grid.TabIndex = 4;
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // chooseColumnsButton
            // 
            this.chooseColumnsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chooseColumnsButton.Location = new System.Drawing.Point(386, 150);
            this.chooseColumnsButton.Name = "chooseColumnsButton";
            this.chooseColumnsButton.Size = new System.Drawing.Size(120, 23);
            this.chooseColumnsButton.TabIndex = 7;
            this.chooseColumnsButton.Text = "Choose Columns...";
            this.chooseColumnsButton.Click += new System.EventHandler(this.chooseColumns_Click);
            // 
            // buttonDisplay
            // 
            this.buttonDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplay.Location = new System.Drawing.Point(512, 150);
            this.buttonDisplay.Name = "buttonDisplay";
            this.buttonDisplay.Size = new System.Drawing.Size(120, 23);
            this.buttonDisplay.TabIndex = 8;
            this.buttonDisplay.Text = "Display Map";
            this.buttonDisplay.Click += new System.EventHandler(this.buttonDisplay_Click);
            // 
            // buttonMultiMap
            // 
            this.buttonMultiMap.Enabled = false;
            this.buttonMultiMap.Image = global::Garvanor.Properties.Resources.spinner_small;
            this.buttonMultiMap.Location = new System.Drawing.Point(3, 150);
            this.buttonMultiMap.Name = "buttonMultiMap";
            this.buttonMultiMap.Size = new System.Drawing.Size(138, 23);
            this.buttonMultiMap.TabIndex = 9;
            this.buttonMultiMap.Text = "Show &MultiMap view...";
            this.buttonMultiMap.Click += new System.EventHandler(this.buttonMultiMap_Click);
            // 
            // fieldSessionSaver
            // 
            this.fieldSessionSaver.BackColor = System.Drawing.Color.Red;
            this.fieldSessionSaver.Item = null;
            this.fieldSessionSaver.Location = new System.Drawing.Point(540, 82);
            this.fieldSessionSaver.Name = "fieldSessionSaver";
            this.fieldSessionSaver.Size = new System.Drawing.Size(44, 42);
            this.fieldSessionSaver.TabIndex = 6;
            this.fieldSessionSaver.Visible = false;
            // 
            // MarkerDetailsLocationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "MarkerDetailsLocationControl";
            this.Size = new System.Drawing.Size(645, 373);
            this.Load += new System.EventHandler(this.MarkerDetailsLocationControl_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlMappingQualifiers)).EndInit();
            this.groupControlMappingQualifiers.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlGrid)).EndInit();
            this.groupControlGrid.ResumeLayout(false);
            this.layoutLocationsGrid.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private DevExpress.XtraEditors.GroupControl groupControlMappingQualifiers;
        private LandaNor.QualifierDispTable tableMappingQualifier;
        private DevExpress.XtraEditors.GroupControl groupControlGrid;
        private Qualara.GUI.QuickSearchGrid.DataSourceSessionSaver fieldSessionSaver;
        private DevExpress.XtraEditors.SimpleButton buttonDisplay;
        private DevExpress.XtraEditors.SimpleButton chooseColumnsButton;
        private System.Windows.Forms.TableLayoutPanel layoutLocationsGrid;
        private DevExpress.XtraEditors.SimpleButton buttonMultiMap;
    }
}
