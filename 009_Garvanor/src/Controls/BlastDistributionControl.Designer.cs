namespace Garvanor.Controls
{
    partial class BlastDistributionControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBoxRight;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pictureBoxRight = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRight)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxRight
            // 
            this.pictureBoxRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxRight.Image = global::Garvanor.Properties.Resources.ArrowDown;
            this.pictureBoxRight.Location = new System.Drawing.Point(330, 341);
            this.pictureBoxRight.Name = "pictureBoxRight";
            this.pictureBoxRight.Size = new System.Drawing.Size(40, 60);
            this.pictureBoxRight.TabIndex = 1;
            this.pictureBoxRight.TabStop = false;
            // 
            // BlastDistributionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureBoxRight);
            this.DoubleBuffered = true;
            this.Name = "BlastDistributionControl";
            this.Size = new System.Drawing.Size(381, 405);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BlastDistributionControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BlastDistributionControl_MouseMove);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BlastDistributionControl_MouseClick);
            this.SizeChanged += new System.EventHandler(this.BlastDistributionControl_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxRight)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
