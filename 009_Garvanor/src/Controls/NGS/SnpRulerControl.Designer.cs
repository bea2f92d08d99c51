namespace Garvanor.Controls.NGS {
    partial class SnpRulerControl {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // SnpRulerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "SnpRulerControl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SnpRulerControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SnpRulerControl_MouseMove);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
