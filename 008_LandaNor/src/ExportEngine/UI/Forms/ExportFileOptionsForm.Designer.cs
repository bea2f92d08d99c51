namespace LandaNor.ExportEngine.UI.Forms
{
	partial class ExportFileOptionsForm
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
			this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonOk = new DevExpress.XtraEditors.SimpleButton();
			this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
			this.groupControlOptions = new DevExpress.XtraEditors.GroupControl();
			this.groupControlExample = new DevExpress.XtraEditors.GroupControl();
			this.memoEditExample = new DevExpress.XtraEditors.MemoEdit();
			this.splitContainerControl = new DevExpress.XtraEditors.SplitContainerControl();
			this.tableLayoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupControlOptions)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControlExample)).BeginInit();
			this.groupControlExample.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.memoEditExample.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).BeginInit();
			this.splitContainerControl.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutMain
			// 
			this.tableLayoutMain.ColumnCount = 2;
			this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 48.94459F));
			this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 51.05541F));
			this.tableLayoutMain.Controls.Add(this.buttonOk, 0, 1);
			this.tableLayoutMain.Controls.Add(this.buttonCancel, 0, 1);
			this.tableLayoutMain.Controls.Add(this.splitContainerControl, 0, 0);
			this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutMain.Name = "tableLayoutMain";
			this.tableLayoutMain.RowCount = 2;
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutMain.Size = new System.Drawing.Size(758, 611);
			this.tableLayoutMain.TabIndex = 0;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonOk.Location = new System.Drawing.Point(148, 585);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 23);
			this.buttonOk.TabIndex = 3;
			this.buttonOk.Text = "OK";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(527, 585);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "Cancel";
			// 
			// groupControlOptions
			// 
			this.groupControlOptions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupControlOptions.Location = new System.Drawing.Point(0, 0);
			this.groupControlOptions.Name = "groupControlOptions";
			this.groupControlOptions.Size = new System.Drawing.Size(752, 281);
			this.groupControlOptions.TabIndex = 1;
			this.groupControlOptions.Text = "Options";
			// 
			// groupControlExample
			// 
			this.groupControlExample.Controls.Add(this.memoEditExample);
			this.groupControlExample.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupControlExample.Location = new System.Drawing.Point(0, 0);
			this.groupControlExample.Name = "groupControlExample";
			this.groupControlExample.Size = new System.Drawing.Size(752, 290);
			this.groupControlExample.TabIndex = 2;
			this.groupControlExample.Text = "Example Output";
			// 
			// memoEditExample
			// 
			this.memoEditExample.Dock = System.Windows.Forms.DockStyle.Fill;
			this.memoEditExample.Location = new System.Drawing.Point(2, 20);
			this.memoEditExample.Name = "memoEditExample";
			this.memoEditExample.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.memoEditExample.Properties.Appearance.Options.UseFont = true;
			this.memoEditExample.Properties.ReadOnly = true;
			this.memoEditExample.Size = new System.Drawing.Size(748, 268);
			this.memoEditExample.TabIndex = 0;
			// 
			// splitContainerControl
			// 
			this.splitContainerControl.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel1;
			this.tableLayoutMain.SetColumnSpan(this.splitContainerControl, 2);
			this.splitContainerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerControl.Horizontal = false;
			this.splitContainerControl.Location = new System.Drawing.Point(3, 3);
			this.splitContainerControl.Name = "splitContainerControl";
			// 
			// splitContainerControl.Panel1
			// 
			this.splitContainerControl.Panel1.Controls.Add(this.groupControlOptions);
			this.splitContainerControl.Panel1.Text = "Panel1";
			// 
			// splitContainerControl.Panel2
			// 
			this.splitContainerControl.Panel2.Controls.Add(this.groupControlExample);
			this.splitContainerControl.Panel2.Text = "Panel2";
			this.splitContainerControl.Size = new System.Drawing.Size(752, 576);
			this.splitContainerControl.SplitterPosition = 281;
			this.splitContainerControl.TabIndex = 4;
			this.splitContainerControl.Text = "splitContainerControl1";
			// 
			// ExportFileOptionsForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(758, 611);
			this.Controls.Add(this.tableLayoutMain);
			this.Name = "ExportFileOptionsForm";
			this.ShowIcon = false;
			this.Text = "Export File Options";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportFileOptionsForm_FormClosing);
			this.Shown += new System.EventHandler(this.ExportFileOptionsForm_Shown);
			this.tableLayoutMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.groupControlOptions)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControlExample)).EndInit();
			this.groupControlExample.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.memoEditExample.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerControl)).EndInit();
			this.splitContainerControl.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
		private DevExpress.XtraEditors.SimpleButton buttonCancel;
		private DevExpress.XtraEditors.GroupControl groupControlOptions;
		private DevExpress.XtraEditors.GroupControl groupControlExample;
		private DevExpress.XtraEditors.MemoEdit memoEditExample;
		private DevExpress.XtraEditors.SimpleButton buttonOk;
		private DevExpress.XtraEditors.SplitContainerControl splitContainerControl;
	}
}
