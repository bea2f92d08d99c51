namespace LandaNor.ExportEngine.UI.Controls
{
    partial class DownstreamSequenceLengthControl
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
            if (disposing && components != null)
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
            this.panelLineFront = new System.Windows.Forms.Panel();
            this.panelGene = new System.Windows.Forms.Panel();
            this.panelLineBack = new System.Windows.Forms.Panel();
            this.rangePromoterLength = new DevExpress.XtraEditors.RangeTrackBarControl();
            this.labelExtraSequence = new DevExpress.XtraEditors.LabelControl();
            this.labelGene = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutLabelTextBox = new System.Windows.Forms.TableLayoutPanel();
            this.labelDownstreamSequenceLength = new DevExpress.XtraEditors.LabelControl();
            this.textDownstreamSequenceLength = new DevExpress.XtraEditors.TextEdit();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength.Properties)).BeginInit();
            this.tableLayoutLabelTextBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textDownstreamSequenceLength.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 5;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.panelLineFront, 0, 2);
            this.layoutMain.Controls.Add(this.panelGene, 1, 2);
            this.layoutMain.Controls.Add(this.panelLineBack, 4, 2);
            this.layoutMain.Controls.Add(this.rangePromoterLength, 2, 1);
            this.layoutMain.Controls.Add(this.labelExtraSequence, 3, 3);
            this.layoutMain.Controls.Add(this.labelGene, 1, 3);
            this.layoutMain.Controls.Add(this.tableLayoutLabelTextBox, 0, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 5;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(385, 100);
            this.layoutMain.TabIndex = 2;
            // 
            // panelLineFront
            // 
            this.panelLineFront.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLineFront.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLineFront.Location = new System.Drawing.Point(0, 68);
            this.panelLineFront.Margin = new System.Windows.Forms.Padding(0);
            this.panelLineFront.Name = "panelLineFront";
            this.panelLineFront.Size = new System.Drawing.Size(20, 2);
            this.panelLineFront.TabIndex = 5;
            // 
            // panelGene
            // 
            this.panelGene.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panelGene.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.layoutMain.SetColumnSpan(this.panelGene, 2);
            this.panelGene.Location = new System.Drawing.Point(20, 62);
            this.panelGene.Margin = new System.Windows.Forms.Padding(0);
            this.panelGene.Name = "panelGene";
            this.panelGene.Size = new System.Drawing.Size(31, 15);
            this.panelGene.TabIndex = 5;
            // 
            // panelLineBack
            // 
            this.panelLineBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.panelLineBack.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelLineBack.Location = new System.Drawing.Point(51, 68);
            this.panelLineBack.Margin = new System.Windows.Forms.Padding(0);
            this.panelLineBack.Name = "panelLineBack";
            this.panelLineBack.Size = new System.Drawing.Size(334, 2);
            this.panelLineBack.TabIndex = 5;
            // 
            // rangePromoterLength
            // 
            this.rangePromoterLength.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutMain.SetColumnSpan(this.rangePromoterLength, 3);
            this.rangePromoterLength.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(1, 1);
            this.rangePromoterLength.Location = new System.Drawing.Point(38, 35);
            this.rangePromoterLength.Name = "rangePromoterLength";
            this.rangePromoterLength.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.rangePromoterLength.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.rangePromoterLength.Properties.Maximum = 10000;
            this.rangePromoterLength.Properties.Minimum = 1;
            this.rangePromoterLength.Properties.TickFrequency = 1000;
            this.rangePromoterLength.Size = new System.Drawing.Size(344, 24);
            this.rangePromoterLength.TabIndex = 6;
            this.rangePromoterLength.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(1, 1);
            this.rangePromoterLength.EditValueChanged += new System.EventHandler(this.rangePromoterLength_EditValueChanged);
            // 
            // labelExtraSequence
            // 
            this.labelExtraSequence.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.layoutMain.SetColumnSpan(this.labelExtraSequence, 2);
            this.labelExtraSequence.Location = new System.Drawing.Point(163, 80);
            this.labelExtraSequence.Name = "labelExtraSequence";
            this.labelExtraSequence.Size = new System.Drawing.Size(110, 13);
            this.labelExtraSequence.TabIndex = 7;
            this.labelExtraSequence.Text = "Downstream Sequence";
            // 
            // labelGene
            // 
            this.labelGene.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.layoutMain.SetColumnSpan(this.labelGene, 2);
            this.labelGene.Location = new System.Drawing.Point(23, 80);
            this.labelGene.Name = "labelGene";
            this.labelGene.Size = new System.Drawing.Size(25, 13);
            this.labelGene.TabIndex = 8;
            this.labelGene.Text = "Gene";
            // 
            // tableLayoutLabelTextBox
            // 
            this.tableLayoutLabelTextBox.ColumnCount = 2;
            this.layoutMain.SetColumnSpan(this.tableLayoutLabelTextBox, 5);
            this.tableLayoutLabelTextBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutLabelTextBox.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutLabelTextBox.Controls.Add(this.labelDownstreamSequenceLength, 0, 0);
            this.tableLayoutLabelTextBox.Controls.Add(this.textDownstreamSequenceLength, 1, 0);
            this.tableLayoutLabelTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutLabelTextBox.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutLabelTextBox.Name = "tableLayoutLabelTextBox";
            this.tableLayoutLabelTextBox.RowCount = 1;
            this.tableLayoutLabelTextBox.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutLabelTextBox.Size = new System.Drawing.Size(379, 26);
            this.tableLayoutLabelTextBox.TabIndex = 9;
            // 
            // labelDownstreamSequenceLength
            // 
            this.labelDownstreamSequenceLength.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.labelDownstreamSequenceLength.Location = new System.Drawing.Point(3, 3);
            this.labelDownstreamSequenceLength.Name = "labelDownstreamSequenceLength";
            this.labelDownstreamSequenceLength.Size = new System.Drawing.Size(150, 13);
            this.labelDownstreamSequenceLength.TabIndex = 0;
            this.labelDownstreamSequenceLength.Text = "Downstream Sequence Length:";
            // 
            // textDownstreamSequenceLength
            // 
            this.textDownstreamSequenceLength.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textDownstreamSequenceLength.EditValue = 1000;
            this.textDownstreamSequenceLength.Location = new System.Drawing.Point(159, 3);
            this.textDownstreamSequenceLength.Name = "textDownstreamSequenceLength";
            this.textDownstreamSequenceLength.Properties.DisplayFormat.FormatString = "N0";
            this.textDownstreamSequenceLength.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textDownstreamSequenceLength.Properties.Mask.EditMask = "N0";
            this.textDownstreamSequenceLength.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.textDownstreamSequenceLength.Size = new System.Drawing.Size(217, 20);
            this.textDownstreamSequenceLength.TabIndex = 1;
            this.textDownstreamSequenceLength.Leave += new System.EventHandler(this.textBoxLength_Leave);
            // 
            // DownstreamSequenceLengthControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.layoutMain);
            this.Name = "DownstreamSequenceLengthControl";
            this.Size = new System.Drawing.Size(385, 100);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rangePromoterLength)).EndInit();
            this.tableLayoutLabelTextBox.ResumeLayout(false);
            this.tableLayoutLabelTextBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textDownstreamSequenceLength.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private System.Windows.Forms.Panel panelLineFront;
        private System.Windows.Forms.Panel panelGene;
        private System.Windows.Forms.Panel panelLineBack;
        private DevExpress.XtraEditors.RangeTrackBarControl rangePromoterLength;
        private DevExpress.XtraEditors.LabelControl labelExtraSequence;
        private DevExpress.XtraEditors.LabelControl labelGene;
        private System.Windows.Forms.TableLayoutPanel tableLayoutLabelTextBox;
        private DevExpress.XtraEditors.LabelControl labelDownstreamSequenceLength;
        private DevExpress.XtraEditors.TextEdit textDownstreamSequenceLength;
    }
}
