namespace TorleNex.FileSource
{
	partial class FtpBrowseRemoteFileForm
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

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.labelRemotePath = new DevExpress.XtraEditors.LabelControl();
			this.textBoxRemotePath = new DevExpress.XtraEditors.TextEdit();
			this.buttonOk = new DevExpress.XtraEditors.SimpleButton();
			this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
			this.gridFiles = new TorleNex.Grid.QuickSearchGridEx();
			this.layoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxRemotePath.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 4;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutMain.Controls.Add(this.labelRemotePath, 0, 0);
			this.layoutMain.Controls.Add(this.textBoxRemotePath, 1, 0);
			this.layoutMain.Controls.Add(this.gridFiles, 0, 1);
			this.layoutMain.Controls.Add(this.buttonOk, 2, 2);
			this.layoutMain.Controls.Add(this.buttonCancel, 3, 2);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 3;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(412, 393);
			this.layoutMain.TabIndex = 0;
			// 
			// labelRemotePath
			// 
			this.labelRemotePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.labelRemotePath.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
			this.labelRemotePath.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
			this.labelRemotePath.Location = new System.Drawing.Point(3, 5);
			this.labelRemotePath.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
			this.labelRemotePath.Name = "labelRemotePath";
			this.labelRemotePath.Size = new System.Drawing.Size(66, 13);
			this.labelRemotePath.TabIndex = 0;
			this.labelRemotePath.Text = "Remote path:";
			// 
			// textBoxRemotePath
			// 
			this.layoutMain.SetColumnSpan(this.textBoxRemotePath, 3);
			this.textBoxRemotePath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxRemotePath.Location = new System.Drawing.Point(75, 3);
			this.textBoxRemotePath.Name = "textBoxRemotePath";
			this.textBoxRemotePath.Properties.ReadOnly = true;
			this.textBoxRemotePath.Size = new System.Drawing.Size(334, 20);
			this.textBoxRemotePath.TabIndex = 1;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(253, 367);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 3;
			this.buttonOk.Text = "Ok";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(334, 367);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// gridFiles
			// 
			this.gridFiles.CellStyleHandler = null;
			this.gridFiles.CellWidgetHandler = null;
			this.layoutMain.SetColumnSpan(this.gridFiles, 4);
			this.gridFiles.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridFiles.EvenRowColor = System.Drawing.Color.Empty;
			this.gridFiles.GridBackColor = System.Drawing.SystemColors.Control;
			this.gridFiles.Location = new System.Drawing.Point(3, 29);
			this.gridFiles.MaskedFieldNames = null;
			this.gridFiles.MultiSelect = false;
			this.gridFiles.Name = "gridFiles";
			this.gridFiles.OddRowColor = System.Drawing.Color.Empty;
			this.gridFiles.SearchText = "";
			this.gridFiles.ShowModeSwitch = false;
			this.gridFiles.Size = new System.Drawing.Size(406, 332);
			this.gridFiles.TabIndex = 2;
			this.gridFiles.SelectionChanged += new System.EventHandler(this.gridFiles_SelectionChanged);
			// 
			// FtpBrowseRemoteFileForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(412, 393);
			this.Controls.Add(this.layoutMain);
			this.Name = "FtpBrowseRemoteFileForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Choose remote file";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FtpBrowseRemoteFileForm_FormClosed);
			this.Load += new System.EventHandler(this.FtpBrowseRemoteFileForm_Load);
			this.layoutMain.ResumeLayout(false);
			this.layoutMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxRemotePath.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private DevExpress.XtraEditors.LabelControl labelRemotePath;
		private DevExpress.XtraEditors.TextEdit textBoxRemotePath;
		private TorleNex.Grid.QuickSearchGridEx gridFiles;
		private DevExpress.XtraEditors.SimpleButton buttonOk;
		private DevExpress.XtraEditors.SimpleButton buttonCancel;
	}
}
