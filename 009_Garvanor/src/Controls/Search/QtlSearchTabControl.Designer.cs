using NorveRel.QtlModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Qualara.Common;
using Qualara.DataStore;
using Qualara.Db;
using Qualara.Threading;
using NorveRel.Search;
using NorveRel.Session;
using TorleNex.ErrorMessageController;
using Qualara.GUI.QuickSearchGrid;
using NorveRel.CommonModels;
using Garvanor.IoC;
using System.ComponentModel;
using Qualara.GUI;
using NorveRel.Common;
using DevExpress.XtraEditors;

namespace Garvanor.Controls.Search
{
	public class QtlSearchTabControl : XtraUserControl, ISearchResultView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QtlSearchTabControl));
            this.layoutOptions = new System.Windows.Forms.TableLayoutPanel();
            this.listSelectionMapType = new Garvanor.Controls.Search.ListSelectionControl();
            this.mapSetSelectionControl = new Garvanor.Controls.Search.MapSetSelectionControl();
            this.checkBoxSearchQual = new DevExpress.XtraEditors.CheckEdit();
            this.checkBoxDescription = new DevExpress.XtraEditors.CheckEdit();
            this.labelMapSet = new DevExpress.XtraEditors.LabelControl();
            this.labelMapType = new DevExpress.XtraEditors.LabelControl();
            this.buttonDisplayClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonChooseColumns = new DevExpress.XtraEditors.SimpleButton();
            this.buttonExportNew = new DevExpress.XtraEditors.SimpleButton();
            this.buttonExport = new DevExpress.XtraEditors.SimpleButton();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonDisplay = new DevExpress.XtraEditors.SimpleButton();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.searchField = new Garvanor.Controls.Search.SearchField();
            this.labelPrompt = new DevExpress.XtraEditors.LabelControl();
            this.groupBoxResult = new DevExpress.XtraEditors.GroupControl();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panelResult = new DevExpress.XtraEditors.PanelControl();
            this.labelResult = new DevExpress.XtraEditors.LabelControl();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.groupBoxOptions = new DevExpress.XtraEditors.GroupControl();
            this.buttonClear = new DevExpress.XtraEditors.SimpleButton();
            this.layoutOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxSearchQual.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxDescription.Properties)).BeginInit();
            this.layoutMain.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxResult)).BeginInit();
            this.groupBoxResult.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelResult)).BeginInit();
            this.panelResult.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxOptions)).BeginInit();
            this.groupBoxOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutOptions
            // 
            this.layoutOptions.ColumnCount = 3;
            this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 75F));
            this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutOptions.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutOptions.Controls.Add(this.buttonClear, 0, 0);
            this.layoutOptions.Controls.Add(this.listSelectionMapType, 1, 2);
            this.layoutOptions.Controls.Add(this.mapSetSelectionControl, 1, 1);
            this.layoutOptions.Controls.Add(this.checkBoxSearchQual, 1, 0);
            this.layoutOptions.Controls.Add(this.checkBoxDescription, 2, 0);
            this.layoutOptions.Controls.Add(this.labelMapSet, 0, 1);
            this.layoutOptions.Controls.Add(this.labelMapType, 0, 2);
            this.layoutOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutOptions.Location = new System.Drawing.Point(2, 20);
            this.layoutOptions.Margin = new System.Windows.Forms.Padding(0);
            this.layoutOptions.Name = "layoutOptions";
            this.layoutOptions.RowCount = 3;
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutOptions.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.layoutOptions.Size = new System.Drawing.Size(748, 84);
            this.layoutOptions.TabIndex = 7;
            // 
            // listSelectionMapType
            // 
            this.listSelectionMapType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutOptions.SetColumnSpan(this.listSelectionMapType, 2);
            this.listSelectionMapType.Location = new System.Drawing.Point(78, 56);
            this.listSelectionMapType.Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
            this.listSelectionMapType.Name = "listSelectionMapType";
            this.listSelectionMapType.Size = new System.Drawing.Size(667, 25);
            this.listSelectionMapType.TabIndex = 3;
            this.listSelectionMapType.Title = "Map Types";
            this.listSelectionMapType.ItemsSelected += new System.EventHandler(this.listSelection_ItemsSelected);
            // 
            // mapSetSelectionControl
            // 
            this.mapSetSelectionControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutOptions.SetColumnSpan(this.mapSetSelectionControl, 2);
            this.mapSetSelectionControl.EmptyText = "Any";
            this.mapSetSelectionControl.Location = new System.Drawing.Point(78, 27);
            this.mapSetSelectionControl.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.mapSetSelectionControl.MultiSelect = false;
            this.mapSetSelectionControl.Name = "mapSetSelectionControl";
            this.mapSetSelectionControl.Size = new System.Drawing.Size(667, 26);
            this.mapSetSelectionControl.TabIndex = 6;
            this.mapSetSelectionControl.Title = "Options";
            this.mapSetSelectionControl.ItemsSelected += new System.EventHandler(this.listSelection_ItemsSelected);
            // 
            // checkBoxSearchQual
            // 
            this.checkBoxSearchQual.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.None | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxSearchQual.AutoSizeInLayoutControl = true;
            this.checkBoxSearchQual.Location = new System.Drawing.Point(78, 4);
            this.checkBoxSearchQual.Margin = new System.Windows.Forms.Padding(3, 1, 8, 0);
            this.checkBoxSearchQual.Name = "checkBoxSearchQual";
            this.checkBoxSearchQual.Properties.AutoWidth = true;
            this.checkBoxSearchQual.Properties.Caption = "Also search in Qualifiers";
            this.checkBoxSearchQual.Size = new System.Drawing.Size(136, 19);
            this.checkBoxSearchQual.TabIndex = 8;
            this.checkBoxSearchQual.CheckedChanged += new System.EventHandler(this.checkBoxSearchQual_CheckedChanged);
            // 
            // checkBoxDescription
            // 
            this.checkBoxDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.None | System.Windows.Forms.AnchorStyles.Left)));
            this.checkBoxDescription.AutoSizeInLayoutControl = true;
            this.checkBoxDescription.Location = new System.Drawing.Point(225, 4);
            this.checkBoxDescription.Margin = new System.Windows.Forms.Padding(3, 1, 0, 0);
            this.checkBoxDescription.Name = "checkBoxDescription";
            this.checkBoxDescription.Properties.AutoWidth = true;
            this.checkBoxDescription.Properties.Caption = "Also search in Description";
            this.checkBoxDescription.Size = new System.Drawing.Size(144, 19);
            this.checkBoxDescription.TabIndex = 9;
            this.checkBoxDescription.CheckedChanged += new System.EventHandler(this.checkBoxSearchQual_CheckedChanged);
            // 
            // labelMapSet
            // 
            this.labelMapSet.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
            this.labelMapSet.Location = new System.Drawing.Point(29, 34);
            this.labelMapSet.Name = "labelMapSet";
            this.labelMapSet.Size = new System.Drawing.Size(43, 13);
            this.labelMapSet.TabIndex = 10;
            this.labelMapSet.Text = "Map Set:";
            // 
            // labelMapType
            // 
            this.labelMapType.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
            this.labelMapType.Location = new System.Drawing.Point(21, 62);
            this.labelMapType.Name = "labelMapType";
            this.labelMapType.Size = new System.Drawing.Size(51, 13);
            this.labelMapType.TabIndex = 11;
            this.labelMapType.Text = "Map Type:";
            // 
            // buttonDisplayClose
            // 
            this.buttonDisplayClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplayClose.Location = new System.Drawing.Point(611, 296);
            this.buttonDisplayClose.Name = "buttonDisplayClose";
            this.buttonDisplayClose.Size = new System.Drawing.Size(134, 23);
            this.buttonDisplayClose.TabIndex = 9;
            this.buttonDisplayClose.Text = "Display Map && Close";
            this.buttonDisplayClose.Click += new System.EventHandler(this.buttonDisplayClose_Click);
            // 
            // buttonChooseColumns
            // 
            this.buttonChooseColumns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonChooseColumns.Location = new System.Drawing.Point(491, 3);
            this.buttonChooseColumns.Name = "buttonChooseColumns";
            this.buttonChooseColumns.Size = new System.Drawing.Size(114, 23);
            this.buttonChooseColumns.TabIndex = 5;
            this.buttonChooseColumns.Text = "Choose columns...";
            this.buttonChooseColumns.Click += new System.EventHandler(this.buttonChooseColumns_Click);
            // 
            // buttonExportNew
            // 
            this.buttonExportNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExportNew.Location = new System.Drawing.Point(371, 3);
            this.buttonExportNew.Name = "buttonExportNew";
            this.buttonExportNew.Size = new System.Drawing.Size(114, 23);
            this.buttonExportNew.TabIndex = 6;
            this.buttonExportNew.Text = "Export results";
            this.buttonExportNew.Click += new System.EventHandler(this.buttonExportNew_Click);
            // 
            // buttonExport
            // 
            this.buttonExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonExport.Location = new System.Drawing.Point(611, 3);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(134, 23);
            this.buttonExport.TabIndex = 6;
            this.buttonExport.Text = "Copy results to clipboard";
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
            // 
            // grid
            // 
            this.grid.AutoFitColumnsOnFieldChange = false;
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.tableLayoutPanel1.SetColumnSpan(this.grid, 4);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.grid.GridSortHandler = null;
            this.grid.Location = new System.Drawing.Point(3, 34);
            this.grid.LookAndFeel.UseDefaultLookAndFeel = false;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.MaskedFieldNames = null;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.RowPinHandler = null;
            this.grid.SearchEnabled = false;
            this.grid.SearchText = "";
            this.grid.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.Size = new System.Drawing.Size(742, 255);
            this.grid.TabIndex = 7;
            this.grid.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.grid_CellLinkClicked);
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // buttonDisplay
            // 
            this.buttonDisplay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonDisplay.Location = new System.Drawing.Point(491, 296);
            this.buttonDisplay.Name = "buttonDisplay";
            this.buttonDisplay.Size = new System.Drawing.Size(114, 23);
            this.buttonDisplay.TabIndex = 8;
            this.buttonDisplay.Text = "Display Map";
            this.buttonDisplay.Click += new System.EventHandler(this.buttonDisplay_Click);
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.layoutMain.Controls.Add(this.groupBoxResult, 0, 2);
            this.layoutMain.Controls.Add(this.groupBoxOptions, 0, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 3;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(758, 525);
            this.layoutMain.TabIndex = 10;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.searchField, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelPrompt, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(752, 56);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // searchField
            // 
            this.searchField.AllowShowSpinner = false;
            this.searchField.AutoSetButtonText = false;
            this.searchField.Busy = false;
            this.searchField.Dock = System.Windows.Forms.DockStyle.Fill;
            this.searchField.Keywords = ((System.Collections.Generic.IList<string>)(resources.GetObject("searchField.Keywords")));
            this.searchField.Location = new System.Drawing.Point(83, 3);
            this.searchField.Name = "searchField";
            this.searchField.Size = new System.Drawing.Size(666, 50);
            this.searchField.TabIndex = 0;
            // 
            // labelPrompt
            // 
            this.labelPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPrompt.Location = new System.Drawing.Point(9, 8);
            this.labelPrompt.Margin = new System.Windows.Forms.Padding(3, 8, 3, 3);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(68, 13);
            this.labelPrompt.TabIndex = 1;
            this.labelPrompt.Text = "QTL Keyword:";
            // 
            // groupBoxResult
            // 
            this.groupBoxResult.Controls.Add(this.tableLayoutPanel1);
            this.groupBoxResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxResult.Location = new System.Drawing.Point(3, 177);
            this.groupBoxResult.Name = "groupBoxResult";
            this.groupBoxResult.Size = new System.Drawing.Size(752, 345);
            this.groupBoxResult.TabIndex = 6;
            this.groupBoxResult.Text = "Result";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 140F));
            this.tableLayoutPanel1.Controls.Add(this.grid, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.buttonExport, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonDisplayClose, 3, 2);
            this.tableLayoutPanel1.Controls.Add(this.buttonChooseColumns, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonExportNew, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.buttonDisplay, 2, 2);
            this.tableLayoutPanel1.Controls.Add(this.panelResult, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 20);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(748, 323);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelResult
            // 
            this.panelResult.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelResult.Controls.Add(this.labelResult);
            this.panelResult.Controls.Add(this.hyperlinkLabelControlErrors);
            this.panelResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelResult.Location = new System.Drawing.Point(3, 3);
            this.panelResult.Name = "panelResult";
            this.panelResult.Size = new System.Drawing.Size(362, 24);
            this.panelResult.TabIndex = 10;
            // 
            // labelResult
            // 
            this.labelResult.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.labelResult.Location = new System.Drawing.Point(3, 5);
            this.labelResult.Name = "labelResult";
            this.labelResult.Size = new System.Drawing.Size(30, 13);
            this.labelResult.TabIndex = 0;
            this.labelResult.Text = "Result";
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Left));
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(3, 5);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(109, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 1;
            this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControl1";
            // 
            // groupBoxOptions
            // 
            this.groupBoxOptions.Controls.Add(this.layoutOptions);
            this.groupBoxOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxOptions.Location = new System.Drawing.Point(3, 65);
            this.groupBoxOptions.Name = "groupBoxOptions";
            this.groupBoxOptions.Size = new System.Drawing.Size(752, 106);
            this.groupBoxOptions.TabIndex = 7;
            this.groupBoxOptions.Text = "Options";
            // 
            // buttonClear
            // 
            this.buttonClear.Location = new System.Drawing.Point(3, 3);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(39, 19);
            this.buttonClear.TabIndex = 12;
            this.buttonClear.Text = "Clear";
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // QtlSearchTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "QtlSearchTabControl";
            this.Size = new System.Drawing.Size(758, 525);
            this.Load += new System.EventHandler(this.QtlSearchTabControl_Load);
            this.layoutOptions.ResumeLayout(false);
            this.layoutOptions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxSearchQual.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxDescription.Properties)).EndInit();
            this.layoutMain.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxResult)).EndInit();
            this.groupBoxResult.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelResult)).EndInit();
            this.panelResult.ResumeLayout(false);
            this.panelResult.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxOptions)).EndInit();
            this.groupBoxOptions.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

        public bool AutoSearch { get; set; }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISessionLogger Logger { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ISearchMetadataDao SearchMetadataDao { get; set; }

        private IMapStage MapStage { get; set; }

        private readonly SingleTaskExecutor<Qualara.Common.PerformanceTracker, IList<QtlMapInfo>> loadMapsExecutor;
		private bool isLoaded;
		private Qualara.Common.PerformanceTracker loadTracker;

        private readonly SearchController<QtlSearchTabControl> searchController;
        private readonly ErrorMessageController errorMessageController;

	    public string HelpAnchor
	    {
	        get { return "QTLKeywordSearch.html"; }
	    }

        public QtlSearchTabControl()
        {
            if (!Qualara.GUI.GuiUtils.IsDesignMode(this))
            {
                Logger = Hades.Get<ISessionLogger>(this);
                SearchMetadataDao = Hades.Get<ISearchMetadataDao>(this);

                loadTracker = SessionLogger.TrackPerformance(Logger, GetType().Name, "Load");
            }

            isLoaded = false;
            InitializeComponent();
            errorMessageController =
                new ErrorMessageController(new TorleNex.Common.DevExpressHyperLinkLabel(hyperlinkLabelControlErrors),
                                               this, true)
                    {
                        FormTitle = "QTL Search Error",
                        Fields = new FieldList
                            {
                                new FieldInfo("Severity", "Severity", typeof (ErrorSeverity), true),
                                new FieldInfo("Message", "Message", typeof (string), true),
                                new FieldInfo("FullMessage", "Full Message", typeof (string), true),
                                new FieldInfo("ExceptionType", "Type", typeof (Type), true),
                                new FieldInfo(DESCRIPTION, DESCRIPTION, typeof (string), true)
                            }
                    };

			loadMapsExecutor = new SingleTaskExecutor<Qualara.Common.PerformanceTracker, IList<QtlMapInfo>>(
                (tracker) => SearchMetadataDao.GetQtlMapOptions(),
				loadMaps_complete,
                busy => { grid.SpinnerVisible = busy; listSelectionMapType.SpinnerVisible = busy; }, this);

            searchController = new SearchController<QtlSearchTabControl>(this, BuildQuery, searchField, true, "QtlSearchTabControl.Search");

            AutoSearch = true;
        }

        private void QtlSearchTabControl_Load(object sender, EventArgs e)
        {
            grid.Fields = new FieldList
                {
                    new FieldInfo("Organism", "Organism", typeof(string), true),
                    new FieldInfo("MapSetName", "Map Set", typeof(string), true),
                    new FieldInfo("MapName", "Map", typeof(string), true),
                    new FieldInfo("DisplayName", "Name", typeof(string), true){ IsLink = true},
                    new FieldInfo("TraitName", "Trait", typeof(string), true),
                    new FieldInfo(DESCRIPTION, DESCRIPTION, typeof(string), false)
                        {
                            Widget = FieldInfo.WidgetType.Link
                        },
                    new FieldInfo("DisplayStart", "Start", typeof (double?), true),
                    new FieldInfo("DisplayEnd", "End", typeof (double?), true),
                    new FieldInfo("DistanceUnit", "Unit", typeof(string), true)
                };
        }

		private void loadMaps_complete(Qualara.Common.PerformanceTracker tracker, IList<QtlMapInfo> options)
		{
			if (options == null)
			{
				options = new List<QtlMapInfo>();
			}

            organismItems.AddRange(options.Select(o => (IDropdownItem)o.Organism).Distinct());
		    mapTypeItems.AddRange(options.Select(o => (IDropdownItem)new DropdownItem(o.MapType, o.MapType)).Distinct());

			SetItems();

			isLoaded = true;
			EnableControls(true);
            SessionLogger.EndTrackPerformance(Logger, tracker);
		}

		public void Initialize(IMapStage ms)
        {
            MapStage = ms;
            buttonDisplay.Enabled = false;
            buttonDisplayClose.Enabled = false;
            buttonExport.Enabled = false;
			buttonExportNew.Visible = false;
            labelResult.Text = string.Empty;

            lock (organismItems)
            {
			    if (organismItems.Count == 0)
			    {
				    organismItems.Add(new OrganismItem() {OrganismId = NumId.INVALID_ID, OrganismName = "Any"});
				    mapTypeItems.Add(new DropdownItem("Any", "Any"));
				    EnableControls(false);
                    loadMapsExecutor.Execute(SessionLogger.TrackPerformance(Logger, "QtlSearchControl.Initialize", null), false);
			    }
			    else
			    {
				    SetItems();
				    isLoaded = true;
				    EnableControls(true);
			    }
            }

            SessionLogger.EndTrackPerformance(Logger, loadTracker);
		    loadTracker = null;
		}

		private void SetItems()
		{
            listSelectionMapType.Items = mapTypeItems;
            listSelectionMapType.DefaultValue = "Any";
		}

		private void EnableControls(bool enabled)
		{
		    searchField.Busy = !enabled;
			groupBoxOptions.Enabled = enabled;
			groupBoxResult.Enabled = enabled;
		}

		private void listSelection_ItemsSelected(object sender, EventArgs e)
        {
            if (AutoSearch && isLoaded)
            {
                Search();                
            }
        }

		private void checkBoxSearchQual_CheckedChanged(object sender, EventArgs e)
		{
			if (AutoSearch && isLoaded)
			{
                Search();                               
			}
		}

        private void Search()
        {
            searchController.SearchAsync();
        }

        private SearchQuery BuildQuery(QtlSearchTabControl arg)
        {
            
            if (searchField.Keywords == null || searchField.Keywords.Count < 1)
            {
                return null;
            }

            return new MarkerSearchQuery()
                {
                    Subject = SearchSubject.QTL,
                    Topic = SearchTopic.KEYWORD,
                    Keywords = searchField.KeywordsText,
                    KeywordsArray = searchField.Keywords.ToArray(),
                    MapSetIds = mapSetSelectionControl.GetSelectedMapSetIds(),
                    MapTypes = listSelectionMapType.GetSelectedValues<string>(),                    
                    SearchQualifiers = checkBoxSearchQual.Checked,
                    SearchDescriptions = checkBoxDescription.Checked
                };
        }

        public bool CanDisplaySearchResult(ISearchResult result)
        {
            return result != null && result.Success && CanSearchSubject(result.Query.Subject);
        }

        public bool CanSearchSubject(SearchSubject subject)
        {
            return subject == SearchSubject.QTL;
        }

        public bool DisplaySearchResult(ISearchResult result)
        {
            searchField.Keywords = result.Query.KeywordsArray;

            if (result.Query is MarkerSearchQuery query)
            {
                var orgAutoSearch = AutoSearch;
                AutoSearch = false;
                mapSetSelectionControl.SelectMapSets(query.MapSetIds);

                listSelectionMapType.SelectValues(query.MapTypes);
                checkBoxSearchQual.Checked = query.SearchQualifiers;
                AutoSearch = orgAutoSearch;
            }
            
            UpdateResults(result);

            return true;
        }

        public void UpdateResults(ISearchResult result)
        {
            var orgAutoSearch = AutoSearch;
            AutoSearch = false;  // Disable auto-search while we update grid columns.

            try
			{
				ErrorDetails[] errs = null;

                if (!result.Success || result.Query.IsValid != true)
				{
                    errs = new[] {result.ErrorDetails};
				}

				if (errs == null)
				{

					SessionLogger.LogUserEventAsync(Logger, UserEventType.SEARCH_QTL, result.Query.Keywords);

                    var hits = result.Hits;
                    grid.Items = hits;

                    SearchControlUtils.AutoFitColumns(grid);

				    buttonExport.Enabled = hits.Count > 0;

				    buttonExportNew.Visible = hits.Count > 0;
				    
                    labelResult.Text = SearchControlUtils.FormatResultsLabel(result, MarkerSearchDb.MAX_ROWS);

                    // Make sure control reflect current search query..
                    if (result.Query is MarkerSearchQuery query)
                    {
                        mapSetSelectionControl.SelectMapSets(query.MapSetIds);
                        listSelectionMapType.SelectValues(query.MapTypes);
                        checkBoxSearchQual.Checked = query.SearchQualifiers;
                        checkBoxDescription.Checked = query.SearchDescriptions;
                        grid.Fields[DESCRIPTION].Visible = query.SearchDescriptions;
                    }
                }
                else if (result.ErrorDetails != null)
                {
                    errorMessageController.AddErrors(errs);
                }
			}
			finally
			{
                AutoSearch = orgAutoSearch;
			}
        }

        public void DisplaySearchCancelled()
        {
            grid.Items = new List<QtlSearchHit>();
            labelResult.Text = "Search cancelled...";
        }

		public bool Busy
		{
			get { return grid.SpinnerVisible; }
			set
			{
			    grid.SpinnerVisible = value;
                EnableControls(!value);

                if (value)
                {
                    labelResult.Text = string.Empty;
                }
			}
		}

		private void buttonClear_Click(object sender, EventArgs e)
		{
			var autoSearch = AutoSearch;
			AutoSearch = false;

			try
			{
				mapSetSelectionControl.ClearSelection();
                listSelectionMapType.ClearSelection();

                checkBoxSearchQual.Checked = false;
                checkBoxDescription.Checked = false;
			}
			finally
			{
				AutoSearch = autoSearch;
				if (AutoSearch)
				{
					Search();
				}
			}
		}

		private void buttonDisplay_Click(object sender, System.EventArgs e)
		{
            DisplayMap();
		}

		private void buttonDisplayClose_Click(object sender, EventArgs e)
		{
            DisplayMap();

		    ParentForm?.Close();
		}

        private QtlSearchHit GetSingleSelectedHit()
        {
            var selectionList = grid.GetSelectedItems<QtlSearchHit>();
            
            if (selectionList == null || selectionList.Count != 1)
            {
                return null;
            }

            return selectionList[0];            
        }

        private void DisplayMap()
        {
            var hit = GetSingleSelectedHit();

            if (hit != null)
            {
                DisplayMap(hit);
            }
        }

        private void DisplayMap(QtlSearchHit hit)
        {            
            if (hit.MapId == null)
            {
                return;
            }

            var testItem = new ShowMapInfo(new MapItem(hit.MapId.Value, hit.MapName) {MapSet = new MapSetItem() {MapSetId = (hit.MapSetId ?? NumId.INVALID_ID), DisplayName = hit.MapSetName, DistanceUnit = hit.DistanceUnit}})
                {
                    QtlsToShow = new List<NumId> {hit.Id}
				};

            if (hit.TrackId != null)
            {
                testItem.TracksToUnhide = new List<NumId> { hit.TrackId.Value };
            }

            SearchControlUtils.SetZoomRegion(testItem, hit);

            MapStage.ShowMap(testItem);
        }

        private void grid_SelectionChanged(object sender, EventArgs e)
        {
            var enabled = (GetSingleSelectedHit() != null);
            buttonDisplay.Enabled = enabled;
            buttonDisplayClose.Enabled = enabled;
        }

        private void grid_CellLinkClicked(object sender, TorleNex.Common.CellLinkClickedEventArgs e)
        {
			var selectedItem = e.RowItem as QtlSearchHit;

			if (selectedItem?.MappingId == null)
			{
                return;
            }
			
            string[] keywordsArray = null;

            if (BuildQuery(this) is MarkerSearchQuery query && query.SearchDescriptions
                && query.KeywordsArray != null && query.KeywordsArray.Length < MAX_KEYWORDS)
            {
                keywordsArray = query.KeywordsArray.SelectMany(kw => kw.Split('*', StringSplitOptions.RemoveEmptyEntries)).Select(kw => kw.Trim()).Where(kw => !string.IsNullOrEmpty(kw)).ToArray();
            }

            Control returnTo = MainForm.MainFormInstance ??
                           ((ParentForm != null) ? ParentForm : (Control) this);


            var map = new MapItem
                {
                    MapId = selectedItem.MapId ?? NumId.INVALID_ID,
                    MapName = selectedItem.MapName,
                    MapSet =
                        new MapSetItem
                            {
                                MapSetId = selectedItem.MapSetId ?? NumId.INVALID_ID,
                                DisplayName = selectedItem.MapSetName,
                                DistanceUnit = selectedItem.DistanceUnit
                            },
                    Start = selectedItem.Start,
                    End = selectedItem.End
                };

            Forms.QtlDetailsForm.ShowForm(new QtlMoreDetails { QtlId = selectedItem.Id, MappingId = selectedItem.MappingId.Value }, MapStage, map, keywordsArray, returnTo, null);
        }

		private void buttonChooseColumns_Click(object sender, EventArgs e)
		{
			grid.ShowColumnChooserPopup();
		}

		private void buttonExport_Click(object sender, EventArgs e)
		{
			SearchControlUtils.CopyToClipboard(grid);
		}

        private void buttonExportNew_Click(object sender, EventArgs e)
        {
            if(!Garvanor.Common.LicenseUtils.CheckLicenseSession())
                return;

			if (!(grid.Items is IList<QtlSearchHit> items))
			{
				throw new InvalidOperationException("Expected a list of QtlSearchHit objects.");
			}

			var resolvedElements = NorveRel.Export.ExportUtils.BuildResolvedQtlElements(items);

			var exportFormLauncher = Hades.Get<Garvanor.Forms.Export.ExportFormLauncher>();
			exportFormLauncher.Show(new Dictionary<SubjectTypes, ICollection<NorveRel.Export.ResolvedExportElement>>
						{
							{ SubjectTypes.QTL, resolvedElements }
						}, null);
		}

        #region Static stuff


        private static readonly List<IDropdownItem> organismItems = new List<IDropdownItem>();
        private static readonly List<IDropdownItem> mapTypeItems = new List<IDropdownItem>();

        #endregion

        private const string DESCRIPTION = "Description";
        private const int MAX_KEYWORDS = 500;

        private TableLayoutPanel layoutOptions;
        private MapSetSelectionControl mapSetSelectionControl;
	    private PanelControl panelResult;
	    private LabelControl labelResult;
	    private GroupControl groupBoxResult;
	    private GroupControl groupBoxOptions;
        private SearchField searchField;
		private TableLayoutPanel layoutMain;
		private TableLayoutPanel tableLayoutPanel2;
		private LabelControl labelPrompt;
        private HyperlinkLabelControl hyperlinkLabelControlErrors;
        private CheckEdit checkBoxSearchQual;
        private SimpleButton buttonExportNew;
        private SimpleButton buttonDisplayClose;
        private SimpleButton buttonDisplay;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private SimpleButton buttonExport;
        private SimpleButton buttonChooseColumns;
        private ListSelectionControl listSelectionMapType;
        private LabelControl labelMapSet;
        private LabelControl labelMapType;
        private TableLayoutPanel tableLayoutPanel1;
        private SimpleButton buttonClear;
        private CheckEdit checkBoxDescription;
    }
}
