namespace Garvanor.Controls
{
    partial class BlastResultViewControl
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label labelPrompt;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelPrompt = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelPrompt
            // 
            this.labelPrompt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelPrompt.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPrompt.Location = new System.Drawing.Point(0, 0);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(509, 368);
            this.labelPrompt.TabIndex = 0;
            this.labelPrompt.Text = "Preview not available: no blast hits on chromosomes";
            this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelPrompt.Visible = false;
            // 
            // BlastResultViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelPrompt);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.Name = "BlastResultViewControl";
            this.Size = new System.Drawing.Size(509, 368);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BlastResultViewControl_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BlastResultViewControl_MouseClick);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BlastResultViewControl_MouseMove);
            this.ResumeLayout(false);
        }
    }
}
