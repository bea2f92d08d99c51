namespace Garvanor.Forms.BlastRun
{
    partial class HspPropertiesControl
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
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxGenomeSpan = new DevExpress.XtraEditors.TextEdit();
            this.labelIdentity = new DevExpress.XtraEditors.LabelControl();
            this.textBoxIdentity = new DevExpress.XtraEditors.TextEdit();
            this.labelScore = new DevExpress.XtraEditors.LabelControl();
            this.textBoxScore = new DevExpress.XtraEditors.TextEdit();
            this.labelEValue = new DevExpress.XtraEditors.LabelControl();
            this.textBoxEValue = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.textBoxLog10EValue = new DevExpress.XtraEditors.TextEdit();
            this.textBoxPValue = new DevExpress.XtraEditors.TextEdit();
            this.labelLog10PValue = new DevExpress.XtraEditors.LabelControl();
            this.textBoxLog10PValue = new DevExpress.XtraEditors.TextEdit();
            this.labelAlignedSeqSpan = new DevExpress.XtraEditors.LabelControl();
            this.textBoxAlignedSeqSpan = new DevExpress.XtraEditors.TextEdit();
            this.labelGenomeSpan = new DevExpress.XtraEditors.LabelControl();
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelPValue = new DevExpress.XtraEditors.LabelControl();
            this.spinner = new System.Windows.Forms.PictureBox();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxGenomeSpan.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxIdentity.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxScore.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxEValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLog10EValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLog10PValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAlignedSeqSpan.Properties)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinner)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 5;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.Controls.Add(this.textBoxGenomeSpan, 1, 4);
            this.layoutMain.Controls.Add(this.labelIdentity, 0, 0);
            this.layoutMain.Controls.Add(this.textBoxIdentity, 1, 0);
            this.layoutMain.Controls.Add(this.labelScore, 3, 0);
            this.layoutMain.Controls.Add(this.textBoxScore, 4, 0);
            this.layoutMain.Controls.Add(this.labelEValue, 0, 1);
            this.layoutMain.Controls.Add(this.textBoxEValue, 1, 1);
            this.layoutMain.Controls.Add(this.labelControl1, 3, 1);
            this.layoutMain.Controls.Add(this.textBoxLog10EValue, 4, 1);
            this.layoutMain.Controls.Add(this.textBoxPValue, 1, 2);
            this.layoutMain.Controls.Add(this.labelLog10PValue, 3, 2);
            this.layoutMain.Controls.Add(this.textBoxLog10PValue, 4, 2);
            this.layoutMain.Controls.Add(this.labelAlignedSeqSpan, 0, 3);
            this.layoutMain.Controls.Add(this.textBoxAlignedSeqSpan, 1, 3);
            this.layoutMain.Controls.Add(this.labelGenomeSpan, 0, 4);
            this.layoutMain.Controls.Add(this.panel1, 0, 2);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 6;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(500, 233);
            this.layoutMain.TabIndex = 0;
            // 
            // textBoxGenomeSpan
            // 
            this.layoutMain.SetColumnSpan(this.textBoxGenomeSpan, 4);
            this.textBoxGenomeSpan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxGenomeSpan.Location = new System.Drawing.Point(98, 107);
            this.textBoxGenomeSpan.Name = "textBoxGenomeSpan";
            this.textBoxGenomeSpan.Properties.ReadOnly = true;
            this.textBoxGenomeSpan.Size = new System.Drawing.Size(399, 20);
            this.textBoxGenomeSpan.TabIndex = 15;
            // 
            // labelIdentity
            // 
            this.labelIdentity.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelIdentity.Location = new System.Drawing.Point(36, 6);
            this.labelIdentity.Name = "labelIdentity";
            this.labelIdentity.Size = new System.Drawing.Size(56, 13);
            this.labelIdentity.TabIndex = 0;
            this.labelIdentity.Text = "% Identity:";
            // 
            // textBoxIdentity
            // 
            this.textBoxIdentity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxIdentity.Location = new System.Drawing.Point(98, 3);
            this.textBoxIdentity.Name = "textBoxIdentity";
            this.textBoxIdentity.Properties.ReadOnly = true;
            this.textBoxIdentity.Size = new System.Drawing.Size(147, 20);
            this.textBoxIdentity.TabIndex = 1;
            // 
            // labelScore
            // 
            this.labelScore.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelScore.Location = new System.Drawing.Point(312, 6);
            this.labelScore.Name = "labelScore";
            this.labelScore.Size = new System.Drawing.Size(31, 13);
            this.labelScore.TabIndex = 2;
            this.labelScore.Text = "Score:";
            // 
            // textBoxScore
            // 
            this.textBoxScore.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxScore.Location = new System.Drawing.Point(349, 3);
            this.textBoxScore.Name = "textBoxScore";
            this.textBoxScore.Properties.ReadOnly = true;
            this.textBoxScore.Size = new System.Drawing.Size(148, 20);
            this.textBoxScore.TabIndex = 3;
            // 
            // labelEValue
            // 
            this.labelEValue.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelEValue.Location = new System.Drawing.Point(52, 32);
            this.labelEValue.Name = "labelEValue";
            this.labelEValue.Size = new System.Drawing.Size(40, 13);
            this.labelEValue.TabIndex = 4;
            this.labelEValue.Text = "E-Value:";
            // 
            // textBoxEValue
            // 
            this.textBoxEValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxEValue.Location = new System.Drawing.Point(98, 29);
            this.textBoxEValue.Name = "textBoxEValue";
            this.textBoxEValue.Properties.ReadOnly = true;
            this.textBoxEValue.Size = new System.Drawing.Size(147, 20);
            this.textBoxEValue.TabIndex = 5;
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelControl1.Location = new System.Drawing.Point(271, 32);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(72, 13);
            this.labelControl1.TabIndex = 6;
            this.labelControl1.Text = "Log10 E-Value:";
            // 
            // textBoxLog10EValue
            // 
            this.textBoxLog10EValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLog10EValue.Location = new System.Drawing.Point(349, 29);
            this.textBoxLog10EValue.Name = "textBoxLog10EValue";
            this.textBoxLog10EValue.Properties.ReadOnly = true;
            this.textBoxLog10EValue.Size = new System.Drawing.Size(148, 20);
            this.textBoxLog10EValue.TabIndex = 7;
            // 
            // textBoxPValue
            // 
            this.textBoxPValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxPValue.Location = new System.Drawing.Point(98, 55);
            this.textBoxPValue.Name = "textBoxPValue";
            this.textBoxPValue.Properties.ReadOnly = true;
            this.textBoxPValue.Size = new System.Drawing.Size(147, 20);
            this.textBoxPValue.TabIndex = 9;
            // 
            // labelLog10PValue
            // 
            this.labelLog10PValue.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelLog10PValue.Location = new System.Drawing.Point(271, 58);
            this.labelLog10PValue.Name = "labelLog10PValue";
            this.labelLog10PValue.Size = new System.Drawing.Size(72, 13);
            this.labelLog10PValue.TabIndex = 10;
            this.labelLog10PValue.Text = "Log10 P-Value:";
            // 
            // textBoxLog10PValue
            // 
            this.textBoxLog10PValue.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLog10PValue.Location = new System.Drawing.Point(349, 55);
            this.textBoxLog10PValue.Name = "textBoxLog10PValue";
            this.textBoxLog10PValue.Properties.ReadOnly = true;
            this.textBoxLog10PValue.Size = new System.Drawing.Size(148, 20);
            this.textBoxLog10PValue.TabIndex = 11;
            // 
            // labelAlignedSeqSpan
            // 
            this.labelAlignedSeqSpan.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelAlignedSeqSpan.Location = new System.Drawing.Point(3, 84);
            this.labelAlignedSeqSpan.Name = "labelAlignedSeqSpan";
            this.labelAlignedSeqSpan.Size = new System.Drawing.Size(89, 13);
            this.labelAlignedSeqSpan.TabIndex = 12;
            this.labelAlignedSeqSpan.Text = "Aligned Sequence:";
            // 
            // textBoxAlignedSeqSpan
            // 
            this.layoutMain.SetColumnSpan(this.textBoxAlignedSeqSpan, 4);
            this.textBoxAlignedSeqSpan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxAlignedSeqSpan.Location = new System.Drawing.Point(98, 81);
            this.textBoxAlignedSeqSpan.Name = "textBoxAlignedSeqSpan";
            this.textBoxAlignedSeqSpan.Properties.ReadOnly = true;
            this.textBoxAlignedSeqSpan.Size = new System.Drawing.Size(399, 20);
            this.textBoxAlignedSeqSpan.TabIndex = 13;
            // 
            // labelGenomeSpan
            // 
            this.labelGenomeSpan.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelGenomeSpan.Location = new System.Drawing.Point(49, 110);
            this.labelGenomeSpan.Name = "labelGenomeSpan";
            this.labelGenomeSpan.Size = new System.Drawing.Size(43, 13);
            this.labelGenomeSpan.TabIndex = 14;
            this.labelGenomeSpan.Text = "Genome:";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.spinner);
            this.panel1.Controls.Add(this.labelPValue);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 52);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(95, 26);
            this.panel1.TabIndex = 16;
            // 
            // labelPValue
            // 
            this.labelPValue.Location = new System.Drawing.Point(55, 6);
            this.labelPValue.Name = "labelPValue";
            this.labelPValue.Size = new System.Drawing.Size(40, 13);
            this.labelPValue.TabIndex = 9;
            this.labelPValue.Text = "P-Value:";
            // 
            // spinner
            // 
            this.spinner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left));
            this.spinner.Image = global::Garvanor.Properties.Resources.spinner_small;
            this.spinner.Location = new System.Drawing.Point(4, 4);
            this.spinner.Margin = new System.Windows.Forms.Padding(0);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(17, 17);
            this.spinner.TabIndex = 10;
            this.spinner.TabStop = false;
            this.spinner.Visible = false;
            // 
            // HspPropertiesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "HspPropertiesControl";
            this.Size = new System.Drawing.Size(500, 233);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxGenomeSpan.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxIdentity.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxScore.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxEValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLog10EValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxPValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLog10PValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAlignedSeqSpan.Properties)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinner)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.TextEdit textBoxGenomeSpan;
        private DevExpress.XtraEditors.LabelControl labelIdentity;
        private DevExpress.XtraEditors.TextEdit textBoxIdentity;
        private DevExpress.XtraEditors.LabelControl labelScore;
        private DevExpress.XtraEditors.TextEdit textBoxScore;
        private DevExpress.XtraEditors.LabelControl labelEValue;
        private DevExpress.XtraEditors.TextEdit textBoxEValue;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.TextEdit textBoxLog10EValue;
        private DevExpress.XtraEditors.TextEdit textBoxPValue;
        private DevExpress.XtraEditors.LabelControl labelLog10PValue;
        private DevExpress.XtraEditors.TextEdit textBoxLog10PValue;
        private DevExpress.XtraEditors.LabelControl labelAlignedSeqSpan;
        private DevExpress.XtraEditors.TextEdit textBoxAlignedSeqSpan;
        private DevExpress.XtraEditors.LabelControl labelGenomeSpan;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox spinner;
        private DevExpress.XtraEditors.LabelControl labelPValue;
    }
}
