using Garvanor.Controls.BirdEye;

namespace Garvanor.Forms.BlastRun {
    partial class ExternalNucleotideBlastProcessResultsControl {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private NameCompareControl nameCompareControl;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.nameCompareControl = new NameCompareControl();
            this.SuspendLayout();
            // 
            // nameCompareControl
            // 
            this.nameCompareControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nameCompareControl.ExternalFileName = "Label Name";
            this.nameCompareControl.Location = new System.Drawing.Point(0, 0);
            this.nameCompareControl.MapSetName = "Label Name";
            this.nameCompareControl.Name = "nameCompareControl";
            this.nameCompareControl.Size = new System.Drawing.Size(228, 320);
            this.nameCompareControl.TabIndex = 0;
            // 
            // ExternalNucleotideBlastProcessResultsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.nameCompareControl);
            this.Name = "ExternalNucleotideBlastProcessResultsControl";
            this.Size = new System.Drawing.Size(228, 320);
            this.Load += new System.EventHandler(this.ExternalNucleotideBlastProcessResultsControl_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
