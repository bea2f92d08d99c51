namespace Garvanor.Controls.NGS
{
    partial class SnpTranAnnotControl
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SnpTranAnnotControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "SnpTranAnnotControl";
            this.SizeChanged += new System.EventHandler(this.SnpAnnotPanel_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SnpAnnotPanel_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SnpAnnotPanel_MouseClick);
            this.MouseLeave += new System.EventHandler(this.SnpAnnotControl_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SnpAnnotPanel_MouseMove);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
