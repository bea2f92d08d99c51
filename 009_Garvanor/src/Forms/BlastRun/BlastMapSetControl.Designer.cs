namespace Garvanor.Forms.BlastRun {
    partial class BlastMapSetControl {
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
            this.birdEyeControl = new Garvanor.Controls.BirdEye.BirdEyeChromosomesControl();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.labelTitle = new DevExpress.XtraEditors.LabelControl();
            this.birdEyeControl.SuspendLayout();
            this.layoutMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // birdEyeControl
            // 
            this.birdEyeControl.Controls.Add(this.spinner);
            this.birdEyeControl.DisplayChromosomeHighlight = false;
            this.birdEyeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.birdEyeControl.Location = new System.Drawing.Point(3, 23);
            this.birdEyeControl.MultiSelect = false;
            this.birdEyeControl.Name = "birdEyeControl";
            this.birdEyeControl.Size = new System.Drawing.Size(519, 351);
            this.birdEyeControl.SpinnerVisible = false;
            this.birdEyeControl.TabIndex = 0;
            // 
            // spinner
            // 
            this.spinner.AutoCenter = false;
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(237, 153);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(45, 45);
            this.spinner.TabIndex = 1;
            this.spinner.Text = "transparentSpinnerControl1";
            this.spinner.Visible = false;
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.birdEyeControl, 0, 1);
            this.layoutMain.Controls.Add(this.labelTitle, 0, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(525, 377);
            this.layoutMain.TabIndex = 1;
            // 
            // labelTitle
            // 
            this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTitle.Appearance.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelTitle.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelTitle.Location = new System.Drawing.Point(3, 3);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(519, 14);
            this.labelTitle.TabIndex = 1;
            this.labelTitle.Text = "Map Set Name";
            // 
            // BlastMapSetControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "BlastMapSetControl";
            this.Size = new System.Drawing.Size(525, 377);
            this.birdEyeControl.ResumeLayout(false);
            this.layoutMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Garvanor.Controls.BirdEye.BirdEyeChromosomesControl birdEyeControl;
        private Qualara.GUI.TransparentSpinnerControl spinner;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.LabelControl labelTitle;
    }
}
