namespace Garvanor.Controls.Search
{
    partial class MarkerSearchControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkerSearchControl));
            this.checkBoxSearchQual = new TorleNex.DevEx.CheckBoxEx();
            this.buttonChooseColumns = new DevExpress.XtraEditors.SimpleButton();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonExportNew = new DevExpress.XtraEditors.SimpleButton();
            this.buttonCopy = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplayClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDisplay = new DevExpress.XtraEditors.SimpleButton();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.searchField = new SearchField();
            this.labelKeywords = new DevExpress.XtraEditors.LabelControl();
            this.groupBoxOptions = new DevExpress.XtraEditors.GroupControl();
            this.layoutOptions = new System.Windows.Forms.TableLayoutPanel();
            this.listSelectionMarkerType = new ListSelectionControl();
            this.listSelectionMapType = new ListSelectionControl();
            this.labelMapSet = new DevExpress.XtraEditors.LabelControl();
            this.labelMapType = new DevExpress.XtraEditors.LabelControl();
            this.labelMarkerType = new DevExpress.XtraEditors.LabelControl();
            this.mapSetSelectionControl = new MapSetSelectionControl();
            this.buttonClear = new DevExpress.XtraEditors.SimpleButton();
            this.groupBoxResult = new DevExpress.XtraEditors.GroupControl();
            this.layoutResults = new System.Windows.Forms.TableLayoutPanel();
            this.panelResult = new DevExpress.XtraEditors.PanelControl();
            this.labelResult = new DevExpress.XtraEditors.LabelControl();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxSearchQual.Properties)).BeginInit();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxOptions)).BeginInit();
            this.groupBoxOptions.SuspendLayout();
            this.layoutOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxResult)).BeginInit();
            this.groupBoxResult.SuspendLayout();
            this.layoutResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelResult)).BeginInit();
            this.panelResult.SuspendLayout();
            this.SuspendLayout();
            // 
            // checkBoxSearchQual
            // 
            this.checkBoxSearchQual.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxSearchQual.Location = new System.Drawing.Point(113, 3);
            this.checkBoxSearchQual.Name = "checkBoxSearchQual";
            this.checkBoxSearchQual.Properties.Caption = "Also search in Qualifiers";
            this.checkBoxSearchQual.Size = new System.Drawing.Size(494, 19);
            this.checkBoxSearchQual.TabIndex = 1;
            this.checkBoxSearchQual.CheckedChanged += new System.EventHandler(this.checkBoxSearchQual_CheckedChanged);
            // 
            // buttonChooseColumns
            // 
            this.buttonChooseColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonChooseColumns.Location = new System.Drawing.Point(353, 3);
            this.buttonChooseColumns.Name = "buttonChooseColumns";
            this.buttonChooseColumns.Size = new System.Drawing.Size(114, 23);
            this.buttonChooseColumns.TabIndex = 7;
            this.buttonChooseColumns.Text = "Choose columns...";
            this.buttonChooseColumns.Click += new System.EventHandler(this.buttonChooseColumns_Click);
            // 
            // grid
            // 
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.layoutResults.SetColumnSpan(this.grid, 4);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.grid.GridSortHandler = null;
            this.grid.Location = new System.Drawing.Point(3, 34);
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.MaskedFieldNames = null;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.RowPinHandler = null;
            this.grid.SearchEnabled = false;
            this.grid.SearchText = "";
            this.grid.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.Size = new System.Drawing.Size(604, 362);
            this.grid.TabIndex = 9;
            this.grid.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.grid_CellLinkClicked);
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // buttonExportNew
            // 
            this.buttonExportNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExportNew.Location = new System.Drawing.Point(233, 3);
            this.buttonExportNew.Name = "buttonExportNew";
            this.buttonExportNew.Size = new System.Drawing.Size(114, 23);
            this.buttonExportNew.TabIndex = 8;
            this.buttonExportNew.Text = "Export results";
            this.buttonExportNew.Click += new System.EventHandler(this.buttonExportNew_Click);
            // 
            // buttonCopy
            // 
            this.buttonCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCopy.Location = new System.Drawing.Point(473, 3);
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.Size = new System.Drawing.Size(134, 23);
            this.buttonCopy.TabIndex = 8;
            this.buttonCopy.Text = "Copy results to clipboard";
            this.buttonCopy.Click += new System.EventHandler(this.buttonCopy_Click);
            // 
            // buttonDisplayClose
            // 
            this.buttonDisplayClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayClose.Location = new System.Drawing.Point(473, 403);
            this.buttonDisplayClose.Name = "buttonDisplayClose";
            this.buttonDisplayClose.Size = new System.Drawing.Size(134, 23);
            this.buttonDisplayClose.TabIndex = 11;
            this.buttonDisplayClose.Text = "Display Map && Close";
            this.buttonDisplayClose.Click += new System.EventHandler(this.buttonDisplayClose_Click);
            // 
            // buttonDisplay
            // 
            this.buttonDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplay.Location = new System.Drawing.Point(353, 403);
            this.buttonDisplay.Name = "buttonDisplay";
            this.buttonDisplay.Size = new System.Drawing.Size(114, 23);
            this.buttonDisplay.TabIndex = 10;
            this.buttonDisplay.Text = "Display Map";
            this.buttonDisplay.Click += new System.EventHandler(this.buttonDisplay_Click);
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 2;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 116F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.searchField, 1, 0);
            this.layoutMain.Controls.Add(this.labelKeywords, 0, 0);
            this.layoutMain.Controls.Add(this.groupBoxOptions, 0, 2);
            this.layoutMain.Controls.Add(this.groupBoxResult, 0, 3);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 4;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 28F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(620, 652);
            this.layoutMain.TabIndex = 6;
            // 
            // searchField
            // 
            this.searchField.AutoSetButtonText = false;
            this.searchField.Busy = false;
            this.searchField.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchField.Keywords = ((System.Collections.Generic.IList<string>)(resources.GetObject("searchField.Keywords")));
            this.searchField.Location = new System.Drawing.Point(119, 4);
            this.searchField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.searchField.Name = "searchField";
            this.layoutMain.SetRowSpan(this.searchField, 2);
            this.searchField.Size = new System.Drawing.Size(498, 48);
            this.searchField.TabIndex = 1;
            // 
            // labelKeywords
            // 
            this.labelKeywords.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelKeywords.Location = new System.Drawing.Point(31, 7);
            this.labelKeywords.Name = "labelKeywords";
            this.labelKeywords.Size = new System.Drawing.Size(82, 13);
            this.labelKeywords.TabIndex = 0;
            this.labelKeywords.Text = "Marker Keyword:";
            // 
            // groupBoxOptions
            // 
            this.layoutMain.SetColumnSpan(this.groupBoxOptions, 2);
            this.groupBoxOptions.Controls.Add(this.layoutOptions);
            this.groupBoxOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxOptions.Location = new System.Drawing.Point(3, 59);
            this.groupBoxOptions.MinimumSize = new System.Drawing.Size(400, 132);
            this.groupBoxOptions.Name = "groupBoxOptions";
            this.groupBoxOptions.Size = new System.Drawing.Size(614, 132);
            this.groupBoxOptions.TabIndex = 2;
            this.groupBoxOptions.Text = "Options";
            // 
            // layoutOptions
            // 
            this.layoutOptions.ColumnCount = 2;
            this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutOptions.Controls.Add(this.listSelectionMarkerType, 1, 3);
            this.layoutOptions.Controls.Add(this.listSelectionMapType, 1, 2);
            this.layoutOptions.Controls.Add(this.checkBoxSearchQual, 1, 0);
            this.layoutOptions.Controls.Add(this.labelMapSet, 0, 1);
            this.layoutOptions.Controls.Add(this.labelMapType, 0, 2);
            this.layoutOptions.Controls.Add(this.labelMarkerType, 0, 3);
            this.layoutOptions.Controls.Add(this.mapSetSelectionControl, 1, 1);
            this.layoutOptions.Controls.Add(this.buttonClear, 0, 0);
            this.layoutOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutOptions.Location = new System.Drawing.Point(2, 20);
            this.layoutOptions.Name = "layoutOptions";
            this.layoutOptions.RowCount = 4;
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutOptions.Size = new System.Drawing.Size(610, 110);
            this.layoutOptions.TabIndex = 0;
            // 
            // listSelectionMarkerType
            // 
            this.listSelectionMarkerType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listSelectionMarkerType.Location = new System.Drawing.Point(113, 82);
            this.listSelectionMarkerType.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.listSelectionMarkerType.Name = "listSelectionMarkerType";
            this.listSelectionMarkerType.Size = new System.Drawing.Size(494, 27);
            this.listSelectionMarkerType.TabIndex = 4;
            this.listSelectionMarkerType.Title = "Marker Types";
            this.listSelectionMarkerType.ItemsSelected += new System.EventHandler(this.mapSetSelectionControl_ItemsSelected);
            // 
            // listSelectionMapType
            // 
            this.listSelectionMapType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listSelectionMapType.Location = new System.Drawing.Point(113, 54);
            this.listSelectionMapType.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.listSelectionMapType.Name = "listSelectionMapType";
            this.listSelectionMapType.Size = new System.Drawing.Size(494, 26);
            this.listSelectionMapType.TabIndex = 3;
            this.listSelectionMapType.Title = "Map Types";
            this.listSelectionMapType.ItemsSelected += new System.EventHandler(this.mapSetSelectionControl_ItemsSelected);
            // 
            // labelMapSet
            // 
            this.labelMapSet.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMapSet.Location = new System.Drawing.Point(64, 32);
            this.labelMapSet.Name = "labelMapSet";
            this.labelMapSet.Size = new System.Drawing.Size(43, 13);
            this.labelMapSet.TabIndex = 2;
            this.labelMapSet.Text = "Map Set:";
            // 
            // labelMapType
            // 
            this.labelMapType.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMapType.Location = new System.Drawing.Point(56, 60);
            this.labelMapType.Name = "labelMapType";
            this.labelMapType.Size = new System.Drawing.Size(51, 13);
            this.labelMapType.TabIndex = 3;
            this.labelMapType.Text = "Map Type:";
            // 
            // labelMarkerType
            // 
            this.labelMarkerType.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelMarkerType.Location = new System.Drawing.Point(43, 89);
            this.labelMarkerType.Name = "labelMarkerType";
            this.labelMarkerType.Size = new System.Drawing.Size(64, 13);
            this.labelMarkerType.TabIndex = 4;
            this.labelMarkerType.Text = "Marker Type:";
            // 
            // mapSetSelectionControl
            // 
            this.mapSetSelectionControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetSelectionControl.EmptyText = Any;
            this.mapSetSelectionControl.Location = new System.Drawing.Point(113, 26);
            this.mapSetSelectionControl.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.mapSetSelectionControl.MultiSelect = false;
            this.mapSetSelectionControl.Name = "mapSetSelectionControl";
            this.mapSetSelectionControl.Size = new System.Drawing.Size(494, 26);
            this.mapSetSelectionControl.TabIndex = 5;
            this.mapSetSelectionControl.Title = "Map Set";
            this.mapSetSelectionControl.ItemsSelected += new System.EventHandler(this.mapSetSelectionControl_ItemsSelected);
            // 
            // buttonClear
            // 
            this.buttonClear.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.buttonClear.Location = new System.Drawing.Point(3, 3);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(39, 19);
            this.buttonClear.TabIndex = 6;
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // groupBoxResult
            // 
            this.layoutMain.SetColumnSpan(this.groupBoxResult, 2);
            this.groupBoxResult.Controls.Add(this.layoutResults);
            this.groupBoxResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxResult.Location = new System.Drawing.Point(3, 197);
            this.groupBoxResult.Name = "groupBoxResult";
            this.groupBoxResult.Size = new System.Drawing.Size(614, 452);
            this.groupBoxResult.TabIndex = 3;
            this.groupBoxResult.Text = "Result";
            // 
            // layoutResults
            // 
            this.layoutResults.ColumnCount = 4;
            this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.layoutResults.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.layoutResults.Controls.Add(this.grid, 0, 1);
            this.layoutResults.Controls.Add(this.buttonChooseColumns, 2, 0);
            this.layoutResults.Controls.Add(this.buttonExportNew, 1, 0);
            this.layoutResults.Controls.Add(this.buttonCopy, 3, 0);
            this.layoutResults.Controls.Add(this.buttonDisplayClose, 3, 2);
            this.layoutResults.Controls.Add(this.buttonDisplay, 2, 2);
            this.layoutResults.Controls.Add(this.panelResult, 0, 0);
            this.layoutResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutResults.Location = new System.Drawing.Point(2, 20);
            this.layoutResults.Name = "layoutResults";
            this.layoutResults.RowCount = 3;
            this.layoutResults.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.layoutResults.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutResults.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.layoutResults.Size = new System.Drawing.Size(610, 430);
            this.layoutResults.TabIndex = 0;
            // 
            // panelResult
            // 
            this.panelResult.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelResult.Controls.Add(this.labelResult);
            this.panelResult.Controls.Add(this.hyperlinkLabelControlErrors);
            this.panelResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelResult.Location = new System.Drawing.Point(3, 3);
            this.panelResult.Name = "panelResult";
            this.panelResult.Size = new System.Drawing.Size(224, 24);
            this.panelResult.TabIndex = 14;
            // 
            // labelResult
            // 
            this.labelResult.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelResult.Location = new System.Drawing.Point(3, 5);
            this.labelResult.Name = "labelResult";
            this.labelResult.Size = new System.Drawing.Size(30, 13);
            this.labelResult.TabIndex = 12;
            this.labelResult.Text = "Result";
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(3, 5);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(109, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 13;
            this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControl1";
            // 
            // MarkerSearchControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.layoutMain);
            this.Name = "MarkerSearchControl";
            this.Size = new System.Drawing.Size(620, 652);
            this.Load += new System.EventHandler(this.MarkerSearchControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxSearchQual.Properties)).EndInit();
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxOptions)).EndInit();
            this.groupBoxOptions.ResumeLayout(false);
            this.layoutOptions.ResumeLayout(false);
            this.layoutOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxResult)).EndInit();
            this.groupBoxResult.ResumeLayout(false);
            this.layoutResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelResult)).EndInit();
            this.panelResult.ResumeLayout(false);
            this.panelResult.PerformLayout();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.SimpleButton buttonDisplay;
        private TorleNex.DevEx.CheckBoxEx checkBoxSearchQual;
        private DevExpress.XtraEditors.SimpleButton buttonDisplayClose;
        private ListSelectionControl listSelectionMarkerType;
        private ListSelectionControl listSelectionMapType;
        private DevExpress.XtraEditors.SimpleButton buttonCopy;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private DevExpress.XtraEditors.SimpleButton buttonChooseColumns;
        private DevExpress.XtraEditors.SimpleButton buttonExportNew;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private SearchField searchField;
        private DevExpress.XtraEditors.LabelControl labelKeywords;
        private DevExpress.XtraEditors.GroupControl groupBoxOptions;
        private System.Windows.Forms.TableLayoutPanel layoutOptions;
        private DevExpress.XtraEditors.LabelControl labelMapSet;
        private DevExpress.XtraEditors.LabelControl labelMapType;
        private DevExpress.XtraEditors.LabelControl labelMarkerType;
        private System.Windows.Forms.TableLayoutPanel layoutResults;
        private DevExpress.XtraEditors.LabelControl labelResult;
        private DevExpress.XtraEditors.GroupControl groupBoxResult;
        private DevExpress.XtraEditors.PanelControl panelResult;
        private MapSetSelectionControl mapSetSelectionControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
        private DevExpress.XtraEditors.SimpleButton buttonClear;
    }
}
