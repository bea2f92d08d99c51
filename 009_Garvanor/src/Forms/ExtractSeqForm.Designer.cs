namespace Garvanor.Forms
{
	partial class ExtractSeqForm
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
			this.labelMeasurement = new DevExpress.XtraEditors.LabelControl();
			this.SuspendLayout();
			// 
			// labelMeasurement
			// 
			this.labelMeasurement.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.labelMeasurement.Location = new System.Drawing.Point(0, 548);
			this.labelMeasurement.Name = "labelMeasurement";
			this.labelMeasurement.Size = new System.Drawing.Size(0, 13);
			this.labelMeasurement.TabIndex = 0;
			// 
			// ExtractSeqForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 561);
			this.Controls.Add(this.labelMeasurement);
			this.Name = "ExtractSeqForm";
			this.ShowIcon = false;
			this.Text = "Sequence";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private DevExpress.XtraEditors.LabelControl labelMeasurement;
	}
}
