namespace Garvanor.Forms
{
	partial class MapQualifierForm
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
			this.labelLocation = new DevExpress.XtraEditors.LabelControl();
			this.textEditLocation = new DevExpress.XtraEditors.TextEdit();
			this.tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEditName.Properties)).BeginInit();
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
			this.tableLayoutPanel.Controls.Add(this.labelLocation, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.textEditLocation, 1, 1);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 3;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.Size = new System.Drawing.Size(334, 261);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// labelName
			// 
			this.labelName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelName.Location = new System.Drawing.Point(3, 6);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(31, 13);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "Name:";
			// 
			// textEditName
			// 
			this.textEditName.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditName.Location = new System.Drawing.Point(57, 3);
			this.textEditName.Name = "textEditName";
			this.textEditName.Properties.ReadOnly = true;
			this.textEditName.Size = new System.Drawing.Size(274, 20);
			this.textEditName.TabIndex = 1;
			// 
			// labelLocation
			// 
			this.labelLocation.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelLocation.Location = new System.Drawing.Point(3, 32);
			this.labelLocation.Name = "labelLocation";
			this.labelLocation.Size = new System.Drawing.Size(44, 13);
			this.labelLocation.TabIndex = 2;
			this.labelLocation.Text = "Location:";
			// 
			// textEditLocation
			// 
			this.textEditLocation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textEditLocation.Location = new System.Drawing.Point(57, 29);
			this.textEditLocation.Name = "textEditLocation";
			this.textEditLocation.Properties.ReadOnly = true;
			this.textEditLocation.Size = new System.Drawing.Size(274, 20);
			this.textEditLocation.TabIndex = 3;
			// 
			// MapQualifierForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(334, 261);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "MapQualifierForm";
			this.ShowIcon = false;
			this.Text = "Map Qualifiers";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textEditName.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.textEditLocation.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private DevExpress.XtraEditors.LabelControl labelName;
		private DevExpress.XtraEditors.TextEdit textEditName;
		private DevExpress.XtraEditors.LabelControl labelLocation;
		private DevExpress.XtraEditors.TextEdit textEditLocation;
	}
}
