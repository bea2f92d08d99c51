namespace Garvanor.Controls
{
    partial class BreedersControl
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(40, 41);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(218, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Drag&Drop Excel file with breeding data here";
            this.label1.UseMnemonic = false;
            // 
            // BreedersControl
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.DoubleBuffered = true;
            this.Name = "BreedersControl";
            this.Size = new System.Drawing.Size(912, 647);
            this.Load += new System.EventHandler(this.BreedersControl_Load);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.BreedersControl_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.BreedersControl_DragEnter);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BreedersControl_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BreedersControl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BreedersControl_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BreedersControl_MouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
    }
}
