namespace Garvanor.Forms
{
	partial class MapPropertiesForm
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
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.labelMapSet = new DevExpress.XtraEditors.LabelControl();
			this.textEditMapSet = new DevExpress.XtraEditors.TextEdit();
			this.labelMap = new DevExpress.XtraEditors.LabelControl();
			this.textEditMap = new DevExpress.XtraEditors.TextEdit();
			this.labelAccession = new DevExpress.XtraEditors.LabelControl();
			this.textEditAccession = new DevExpress.XtraEditors.TextEdit();
			this.labelRange = new DevExpress.XtraEditors.LabelControl();
			this.textEditRange = new DevExpress.XtraEditors.TextEdit();
			this.labelUpdated = new DevExpress.XtraEditors.LabelControl();
			this.textEditUpdated = new DevExpress.XtraEditors.TextEdit();
			this.labelDescription = new DevExpress.XtraEditors.LabelControl();
			this.memoEditDescription = new DevExpress.XtraEditors.MemoEdit();
			this.gridTracks = new DevExpress.XtraGrid.GridControl();
			this.gridViewTracks = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.columnTrackId = new DevExpress.XtraGrid.Columns.GridColumn();
			this.columnName = new DevExpress.XtraGrid.Columns.GridColumn();
			this.columnDescription = new DevExpress.XtraGrid.Columns.GridColumn();
			this.columnUpdated = new DevExpress.XtraGrid.Columns.GridColumn();
			this.columnCount = new DevExpress.XtraGrid.Columns.GridColumn();
			this.tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEditMapSet.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditMap.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditAccession.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditRange.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditUpdated.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.memoEditDescription.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridTracks)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewTracks)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.ColumnCount = 2;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Controls.Add(this.labelMapSet, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.textEditMapSet, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.labelMap, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.textEditMap, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.labelAccession, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.textEditAccession, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.labelRange, 0, 3);
			this.tableLayoutPanel.Controls.Add(this.textEditRange, 1, 3);
			this.tableLayoutPanel.Controls.Add(this.labelUpdated, 0, 4);
			this.tableLayoutPanel.Controls.Add(this.textEditUpdated, 1, 4);
			this.tableLayoutPanel.Controls.Add(this.labelDescription, 0, 5);
			this.tableLayoutPanel.Controls.Add(this.memoEditDescription, 1, 5);
			this.tableLayoutPanel.Controls.Add(this.gridTracks, 0, 6);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 7;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Size = new System.Drawing.Size(584, 441);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// labelMapSet
			// 
			this.labelMapSet.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelMapSet.Location = new System.Drawing.Point(3, 6);
			this.labelMapSet.Name = "labelMapSet";
			this.labelMapSet.Size = new System.Drawing.Size(60, 13);
			this.labelMapSet.TabIndex = 0;
			this.labelMapSet.Text = "Map set:";
			// 
			// textEditMapSet
			// 
			this.textEditMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditMapSet.Location = new System.Drawing.Point(75, 3);
			this.textEditMapSet.Name = "textEditMapSet";
			this.textEditMapSet.Properties.ReadOnly = true;
			this.textEditMapSet.Size = new System.Drawing.Size(506, 20);
			this.textEditMapSet.TabIndex = 1;
			// 
			// labelMap
			// 
			this.labelMap.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelMap.Location = new System.Drawing.Point(3, 32);
			this.labelMap.Name = "labelMap";
			this.labelMap.Size = new System.Drawing.Size(60, 13);
			this.labelMap.TabIndex = 2;
			this.labelMap.Text = "Map:";
			// 
			// textEditMap
			// 
			this.textEditMap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditMap.Location = new System.Drawing.Point(75, 29);
			this.textEditMap.Name = "textEditMap";
			this.textEditMap.Properties.ReadOnly = true;
			this.textEditMap.Size = new System.Drawing.Size(506, 20);
			this.textEditMap.TabIndex = 3;
			// 
			// labelAccession
			// 
			this.labelAccession.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelAccession.Location = new System.Drawing.Point(3, 58);
			this.labelAccession.Name = "labelAccession";
			this.labelAccession.Size = new System.Drawing.Size(60, 13);
			this.labelAccession.TabIndex = 4;
			this.labelAccession.Text = "Accession:";
			// 
			// textEditAccession
			// 
			this.textEditAccession.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditAccession.Location = new System.Drawing.Point(75, 55);
			this.textEditAccession.Name = "textEditAccession";
			this.textEditAccession.Properties.ReadOnly = true;
			this.textEditAccession.Size = new System.Drawing.Size(506, 20);
			this.textEditAccession.TabIndex = 5;
			// 
			// labelRange
			// 
			this.labelRange.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelRange.Location = new System.Drawing.Point(3, 84);
			this.labelRange.Name = "labelRange";
			this.labelRange.Size = new System.Drawing.Size(60, 13);
			this.labelRange.TabIndex = 6;
			this.labelRange.Text = "Range:";
			// 
			// textEditRange
			// 
			this.textEditRange.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditRange.Location = new System.Drawing.Point(75, 81);
			this.textEditRange.Name = "textEditRange";
			this.textEditRange.Properties.ReadOnly = true;
			this.textEditRange.Size = new System.Drawing.Size(506, 20);
			this.textEditRange.TabIndex = 7;
			// 
			// labelUpdated
			// 
			this.labelUpdated.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelUpdated.Location = new System.Drawing.Point(3, 110);
			this.labelUpdated.Name = "labelUpdated";
			this.labelUpdated.Size = new System.Drawing.Size(60, 13);
			this.labelUpdated.TabIndex = 8;
			this.labelUpdated.Text = "Updated:";
			// 
			// textEditUpdated
			// 
			this.textEditUpdated.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditUpdated.Location = new System.Drawing.Point(75, 107);
			this.textEditUpdated.Name = "textEditUpdated";
			this.textEditUpdated.Properties.ReadOnly = true;
			this.textEditUpdated.Size = new System.Drawing.Size(506, 20);
			this.textEditUpdated.TabIndex = 9;
			// 
			// labelDescription
			// 
			this.labelDescription.Location = new System.Drawing.Point(3, 136);
			this.labelDescription.Name = "labelDescription";
			this.labelDescription.Size = new System.Drawing.Size(60, 13);
			this.labelDescription.TabIndex = 10;
			this.labelDescription.Text = "Description:";
			// 
			// memoEditDescription
			// 
			this.memoEditDescription.Dock = System.Windows.Forms.DockStyle.Fill;
			this.memoEditDescription.Location = new System.Drawing.Point(75, 133);
			this.memoEditDescription.Name = "memoEditDescription";
			this.memoEditDescription.Properties.ReadOnly = true;
			this.memoEditDescription.Size = new System.Drawing.Size(506, 74);
			this.memoEditDescription.TabIndex = 11;
			// 
			// gridTracks
			// 
			this.tableLayoutPanel.SetColumnSpan(this.gridTracks, 2);
			this.gridTracks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridTracks.Location = new System.Drawing.Point(3, 213);
			this.gridTracks.MainView = this.gridViewTracks;
			this.gridTracks.Name = "gridTracks";
			this.gridTracks.Size = new System.Drawing.Size(578, 225);
			this.gridTracks.TabIndex = 12;
			this.gridTracks.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridViewTracks });
			// 
			// gridViewTracks
			// 
			this.gridViewTracks.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { this.columnTrackId, this.columnName, this.columnDescription, this.columnUpdated, this.columnCount });
			this.gridViewTracks.GridControl = this.gridTracks;
			this.gridViewTracks.Name = "gridViewTracks";
			this.gridViewTracks.OptionsBehavior.AutoPopulateColumns = false;
			this.gridViewTracks.OptionsBehavior.Editable = false;
			this.gridViewTracks.OptionsBehavior.ReadOnly = true;
			this.gridViewTracks.OptionsView.ShowGroupPanel = false;
			// 
			// columnTrackId
			// 
			this.columnTrackId.Caption = "Id";
			this.columnTrackId.FieldName = "TrackIdStr";
			this.columnTrackId.Name = "columnTrackId";
			this.columnTrackId.Visible = true;
			this.columnTrackId.VisibleIndex = 0;
			this.columnTrackId.Width = 50;
			// 
			// columnName
			// 
			this.columnName.Caption = "Track";
			this.columnName.FieldName = "Name";
			this.columnName.Name = "columnName";
			this.columnName.Visible = true;
			this.columnName.VisibleIndex = 1;
			this.columnName.Width = 150;
			// 
			// columnDescription
			// 
			this.columnDescription.Caption = "Description";
			this.columnDescription.FieldName = "Description";
			this.columnDescription.Name = "columnDescription";
			this.columnDescription.Visible = true;
			this.columnDescription.VisibleIndex = 2;
			this.columnDescription.Width = 250;
			// 
			// columnUpdated
			// 
			this.columnUpdated.Caption = "Updated";
			this.columnUpdated.FieldName = "DateUpdatedStr";
			this.columnUpdated.Name = "columnUpdated";
			this.columnUpdated.Visible = true;
			this.columnUpdated.VisibleIndex = 3;
			this.columnUpdated.Width = 80;
			// 
			// columnCount
			// 
			this.columnCount.Caption = "Elements";
			this.columnCount.FieldName = "ElementCountStr";
			this.columnCount.Name = "columnCount";
			this.columnCount.Visible = true;
			this.columnCount.VisibleIndex = 4;
			this.columnCount.Width = 70;
			// 
			// MapPropertiesForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(584, 441);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "MapPropertiesForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Map Properties";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEditMapSet.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditMap.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditAccession.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditRange.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditUpdated.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.memoEditDescription.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridTracks)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewTracks)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private DevExpress.XtraEditors.LabelControl labelMapSet;
		private DevExpress.XtraEditors.TextEdit textEditMapSet;
		private DevExpress.XtraEditors.LabelControl labelMap;
		private DevExpress.XtraEditors.TextEdit textEditMap;
		private DevExpress.XtraEditors.LabelControl labelAccession;
		private DevExpress.XtraEditors.TextEdit textEditAccession;
		private DevExpress.XtraEditors.LabelControl labelRange;
		private DevExpress.XtraEditors.TextEdit textEditRange;
		private DevExpress.XtraEditors.LabelControl labelUpdated;
		private DevExpress.XtraEditors.TextEdit textEditUpdated;
		private DevExpress.XtraEditors.LabelControl labelDescription;
		private DevExpress.XtraEditors.MemoEdit memoEditDescription;
		private DevExpress.XtraGrid.GridControl gridTracks;
		private DevExpress.XtraGrid.Views.Grid.GridView gridViewTracks;
		private DevExpress.XtraGrid.Columns.GridColumn columnTrackId;
		private DevExpress.XtraGrid.Columns.GridColumn columnName;
		private DevExpress.XtraGrid.Columns.GridColumn columnDescription;
		private DevExpress.XtraGrid.Columns.GridColumn columnUpdated;
		private DevExpress.XtraGrid.Columns.GridColumn columnCount;
	}
}
