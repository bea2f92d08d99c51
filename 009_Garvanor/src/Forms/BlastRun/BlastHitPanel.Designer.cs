using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Garvanor.Forms.BlastRun {
    partial class BlastHitPanel {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.buttonRotate = new SimpleButton();
            this.timerAnimation = new Timer();
            this.SuspendLayout();
            //
            // buttonRotate
            //
            this.buttonRotate.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.buttonRotate.Image = global::Garvanor.Properties.Resources.rotate_90_cw;
            this.buttonRotate.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.buttonRotate.Location = new System.Drawing.Point(474, 3);
            this.buttonRotate.Name = "buttonRotate";
            this.buttonRotate.Size = new System.Drawing.Size(32, 32);
            this.buttonRotate.TabIndex = 0;
            this.buttonRotate.Click += new System.EventHandler(this.buttonRotate_Click);
            //
            // timerAnimation
            //
            this.timerAnimation.Interval = 55;
            //
            // BlastHitPanel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonRotate);
            this.Name = "BlastHitPanel";
            this.Size = new System.Drawing.Size(507, 326);
            this.SizeChanged += new System.EventHandler(this.BlastHitPanel_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.BlastHitPanel_Paint);
            this.MouseClick += new System.Windows.Forms.MouseEventHandler(this.BlastHitPanel_MouseClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BlastHitPanel_MouseDown);
            this.MouseEnter += new System.EventHandler(this.BlastHitPanel_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.BlastHitPanel_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.BlastHitPanel_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.BlastHitPanel_MouseUp);
            this.ResumeLayout(false);

        }

        #endregion

        private SimpleButton buttonRotate;
        private Timer timerAnimation;
    }
}
