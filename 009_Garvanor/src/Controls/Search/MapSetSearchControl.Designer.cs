namespace Garvanor.Controls.Search {
  partial class MapSetSearchControl {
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

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapSetSearchControl));
      this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
      this.searchField = new SearchField();
      this.labelPrompt = new DevExpress.XtraEditors.LabelControl();
      this.groupBoxOptions = new DevExpress.XtraEditors.GroupControl();
      this.radioGroupSearchBy = new DevExpress.XtraEditors.RadioGroup();
      this.groupBoxResult = new DevExpress.XtraEditors.GroupControl();
      this.layoutResults = new System.Windows.Forms.TableLayoutPanel();
      this.buttonCopy = new DevExpress.XtraEditors.SimpleButton();
      this.buttonChooseColumns = new DevExpress.XtraEditors.SimpleButton();
      this.gridResults = new TorleNex.Grid.QuickSearchGridEx();
      this.buttonFindMaps = new DevExpress.XtraEditors.SimpleButton();
      this.buttonShowMapSet = new DevExpress.XtraEditors.SimpleButton();
      this.panelResult = new DevExpress.XtraEditors.PanelControl();
      this.labelResult = new DevExpress.XtraEditors.LabelControl();
      this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
      this.layoutMain.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.groupBoxOptions)).BeginInit();
      this.groupBoxOptions.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.radioGroupSearchBy.Properties)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.groupBoxResult)).BeginInit();
      this.groupBoxResult.SuspendLayout();
      this.layoutResults.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.panelResult)).BeginInit();
      this.panelResult.SuspendLayout();
      this.SuspendLayout();
      // 
      // layoutMain
      // 
      this.layoutMain.ColumnCount = 2;
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutMain.Controls.Add(this.searchField, 1, 0);
      this.layoutMain.Controls.Add(this.labelPrompt, 0, 0);
      this.layoutMain.Controls.Add(this.groupBoxOptions, 1, 1);
      this.layoutMain.Controls.Add(this.groupBoxResult, 0, 2);
      this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutMain.Location = new System.Drawing.Point(0, 0);
      this.layoutMain.Name = "layoutMain";
      this.layoutMain.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
      this.layoutMain.RowCount = 3;
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 17.61905F));
      this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 82.38095F));
      this.layoutMain.Size = new System.Drawing.Size(743, 466);
      this.layoutMain.TabIndex = 2;
      // 
      // searchField
      // 
      this.searchField.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.searchField.AutoSetButtonText = false;
      this.searchField.Busy = false;
      this.searchField.Keywords = ((System.Collections.Generic.IList<string>)(resources.GetObject("searchField.Keywords")));
      this.searchField.Location = new System.Drawing.Point(57, 0);
      this.searchField.Margin = new System.Windows.Forms.Padding(0);
      this.searchField.Name = "searchField";
      this.searchField.Size = new System.Drawing.Size(683, 46);
      this.searchField.TabIndex = 1;
      // 
      // labelPrompt
      // 
      this.labelPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.labelPrompt.Location = new System.Drawing.Point(3, 3);
      this.labelPrompt.Name = "labelPrompt";
      this.labelPrompt.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
      this.labelPrompt.Size = new System.Drawing.Size(51, 16);
      this.labelPrompt.TabIndex = 2;
      this.labelPrompt.Text = "Keywords:";
      // 
      // groupBoxOptions
      // 
      this.groupBoxOptions.Controls.Add(this.radioGroupSearchBy);
      this.groupBoxOptions.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxOptions.Location = new System.Drawing.Point(60, 49);
      this.groupBoxOptions.Name = "groupBoxOptions";
      this.groupBoxOptions.Size = new System.Drawing.Size(677, 68);
      this.groupBoxOptions.TabIndex = 6;
      this.groupBoxOptions.Text = "Search by:";
      // 
      // radioGroupSearchBy
      // 
      this.radioGroupSearchBy.Dock = System.Windows.Forms.DockStyle.Fill;
      this.radioGroupSearchBy.EditValue = "Name";
      this.radioGroupSearchBy.Location = new System.Drawing.Point(2, 20);
      this.radioGroupSearchBy.MinimumSize = new System.Drawing.Size(300, 45);
      this.radioGroupSearchBy.Name = "radioGroupSearchBy";
      this.radioGroupSearchBy.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
      this.radioGroupSearchBy.Properties.Appearance.Options.UseBackColor = true;
      this.radioGroupSearchBy.Properties.Columns = 1;
      this.radioGroupSearchBy.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Name", "Name"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Accession", "Accession")});
      this.radioGroupSearchBy.Size = new System.Drawing.Size(673, 46);
      this.radioGroupSearchBy.TabIndex = 0;
      this.radioGroupSearchBy.SelectedIndexChanged += new System.EventHandler(this.radioGroupSearchBy_SelectedIndexChanged);
      // 
      // groupBoxResult
      // 
      this.layoutMain.SetColumnSpan(this.groupBoxResult, 2);
      this.groupBoxResult.Controls.Add(this.layoutResults);
      this.groupBoxResult.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxResult.Location = new System.Drawing.Point(3, 123);
      this.groupBoxResult.Name = "groupBoxResult";
      this.groupBoxResult.Size = new System.Drawing.Size(734, 340);
      this.groupBoxResult.TabIndex = 7;
      this.groupBoxResult.Text = "Result";
      // 
      // layoutResults
      // 
      this.layoutResults.ColumnCount = 4;
      this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
      this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
      this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
      this.layoutResults.Controls.Add(this.buttonCopy, 3, 0);
      this.layoutResults.Controls.Add(this.buttonChooseColumns, 2, 0);
      this.layoutResults.Controls.Add(this.gridResults, 0, 1);
      this.layoutResults.Controls.Add(this.buttonFindMaps, 2, 2);
      this.layoutResults.Controls.Add(this.buttonShowMapSet, 3, 2);
      this.layoutResults.Controls.Add(this.panelResult, 0, 0);
      this.layoutResults.Dock = System.Windows.Forms.DockStyle.Fill;
      this.layoutResults.Location = new System.Drawing.Point(2, 20);
      this.layoutResults.Name = "layoutResults";
      this.layoutResults.RowCount = 3;
      this.layoutResults.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutResults.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.layoutResults.RowStyles.Add(new System.Windows.Forms.RowStyle());
      this.layoutResults.Size = new System.Drawing.Size(730, 318);
      this.layoutResults.TabIndex = 8;
      // 
      // buttonCopy
      // 
      this.buttonCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonCopy.Location = new System.Drawing.Point(593, 3);
      this.buttonCopy.Name = "buttonCopy";
      this.buttonCopy.Size = new System.Drawing.Size(134, 23);
      this.buttonCopy.TabIndex = 7;
      this.buttonCopy.Text = "Copy results to clipboard";
      this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
      // 
      // buttonChooseColumns
      // 
      this.buttonChooseColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonChooseColumns.Location = new System.Drawing.Point(473, 3);
      this.buttonChooseColumns.Name = "buttonChooseColumns";
      this.buttonChooseColumns.Size = new System.Drawing.Size(114, 23);
      this.buttonChooseColumns.TabIndex = 6;
      this.buttonChooseColumns.Text = "Choose columns...";
      this.buttonChooseColumns.Click += new System.EventHandler(this.buttonChooseColumns_Click);
      // 
      // gridResults
      // 
      this.gridResults.CellCustomPaintHandler = null;
      this.gridResults.CellStyleHandler = null;
      this.gridResults.CellWidgetHandler = null;
      this.layoutResults.SetColumnSpan(this.gridResults, 4);
      this.gridResults.Dock = System.Windows.Forms.DockStyle.Fill;
      this.gridResults.EvenRowColor = System.Drawing.Color.Empty;
      this.gridResults.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
      this.gridResults.GridSortHandler = null;
      this.gridResults.Location = new System.Drawing.Point(3, 32);
      this.gridResults.MaskedFieldNames = null;
      this.gridResults.MultiSelect = false;
      this.gridResults.Name = "gridResults";
      this.gridResults.OddRowColor = System.Drawing.Color.Empty;
      this.gridResults.RowPinHandler = null;
      this.gridResults.SearchText = "";
      this.gridResults.Size = new System.Drawing.Size(724, 254);
      this.gridResults.TabIndex = 8;
      this.gridResults.SelectionChanged += new System.EventHandler(this.gridResults_SelectionChanged);
      // 
      // buttonFindMaps
      // 
      this.buttonFindMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonFindMaps.Location = new System.Drawing.Point(473, 292);
      this.buttonFindMaps.Name = "buttonFindMaps";
      this.buttonFindMaps.Size = new System.Drawing.Size(114, 23);
      this.buttonFindMaps.TabIndex = 9;
      this.buttonFindMaps.Text = "&Find maps...";
      this.buttonFindMaps.Visible = false;
      this.buttonFindMaps.Click += new System.EventHandler(this.buttonFindMaps_Click);
      // 
      // buttonShowMapSet
      // 
      this.buttonShowMapSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
      this.buttonShowMapSet.Location = new System.Drawing.Point(593, 292);
      this.buttonShowMapSet.Name = "buttonShowMapSet";
      this.buttonShowMapSet.Size = new System.Drawing.Size(134, 23);
      this.buttonShowMapSet.TabIndex = 10;
      this.buttonShowMapSet.Text = "&Navigate to Map Set";
      this.buttonShowMapSet.Click += new System.EventHandler(this.buttonShowMapSet_Click);
      // 
      // panelResult
      // 
      this.panelResult.AutoSize = true;
      this.panelResult.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
      this.panelResult.Controls.Add(this.labelResult);
      this.panelResult.Controls.Add(this.hyperlinkLabelControlErrors);
      this.panelResult.Location = new System.Drawing.Point(3, 3);
      this.panelResult.Name = "panelResult";
      this.panelResult.Size = new System.Drawing.Size(200, 19);
      this.panelResult.TabIndex = 12;
      // 
      // labelResult
      // 
      this.labelResult.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.labelResult.Location = new System.Drawing.Point(0, 2);
      this.labelResult.Name = "labelResult";
      this.labelResult.Size = new System.Drawing.Size(30, 13);
      this.labelResult.TabIndex = 11;
      this.labelResult.Text = "Result";
      // 
      // hyperlinkLabelControlErrors
      // 
      this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.Left;
      this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
      this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(0, 2);
      this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
      this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(109, 13);
      this.hyperlinkLabelControlErrors.TabIndex = 12;
      this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControl1";
      // 
      // MapSetSearchControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.layoutMain);
      this.Name = "MapSetSearchControl";
      this.Size = new System.Drawing.Size(743, 466);
      this.Load += new System.EventHandler(this.MapSetSearchControl_Load);
      this.layoutMain.ResumeLayout(false);
      this.layoutMain.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.groupBoxOptions)).EndInit();
      this.groupBoxOptions.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.radioGroupSearchBy.Properties)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.groupBoxResult)).EndInit();
      this.groupBoxResult.ResumeLayout(false);
      this.layoutResults.ResumeLayout(false);
      this.layoutResults.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.panelResult)).EndInit();
      this.panelResult.ResumeLayout(false);
      this.panelResult.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private SearchField searchField;
    private System.Windows.Forms.TableLayoutPanel layoutMain;
    private DevExpress.XtraEditors.LabelControl labelPrompt;
    private System.Windows.Forms.TableLayoutPanel layoutResults;
    private DevExpress.XtraEditors.SimpleButton buttonCopy;
    private DevExpress.XtraEditors.SimpleButton buttonChooseColumns;
    private TorleNex.Grid.QuickSearchGridEx gridResults;
    private DevExpress.XtraEditors.SimpleButton buttonFindMaps;
    private DevExpress.XtraEditors.SimpleButton buttonShowMapSet;
    private DevExpress.XtraEditors.GroupControl groupBoxOptions;
    private DevExpress.XtraEditors.RadioGroup radioGroupSearchBy;
    private DevExpress.XtraEditors.LabelControl labelResult;
    private DevExpress.XtraEditors.GroupControl groupBoxResult;
    private DevExpress.XtraEditors.PanelControl panelResult;
    private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
  }
}
