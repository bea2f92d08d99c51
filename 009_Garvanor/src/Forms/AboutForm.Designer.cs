namespace Garvanor.Forms
{
	partial class AboutForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
			this.pictureBoxLogo = new DevExpress.XtraEditors.PictureEdit();
			this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonOk = new DevExpress.XtraEditors.SimpleButton();
			this.buttonUpdateLicense = new DevExpress.XtraEditors.SimpleButton();
			this.richBoxLicense = new System.Windows.Forms.RichTextBox();
			this.labelLicense = new DevExpress.XtraEditors.LabelControl();
			this.textBoxLicense = new DevExpress.XtraEditors.MemoEdit();
			this.linkVersion = new DevExpress.XtraEditors.HyperLinkEdit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo.Properties)).BeginInit();
			this.layoutMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLicense.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.linkVersion.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBoxLogo
			// 
			this.pictureBoxLogo.Cursor = System.Windows.Forms.Cursors.Default;
			this.pictureBoxLogo.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pictureBoxLogo.EditValue = resources.GetObject("pictureBoxLogo.EditValue");
			this.pictureBoxLogo.Location = new System.Drawing.Point(3, 3);
			this.pictureBoxLogo.Name = "pictureBoxLogo";
			this.pictureBoxLogo.Properties.ReadOnly = true;
			this.pictureBoxLogo.Properties.ShowMenu = false;
			this.layoutMain.SetRowSpan(this.pictureBoxLogo, 3);
			this.pictureBoxLogo.Size = new System.Drawing.Size(181, 182);
			this.pictureBoxLogo.TabIndex = 0;
			// 
			// layoutMain
			// 
			this.layoutMain.ColumnCount = 2;
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 187F));
			this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.Controls.Add(this.pictureBoxLogo, 0, 0);
			this.layoutMain.Controls.Add(this.buttonOk, 0, 4);
			this.layoutMain.Controls.Add(this.richBoxLicense, 0, 3);
			this.layoutMain.Controls.Add(this.labelLicense, 1, 0);
			this.layoutMain.Controls.Add(this.textBoxLicense, 1, 1);
			this.layoutMain.Controls.Add(this.linkVersion, 1, 2);
			this.layoutMain.Controls.Add(this.buttonUpdateLicense, 1, 5);
			this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.layoutMain.Location = new System.Drawing.Point(0, 0);
			this.layoutMain.Name = "layoutMain";
			this.layoutMain.RowCount = 6;
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.layoutMain.Size = new System.Drawing.Size(646, 762);
			this.layoutMain.TabIndex = 1;
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.layoutMain.SetColumnSpan(this.buttonOk, 2);
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(285, 713);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.Size = new System.Drawing.Size(75, 26);
			this.buttonOk.TabIndex = 2;
			this.buttonOk.Text = "&Ok";
			// 
			// buttonUpdateLicense
			// 
			this.buttonUpdateLicense.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.buttonUpdateLicense.Name = "buttonUpdateLicense";
			this.buttonUpdateLicense.Size = new System.Drawing.Size(120, 26);
			this.buttonUpdateLicense.TabIndex = 8;
			this.buttonUpdateLicense.Text = "&Update License...";
			this.buttonUpdateLicense.Click += new System.EventHandler(this.buttonUpdateLicense_Click);
			// 
			// richBoxLicense
			// 
			this.layoutMain.SetColumnSpan(this.richBoxLicense, 2);
			this.richBoxLicense.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richBoxLicense.Location = new System.Drawing.Point(3, 191);
			this.richBoxLicense.Name = "richBoxLicense";
			this.richBoxLicense.ReadOnly = true;
			this.richBoxLicense.Size = new System.Drawing.Size(640, 516);
			this.richBoxLicense.TabIndex = 3;
			this.richBoxLicense.Text = "";
			// 
			// labelLicense
			// 
			this.labelLicense.Location = new System.Drawing.Point(190, 3);
			this.labelLicense.Name = "labelLicense";
			this.labelLicense.Size = new System.Drawing.Size(96, 13);
			this.labelLicense.TabIndex = 4;
			this.labelLicense.Text = "License information:";
			// 
			// textBoxLicense
			// 
			this.textBoxLicense.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBoxLicense.Location = new System.Drawing.Point(190, 22);
			this.textBoxLicense.Name = "textBoxLicense";
			this.textBoxLicense.Properties.ReadOnly = true;
			this.textBoxLicense.Size = new System.Drawing.Size(453, 135);
			this.textBoxLicense.TabIndex = 5;
			// 
			// linkVersion
			// 
			this.linkVersion.Dock = System.Windows.Forms.DockStyle.Fill;
			this.linkVersion.EditValue = "checking version...";
			this.linkVersion.Enabled = false;
			this.linkVersion.Location = new System.Drawing.Point(190, 163);
			this.linkVersion.Name = "linkVersion";
			this.linkVersion.Properties.ReadOnly = true;
			this.linkVersion.Size = new System.Drawing.Size(453, 20);
			this.linkVersion.TabIndex = 7;
			this.linkVersion.OpenLink += new DevExpress.XtraEditors.Controls.OpenLinkEventHandler(this.linkVersion_OpenLink);
			// 
			// AboutForm
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonOk;
			this.ClientSize = new System.Drawing.Size(646, 762);
			this.Controls.Add(this.layoutMain);
			this.Name = "AboutForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About Garvanor";
			this.Load += new System.EventHandler(this.AboutForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo.Properties)).EndInit();
			this.layoutMain.ResumeLayout(false);
			this.layoutMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.textBoxLicense.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.linkVersion.Properties)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private DevExpress.XtraEditors.PictureEdit pictureBoxLogo;
		private System.Windows.Forms.TableLayoutPanel layoutMain;
		private DevExpress.XtraEditors.SimpleButton buttonOk;
		private DevExpress.XtraEditors.SimpleButton buttonUpdateLicense;
		private System.Windows.Forms.RichTextBox richBoxLicense;
		private DevExpress.XtraEditors.LabelControl labelLicense;
		private DevExpress.XtraEditors.MemoEdit textBoxLicense;
		private DevExpress.XtraEditors.HyperLinkEdit linkVersion;
	}
}
