namespace Garvanor.Forms.BlastRun {
	partial class HspAlignmentControl {

		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.textControlAlignment = new TorleNex.Common.GraphicsTextControl();
			this.scrollPanel = new DevExpress.XtraEditors.XtraScrollableControl();
			this.scrollPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// textControlAlignment
			// 
			this.textControlAlignment.Appearance.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.textControlAlignment.Appearance.Options.UseFont = true;
			this.textControlAlignment.HighlightColor = System.Drawing.Color.Yellow;
			this.textControlAlignment.LinesText = "Some text\r\nMore lines";
			this.textControlAlignment.Location = new System.Drawing.Point(0, 0);
			this.textControlAlignment.Name = "textControlAlignment";
			this.textControlAlignment.Size = new System.Drawing.Size(79, 30);
			this.textControlAlignment.TabIndex = 1;
			// 
			// scrollPanel
			// 
			this.scrollPanel.Controls.Add(this.textControlAlignment);
			this.scrollPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.scrollPanel.Location = new System.Drawing.Point(0, 0);
			this.scrollPanel.Name = "scrollPanel";
			this.scrollPanel.Size = new System.Drawing.Size(446, 55);
			this.scrollPanel.TabIndex = 2;
			// 
			// HspAlignmentControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.scrollPanel);
			this.Name = "HspAlignmentControl";
			this.Size = new System.Drawing.Size(446, 55);
			this.scrollPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private TorleNex.Common.GraphicsTextControl textControlAlignment;
		private DevExpress.XtraEditors.XtraScrollableControl scrollPanel;
	}
}
