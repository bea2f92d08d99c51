namespace Garvanor.Controls.MultiMap
{
	partial class CsvOptionsPreviewForm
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
			this.csvOptionsControl = new LandaNor.ExportEngine.UI.Controls.CsvExportFileOptionsControl();
			this.memoEditPreview = new DevExpress.XtraEditors.MemoEdit();
			this.buttonOk = new DevExpress.XtraEditors.SimpleButton();
			this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
			this.tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.memoEditPreview.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel
			// 
			this.tableLayoutPanel.ColumnCount = 3;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel.Controls.Add(this.csvOptionsControl, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.memoEditPreview, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.buttonOk, 1, 2);
			this.tableLayoutPanel.Controls.Add(this.buttonCancel, 2, 2);
			this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 3;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel.Size = new System.Drawing.Size(484, 261);
			this.tableLayoutPanel.TabIndex = 0;
			// 
			// csvOptionsControl
			// 
			this.tableLayoutPanel.SetColumnSpan(this.csvOptionsControl, 3);
			this.csvOptionsControl.Location = new System.Drawing.Point(3, 3);
			this.csvOptionsControl.Name = "csvOptionsControl";
			this.csvOptionsControl.Size = new System.Drawing.Size(250, 84);
			this.csvOptionsControl.TabIndex = 0;
			// 
			// memoEditPreview
			// 
			this.tableLayoutPanel.SetColumnSpan(this.memoEditPreview, 3);
			this.memoEditPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.memoEditPreview.Location = new System.Drawing.Point(3, 93);
			this.memoEditPreview.Name = "memoEditPreview";
			this.memoEditPreview.Properties.ReadOnly = true;
			this.memoEditPreview.Properties.WordWrap = false;
			this.memoEditPreview.Size = new System.Drawing.Size(478, 136);
			this.memoEditPreview.TabIndex = 1;
			// 
			// buttonOk
			// 
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(325, 235);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(406, 235);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// CsvOptionsPreviewForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(484, 261);
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "CsvOptionsPreviewForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Export Options";
			this.tableLayoutPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.memoEditPreview.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private LandaNor.ExportEngine.UI.Controls.CsvExportFileOptionsControl csvOptionsControl;
		private DevExpress.XtraEditors.MemoEdit memoEditPreview;
		private DevExpress.XtraEditors.SimpleButton buttonOk;
		private DevExpress.XtraEditors.SimpleButton buttonCancel;
	}
}
