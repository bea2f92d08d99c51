namespace Garvanor.Forms
{
    partial class MapSetPropertiesForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapSetPropertiesForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.textOrHtmlView = new TorleNex.Common.TextOrHtmlView();
            this.textBoxMapSetId = new TorleNex.DevEx.TextBoxEx();
            this.textBoxMapSetName = new TorleNex.DevEx.TextBoxEx();
            this.textBoxMapType = new TorleNex.DevEx.TextBoxEx();
            this.textBoxRunDetails = new TorleNex.DevEx.MemoEditEx();
            this.textBoxSource = new TorleNex.DevEx.TextBoxEx();
            this.textBoxAccession = new TorleNex.DevEx.TextBoxEx();
            this.textBoxOrgName = new TorleNex.DevEx.TextBoxEx();
            this.linkOrgName = new DevExpress.XtraEditors.HyperLinkEdit();
            this.isInternalIdExtender = new Garvanor.Common.IsInternalIdExtender();
            this.xtraTabMain = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPageMain = new DevExpress.XtraTab.XtraTabPage();
            this.xtraTabPageStats = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutStats = new System.Windows.Forms.TableLayoutPanel();
            this.mapsBarChartControl = new TorleNex.Chart.BarChartControl();
            this.chartModeRadioGroup = new TorleNex.DevEx.RadioGroupEx();
            this.chartModeDescription = new System.Windows.Forms.Label();
            this.textBoxPolyNPerc = new TorleNex.DevEx.TextBoxEx();
            this.textBoxChromPerc = new TorleNex.DevEx.TextBoxEx();
            this.labelChromPerc = new System.Windows.Forms.Label();
            this.labelPolyNPerc = new System.Windows.Forms.Label();
            this.labelChartDescr = new System.Windows.Forms.Label();
            this.labelChromCount = new System.Windows.Forms.Label();
            this.textBoxChromCount = new TorleNex.DevEx.TextBoxEx();
            this.labelTotalMapsNum = new System.Windows.Forms.Label();
            this.textBoxTotalMapsNum = new TorleNex.DevEx.TextBoxEx();
            this.textBoxTotalSeqLength = new TorleNex.DevEx.TextBoxEx();
            this.labelTotalSeqLength = new System.Windows.Forms.Label();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.layoutFormBase = new System.Windows.Forms.TableLayoutPanel();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxRunDetails.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSource.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAccession.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOrgName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkOrgName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabMain)).BeginInit();
            this.xtraTabMain.SuspendLayout();
            this.xtraTabPageMain.SuspendLayout();
            this.xtraTabPageStats.SuspendLayout();
            this.tableLayoutStats.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartModeRadioGroup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPolyNPerc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxChromPerc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxChromCount.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTotalMapsNum.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTotalSeqLength.Properties)).BeginInit();
            this.layoutFormBase.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label1, false);
            this.label1.Location = new System.Drawing.Point(6, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Map Set Name:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label2.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label2, false);
            this.label2.Location = new System.Drawing.Point(28, 110);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Accession:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label3.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label3, false);
            this.label3.Location = new System.Drawing.Point(42, 84);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(44, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "Source:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label4
            // 
            this.label4.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label4.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label4, false);
            this.label4.Location = new System.Drawing.Point(30, 136);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Organism:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label5, false);
            this.label5.Location = new System.Drawing.Point(3, 156);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(83, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "Loading Details:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.isInternalIdExtender.SetIsInternalIdControl(this.buttonClose, false);
            this.buttonClose.Location = new System.Drawing.Point(218, 599);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 0;
            this.buttonClose.Text = " Close";
            // 
            // label6
            // 
            this.label6.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label6.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label6, true);
            this.label6.Location = new System.Drawing.Point(22, 6);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(64, 13);
            this.label6.TabIndex = 1;
            this.label6.Text = "Map Set ID:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label7.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label7, false);
            this.label7.Location = new System.Drawing.Point(28, 58);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(58, 13);
            this.label7.TabIndex = 5;
            this.label7.Text = "Map Type:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label8
            // 
            this.label8.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label8.AutoSize = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.label8, false);
            this.label8.Location = new System.Drawing.Point(22, 246);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(64, 13);
            this.label8.TabIndex = 15;
            this.label8.Text = "Description:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 3;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.Controls.Add(this.textOrHtmlView, 1, 7);
            this.layoutMain.Controls.Add(this.label6, 0, 0);
            this.layoutMain.Controls.Add(this.textBoxMapSetId, 1, 0);
            this.layoutMain.Controls.Add(this.label1, 0, 1);
            this.layoutMain.Controls.Add(this.label8, 0, 7);
            this.layoutMain.Controls.Add(this.textBoxMapSetName, 1, 1);
            this.layoutMain.Controls.Add(this.textBoxMapType, 1, 2);
            this.layoutMain.Controls.Add(this.textBoxRunDetails, 1, 6);
            this.layoutMain.Controls.Add(this.label7, 0, 2);
            this.layoutMain.Controls.Add(this.label5, 0, 6);
            this.layoutMain.Controls.Add(this.label3, 0, 3);
            this.layoutMain.Controls.Add(this.label4, 0, 5);
            this.layoutMain.Controls.Add(this.textBoxSource, 1, 3);
            this.layoutMain.Controls.Add(this.textBoxAccession, 1, 4);
            this.layoutMain.Controls.Add(this.label2, 0, 4);
            this.layoutMain.Controls.Add(this.textBoxOrgName, 1, 5);
            this.layoutMain.Controls.Add(this.linkOrgName, 2, 5);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.layoutMain, false);
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 8;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Size = new System.Drawing.Size(500, 562);
            this.layoutMain.TabIndex = 18;
            // 
            // textOrHtmlView
            // 
            this.layoutMain.SetColumnSpan(this.textOrHtmlView, 2);
            this.textOrHtmlView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textOrHtmlView, false);
            this.textOrHtmlView.Location = new System.Drawing.Point(92, 249);
            this.textOrHtmlView.Name = "textOrHtmlView";
            this.textOrHtmlView.Size = new System.Drawing.Size(405, 310);
            this.textOrHtmlView.TabIndex = 19;
            // 
            // textBoxMapSetId
            // 
            this.layoutMain.SetColumnSpan(this.textBoxMapSetId, 2);
            this.textBoxMapSetId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapSetId, true);
            this.textBoxMapSetId.Location = new System.Drawing.Point(92, 3);
            this.textBoxMapSetId.Name = "textBoxMapSetId";
            this.textBoxMapSetId.Properties.ReadOnly = true;
            this.textBoxMapSetId.Size = new System.Drawing.Size(405, 20);
            this.textBoxMapSetId.TabIndex = 2;
            // 
            // textBoxMapSetName
            // 
            this.layoutMain.SetColumnSpan(this.textBoxMapSetName, 2);
            this.textBoxMapSetName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapSetName, false);
            this.textBoxMapSetName.Location = new System.Drawing.Point(92, 29);
            this.textBoxMapSetName.Name = "textBoxMapSetName";
            this.textBoxMapSetName.Properties.ReadOnly = true;
            this.textBoxMapSetName.Size = new System.Drawing.Size(405, 20);
            this.textBoxMapSetName.TabIndex = 4;
            // 
            // textBoxMapType
            // 
            this.layoutMain.SetColumnSpan(this.textBoxMapType, 2);
            this.textBoxMapType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapType, false);
            this.textBoxMapType.Location = new System.Drawing.Point(92, 55);
            this.textBoxMapType.Name = "textBoxMapType";
            this.textBoxMapType.Properties.ReadOnly = true;
            this.textBoxMapType.Size = new System.Drawing.Size(405, 20);
            this.textBoxMapType.TabIndex = 6;
            // 
            // textBoxRunDetails
            // 
            this.layoutMain.SetColumnSpan(this.textBoxRunDetails, 2);
            this.textBoxRunDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxRunDetails, false);
            this.textBoxRunDetails.Location = new System.Drawing.Point(92, 159);
            this.textBoxRunDetails.Name = "textBoxRunDetails";
            this.textBoxRunDetails.Properties.ReadOnly = true;
            this.textBoxRunDetails.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.textBoxRunDetails.Size = new System.Drawing.Size(405, 84);
            this.textBoxRunDetails.TabIndex = 14;
            // 
            // textBoxSource
            // 
            this.layoutMain.SetColumnSpan(this.textBoxSource, 2);
            this.textBoxSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxSource, false);
            this.textBoxSource.Location = new System.Drawing.Point(92, 81);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.Properties.ReadOnly = true;
            this.textBoxSource.Size = new System.Drawing.Size(405, 20);
            this.textBoxSource.TabIndex = 8;
            // 
            // textBoxAccession
            // 
            this.layoutMain.SetColumnSpan(this.textBoxAccession, 2);
            this.textBoxAccession.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxAccession, false);
            this.textBoxAccession.Location = new System.Drawing.Point(92, 107);
            this.textBoxAccession.Name = "textBoxAccession";
            this.textBoxAccession.Properties.ReadOnly = true;
            this.textBoxAccession.Size = new System.Drawing.Size(405, 20);
            this.textBoxAccession.TabIndex = 10;
            // 
            // textBoxOrgName
            // 
            this.textBoxOrgName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxOrgName, false);
            this.textBoxOrgName.Location = new System.Drawing.Point(92, 133);
            this.textBoxOrgName.Name = "textBoxOrgName";
            this.textBoxOrgName.Properties.ReadOnly = true;
            this.textBoxOrgName.Size = new System.Drawing.Size(199, 20);
            this.textBoxOrgName.TabIndex = 17;
            this.textBoxOrgName.Visible = false;
            // 
            // linkOrgName
            // 
            this.linkOrgName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.linkOrgName, false);
            this.linkOrgName.Location = new System.Drawing.Point(297, 133);
            this.linkOrgName.Name = "linkOrgName";
            this.linkOrgName.Properties.ReadOnly = true;
            this.linkOrgName.Size = new System.Drawing.Size(200, 20);
            this.linkOrgName.TabIndex = 18;
            this.linkOrgName.Visible = false;
            this.linkOrgName.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.linkOrgName_OpenLink);
            // 
            // isInternalIdExtender
            // 
            this.isInternalIdExtender.ContainerControl = this;
            // 
            // xtraTabMain
            // 
            this.xtraTabMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.xtraTabMain, false);
            this.xtraTabMain.Location = new System.Drawing.Point(3, 3);
            this.xtraTabMain.Name = "xtraTabMain";
            this.xtraTabMain.SelectedTabPage = this.xtraTabPageMain;
            this.xtraTabMain.Size = new System.Drawing.Size(506, 590);
            this.xtraTabMain.TabIndex = 19;
            this.xtraTabMain.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPageMain,
            this.xtraTabPageStats});
            this.xtraTabMain.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(this.xtraTabMain_SelectedPageChanged);
            // 
            // xtraTabPageMain
            // 
            this.xtraTabPageMain.Controls.Add(this.layoutMain);
            this.isInternalIdExtender.SetIsInternalIdControl(this.xtraTabPageMain, false);
            this.xtraTabPageMain.Name = "xtraTabPageMain";
            this.xtraTabPageMain.Size = new System.Drawing.Size(500, 562);
            this.xtraTabPageMain.Text = "Properties";
            // 
            // xtraTabPageStats
            // 
            this.xtraTabPageStats.Controls.Add(this.tableLayoutStats);
            this.isInternalIdExtender.SetIsInternalIdControl(this.xtraTabPageStats, false);
            this.xtraTabPageStats.Name = "xtraTabPageStats";
            this.xtraTabPageStats.Size = new System.Drawing.Size(500, 562);
            this.xtraTabPageStats.Text = "Statistics";
            // 
            // tableLayoutStats
            // 
            this.tableLayoutStats.ColumnCount = 3;
            this.tableLayoutStats.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutStats.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutStats.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutStats.Controls.Add(this.mapsBarChartControl, 0, 6);
            this.tableLayoutStats.Controls.Add(this.chartModeRadioGroup, 2, 7);
            this.tableLayoutStats.Controls.Add(this.chartModeDescription, 0, 7);
            this.tableLayoutStats.Controls.Add(this.textBoxPolyNPerc, 2, 2);
            this.tableLayoutStats.Controls.Add(this.textBoxChromPerc, 2, 0);
            this.tableLayoutStats.Controls.Add(this.labelChromPerc, 0, 0);
            this.tableLayoutStats.Controls.Add(this.labelPolyNPerc, 0, 2);
            this.tableLayoutStats.Controls.Add(this.labelChartDescr, 0, 5);
            this.tableLayoutStats.Controls.Add(this.labelChromCount, 0, 1);
            this.tableLayoutStats.Controls.Add(this.textBoxChromCount, 2, 1);
            this.tableLayoutStats.Controls.Add(this.labelTotalMapsNum, 0, 3);
            this.tableLayoutStats.Controls.Add(this.textBoxTotalMapsNum, 2, 3);
            this.tableLayoutStats.Controls.Add(this.textBoxTotalSeqLength, 2, 4);
            this.tableLayoutStats.Controls.Add(this.labelTotalSeqLength, 0, 4);
            this.tableLayoutStats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.tableLayoutStats, false);
            this.tableLayoutStats.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutStats.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutStats.Name = "tableLayoutStats";
            this.tableLayoutStats.RowCount = 8;
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutStats.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutStats.Size = new System.Drawing.Size(500, 562);
            this.tableLayoutStats.TabIndex = 0;
            // 
            // mapsBarChartControl
            // 
            this.mapsBarChartControl.AutoSize = true;
            this.mapsBarChartControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutStats.SetColumnSpan(this.mapsBarChartControl, 3);
            this.mapsBarChartControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.mapsBarChartControl, false);
            this.mapsBarChartControl.Location = new System.Drawing.Point(0, 143);
            this.mapsBarChartControl.Margin = new System.Windows.Forms.Padding(0);
            this.mapsBarChartControl.Model = null;
            this.mapsBarChartControl.Name = "mapsBarChartControl";
            this.mapsBarChartControl.Size = new System.Drawing.Size(500, 391);
            this.mapsBarChartControl.TabIndex = 3;
            // 
            // chartModeRadioGroup
            // 
            this.chartModeRadioGroup.AutoSizeInLayoutControl = true;
            this.isInternalIdExtender.SetIsInternalIdControl(this.chartModeRadioGroup, false);
            this.chartModeRadioGroup.Location = new System.Drawing.Point(349, 537);
            this.chartModeRadioGroup.Name = "chartModeRadioGroup";
            this.chartModeRadioGroup.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Linear"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Logarithmic")});
            this.chartModeRadioGroup.Properties.ItemsLayout = DevExpress.XtraEditors.RadioGroupItemsLayout.Flow;
            this.chartModeRadioGroup.Size = new System.Drawing.Size(148, 22);
            this.chartModeRadioGroup.TabIndex = 2;
            this.chartModeRadioGroup.SelectedIndexChanged += new System.EventHandler(this.chartModeRadioGroup_SelectedIndexChanged);
            // 
            // chartModeDescription
            // 
            this.chartModeDescription.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.chartModeDescription.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.chartModeDescription, 2);
            this.isInternalIdExtender.SetIsInternalIdControl(this.chartModeDescription, false);
            this.chartModeDescription.Location = new System.Drawing.Point(203, 541);
            this.chartModeDescription.Name = "chartModeDescription";
            this.chartModeDescription.Size = new System.Drawing.Size(140, 13);
            this.chartModeDescription.TabIndex = 1;
            this.chartModeDescription.Text = "Change chart scaling mode:";
            // 
            // textBoxPolyNPerc
            // 
            this.textBoxPolyNPerc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxPolyNPerc, false);
            this.textBoxPolyNPerc.Location = new System.Drawing.Point(349, 55);
            this.textBoxPolyNPerc.Name = "textBoxPolyNPerc";
            this.textBoxPolyNPerc.Properties.ReadOnly = true;
            this.textBoxPolyNPerc.Size = new System.Drawing.Size(148, 20);
            this.textBoxPolyNPerc.TabIndex = 5;
            // 
            // textBoxChromPerc
            // 
            this.textBoxChromPerc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxChromPerc, false);
            this.textBoxChromPerc.Location = new System.Drawing.Point(349, 3);
            this.textBoxChromPerc.Name = "textBoxChromPerc";
            this.textBoxChromPerc.Properties.ReadOnly = true;
            this.textBoxChromPerc.Size = new System.Drawing.Size(148, 20);
            this.textBoxChromPerc.TabIndex = 3;
            // 
            // labelChromPerc
            // 
            this.labelChromPerc.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelChromPerc.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.labelChromPerc, 2);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelChromPerc, false);
            this.labelChromPerc.Location = new System.Drawing.Point(32, 6);
            this.labelChromPerc.Name = "labelChromPerc";
            this.labelChromPerc.Size = new System.Drawing.Size(311, 13);
            this.labelChromPerc.TabIndex = 2;
            this.labelChromPerc.Text = "Percentage of genome sequence assembled into chromosomes:";
            this.labelChromPerc.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelPolyNPerc
            // 
            this.labelPolyNPerc.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelPolyNPerc.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.labelPolyNPerc, 2);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelPolyNPerc, false);
            this.labelPolyNPerc.Location = new System.Drawing.Point(147, 58);
            this.labelPolyNPerc.Name = "labelPolyNPerc";
            this.labelPolyNPerc.Size = new System.Drawing.Size(196, 13);
            this.labelPolyNPerc.TabIndex = 4;
            this.labelPolyNPerc.Text = "Percentage of Ns in genomic sequence:";
            this.labelPolyNPerc.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelChartDescr
            // 
            this.labelChartDescr.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelChartDescr.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.labelChartDescr, 3);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelChartDescr, false);
            this.labelChartDescr.Location = new System.Drawing.Point(3, 130);
            this.labelChartDescr.Name = "labelChartDescr";
            this.labelChartDescr.Size = new System.Drawing.Size(120, 13);
            this.labelChartDescr.TabIndex = 4;
            this.labelChartDescr.Text = "Map length distribution:";
            this.labelChartDescr.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelChromCount
            // 
            this.labelChromCount.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelChromCount.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.labelChromCount, 2);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelChromCount, false);
            this.labelChromCount.Location = new System.Drawing.Point(214, 32);
            this.labelChromCount.Name = "labelChromCount";
            this.labelChromCount.Size = new System.Drawing.Size(129, 13);
            this.labelChromCount.TabIndex = 2;
            this.labelChromCount.Text = "Number of chromosomes:";
            this.labelChromCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxChromCount
            // 
            this.textBoxChromCount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxChromCount, false);
            this.textBoxChromCount.Location = new System.Drawing.Point(349, 29);
            this.textBoxChromCount.Name = "textBoxChromCount";
            this.textBoxChromCount.Properties.ReadOnly = true;
            this.textBoxChromCount.Size = new System.Drawing.Size(148, 20);
            this.textBoxChromCount.TabIndex = 3;
            // 
            // labelTotalMapsNum
            // 
            this.labelTotalMapsNum.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelTotalMapsNum.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.labelTotalMapsNum, 2);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelTotalMapsNum, false);
            this.labelTotalMapsNum.Location = new System.Drawing.Point(228, 84);
            this.labelTotalMapsNum.Name = "labelTotalMapsNum";
            this.labelTotalMapsNum.Size = new System.Drawing.Size(115, 13);
            this.labelTotalMapsNum.TabIndex = 4;
            this.labelTotalMapsNum.Text = "Total number of maps:";
            this.labelTotalMapsNum.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxTotalMapsNum
            // 
            this.textBoxTotalMapsNum.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxTotalMapsNum, false);
            this.textBoxTotalMapsNum.Location = new System.Drawing.Point(349, 81);
            this.textBoxTotalMapsNum.Name = "textBoxTotalMapsNum";
            this.textBoxTotalMapsNum.Properties.ReadOnly = true;
            this.textBoxTotalMapsNum.Size = new System.Drawing.Size(148, 20);
            this.textBoxTotalMapsNum.TabIndex = 5;
            // 
            // textBoxTotalSeqLength
            // 
            this.textBoxTotalSeqLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxTotalSeqLength, false);
            this.textBoxTotalSeqLength.Location = new System.Drawing.Point(349, 107);
            this.textBoxTotalSeqLength.Name = "textBoxTotalSeqLength";
            this.textBoxTotalSeqLength.Properties.ReadOnly = true;
            this.textBoxTotalSeqLength.Size = new System.Drawing.Size(148, 20);
            this.textBoxTotalSeqLength.TabIndex = 5;
            // 
            // labelTotalSeqLength
            // 
            this.labelTotalSeqLength.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelTotalSeqLength.AutoSize = true;
            this.tableLayoutStats.SetColumnSpan(this.labelTotalSeqLength, 2);
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelTotalSeqLength, false);
            this.labelTotalSeqLength.Location = new System.Drawing.Point(207, 110);
            this.labelTotalSeqLength.Name = "labelTotalSeqLength";
            this.labelTotalSeqLength.Size = new System.Drawing.Size(136, 13);
            this.labelTotalSeqLength.TabIndex = 4;
            this.labelTotalSeqLength.Text = "Total sequence length, bp:";
            this.labelTotalSeqLength.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // spinner
            // 
            this.spinner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.isInternalIdExtender.SetIsInternalIdControl(this.spinner, false);
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(248, 315);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(32, 32);
            this.spinner.TabIndex = 2;
            this.spinner.Text = "transparentSpinnerControl1";
            // 
            // layoutFormBase
            // 
            this.layoutFormBase.ColumnCount = 1;
            this.layoutFormBase.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutFormBase.Controls.Add(this.xtraTabMain, 0, 0);
            this.layoutFormBase.Controls.Add(this.buttonClose, 0, 1);
            this.layoutFormBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.layoutFormBase, false);
            this.layoutFormBase.Location = new System.Drawing.Point(0, 0);
            this.layoutFormBase.Name = "layoutFormBase";
            this.layoutFormBase.RowCount = 2;
            this.layoutFormBase.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutFormBase.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutFormBase.Size = new System.Drawing.Size(512, 625);
            this.layoutFormBase.TabIndex = 20;
            // 
            // MapSetPropertiesForm
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(512, 625);
            this.Controls.Add(this.spinner);
            this.Controls.Add(this.layoutFormBase);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.isInternalIdExtender.SetIsInternalIdControl(this, false);
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "MapSetPropertiesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "MapSetPropertiesForm";
            this.Load += new System.EventHandler(this.MapSetPropertiesForm_Load);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSetName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxRunDetails.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSource.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAccession.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOrgName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.linkOrgName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabMain)).EndInit();
            this.xtraTabMain.ResumeLayout(false);
            this.xtraTabPageMain.ResumeLayout(false);
            this.xtraTabPageStats.ResumeLayout(false);
            this.tableLayoutStats.ResumeLayout(false);
            this.tableLayoutStats.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartModeRadioGroup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPolyNPerc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxChromPerc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxChromCount.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTotalMapsNum.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTotalSeqLength.Properties)).EndInit();
            this.layoutFormBase.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private TorleNex.DevEx.TextBoxEx textBoxMapSetName;
        private System.Windows.Forms.Label label1;
        private TorleNex.DevEx.TextBoxEx textBoxAccession;
        private System.Windows.Forms.Label label2;
        private TorleNex.DevEx.TextBoxEx textBoxSource;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private TorleNex.DevEx.MemoEditEx textBoxRunDetails;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private TorleNex.DevEx.TextBoxEx textBoxMapSetId;
        private System.Windows.Forms.Label label6;
        private TorleNex.DevEx.TextBoxEx textBoxMapType;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private TorleNex.DevEx.TextBoxEx textBoxOrgName;
        private DevExpress.XtraEditors.HyperLinkEdit linkOrgName;
        private Garvanor.Common.IsInternalIdExtender isInternalIdExtender;
        private TorleNex.Common.TextOrHtmlView textOrHtmlView;
        private DevExpress.XtraTab.XtraTabControl xtraTabMain;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageMain;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageStats;
        private System.Windows.Forms.TableLayoutPanel tableLayoutStats;
        private System.Windows.Forms.Label labelChromPerc;
        private TorleNex.DevEx.TextBoxEx textBoxChromPerc;
        private System.Windows.Forms.Label labelPolyNPerc;
        private TorleNex.DevEx.TextBoxEx textBoxPolyNPerc;
        private TorleNex.DevEx.RadioGroupEx chartModeRadioGroup;
        private TorleNex.Chart.BarChartControl mapsBarChartControl;
        private System.Windows.Forms.Label labelChartDescr;
        private System.Windows.Forms.Label chartModeDescription;
        private Qualara.GUI.TransparentSpinnerControl spinner;
        private System.Windows.Forms.Label labelChromCount;
        private TorleNex.DevEx.TextBoxEx textBoxChromCount;
        private System.Windows.Forms.Label labelTotalMapsNum;
        private TorleNex.DevEx.TextBoxEx textBoxTotalMapsNum;
        private TorleNex.DevEx.TextBoxEx textBoxTotalSeqLength;
        private System.Windows.Forms.Label labelTotalSeqLength;
        private System.Windows.Forms.TableLayoutPanel layoutFormBase;
    }
}
