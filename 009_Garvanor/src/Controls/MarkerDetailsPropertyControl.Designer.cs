namespace Garvanor.Controls
{
    partial class MarkerDetailsPropertyControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.tableMarkerQualifier = new LandaNor.QualifierDispTable();
            this.tableMappingQualifier = new LandaNor.QualifierDispTable();
            this.tableLayoutTop = new System.Windows.Forms.TableLayoutPanel();
            this.labelNames = new DevExpress.XtraEditors.LabelControl();
            this.labelDescription = new DevExpress.XtraEditors.LabelControl();
            this.labelSourceOrganism = new DevExpress.XtraEditors.LabelControl();
            this.labelMapOrganism = new DevExpress.XtraEditors.LabelControl();
            this.labelMapSet = new DevExpress.XtraEditors.LabelControl();
            this.labelMap = new DevExpress.XtraEditors.LabelControl();
            this.textBoxNames = new DevExpress.XtraEditors.TextEdit();
            this.textBoxDescription = new DevExpress.XtraEditors.MemoEdit();
            this.textBoxSourceOrganism = new DevExpress.XtraEditors.TextEdit();
            this.textBoxMapOrganism = new DevExpress.XtraEditors.TextEdit();
            this.textBoxMapSet = new DevExpress.XtraEditors.TextEdit();
            this.textBoxMap = new DevExpress.XtraEditors.TextEdit();
            this.labelType = new DevExpress.XtraEditors.LabelControl();
            this.textBoxMarkerType = new DevExpress.XtraEditors.TextEdit();
            this.labelLocation = new DevExpress.XtraEditors.LabelControl();
            this.textBoxLocation = new DevExpress.XtraEditors.TextEdit();
            this.labelSource = new DevExpress.XtraEditors.LabelControl();
            this.textBoxSource = new DevExpress.XtraEditors.TextEdit();
            this.labelAssayType = new DevExpress.XtraEditors.LabelControl();
            this.textBoxAssay = new DevExpress.XtraEditors.TextEdit();
            this.labelMappingScore = new DevExpress.XtraEditors.LabelControl();
            this.textBoxScore = new DevExpress.XtraEditors.TextEdit();
            this.labelMarkerID = new DevExpress.XtraEditors.LabelControl();
            this.textBoxMarkerId = new DevExpress.XtraEditors.TextEdit();
            this.buttonColor = new DevExpress.XtraEditors.SimpleButton();
            this.splitterMain = new DevExpress.XtraEditors.SplitContainerControl();
            this.splitterQualifiers = new DevExpress.XtraEditors.SplitContainerControl();
            this.isInternalIdExtender = new Garvanor.Common.IsInternalIdExtender();
            this.tabControlQualifiers = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPageQual = new DevExpress.XtraTab.XtraTabPage();
            this.tabControlMappingQualifiers = new DevExpress.XtraTab.XtraTabControl();
            this.xtraTabPageMappingQual = new DevExpress.XtraTab.XtraTabPage();
            this.tableLayoutTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxNames.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSourceOrganism.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapOrganism.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSet.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMap.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMarkerType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLocation.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSource.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAssay.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxScore.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMarkerId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMain)).BeginInit();
            this.splitterMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterQualifiers)).BeginInit();
            this.splitterQualifiers.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlQualifiers)).BeginInit();
            this.tabControlQualifiers.SuspendLayout();
            this.xtraTabPageQual.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlMappingQualifiers)).BeginInit();
            this.tabControlMappingQualifiers.SuspendLayout();
            this.xtraTabPageMappingQual.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableMarkerQualifier
            // 
            this.tableMarkerQualifier.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.tableMarkerQualifier, false);
            this.tableMarkerQualifier.Location = new System.Drawing.Point(0, 0);
            this.tableMarkerQualifier.Name = "tableMarkerQualifier";
            this.tableMarkerQualifier.Size = new System.Drawing.Size(643, 144);
            this.tableMarkerQualifier.TabIndex = 0;
            this.tableMarkerQualifier.ContentSizeChanged += new System.EventHandler(this.tableMarkerQualifier_ContentSizeChanged);
            // 
            // tableMappingQualifier
            // 
            this.tableMappingQualifier.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.tableMappingQualifier, false);
            this.tableMappingQualifier.Location = new System.Drawing.Point(0, 0);
            this.tableMappingQualifier.Name = "tableMappingQualifier";
            this.tableMappingQualifier.Size = new System.Drawing.Size(643, 53);
            this.tableMappingQualifier.TabIndex = 0;
            this.tableMappingQualifier.ContentSizeChanged += new System.EventHandler(this.tableMappingQualifier_ContentSizeChanged);
            // 
            // tableLayoutTop
            // 
            this.tableLayoutTop.ColumnCount = 4;
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutTop.Controls.Add(this.labelNames, 0, 5);
            this.tableLayoutTop.Controls.Add(this.labelDescription, 0, 6);
            this.tableLayoutTop.Controls.Add(this.labelSourceOrganism, 2, 0);
            this.tableLayoutTop.Controls.Add(this.labelMapOrganism, 2, 1);
            this.tableLayoutTop.Controls.Add(this.labelMapSet, 2, 2);
            this.tableLayoutTop.Controls.Add(this.labelMap, 2, 3);
            this.tableLayoutTop.Controls.Add(this.textBoxNames, 1, 5);
            this.tableLayoutTop.Controls.Add(this.textBoxDescription, 1, 6);
            this.tableLayoutTop.Controls.Add(this.textBoxSourceOrganism, 3, 0);
            this.tableLayoutTop.Controls.Add(this.textBoxMapOrganism, 3, 1);
            this.tableLayoutTop.Controls.Add(this.textBoxMapSet, 3, 2);
            this.tableLayoutTop.Controls.Add(this.textBoxMap, 3, 3);
            this.tableLayoutTop.Controls.Add(this.labelType, 0, 0);
            this.tableLayoutTop.Controls.Add(this.textBoxMarkerType, 1, 0);
            this.tableLayoutTop.Controls.Add(this.labelLocation, 0, 1);
            this.tableLayoutTop.Controls.Add(this.textBoxLocation, 1, 1);
            this.tableLayoutTop.Controls.Add(this.labelSource, 0, 2);
            this.tableLayoutTop.Controls.Add(this.textBoxSource, 1, 2);
            this.tableLayoutTop.Controls.Add(this.labelAssayType, 0, 3);
            this.tableLayoutTop.Controls.Add(this.textBoxAssay, 1, 3);
            this.tableLayoutTop.Controls.Add(this.labelMappingScore, 0, 4);
            this.tableLayoutTop.Controls.Add(this.textBoxScore, 1, 4);
            this.tableLayoutTop.Controls.Add(this.labelMarkerID, 2, 4);
            this.tableLayoutTop.Controls.Add(this.textBoxMarkerId, 3, 4);
            this.tableLayoutTop.Controls.Add(this.buttonColor, 0, 7);
            this.tableLayoutTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.tableLayoutTop, false);
            this.tableLayoutTop.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutTop.Name = "tableLayoutTop";
            this.tableLayoutTop.RowCount = 8;
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutTop.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutTop.Size = new System.Drawing.Size(649, 256);
            this.tableLayoutTop.TabIndex = 2;
            // 
            // labelNames
            // 
            this.labelNames.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelNames, false);
            this.labelNames.Location = new System.Drawing.Point(41, 147);
            this.labelNames.Name = "labelNames";
            this.labelNames.Size = new System.Drawing.Size(36, 13);
            this.labelNames.TabIndex = 29;
            this.labelNames.Text = "Names:";
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelDescription, false);
            this.labelDescription.Location = new System.Drawing.Point(20, 191);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(57, 13);
            this.labelDescription.TabIndex = 30;
            this.labelDescription.Text = "Description:";
            // 
            // labelSourceOrganism
            // 
            this.labelSourceOrganism.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelSourceOrganism, false);
            this.labelSourceOrganism.Location = new System.Drawing.Point(322, 7);
            this.labelSourceOrganism.Name = "labelSourceOrganism";
            this.labelSourceOrganism.Size = new System.Drawing.Size(85, 13);
            this.labelSourceOrganism.TabIndex = 31;
            this.labelSourceOrganism.Text = "Source Organism:";
            // 
            // labelMapOrganism
            // 
            this.labelMapOrganism.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelMapOrganism, false);
            this.labelMapOrganism.Location = new System.Drawing.Point(335, 35);
            this.labelMapOrganism.Name = "labelMapOrganism";
            this.labelMapOrganism.Size = new System.Drawing.Size(72, 13);
            this.labelMapOrganism.TabIndex = 32;
            this.labelMapOrganism.Text = "Map Organism:";
            // 
            // labelMapSet
            // 
            this.labelMapSet.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelMapSet, false);
            this.labelMapSet.Location = new System.Drawing.Point(364, 63);
            this.labelMapSet.Name = "labelMapSet";
            this.labelMapSet.Size = new System.Drawing.Size(43, 13);
            this.labelMapSet.TabIndex = 33;
            this.labelMapSet.Text = "Map Set:";
            // 
            // labelMap
            // 
            this.labelMap.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelMap, false);
            this.labelMap.Location = new System.Drawing.Point(383, 91);
            this.labelMap.Name = "labelMap";
            this.labelMap.Size = new System.Drawing.Size(24, 13);
            this.labelMap.TabIndex = 34;
            this.labelMap.Text = "Map:";
            // 
            // textBoxNames
            // 
            this.tableLayoutTop.SetColumnSpan(this.textBoxNames, 3);
            this.textBoxNames.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxNames, false);
            this.textBoxNames.Location = new System.Drawing.Point(83, 143);
            this.textBoxNames.Name = "textBoxNames";
            this.textBoxNames.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxNames.Properties.ReadOnly = true;
            this.textBoxNames.Size = new System.Drawing.Size(563, 22);
            this.textBoxNames.TabIndex = 41;
            // 
            // textBoxDescription
            // 
            this.tableLayoutTop.SetColumnSpan(this.textBoxDescription, 3);
            this.textBoxDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxDescription, false);
            this.textBoxDescription.Location = new System.Drawing.Point(83, 171);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxDescription.Properties.ReadOnly = true;
            this.textBoxDescription.Size = new System.Drawing.Size(563, 53);
            this.textBoxDescription.TabIndex = 42;
            // 
            // textBoxSourceOrganism
            // 
            this.textBoxSourceOrganism.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxSourceOrganism, false);
            this.textBoxSourceOrganism.Location = new System.Drawing.Point(413, 3);
            this.textBoxSourceOrganism.Name = "textBoxSourceOrganism";
            this.textBoxSourceOrganism.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxSourceOrganism.Properties.ReadOnly = true;
            this.textBoxSourceOrganism.Size = new System.Drawing.Size(233, 22);
            this.textBoxSourceOrganism.TabIndex = 43;
            // 
            // textBoxMapOrganism
            // 
            this.textBoxMapOrganism.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapOrganism, false);
            this.textBoxMapOrganism.Location = new System.Drawing.Point(413, 31);
            this.textBoxMapOrganism.Name = "textBoxMapOrganism";
            this.textBoxMapOrganism.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxMapOrganism.Properties.ReadOnly = true;
            this.textBoxMapOrganism.Size = new System.Drawing.Size(233, 22);
            this.textBoxMapOrganism.TabIndex = 44;
            // 
            // textBoxMapSet
            // 
            this.textBoxMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMapSet, false);
            this.textBoxMapSet.Location = new System.Drawing.Point(413, 59);
            this.textBoxMapSet.Name = "textBoxMapSet";
            this.textBoxMapSet.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxMapSet.Properties.ReadOnly = true;
            this.textBoxMapSet.Size = new System.Drawing.Size(233, 22);
            this.textBoxMapSet.TabIndex = 45;
            // 
            // textBoxMap
            // 
            this.textBoxMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMap, false);
            this.textBoxMap.Location = new System.Drawing.Point(413, 87);
            this.textBoxMap.Name = "textBoxMap";
            this.textBoxMap.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxMap.Properties.ReadOnly = true;
            this.textBoxMap.Size = new System.Drawing.Size(233, 22);
            this.textBoxMap.TabIndex = 46;
            // 
            // labelType
            // 
            this.labelType.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelType, false);
            this.labelType.Location = new System.Drawing.Point(49, 7);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(28, 13);
            this.labelType.TabIndex = 25;
            this.labelType.Text = "Type:";
            // 
            // textBoxMarkerType
            // 
            this.textBoxMarkerType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMarkerType, false);
            this.textBoxMarkerType.Location = new System.Drawing.Point(83, 3);
            this.textBoxMarkerType.Name = "textBoxMarkerType";
            this.textBoxMarkerType.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxMarkerType.Properties.ReadOnly = true;
            this.textBoxMarkerType.Size = new System.Drawing.Size(233, 22);
            this.textBoxMarkerType.TabIndex = 37;
            // 
            // labelLocation
            // 
            this.labelLocation.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelLocation, false);
            this.labelLocation.Location = new System.Drawing.Point(33, 35);
            this.labelLocation.Name = "labelLocation";
            this.labelLocation.Size = new System.Drawing.Size(44, 13);
            this.labelLocation.TabIndex = 26;
            this.labelLocation.Text = "Location:";
            // 
            // textBoxLocation
            // 
            this.textBoxLocation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxLocation, false);
            this.textBoxLocation.Location = new System.Drawing.Point(83, 31);
            this.textBoxLocation.Name = "textBoxLocation";
            this.textBoxLocation.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxLocation.Properties.ReadOnly = true;
            this.textBoxLocation.Size = new System.Drawing.Size(233, 22);
            this.textBoxLocation.TabIndex = 38;
            // 
            // labelSource
            // 
            this.labelSource.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelSource, false);
            this.labelSource.Location = new System.Drawing.Point(40, 63);
            this.labelSource.Name = "labelSource";
            this.labelSource.Size = new System.Drawing.Size(37, 13);
            this.labelSource.TabIndex = 27;
            this.labelSource.Text = "Source:";
            // 
            // textBoxSource
            // 
            this.textBoxSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxSource, false);
            this.textBoxSource.Location = new System.Drawing.Point(83, 59);
            this.textBoxSource.Name = "textBoxSource";
            this.textBoxSource.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxSource.Properties.ReadOnly = true;
            this.textBoxSource.Size = new System.Drawing.Size(233, 22);
            this.textBoxSource.TabIndex = 39;
            // 
            // labelAssayType
            // 
            this.labelAssayType.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelAssayType, false);
            this.labelAssayType.Location = new System.Drawing.Point(17, 91);
            this.labelAssayType.Name = "labelAssayType";
            this.labelAssayType.Size = new System.Drawing.Size(60, 13);
            this.labelAssayType.TabIndex = 28;
            this.labelAssayType.Text = "Assay Type:";
            // 
            // textBoxAssay
            // 
            this.textBoxAssay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxAssay, false);
            this.textBoxAssay.Location = new System.Drawing.Point(83, 87);
            this.textBoxAssay.Name = "textBoxAssay";
            this.textBoxAssay.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxAssay.Properties.ReadOnly = true;
            this.textBoxAssay.Size = new System.Drawing.Size(233, 22);
            this.textBoxAssay.TabIndex = 40;
            // 
            // labelMappingScore
            // 
            this.labelMappingScore.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelMappingScore, false);
            this.labelMappingScore.Location = new System.Drawing.Point(3, 119);
            this.labelMappingScore.Name = "labelMappingScore";
            this.labelMappingScore.Size = new System.Drawing.Size(74, 13);
            this.labelMappingScore.TabIndex = 35;
            this.labelMappingScore.Text = "Mapping Score:";
            // 
            // textBoxScore
            // 
            this.textBoxScore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxScore, false);
            this.textBoxScore.Location = new System.Drawing.Point(83, 115);
            this.textBoxScore.Name = "textBoxScore";
            this.textBoxScore.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxScore.Properties.ReadOnly = true;
            this.textBoxScore.Size = new System.Drawing.Size(233, 22);
            this.textBoxScore.TabIndex = 47;
            // 
            // labelMarkerID
            // 
            this.labelMarkerID.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.isInternalIdExtender.SetIsInternalIdControl(this.labelMarkerID, true);
            this.labelMarkerID.Location = new System.Drawing.Point(356, 119);
            this.labelMarkerID.Name = "labelMarkerID";
            this.labelMarkerID.Size = new System.Drawing.Size(51, 13);
            this.labelMarkerID.TabIndex = 24;
            this.labelMarkerID.Text = "Marker ID:";
            // 
            // textBoxMarkerId
            // 
            this.textBoxMarkerId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.textBoxMarkerId, true);
            this.textBoxMarkerId.Location = new System.Drawing.Point(413, 115);
            this.textBoxMarkerId.Name = "textBoxMarkerId";
            this.textBoxMarkerId.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
            this.textBoxMarkerId.Properties.ReadOnly = true;
            this.textBoxMarkerId.Size = new System.Drawing.Size(233, 22);
            this.textBoxMarkerId.TabIndex = 36;
            // 
            // buttonColor
            // 
            this.tableLayoutTop.SetColumnSpan(this.buttonColor, 4);
            this.isInternalIdExtender.SetIsInternalIdControl(this.buttonColor, false);
            this.buttonColor.Location = new System.Drawing.Point(3, 230);
            this.buttonColor.Name = "buttonColor";
            this.buttonColor.Size = new System.Drawing.Size(97, 23);
            this.buttonColor.TabIndex = 48;
            this.buttonColor.Text = "Marker &Color...";
            this.buttonColor.Click += new System.EventHandler(this.buttonColor_Click);
            // 
            // splitterMain
            // 
            this.splitterMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterMain.Horizontal = false;
            this.isInternalIdExtender.SetIsInternalIdControl(this.splitterMain, false);
            this.splitterMain.Location = new System.Drawing.Point(0, 0);
            this.splitterMain.Name = "splitterMain";
            this.splitterMain.Panel1.Controls.Add(this.tableLayoutTop);
            this.splitterMain.Panel1.Text = "Panel1";
            this.splitterMain.Panel2.Controls.Add(this.splitterQualifiers);
            this.splitterMain.Panel2.Text = "Panel2";
            this.splitterMain.Size = new System.Drawing.Size(649, 519);
            this.splitterMain.SplitterPosition = 256;
            this.splitterMain.TabIndex = 3;
            this.splitterMain.Text = "splitContainerControl1";
            this.splitterMain.SplitterPositionChanged += new System.EventHandler(this.splitterMain_SplitterPositionChanged);
            // 
            // splitterQualifiers
            // 
            this.splitterQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterQualifiers.Horizontal = false;
            this.isInternalIdExtender.SetIsInternalIdControl(this.splitterQualifiers, false);
            this.splitterQualifiers.Location = new System.Drawing.Point(0, 0);
            this.splitterQualifiers.Name = "splitterQualifiers";
            this.splitterQualifiers.Panel1.Controls.Add(this.tabControlQualifiers);
            this.splitterQualifiers.Panel1.Text = "Panel1";
            this.splitterQualifiers.Panel2.Controls.Add(this.tabControlMappingQualifiers);
            this.splitterQualifiers.Panel2.Text = "Panel2";
            this.splitterQualifiers.Size = new System.Drawing.Size(649, 258);
            this.splitterQualifiers.SplitterPosition = 172;
            this.splitterQualifiers.TabIndex = 0;
            this.splitterQualifiers.Text = "splitContainerControl2";
            this.splitterQualifiers.SplitterPositionChanged += new System.EventHandler(this.splitterQualifiers_SplitterPositionChanged);
            this.splitterQualifiers.Resize += new System.EventHandler(this.splitterQualifiers_Resize);
            // 
            // isInternalIdExtender
            // 
            this.isInternalIdExtender.ContainerControl = this;
            // 
            // tabControlQualifiers
            // 
            this.tabControlQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.tabControlQualifiers, false);
            this.tabControlQualifiers.Location = new System.Drawing.Point(0, 0);
            this.tabControlQualifiers.Name = "tabControlQualifiers";
            this.tabControlQualifiers.SelectedTabPage = this.xtraTabPageQual;
            this.tabControlQualifiers.Size = new System.Drawing.Size(649, 172);
            this.tabControlQualifiers.TabIndex = 4;
            this.tabControlQualifiers.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPageQual});
            // 
            // xtraTabPageQual
            // 
            this.xtraTabPageQual.Controls.Add(this.tableMarkerQualifier);
            this.isInternalIdExtender.SetIsInternalIdControl(this.xtraTabPageQual, false);
            this.xtraTabPageQual.Name = "xtraTabPageQual";
            this.xtraTabPageQual.Size = new System.Drawing.Size(643, 144);
            this.xtraTabPageQual.Text = "Qualifiers";
            // 
            // tabControlMappingQualifiers
            // 
            this.tabControlMappingQualifiers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.isInternalIdExtender.SetIsInternalIdControl(this.tabControlMappingQualifiers, false);
            this.tabControlMappingQualifiers.Location = new System.Drawing.Point(0, 0);
            this.tabControlMappingQualifiers.Name = "tabControlMappingQualifiers";
            this.tabControlMappingQualifiers.SelectedTabPage = this.xtraTabPageMappingQual;
            this.tabControlMappingQualifiers.Size = new System.Drawing.Size(649, 81);
            this.tabControlMappingQualifiers.TabIndex = 5;
            this.tabControlMappingQualifiers.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.xtraTabPageMappingQual});
            // 
            // xtraTabPageMappingQual
            // 
            this.xtraTabPageMappingQual.Controls.Add(this.tableMappingQualifier);
            this.isInternalIdExtender.SetIsInternalIdControl(this.xtraTabPageMappingQual, false);
            this.xtraTabPageMappingQual.Name = "xtraTabPageMappingQual";
            this.xtraTabPageMappingQual.Size = new System.Drawing.Size(643, 53);
            this.xtraTabPageMappingQual.Text = "Mapping Qualifiers";
            // 
            // MarkerDetailsPropertyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitterMain);
            this.isInternalIdExtender.SetIsInternalIdControl(this, false);
            this.Name = "MarkerDetailsPropertyControl";
            this.Size = new System.Drawing.Size(649, 519);
            this.Resize += new System.EventHandler(this.MarkerDetailsPropertyControl_Resize);
            this.tableLayoutTop.ResumeLayout(false);
            this.tableLayoutTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxNames.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSourceOrganism.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapOrganism.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMapSet.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMap.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMarkerType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLocation.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxSource.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAssay.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxScore.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxMarkerId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMain)).EndInit();
            this.splitterMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitterQualifiers)).EndInit();
            this.splitterQualifiers.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.isInternalIdExtender)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabControlQualifiers)).EndInit();
            this.tabControlQualifiers.ResumeLayout(false);
            this.xtraTabPageQual.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControlMappingQualifiers)).EndInit();
            this.tabControlMappingQualifiers.ResumeLayout(false);
            this.xtraTabPageMappingQual.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private LandaNor.QualifierDispTable tableMarkerQualifier;
        private LandaNor.QualifierDispTable tableMappingQualifier;
        private System.Windows.Forms.TableLayoutPanel tableLayoutTop;
        private DevExpress.XtraEditors.LabelControl labelMarkerID;
        private DevExpress.XtraEditors.LabelControl labelType;
        private DevExpress.XtraEditors.LabelControl labelLocation;
        private DevExpress.XtraEditors.LabelControl labelSource;
        private DevExpress.XtraEditors.LabelControl labelAssayType;
        private DevExpress.XtraEditors.LabelControl labelNames;
        private DevExpress.XtraEditors.LabelControl labelDescription;
        private DevExpress.XtraEditors.LabelControl labelSourceOrganism;
        private DevExpress.XtraEditors.LabelControl labelMapOrganism;
        private DevExpress.XtraEditors.LabelControl labelMapSet;
        private DevExpress.XtraEditors.LabelControl labelMap;
        private DevExpress.XtraEditors.LabelControl labelMappingScore;
        private DevExpress.XtraEditors.TextEdit textBoxMarkerId;
        private DevExpress.XtraEditors.TextEdit textBoxMarkerType;
        private DevExpress.XtraEditors.TextEdit textBoxLocation;
        private DevExpress.XtraEditors.TextEdit textBoxSource;
        private DevExpress.XtraEditors.TextEdit textBoxAssay;
        private DevExpress.XtraEditors.TextEdit textBoxNames;
        private DevExpress.XtraEditors.MemoEdit textBoxDescription;
        private DevExpress.XtraEditors.TextEdit textBoxSourceOrganism;
        private DevExpress.XtraEditors.TextEdit textBoxMapOrganism;
        private DevExpress.XtraEditors.TextEdit textBoxMapSet;
        private DevExpress.XtraEditors.TextEdit textBoxMap;
        private DevExpress.XtraEditors.TextEdit textBoxScore;
        private Garvanor.Common.IsInternalIdExtender isInternalIdExtender;
        private DevExpress.XtraEditors.SplitContainerControl splitterMain;
        private DevExpress.XtraEditors.SplitContainerControl splitterQualifiers;
        private DevExpress.XtraEditors.SimpleButton buttonColor;
        private DevExpress.XtraTab.XtraTabControl tabControlQualifiers;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageQual;
        private DevExpress.XtraTab.XtraTabControl tabControlMappingQualifiers;
        private DevExpress.XtraTab.XtraTabPage xtraTabPageMappingQual;
    }
}
