namespace Garvanor.Controls.NGS {
    partial class SnpTranSnpControl {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem designSNPAssayToolStripMenuItem;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.designSNPAssayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.designSNPAssayToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(167, 48);
            // 
            // designSNPAssayToolStripMenuItem
            // 
            this.designSNPAssayToolStripMenuItem.Name = "designSNPAssayToolStripMenuItem";
            this.designSNPAssayToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.designSNPAssayToolStripMenuItem.Text = "Design SNP assay";
            this.designSNPAssayToolStripMenuItem.Click += new System.EventHandler(this.designSNPAssayToolStripMenuItem_Click);
            // 
            // SnpTranSnpControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.DoubleBuffered = true;
            this.Name = "SnpTranSnpControl";
            this.SizeChanged += new System.EventHandler(this.SnpTranSnpControl_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.SnpTranSnpControl_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SnpTranSnpControl_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SnpTranSnpControl_MouseDown);
            this.MouseLeave += new System.EventHandler(this.SnpTranSnpControl_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SnpTranSnpControl_MouseMove);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
