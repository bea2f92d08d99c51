namespace Garvanor.Controls.SyntenyMatrix {
    partial class SyntenyTrackSelector {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.spinnerTracks = new System.Windows.Forms.PictureBox();
            this.mapSetTree = new GarvanorMapSetTreeControl();
            this.labelTracks = new DevExpress.XtraEditors.LabelControl();
            this.comboBoxTrack = new DevExpress.XtraEditors.GridLookUpEdit();
            this.repositoryItemIcon = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this.gridLookUpEdit1View = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colTrackName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colIcon = new DevExpress.XtraGrid.Columns.GridColumn();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerTracks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxTrack.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLookUpEdit1View)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 3;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Controls.Add(this.spinnerTracks, 0, 1);
            this.layoutMain.Controls.Add(this.mapSetTree, 0, 0);
            this.layoutMain.Controls.Add(this.labelTracks, 1, 1);
            this.layoutMain.Controls.Add(this.comboBoxTrack, 2, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(587, 537);
            this.layoutMain.TabIndex = 0;
            // 
            // spinnerTracks
            // 
            this.spinnerTracks.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.spinnerTracks.Image = global::Garvanor.Properties.Resources.spinner_small;
            this.spinnerTracks.Location = new System.Drawing.Point(0, 515);
            this.spinnerTracks.Margin = new System.Windows.Forms.Padding(0);
            this.spinnerTracks.Name = "spinnerTracks";
            this.spinnerTracks.Size = new System.Drawing.Size(20, 18);
            this.spinnerTracks.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.spinnerTracks.TabIndex = 7;
            this.spinnerTracks.TabStop = false;
            this.spinnerTracks.Visible = false;
            // 
            // mapSetTree
            // 
            this.mapSetTree.AllowRecursiveNodeChecking = false;
            this.layoutMain.SetColumnSpan(this.mapSetTree, 3);
            this.mapSetTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetTree.Location = new System.Drawing.Point(3, 3);
            this.mapSetTree.Name = "mapSetTree";
            this.mapSetTree.ShowCheckboxes = false;
            this.mapSetTree.Size = new System.Drawing.Size(581, 505);
            this.mapSetTree.TabIndex = 1;
            this.mapSetTree.MapSetSelected += new System.EventHandler<NorveRel.Tree.MapSetTreeItemSelectedEventArgs>(this.mapSetTree_MapSetSelected);
            // 
            // labelTracks
            // 
            this.labelTracks.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelTracks.Location = new System.Drawing.Point(23, 517);
            this.labelTracks.Name = "labelTracks";
            this.labelTracks.Size = new System.Drawing.Size(35, 13);
            this.labelTracks.TabIndex = 6;
            this.labelTracks.Text = "Tracks:";
            // 
            // comboBoxTrack
            // 
            this.comboBoxTrack.Dock = System.Windows.Forms.DockStyle.Fill;
            this.comboBoxTrack.EditValue = "";
            this.comboBoxTrack.Enabled = false;
            this.comboBoxTrack.Location = new System.Drawing.Point(64, 514);
            this.comboBoxTrack.Name = "comboBoxTrack";
            this.comboBoxTrack.Properties.BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup;
            this.comboBoxTrack.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxTrack.Properties.DisplayMember = "TrackName";
            this.comboBoxTrack.Properties.KeyMember = "TrackName";
            this.comboBoxTrack.Properties.NullText = "(Select Track)";
            this.comboBoxTrack.Properties.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemIcon});
            this.comboBoxTrack.Properties.View = this.gridLookUpEdit1View;
            this.comboBoxTrack.Size = new System.Drawing.Size(520, 20);
            this.comboBoxTrack.TabIndex = 8;
            this.comboBoxTrack.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.comboBoxTrack_QueryPopUp);
            this.comboBoxTrack.EditValueChanged += new System.EventHandler(this.comboBoxTrack_EditValueChanged);
            // 
            // repositoryItemIcon
            // 
            this.repositoryItemIcon.AutoHeight = false;
            this.repositoryItemIcon.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemIcon.Name = "repositoryItemIcon";
            // 
            // gridLookUpEdit1View
            // 
            this.gridLookUpEdit1View.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colTrackName,
            this.colIcon});
            this.gridLookUpEdit1View.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.gridLookUpEdit1View.Name = "gridLookUpEdit1View";
            this.gridLookUpEdit1View.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.gridLookUpEdit1View.OptionsView.ShowGroupPanel = false;
            // 
            // colTrackName
            // 
            this.colTrackName.Caption = "Track";
            this.colTrackName.FieldName = "TrackName";
            this.colTrackName.Name = "colTrackName";
            this.colTrackName.OptionsColumn.AllowEdit = false;
            this.colTrackName.OptionsColumn.AllowShowHide = false;
            this.colTrackName.OptionsColumn.ReadOnly = true;
            this.colTrackName.Visible = true;
            this.colTrackName.VisibleIndex = 0;
            // 
            // colIcon
            // 
            this.colIcon.Caption = " ";
            this.colIcon.ColumnEdit = this.repositoryItemIcon;
            this.colIcon.FieldName = "IconIndex";
            this.colIcon.Name = "colIcon";
            this.colIcon.OptionsColumn.AllowEdit = false;
            this.colIcon.OptionsColumn.AllowIncrementalSearch = false;
            this.colIcon.OptionsColumn.ReadOnly = true;
            this.colIcon.OptionsColumn.ShowCaption = false;
            this.colIcon.OptionsColumn.TabStop = false;
            this.colIcon.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowOnlyInEditor;
            this.colIcon.Visible = true;
            this.colIcon.VisibleIndex = 1;
            // 
            // SyntenyTrackSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "SyntenyTrackSelector";
            this.Size = new System.Drawing.Size(587, 537);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerTracks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxTrack.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridLookUpEdit1View)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private GarvanorMapSetTreeControl mapSetTree;
        private System.Windows.Forms.PictureBox spinnerTracks;
        private DevExpress.XtraEditors.LabelControl labelTracks;
        private DevExpress.XtraEditors.GridLookUpEdit comboBoxTrack;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox repositoryItemIcon;
        private DevExpress.XtraGrid.Views.Grid.GridView gridLookUpEdit1View;
        private DevExpress.XtraGrid.Columns.GridColumn colTrackName;
        private DevExpress.XtraGrid.Columns.GridColumn colIcon;
    }
}
