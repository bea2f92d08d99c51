using System.Windows.Forms;
namespace LandaNor.ExportEngine.UI.Controls
{
    partial class UpstreamSequenceLengthControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.LabelControl labelLength;
        private DevExpress.XtraEditors.TextEdit textBoxLength;
        private Panel panelLineFront;
        private DevExpress.XtraEditors.RangeTrackBarControl rangePromoterLength;
        private DevExpress.XtraEditors.LabelControl labelExtraSequence;
        private Panel panelGene;
        private Panel panelLineBack;
        private DevExpress.XtraEditors.LabelControl labelGene;
 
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
            this.labelLength = new DevExpress.XtraEditors.LabelControl();
            this.textBoxLength = new DevExpress.XtraEditors.TextEdit();
            this.panelLineFront = new System.Windows.Forms.Panel();
            this.panelGene = new System.Windows.Forms.Panel();
            this.panelLineBack = new System.Windows.Forms.Panel();
            this.rangePromoterLength = new DevExpress.XtraEditors.RangeTrackBarControl();
            this.labelExtraSequence = new DevExpress.XtraEditors.LabelControl();
            this.labelGene = new DevExpress.XtraEditors.LabelControl();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLength.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 5;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.Controls.Add(this.labelLength, 0, 0);
            this.layoutMain.Controls.Add(this.textBoxLength, 1, 0);
            this.layoutMain.Controls.Add(this.panelLineFront, 0, 2);
            this.layoutMain.Controls.Add(this.panelGene, 2, 2);
            this.layoutMain.Controls.Add(this.panelLineBack, 4, 2);
            this.layoutMain.Controls.Add(this.rangePromoterLength, 0, 1);
            this.layoutMain.Controls.Add(this.labelExtraSequence, 1, 3);
            this.layoutMain.Controls.Add(this.labelGene, 2, 3);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 5;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(376, 97);
            this.layoutMain.TabIndex = 1;
            // 
            // labelLength
            // 
            this.labelLength.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Right));
            this.labelLength.Location = new System.Drawing.Point(3, 6);
            this.labelLength.Name = "labelLength";
            this.labelLength.Size = new System.Drawing.Size(133, 13);
            this.labelLength.TabIndex = 0;
            this.labelLength.Text = "Upstream Sequence length:";
            // 
            // textBoxLength
            // 
            this.textBoxLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxLength.EditValue = "1000";
            this.textBoxLength.Location = new System.Drawing.Point(142, 3);
            this.textBoxLength.Name = "textBoxLength";
            this.textBoxLength.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textBoxLength.Properties.Mask.EditMask = "N0";
            this.textBoxLength.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textBoxLength.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.textBoxLength.Size = new System.Drawing.Size(133, 20);
            this.textBoxLength.TabIndex = 1;
            this.textBoxLength.Leave += new System.EventHandler(this.textBoxLength_Leave);
            // 
            // panelLineFront
            // 
            this.panelLineFront.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.panelLineFront.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.layoutMain.SetColumnSpan(this.panelLineFront, 2);
            this.panelLineFront.Location = new System.Drawing.Point(0, 61);
            this.panelLineFront.Margin = new System.Windows.Forms.Padding(0);
            this.panelLineFront.Name = "panelLineFront";
            this.panelLineFront.Size = new System.Drawing.Size(278, 2);
            this.panelLineFront.TabIndex = 5;
            // 
            // panelGene
            // 
            this.panelGene.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.panelGene.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.layoutMain.SetColumnSpan(this.panelGene, 2);
            this.panelGene.Location = new System.Drawing.Point(278, 56);
            this.panelGene.Margin = new System.Windows.Forms.Padding(0);
            this.panelGene.Name = "panelGene";
            this.panelGene.Size = new System.Drawing.Size(78, 12);
            this.panelGene.TabIndex = 5;
            // 
            // panelLineBack
            // 
            this.panelLineBack.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.panelLineBack.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLineBack.Location = new System.Drawing.Point(356, 61);
            this.panelLineBack.Margin = new System.Windows.Forms.Padding(0);
            this.panelLineBack.Name = "panelLineBack";
            this.panelLineBack.Size = new System.Drawing.Size(20, 2);
            this.panelLineBack.TabIndex = 5;
            // 
            // rangePromoterLength
            // 
            this.rangePromoterLength.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
            this.layoutMain.SetColumnSpan(this.rangePromoterLength, 3);
            this.rangePromoterLength.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(-10000, -1);
            this.rangePromoterLength.Location = new System.Drawing.Point(3, 29);
            this.rangePromoterLength.Name = "rangePromoterLength";
            this.rangePromoterLength.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.rangePromoterLength.Properties.LabelAppearance.TextOptions.HAlignment = ((DevExpress.Utils.HorzAlignment)(DevExpress.Utils.HorzAlignment.Center));
            this.rangePromoterLength.Properties.Maximum = -1;
            this.rangePromoterLength.Properties.Minimum = -10000;
            this.rangePromoterLength.Properties.TickFrequency = 1000;
            this.rangePromoterLength.Size = new System.Drawing.Size(287, 24);
            this.rangePromoterLength.TabIndex = 6;
            this.rangePromoterLength.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(-10000, -1);
            this.rangePromoterLength.EditValueChanged += new System.EventHandler(this.rangePromoterLength_EditValueChanged);
            // 
            // labelExtraSequence
            // 
            this.labelExtraSequence.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
            this.labelExtraSequence.Location = new System.Drawing.Point(160, 71);
            this.labelExtraSequence.Name = "labelExtraSequence";
            this.labelExtraSequence.Size = new System.Drawing.Size(96, 13);
            this.labelExtraSequence.TabIndex = 7;
            this.labelExtraSequence.Text = "Upstream Sequence";
            // 
            // labelGene
            // 
            this.labelGene.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top));
            this.layoutMain.SetColumnSpan(this.labelGene, 2);
            this.labelGene.Location = new System.Drawing.Point(304, 71);
            this.labelGene.Name = "labelGene";
            this.labelGene.Size = new System.Drawing.Size(25, 13);
            this.labelGene.TabIndex = 8;
            this.labelGene.Text = "Gene";
            // 
            // UpstreamSequenceLengthControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.layoutMain);
            this.Name = "UpstreamSequenceLengthControl";
            this.Size = new System.Drawing.Size(376, 97);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
