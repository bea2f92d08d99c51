namespace Garvanor.Forms
{
	partial class CytobandDetailsForm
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
			this.labelName = new DevExpress.XtraEditors.LabelControl();
			this.textEditName = new DevExpress.XtraEditors.TextEdit();
			this.labelBand = new DevExpress.XtraEditors.LabelControl();
			this.textEditBand = new DevExpress.XtraEditors.TextEdit();
			this.labelStain = new DevExpress.XtraEditors.LabelControl();
			this.textEditStain = new DevExpress.XtraEditors.TextEdit();
			this.labelOrganism = new DevExpress.XtraEditors.LabelControl();
			this.textEditOrganism = new DevExpress.XtraEditors.TextEdit();
			this.labelMap = new DevExpress.XtraEditors.LabelControl();
			this.textEditMap = new DevExpress.XtraEditors.TextEdit();
			this.labelLocation = new DevExpress.XtraEditors.LabelControl();
			this.textEditLocation = new DevExpress.XtraEditors.TextEdit();
			this.tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEditName.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditBand.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditStain.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditOrganism.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditMap.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditLocation.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.ColumnCount = 2;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Controls.Add(this.labelName, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.textEditName, 1, 0);
			this.tableLayoutPanel.Controls.Add(this.labelBand, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.textEditBand, 1, 1);
			this.tableLayoutPanel.Controls.Add(this.labelStain, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.textEditStain, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.labelOrganism, 0, 3);
			this.tableLayoutPanel.Controls.Add(this.textEditOrganism, 1, 3);
			this.tableLayoutPanel.Controls.Add(this.labelMap, 0, 4);
			this.tableLayoutPanel.Controls.Add(this.textEditMap, 1, 4);
			this.tableLayoutPanel.Controls.Add(this.labelLocation, 0, 5);
			this.tableLayoutPanel.Controls.Add(this.textEditLocation, 1, 5);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 7;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Size = new System.Drawing.Size(334, 171);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// labelName
			// 
			this.labelName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelName.Location = new System.Drawing.Point(3, 6);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(60, 13);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "Name:";
			// 
			// textEditName
			// 
			this.textEditName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditName.Location = new System.Drawing.Point(75, 3);
			this.textEditName.Name = "textEditName";
			this.textEditName.Properties.ReadOnly = true;
			this.textEditName.Size = new System.Drawing.Size(256, 20);
			this.textEditName.TabIndex = 1;
			// 
			// labelBand
			// 
			this.labelBand.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelBand.Location = new System.Drawing.Point(3, 32);
			this.labelBand.Name = "labelBand";
			this.labelBand.Size = new System.Drawing.Size(60, 13);
			this.labelBand.TabIndex = 2;
			this.labelBand.Text = "Band:";
			// 
			// textEditBand
			// 
			this.textEditBand.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditBand.Location = new System.Drawing.Point(75, 29);
			this.textEditBand.Name = "textEditBand";
			this.textEditBand.Properties.ReadOnly = true;
			this.textEditBand.Size = new System.Drawing.Size(256, 20);
			this.textEditBand.TabIndex = 3;
			// 
			// labelStain
			// 
			this.labelStain.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelStain.Location = new System.Drawing.Point(3, 58);
			this.labelStain.Name = "labelStain";
			this.labelStain.Size = new System.Drawing.Size(60, 13);
			this.labelStain.TabIndex = 4;
			this.labelStain.Text = "Giemsa stain:";
			// 
			// textEditStain
			// 
			this.textEditStain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditStain.Location = new System.Drawing.Point(75, 55);
			this.textEditStain.Name = "textEditStain";
			this.textEditStain.Properties.ReadOnly = true;
			this.textEditStain.Size = new System.Drawing.Size(256, 20);
			this.textEditStain.TabIndex = 5;
			// 
			// labelOrganism
			// 
			this.labelOrganism.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelOrganism.Location = new System.Drawing.Point(3, 84);
			this.labelOrganism.Name = "labelOrganism";
			this.labelOrganism.Size = new System.Drawing.Size(60, 13);
			this.labelOrganism.TabIndex = 6;
			this.labelOrganism.Text = "Organism:";
			// 
			// textEditOrganism
			// 
			this.textEditOrganism.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditOrganism.Location = new System.Drawing.Point(75, 81);
			this.textEditOrganism.Name = "textEditOrganism";
			this.textEditOrganism.Properties.ReadOnly = true;
			this.textEditOrganism.Size = new System.Drawing.Size(256, 20);
			this.textEditOrganism.TabIndex = 7;
			// 
			// labelMap
			// 
			this.labelMap.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelMap.Location = new System.Drawing.Point(3, 110);
			this.labelMap.Name = "labelMap";
			this.labelMap.Size = new System.Drawing.Size(60, 13);
			this.labelMap.TabIndex = 8;
			this.labelMap.Text = "Map:";
			// 
			// textEditMap
			// 
			this.textEditMap.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditMap.Location = new System.Drawing.Point(75, 107);
			this.textEditMap.Name = "textEditMap";
			this.textEditMap.Properties.ReadOnly = true;
			this.textEditMap.Size = new System.Drawing.Size(256, 20);
			this.textEditMap.TabIndex = 9;
			// 
			// labelLocation
			// 
			this.labelLocation.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelLocation.Location = new System.Drawing.Point(3, 136);
			this.labelLocation.Name = "labelLocation";
			this.labelLocation.Size = new System.Drawing.Size(60, 13);
			this.labelLocation.TabIndex = 10;
			this.labelLocation.Text = "Location:";
			// 
			// textEditLocation
			// 
			this.textEditLocation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditLocation.Location = new System.Drawing.Point(75, 133);
			this.textEditLocation.Name = "textEditLocation";
			this.textEditLocation.Properties.ReadOnly = true;
			this.textEditLocation.Size = new System.Drawing.Size(256, 20);
			this.textEditLocation.TabIndex = 11;
			// 
			// CytobandDetailsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(334, 171);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "CytobandDetailsForm";
			this.ShowIcon = false;
			this.Text = "Cytoband";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEditName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditBand.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditStain.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditOrganism.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditMap.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditLocation.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private DevExpress.XtraEditors.LabelControl labelName;
		private DevExpress.XtraEditors.TextEdit textEditName;
		private DevExpress.XtraEditors.LabelControl labelBand;
		private DevExpress.XtraEditors.TextEdit textEditBand;
		private DevExpress.XtraEditors.LabelControl labelStain;
		private DevExpress.XtraEditors.TextEdit textEditStain;
		private DevExpress.XtraEditors.LabelControl labelOrganism;
		private DevExpress.XtraEditors.TextEdit textEditOrganism;
		private DevExpress.XtraEditors.LabelControl labelMap;
		private DevExpress.XtraEditors.TextEdit textEditMap;
		private DevExpress.XtraEditors.LabelControl labelLocation;
		private DevExpress.XtraEditors.TextEdit textEditLocation;
	}
}
