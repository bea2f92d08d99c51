namespace Garvanor.Files
{
	partial class ExternalFileManagerControl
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
			if(disposing && (components != null))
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
			this.grid = new TorleNex.Grid.QuickSearchGridEx();
			this.layoutFileManager = new System.Windows.Forms.TableLayoutPanel();
			this.buttonDeleteRecord = new DevExpress.XtraEditors.SimpleButton();
			this.buttonOpenFile = new DevExpress.XtraEditors.SimpleButton();
			this.buttonOpenUrl = new DevExpress.XtraEditors.SimpleButton();
			this.textBoxPath = new DevExpress.XtraEditors.TextEdit();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.layoutFileManager.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxPath.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// grid
			// 
			this.grid.CellStyleHandler = null;
			this.grid.CellWidgetHandler = null;
			this.layoutFileManager.SetColumnSpan(this.grid, 5);
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.EvenRowColor = System.Drawing.Color.Empty;
			this.grid.GridBackColor = System.Drawing.SystemColors.Control;
			this.grid.Location = new System.Drawing.Point(3, 3);
			this.grid.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.grid.MaskedFieldNames = null;
			this.grid.MultiSelect = false;
			this.grid.Name = "grid";
			this.grid.OddRowColor = System.Drawing.Color.Empty;
			this.grid.SearchText = "";
			this.grid.Size = new System.Drawing.Size(558, 264);
			this.grid.TabIndex = 0;
			this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
			// 
			// layoutFileManager
			// 
			this.layoutFileManager.ColumnCount = 5;
			this.layoutFileManager.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutFileManager.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutFileManager.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutFileManager.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
			this.layoutFileManager.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.layoutFileManager.Controls.Add(this.buttonDeleteRecord, 4, 1);
			this.layoutFileManager.Controls.Add(this.grid, 0, 0);
			this.layoutFileManager.Controls.Add(this.buttonOpenFile, 1, 1);
			this.layoutFileManager.Controls.Add(this.buttonOpenUrl, 2, 1);
			this.layoutFileManager.Controls.Add(this.textBoxPath, 0, 1);
			this.layoutFileManager.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutFileManager.Location = new System.Drawing.Point(0, 0);
			this.layoutFileManager.Name = "layoutFileManager";
			this.layoutFileManager.RowCount = 2;
			this.layoutFileManager.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutFileManager.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutFileManager.Size = new System.Drawing.Size(564, 296);
			this.layoutFileManager.TabIndex = 4;
			// 
			// buttonDeleteRecord
			// 
			this.buttonDeleteRecord.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonDeleteRecord.Location = new System.Drawing.Point(414, 270);
			this.buttonDeleteRecord.Margin = new System.Windows.Forms.Padding(3, 3, 6, 3);
			this.buttonDeleteRecord.Name = "buttonDeleteRecord";
			this.buttonDeleteRecord.Size = new System.Drawing.Size(144, 23);
			this.buttonDeleteRecord.TabIndex = 3;
			this.buttonDeleteRecord.Text = "Remove selected record";
			this.buttonDeleteRecord.Click += new System.EventHandler(this.buttonDeleteRecord_Click);
			// 
			// buttonOpenFile
			// 
			this.buttonOpenFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOpenFile.Location = new System.Drawing.Point(242, 270);
			this.buttonOpenFile.Name = "buttonOpenFile";
			this.buttonOpenFile.Size = new System.Drawing.Size(75, 23);
			this.buttonOpenFile.TabIndex = 4;
			this.buttonOpenFile.Text = "Open &file...";
			this.buttonOpenFile.Click += new System.EventHandler(this.buttonOpenFile_Click);
			// 
			// buttonOpenUrl
			// 
			this.buttonOpenUrl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOpenUrl.Location = new System.Drawing.Point(323, 270);
			this.buttonOpenUrl.Name = "buttonOpenUrl";
			this.buttonOpenUrl.Size = new System.Drawing.Size(75, 23);
			this.buttonOpenUrl.TabIndex = 5;
			this.buttonOpenUrl.Text = "Open &URL...";
			this.buttonOpenUrl.Click += new System.EventHandler(this.buttonOpenUrl_Click);
			// 
			// textBoxPath
			// 
			this.textBoxPath.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxPath.Location = new System.Drawing.Point(3, 272);
			this.textBoxPath.Margin = new System.Windows.Forms.Padding(3, 5, 3, 3);
			this.textBoxPath.Name = "textBoxPath";
			this.textBoxPath.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.textBoxPath.Properties.ReadOnly = true;
			this.textBoxPath.Size = new System.Drawing.Size(233, 18);
			this.textBoxPath.TabIndex = 6;
			// 
			// ExternalFileManagerControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.layoutFileManager);
			this.Name = "ExternalFileManagerControl";
			this.Size = new System.Drawing.Size(564, 296);
			this.Load += new System.EventHandler(this.ExternalFileManagerControl_Load);
			this.layoutFileManager.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.textBoxPath.Properties)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
		
		private TorleNex.Grid.QuickSearchGridEx grid;
		private System.Windows.Forms.TableLayoutPanel layoutFileManager;
		private DevExpress.XtraEditors.SimpleButton buttonDeleteRecord;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private DevExpress.XtraEditors.SimpleButton buttonOpenFile;
		private DevExpress.XtraEditors.SimpleButton buttonOpenUrl;
		private DevExpress.XtraEditors.TextEdit textBoxPath;

	}
}
