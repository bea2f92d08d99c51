namespace Garvanor.Forms
{
	partial class MainSplashScreen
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
			this.labelTitle = new DevExpress.XtraEditors.LabelControl();
			this.labelVersion = new DevExpress.XtraEditors.LabelControl();
			this.labelStatus = new DevExpress.XtraEditors.LabelControl();
			this.progressBar = new DevExpress.XtraEditors.ProgressBarControl();
			this.SuspendLayout();
			// 
			// labelTitle
			// 
			this.labelTitle.Font = new System.Drawing.Font("Tahoma", 20F, System.Drawing.FontStyle.Bold);
			this.labelTitle.Location = new System.Drawing.Point(20, 20);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(400, 40);
			this.labelTitle.TabIndex = 0;
			this.labelTitle.Text = "Garvanor";
			// 
			// labelVersion
			// 
			this.labelVersion.Location = new System.Drawing.Point(22, 66);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(400, 16);
			this.labelVersion.TabIndex = 1;
			// 
			// labelStatus
			// 
			this.labelStatus.Location = new System.Drawing.Point(22, 112);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.Size = new System.Drawing.Size(400, 16);
			this.labelStatus.TabIndex = 2;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(22, 134);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(406, 14);
			this.progressBar.TabIndex = 3;
			// 
			// MainSplashScreen
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(450, 170);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.labelStatus);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelTitle);
			this.Name = "MainSplashScreen";
			this.Text = "Garvanor";
			this.ResumeLayout(false);

		}

		#endregion

		private DevExpress.XtraEditors.LabelControl labelTitle;
		private DevExpress.XtraEditors.LabelControl labelVersion;
		private DevExpress.XtraEditors.LabelControl labelStatus;
		private DevExpress.XtraEditors.ProgressBarControl progressBar;
	}
}
