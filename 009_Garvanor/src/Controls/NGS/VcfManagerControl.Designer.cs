namespace Garvanor.Controls.NGS
{
	partial class VcfManagerControl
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
			this.components = new System.ComponentModel.Container();
			this.mapSetTree = new LandaNor.MapSetTreeControl();
			this.splitContainerControl2 = new DevExpress.XtraEditors.SplitContainerControl();
			this.layoutMapSet = new System.Windows.Forms.TableLayoutPanel();
			this.buttonUseMapSet = new DevExpress.XtraEditors.SimpleButton();
			this.layoutMessageButtons = new System.Windows.Forms.TableLayoutPanel();
			this.labelProgress = new DevExpress.XtraEditors.LabelControl();
			this.splitContainerControl3 = new DevExpress.XtraEditors.SplitContainerControl();
			this.spinnerGenotypes = new Qualara.GUI.TransparentSpinnerControl();
			this.layoutGenotypes = new System.Windows.Forms.TableLayoutPanel();
			this.labelGenotypes = new DevExpress.XtraEditors.LabelControl();
			this.gridControlGenotypes = new DevExpress.XtraGrid.GridControl();
			this.gridViewGenotypes = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.spinnerContigs = new Qualara.GUI.TransparentSpinnerControl();
			this.layoutContigs = new System.Windows.Forms.TableLayoutPanel();
			this.labelContigs = new DevExpress.XtraEditors.LabelControl();
			this.gridControlContigs = new DevExpress.XtraGrid.GridControl();
			this.gridViewContigs = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.IdColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.MapNameColumn = new DevExpress.XtraGrid.Columns.GridColumn();
			this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.buttonErrorDetails = new DevExpress.XtraEditors.SimpleButton();
			this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
			this.splitContainerControl1 = new DevExpress.XtraEditors.SplitContainerControl();
			this.layoutControlTop = new DevExpress.XtraLayout.LayoutControl();
			this.labelPadding = new DevExpress.XtraEditors.LabelControl();
			this.buttonAddVcfUrl = new DevExpress.XtraEditors.SimpleButton();
			this.textBoxFileTip = new DevExpress.XtraEditors.TextEdit();
			this.labelSpinner = new DevExpress.XtraEditors.LabelControl();
			this.buttonRemoveVcf = new DevExpress.XtraEditors.SimpleButton();
			this.buttonAddVcf = new DevExpress.XtraEditors.SimpleButton();
			this.gridControlVcfs = new DevExpress.XtraGrid.GridControl();
			this.gridViewVcfs = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.colFile = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colTimeStamp = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colMapSetName = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colSnpCount = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colProgress = new DevExpress.XtraGrid.Columns.GridColumn();
			this.colMessage = new DevExpress.XtraGrid.Columns.GridColumn();
			this.toolTipControllerVcf = new DevExpress.Utils.ToolTipController(this.components);
			this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
			this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItemSpinner = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItemFileTip = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl2)).BeginInit();
			this.splitContainerControl2.SuspendLayout();
			this.layoutMapSet.SuspendLayout();
			this.layoutMessageButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).BeginInit();
			this.splitContainerControl3.SuspendLayout();
			this.layoutGenotypes.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControlGenotypes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewGenotypes)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
			this.layoutContigs.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControlContigs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewContigs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).BeginInit();
			this.splitContainerControl1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlTop)).BeginInit();
			this.layoutControlTop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxFileTip.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridControlVcfs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewVcfs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSpinner)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItemFileTip)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
			this.SuspendLayout();
			// 
			// mapSetTree
			// 
			this.mapSetTree.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.mapSetTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mapSetTree.Location = new System.Drawing.Point(0, 0);
			this.mapSetTree.Margin = new System.Windows.Forms.Padding(0);
			this.mapSetTree.Name = "mapSetTree";
			this.mapSetTree.Size = new System.Drawing.Size(216, 340);
			this.mapSetTree.TabIndex = 2;
			this.mapSetTree.MapSetSelected += new System.EventHandler<NorveRel.Tree.MapSetTreeItemSelectedEventArgs>(this.mapSetTree_MapSetSelected);
			// 
			// splitContainerControl2
			// 
			this.splitContainerControl2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl2.Location = new System.Drawing.Point(0, 0);
			this.splitContainerControl2.Name = "splitContainerControl2";
			this.splitContainerControl2.Panel1.Controls.Add(this.layoutMapSet);
			this.splitContainerControl2.Panel1.Text = "Panel1";
			this.splitContainerControl2.Panel2.Controls.Add(this.layoutMessageButtons);
			this.splitContainerControl2.Panel2.Text = "Panel2";
			this.splitContainerControl2.Size = new System.Drawing.Size(800, 367);
			this.splitContainerControl2.SplitterPosition = 216;
			this.splitContainerControl2.TabIndex = 0;
			this.splitContainerControl2.Text = "splitContainerControl2";
			// 
			// layoutMapSet
			// 
			this.layoutMapSet.ColumnCount = 1;
			this.layoutMapSet.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMapSet.Controls.Add(this.mapSetTree, 0, 0);
			this.layoutMapSet.Controls.Add(this.buttonUseMapSet, 0, 1);
			this.layoutMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMapSet.Location = new System.Drawing.Point(0, 0);
			this.layoutMapSet.Name = "layoutMapSet";
			this.layoutMapSet.RowCount = 2;
			this.layoutMapSet.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMapSet.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMapSet.Size = new System.Drawing.Size(216, 367);
			this.layoutMapSet.TabIndex = 4;
			// 
			// buttonUseMapSet
			// 
			this.buttonUseMapSet.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.buttonUseMapSet.Location = new System.Drawing.Point(3, 343);
			this.buttonUseMapSet.Name = "buttonUseMapSet";
			this.buttonUseMapSet.Size = new System.Drawing.Size(210, 21);
			this.buttonUseMapSet.TabIndex = 3;
			this.buttonUseMapSet.Text = "Use selected Map Set";
			this.buttonUseMapSet.Click += new System.EventHandler(this.buttonUseMapSet_Click);
			// 
			// layoutMessageButtons
			// 
			this.layoutMessageButtons.ColumnCount = 3;
			this.layoutMessageButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMessageButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMessageButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMessageButtons.Controls.Add(this.labelProgress, 0, 1);
			this.layoutMessageButtons.Controls.Add(this.splitContainerControl3, 0, 0);
			this.layoutMessageButtons.Controls.Add(this.buttonErrorDetails, 1, 1);
			this.layoutMessageButtons.Controls.Add(this.buttonClose, 2, 1);
			this.layoutMessageButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMessageButtons.Location = new System.Drawing.Point(0, 0);
			this.layoutMessageButtons.Name = "layoutMessageButtons";
			this.layoutMessageButtons.Padding = new System.Windows.Forms.Padding(0, 0, 0, 2);
			this.layoutMessageButtons.RowCount = 2;
			this.layoutMessageButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMessageButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMessageButtons.Size = new System.Drawing.Size(579, 367);
			this.layoutMessageButtons.TabIndex = 6;
			// 
			// labelProgress
			// 
			this.labelProgress.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
			this.labelProgress.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelProgress.Location = new System.Drawing.Point(3, 342);
			this.labelProgress.Name = "labelProgress";
			this.labelProgress.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			this.labelProgress.Size = new System.Drawing.Size(409, 20);
			this.labelProgress.TabIndex = 7;
			this.labelProgress.Text = "Ready";
			// 
			// splitContainerControl3
			// 
			this.layoutMessageButtons.SetColumnSpan(this.splitContainerControl3, 3);
			this.splitContainerControl3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl3.Location = new System.Drawing.Point(3, 3);
			this.splitContainerControl3.Name = "splitContainerControl3";
			this.splitContainerControl3.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.splitContainerControl3.Panel1.Controls.Add(this.spinnerGenotypes);
			this.splitContainerControl3.Panel1.Controls.Add(this.layoutGenotypes);
			this.splitContainerControl3.Panel1.Text = "Panel1";
			this.splitContainerControl3.Panel2.Controls.Add(this.spinnerContigs);
			this.splitContainerControl3.Panel2.Controls.Add(this.layoutContigs);
			this.splitContainerControl3.Panel2.Text = "Panel2";
			this.splitContainerControl3.Size = new System.Drawing.Size(573, 333);
			this.splitContainerControl3.SplitterPosition = 228;
			this.splitContainerControl3.TabIndex = 1;
			this.splitContainerControl3.Text = "splitContainerControl3";
			// 
			// spinnerGenotypes
			// 
			this.spinnerGenotypes.AutoCenter = false;
			this.spinnerGenotypes.BackColor = System.Drawing.Color.Transparent;
			this.spinnerGenotypes.FirstBladeColor = System.Drawing.Color.Black;
			this.spinnerGenotypes.LastBladeColor = System.Drawing.Color.WhiteSmoke;
			this.spinnerGenotypes.Location = new System.Drawing.Point(90, 142);
			this.spinnerGenotypes.Name = "spinnerGenotypes";
			this.spinnerGenotypes.Size = new System.Drawing.Size(48, 48);
			this.spinnerGenotypes.TabIndex = 7;
			this.spinnerGenotypes.Text = "Loading...";
			this.spinnerGenotypes.Visible = false;
			// 
			// layoutGenotypes
			// 
			this.layoutGenotypes.ColumnCount = 1;
			this.layoutGenotypes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutGenotypes.Controls.Add(this.labelGenotypes, 0, 0);
			this.layoutGenotypes.Controls.Add(this.gridControlGenotypes, 0, 1);
			this.layoutGenotypes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutGenotypes.Location = new System.Drawing.Point(0, 0);
			this.layoutGenotypes.Margin = new System.Windows.Forms.Padding(0);
			this.layoutGenotypes.Name = "layoutGenotypes";
			this.layoutGenotypes.RowCount = 2;
			this.layoutGenotypes.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutGenotypes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutGenotypes.Size = new System.Drawing.Size(228, 333);
			this.layoutGenotypes.TabIndex = 8;
			// 
			// labelGenotypes
			// 
			this.labelGenotypes.Location = new System.Drawing.Point(3, 3);
			this.labelGenotypes.Name = "labelGenotypes";
			this.labelGenotypes.Size = new System.Drawing.Size(56, 13);
			this.labelGenotypes.TabIndex = 6;
			this.labelGenotypes.Text = "Genotypes:";
			// 
			// gridControlGenotypes
			// 
			this.gridControlGenotypes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridControlGenotypes.Location = new System.Drawing.Point(3, 22);
			this.gridControlGenotypes.MainView = this.gridViewGenotypes;
			this.gridControlGenotypes.Name = "gridControlGenotypes";
			this.gridControlGenotypes.Size = new System.Drawing.Size(222, 308);
			this.gridControlGenotypes.TabIndex = 5;
			this.gridControlGenotypes.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewGenotypes,
            this.gridView2});
			// 
			// gridViewGenotypes
			// 
			this.gridViewGenotypes.GridControl = this.gridControlGenotypes;
			this.gridViewGenotypes.Name = "gridViewGenotypes";
			this.gridViewGenotypes.OptionsBehavior.Editable = false;
			this.gridViewGenotypes.OptionsBehavior.ReadOnly = true;
			this.gridViewGenotypes.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridViewGenotypes.OptionsView.ShowGroupPanel = false;
			// 
			// gridView2
			// 
			this.gridView2.GridControl = this.gridControlGenotypes;
			this.gridView2.Name = "gridView2";
			// 
			// spinnerContigs
			// 
			this.spinnerContigs.AutoCenter = false;
			this.spinnerContigs.BackColor = System.Drawing.Color.Transparent;
			this.spinnerContigs.FirstBladeColor = System.Drawing.Color.Black;
			this.spinnerContigs.LastBladeColor = System.Drawing.Color.WhiteSmoke;
			this.spinnerContigs.Location = new System.Drawing.Point(136, 142);
			this.spinnerContigs.Name = "spinnerContigs";
			this.spinnerContigs.Size = new System.Drawing.Size(48, 48);
			this.spinnerContigs.TabIndex = 10;
			this.spinnerContigs.Text = "Loading...";
			this.spinnerContigs.Visible = false;
			// 
			// layoutContigs
			// 
			this.layoutContigs.ColumnCount = 1;
			this.layoutContigs.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutContigs.Controls.Add(this.labelContigs, 0, 0);
			this.layoutContigs.Controls.Add(this.gridControlContigs, 0, 1);
			this.layoutContigs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutContigs.Location = new System.Drawing.Point(0, 0);
			this.layoutContigs.Margin = new System.Windows.Forms.Padding(0);
			this.layoutContigs.Name = "layoutContigs";
			this.layoutContigs.RowCount = 2;
			this.layoutContigs.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutContigs.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutContigs.Size = new System.Drawing.Size(335, 333);
			this.layoutContigs.TabIndex = 11;
			// 
			// labelContigs
			// 
			this.labelContigs.Location = new System.Drawing.Point(3, 3);
			this.labelContigs.Name = "labelContigs";
			this.labelContigs.Size = new System.Drawing.Size(40, 13);
			this.labelContigs.TabIndex = 9;
			this.labelContigs.Text = "Contigs:";
			// 
			// gridControlContigs
			// 
			this.gridControlContigs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridControlContigs.Location = new System.Drawing.Point(3, 22);
			this.gridControlContigs.MainView = this.gridViewContigs;
			this.gridControlContigs.Name = "gridControlContigs";
			this.gridControlContigs.Size = new System.Drawing.Size(329, 308);
			this.gridControlContigs.TabIndex = 8;
			this.gridControlContigs.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewContigs,
            this.gridView1});
			// 
			// gridViewContigs
			// 
			this.gridViewContigs.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.IdColumn,
            this.MapNameColumn});
			this.gridViewContigs.GridControl = this.gridControlContigs;
			this.gridViewContigs.Name = "gridViewContigs";
			this.gridViewContigs.OptionsBehavior.Editable = false;
			this.gridViewContigs.OptionsBehavior.ReadOnly = true;
			this.gridViewContigs.OptionsLayout.Columns.AddNewColumns = false;
			this.gridViewContigs.OptionsLayout.Columns.RemoveOldColumns = false;
			this.gridViewContigs.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridViewContigs.OptionsSelection.MultiSelect = true;
			this.gridViewContigs.OptionsView.ShowGroupPanel = false;
			// 
			// IdColumn
			// 
			this.IdColumn.Caption = "Id";
			this.IdColumn.FieldName = "Id";
			this.IdColumn.Name = "IdColumn";
			this.IdColumn.Visible = true;
			this.IdColumn.VisibleIndex = 0;
			// 
			// MapNameColumn
			// 
			this.MapNameColumn.Caption = "Corresponding Map Name";
			this.MapNameColumn.FieldName = "CorrespondingMapName";
			this.MapNameColumn.Name = "MapNameColumn";
			this.MapNameColumn.Visible = true;
			this.MapNameColumn.VisibleIndex = 1;
			// 
			// gridView1
			// 
			this.gridView1.GridControl = this.gridControlContigs;
			this.gridView1.Name = "gridView1";
			// 
			// buttonErrorDetails
			// 
			this.buttonErrorDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonErrorDetails.DialogResult = System.Windows.Forms.DialogResult.None;
			this.buttonErrorDetails.Location = new System.Drawing.Point(418, 342);
			this.buttonErrorDetails.Margin = new System.Windows.Forms.Padding(3, 3, 12, 3);
			this.buttonErrorDetails.Name = "buttonErrorDetails";
			this.buttonErrorDetails.Size = new System.Drawing.Size(68, 20);
			this.buttonErrorDetails.TabIndex = 6;
			this.buttonErrorDetails.Text = "Details...";
			this.buttonErrorDetails.Visible = false;
			this.buttonErrorDetails.Click += new System.EventHandler(this.buttonErrorDetails_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonClose.Location = new System.Drawing.Point(501, 342);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 20);
			this.buttonClose.TabIndex = 5;
			this.buttonClose.Text = "Close";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// splitContainerControl1
			// 
			this.splitContainerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl1.Horizontal = false;
			this.splitContainerControl1.Location = new System.Drawing.Point(0, 0);
			this.splitContainerControl1.Name = "splitContainerControl1";
			this.splitContainerControl1.Panel1.Controls.Add(this.layoutControlTop);
			this.splitContainerControl1.Panel1.Text = "Panel1";
			this.splitContainerControl1.Panel2.Controls.Add(this.splitContainerControl2);
			this.splitContainerControl1.Panel2.Text = "Panel2";
			this.splitContainerControl1.Size = new System.Drawing.Size(800, 600);
			this.splitContainerControl1.SplitterPosition = 228;
			this.splitContainerControl1.TabIndex = 6;
			this.splitContainerControl1.Text = "splitContainerControl1";
			// 
			// layoutControlTop
			// 
			this.layoutControlTop.Controls.Add(this.labelPadding);
			this.layoutControlTop.Controls.Add(this.buttonAddVcfUrl);
			this.layoutControlTop.Controls.Add(this.textBoxFileTip);
			this.layoutControlTop.Controls.Add(this.labelSpinner);
			this.layoutControlTop.Controls.Add(this.buttonRemoveVcf);
			this.layoutControlTop.Controls.Add(this.buttonAddVcf);
			this.layoutControlTop.Controls.Add(this.gridControlVcfs);
			this.layoutControlTop.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutControlTop.Location = new System.Drawing.Point(0, 0);
			this.layoutControlTop.Name = "layoutControlTop";
			this.layoutControlTop.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(711, 62, 250, 350);
			this.layoutControlTop.Root = this.layoutControlGroup1;
			this.layoutControlTop.Size = new System.Drawing.Size(800, 228);
			this.layoutControlTop.TabIndex = 0;
			this.layoutControlTop.Text = "layoutControlTop";
			// 
			// labelPadding
			// 
			this.labelPadding.Location = new System.Drawing.Point(659, 194);
			this.labelPadding.MinimumSize = new System.Drawing.Size(10, 0);
			this.labelPadding.Name = "labelPadding";
			this.labelPadding.Size = new System.Drawing.Size(10, 13);
			this.labelPadding.StyleController = this.layoutControlTop;
			this.labelPadding.TabIndex = 13;
			// 
			// buttonAddVcfUrl
			// 
			this.buttonAddVcfUrl.Location = new System.Drawing.Point(545, 194);
			this.buttonAddVcfUrl.Name = "buttonAddVcfUrl";
			this.buttonAddVcfUrl.Size = new System.Drawing.Size(110, 22);
			this.buttonAddVcfUrl.StyleController = this.layoutControlTop;
			this.buttonAddVcfUrl.TabIndex = 3;
			this.buttonAddVcfUrl.Text = "Open VCF &URL...";
			this.buttonAddVcfUrl.Click += new System.EventHandler(this.buttonAddVcfUrl_Click);
			// 
			// textBoxFileTip
			// 
			this.textBoxFileTip.Location = new System.Drawing.Point(86, 194);
			this.textBoxFileTip.Name = "textBoxFileTip";
			this.textBoxFileTip.Properties.ReadOnly = true;
			this.textBoxFileTip.Size = new System.Drawing.Size(328, 20);
			this.textBoxFileTip.StyleController = this.layoutControlTop;
			this.textBoxFileTip.TabIndex = 1;
			// 
			// labelSpinner
			// 
			this.labelSpinner.Appearance.Image = global::Garvanor.Properties.Resources.spinner_small;
			this.labelSpinner.Appearance.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelSpinner.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
			this.labelSpinner.Location = new System.Drawing.Point(12, 194);
			this.labelSpinner.Name = "labelSpinner";
			this.labelSpinner.Size = new System.Drawing.Size(70, 20);
			this.labelSpinner.StyleController = this.layoutControlTop;
			this.labelSpinner.TabIndex = 10;
			this.labelSpinner.Text = "Loading...";
			this.labelSpinner.Visible = false;
			// 
			// buttonRemoveVcf
			// 
			this.buttonRemoveVcf.Location = new System.Drawing.Point(673, 194);
			this.buttonRemoveVcf.Name = "buttonRemoveVcf";
			this.buttonRemoveVcf.Size = new System.Drawing.Size(115, 22);
			this.buttonRemoveVcf.StyleController = this.layoutControlTop;
			this.buttonRemoveVcf.TabIndex = 4;
			this.buttonRemoveVcf.Text = "Remove selected VCF";
			this.buttonRemoveVcf.Click += new System.EventHandler(this.buttonRemoveVcf_Click);
			// 
			// buttonAddVcf
			// 
			this.buttonAddVcf.Location = new System.Drawing.Point(418, 194);
			this.buttonAddVcf.Name = "buttonAddVcf";
			this.buttonAddVcf.Size = new System.Drawing.Size(123, 22);
			this.buttonAddVcf.StyleController = this.layoutControlTop;
			this.buttonAddVcf.TabIndex = 2;
			this.buttonAddVcf.Text = "Open VCF &File...";
			this.buttonAddVcf.Click += new System.EventHandler(this.buttonAddVcf_Click);
			// 
			// gridControlVcfs
			// 
			this.gridControlVcfs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.gridControlVcfs.Location = new System.Drawing.Point(12, 28);
			this.gridControlVcfs.MainView = this.gridViewVcfs;
			this.gridControlVcfs.Name = "gridControlVcfs";
			this.gridControlVcfs.Size = new System.Drawing.Size(776, 162);
			this.gridControlVcfs.TabIndex = 0;
			this.gridControlVcfs.ToolTipController = this.toolTipControllerVcf;
			this.gridControlVcfs.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewVcfs});
			// 
			// gridViewVcfs
			// 
			this.gridViewVcfs.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colFile,
            this.colTimeStamp,
            this.colMapSetName,
            this.colSnpCount,
            this.colProgress,
            this.colMessage});
			this.gridViewVcfs.GridControl = this.gridControlVcfs;
			this.gridViewVcfs.Name = "gridViewVcfs";
			this.gridViewVcfs.OptionsBehavior.Editable = false;
			this.gridViewVcfs.OptionsBehavior.ReadOnly = true;
			this.gridViewVcfs.OptionsSelection.EnableAppearanceFocusedCell = false;
			this.gridViewVcfs.OptionsView.ShowGroupPanel = false;
			this.gridViewVcfs.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewVcfs_FocusedRowChanged);
			// 
			// colFile
			// 
			this.colFile.Caption = "File";
			this.colFile.FieldName = "VcfMetaRecord.File";
			this.colFile.Name = "colFile";
			this.colFile.Visible = true;
			this.colFile.VisibleIndex = 0;
			// 
			// colTimeStamp
			// 
			this.colTimeStamp.Caption = "Time Stamp";
			this.colTimeStamp.DisplayFormat.FormatString = "d";
			this.colTimeStamp.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
			this.colTimeStamp.FieldName = "VcfMetaRecord.TimeStamp";
			this.colTimeStamp.Name = "colTimeStamp";
			this.colTimeStamp.Visible = true;
			this.colTimeStamp.VisibleIndex = 1;
			// 
			// colMapSetName
			// 
			this.colMapSetName.Caption = "Map Set";
			this.colMapSetName.FieldName = "VcfMetaRecord.MapSetName";
			this.colMapSetName.Name = "colMapSetName";
			this.colMapSetName.Visible = true;
			this.colMapSetName.VisibleIndex = 2;
			// 
			// colSnpCount
			// 
			this.colSnpCount.Caption = "SNP Count";
			this.colSnpCount.DisplayFormat.FormatString = "N0";
			this.colSnpCount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
			this.colSnpCount.FieldName = "VcfMetaRecord.SnpCount";
			this.colSnpCount.Name = "colSnpCount";
			this.colSnpCount.Visible = true;
			this.colSnpCount.VisibleIndex = 3;
			// 
			// colProgress
			// 
			this.colProgress.Caption = "Progress";
			this.colProgress.FieldName = "VcfMetaRecord.Progress";
			this.colProgress.Name = "colProgress";
			this.colProgress.Visible = true;
			this.colProgress.VisibleIndex = 4;
			// 
			// colMessage
			// 
			this.colMessage.Caption = "Message";
			this.colMessage.FieldName = "VcfMetaRecord.Message";
			this.colMessage.Name = "colMessage";
			this.colMessage.Visible = true;
			this.colMessage.VisibleIndex = 5;
			// 
			// toolTipControllerVcf
			// 
			this.toolTipControllerVcf.ReshowDelay = 1000;
			this.toolTipControllerVcf.ShowBeak = true;
			// 
			// layoutControlGroup1
			// 
			this.layoutControlGroup1.CustomizationFormText = "Root";
			this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
			this.layoutControlGroup1.GroupBordersVisible = false;
			this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem1,
            this.layoutControlItem2,
            this.layoutControlItem3,
            this.layoutControlItemSpinner,
            this.layoutControlItemFileTip,
            this.layoutControlItem4,
            this.layoutControlItem5});
			this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
			this.layoutControlGroup1.Name = "Root";
			this.layoutControlGroup1.Size = new System.Drawing.Size(800, 228);
			this.layoutControlGroup1.Text = "Root";
			this.layoutControlGroup1.TextVisible = false;
			// 
			// layoutControlItem1
			// 
			this.layoutControlItem1.Control = this.gridControlVcfs;
			this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
			this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
			this.layoutControlItem1.Name = "layoutControlItem1";
			this.layoutControlItem1.Size = new System.Drawing.Size(780, 182);
			this.layoutControlItem1.Text = "VCFs";
			this.layoutControlItem1.TextLocation = DevExpress.Utils.Locations.Top;
			this.layoutControlItem1.TextSize = new System.Drawing.Size(24, 13);
			// 
			// layoutControlItem2
			// 
			this.layoutControlItem2.Control = this.buttonAddVcf;
			this.layoutControlItem2.CustomizationFormText = "layoutControlItem2";
			this.layoutControlItem2.Location = new System.Drawing.Point(406, 182);
			this.layoutControlItem2.Name = "layoutControlItem2";
			this.layoutControlItem2.Size = new System.Drawing.Size(127, 26);
			this.layoutControlItem2.Text = "layoutControlItem2";
			this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem2.TextToControlDistance = 0;
			this.layoutControlItem2.TextVisible = false;
			// 
			// layoutControlItem3
			// 
			this.layoutControlItem3.Control = this.buttonRemoveVcf;
			this.layoutControlItem3.CustomizationFormText = "layoutControlItem3";
			this.layoutControlItem3.Location = new System.Drawing.Point(661, 182);
			this.layoutControlItem3.Name = "layoutControlItem3";
			this.layoutControlItem3.Size = new System.Drawing.Size(119, 26);
			this.layoutControlItem3.Text = "layoutControlItem3";
			this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem3.TextToControlDistance = 0;
			this.layoutControlItem3.TextVisible = false;
			// 
			// layoutControlItemSpinner
			// 
			this.layoutControlItemSpinner.Control = this.labelSpinner;
			this.layoutControlItemSpinner.CustomizationFormText = "layoutControlItem4";
			this.layoutControlItemSpinner.Location = new System.Drawing.Point(0, 182);
			this.layoutControlItemSpinner.Name = "layoutControlItemSpinner";
			this.layoutControlItemSpinner.Size = new System.Drawing.Size(74, 26);
			this.layoutControlItemSpinner.Text = "layoutControlItemSpinner";
			this.layoutControlItemSpinner.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItemSpinner.TextToControlDistance = 0;
			this.layoutControlItemSpinner.TextVisible = false;
			// 
			// layoutControlItemFileTip
			// 
			this.layoutControlItemFileTip.Control = this.textBoxFileTip;
			this.layoutControlItemFileTip.CustomizationFormText = "layoutControlItemFileTip";
			this.layoutControlItemFileTip.Location = new System.Drawing.Point(74, 182);
			this.layoutControlItemFileTip.Name = "layoutControlItemFileTip";
			this.layoutControlItemFileTip.Size = new System.Drawing.Size(332, 26);
			this.layoutControlItemFileTip.Text = "layoutControlItemFileTip";
			this.layoutControlItemFileTip.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItemFileTip.TextToControlDistance = 0;
			this.layoutControlItemFileTip.TextVisible = false;
			// 
			// layoutControlItem4
			// 
			this.layoutControlItem4.Control = this.buttonAddVcfUrl;
			this.layoutControlItem4.CustomizationFormText = "layoutControlItem4";
			this.layoutControlItem4.Location = new System.Drawing.Point(533, 182);
			this.layoutControlItem4.Name = "layoutControlItem4";
			this.layoutControlItem4.Size = new System.Drawing.Size(114, 26);
			this.layoutControlItem4.Text = "layoutControlItem4";
			this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem4.TextToControlDistance = 0;
			this.layoutControlItem4.TextVisible = false;
			// 
			// layoutControlItem5
			// 
			this.layoutControlItem5.Control = this.labelPadding;
			this.layoutControlItem5.CustomizationFormText = "layoutControlItem5";
			this.layoutControlItem5.Location = new System.Drawing.Point(647, 182);
			this.layoutControlItem5.Name = "layoutControlItem5";
			this.layoutControlItem5.Size = new System.Drawing.Size(14, 26);
			this.layoutControlItem5.Text = "layoutControlItem5";
			this.layoutControlItem5.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem5.TextToControlDistance = 0;
			this.layoutControlItem5.TextVisible = false;
			// 
			// VcfManagerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerControl1);
			this.Name = "VcfManagerControl";
			this.Size = new System.Drawing.Size(800, 600);
			this.Load += new System.EventHandler(this.VcfManagerControl_Load);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl2)).EndInit();
			this.splitContainerControl2.ResumeLayout(false);
			this.layoutMapSet.ResumeLayout(false);
			this.layoutMessageButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl3)).EndInit();
			this.splitContainerControl3.ResumeLayout(false);
			this.layoutGenotypes.ResumeLayout(false);
			this.layoutGenotypes.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControlGenotypes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewGenotypes)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
			this.layoutContigs.ResumeLayout(false);
			this.layoutContigs.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridControlContigs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewContigs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl1)).EndInit();
			this.splitContainerControl1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.layoutControlTop)).EndInit();
			this.layoutControlTop.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textBoxFileTip.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridControlVcfs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewVcfs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSpinner)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItemFileTip)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private LandaNor.MapSetTreeControl mapSetTree;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl2;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl1;
		private DevExpress.XtraEditors.SimpleButton buttonUseMapSet;
		private DevExpress.XtraLayout.LayoutControl layoutControlTop;
		private DevExpress.XtraEditors.SimpleButton buttonRemoveVcf;
		private DevExpress.XtraEditors.SimpleButton buttonAddVcf;
		private DevExpress.XtraGrid.GridControl gridControlVcfs;
		private DevExpress.XtraGrid.Views.Grid.GridView gridViewVcfs;
		private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
		private DevExpress.XtraEditors.SimpleButton buttonClose;
		private DevExpress.XtraGrid.Columns.GridColumn colFile;
		private DevExpress.XtraGrid.Columns.GridColumn colTimeStamp;
		private DevExpress.XtraGrid.Columns.GridColumn colMapSetName;
		private DevExpress.XtraGrid.Columns.GridColumn colSnpCount;
		private DevExpress.XtraGrid.Columns.GridColumn colProgress;
		private DevExpress.XtraGrid.Columns.GridColumn colMessage;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private DevExpress.XtraEditors.LabelControl labelSpinner;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItemSpinner;
		private DevExpress.Utils.ToolTipController toolTipControllerVcf;
		private DevExpress.XtraEditors.TextEdit textBoxFileTip;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItemFileTip;
		private System.Windows.Forms.TableLayoutPanel layoutMessageButtons;
		private DevExpress.XtraEditors.LabelControl labelProgress;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl3;
		private Qualara.GUI.TransparentSpinnerControl spinnerGenotypes;
		private DevExpress.XtraEditors.LabelControl labelGenotypes;
		private DevExpress.XtraGrid.GridControl gridControlGenotypes;
		private DevExpress.XtraGrid.Views.Grid.GridView gridViewGenotypes;
		private Qualara.GUI.TransparentSpinnerControl spinnerContigs;
		private DevExpress.XtraEditors.LabelControl labelContigs;
		private DevExpress.XtraGrid.GridControl gridControlContigs;
		private DevExpress.XtraGrid.Views.Grid.GridView gridViewContigs;
		private DevExpress.XtraEditors.SimpleButton buttonErrorDetails;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
		private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
		private DevExpress.XtraEditors.LabelControl labelPadding;
		private DevExpress.XtraEditors.SimpleButton buttonAddVcfUrl;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
		private System.Windows.Forms.TableLayoutPanel layoutMapSet;
		private System.Windows.Forms.TableLayoutPanel layoutGenotypes;
		private System.Windows.Forms.TableLayoutPanel layoutContigs;
		private DevExpress.XtraGrid.Columns.GridColumn IdColumn;
		private DevExpress.XtraGrid.Columns.GridColumn MapNameColumn;
	}
}
