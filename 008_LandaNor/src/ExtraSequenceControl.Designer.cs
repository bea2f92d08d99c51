namespace LandaNor
{
    partial class ExtraSequenceControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            layoutMain = new System.Windows.Forms.TableLayoutPanel();
            labelLength = new DevExpress.XtraEditors.LabelControl();
            rangeSeqLength = new DevExpress.XtraEditors.RangeTrackBarControl();
            labelGene = new DevExpress.XtraEditors.LabelControl();
            labelSeqDescription = new DevExpress.XtraEditors.LabelControl();
            labelNucs = new DevExpress.XtraEditors.LabelControl();
            panelLine = new DevExpress.XtraEditors.PanelControl();
            panelGene = new DevExpress.XtraEditors.PanelControl();
            textBoxLength = new DevExpress.XtraEditors.SpinEdit();
            layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)rangeSeqLength).BeginInit();
            ((System.ComponentModel.ISupportInitialize)rangeSeqLength.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)panelLine).BeginInit();
            panelLine.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)panelGene).BeginInit();
            ((System.ComponentModel.ISupportInitialize)textBoxLength.Properties).BeginInit();
            SuspendLayout();
            // 
            // layoutMain
            // 
            layoutMain.ColumnCount = 5;
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 11F));
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 11F));
            layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 58F));
            layoutMain.Controls.Add(labelLength, 0, 0);
            layoutMain.Controls.Add(rangeSeqLength, 0, 1);
            layoutMain.Controls.Add(labelGene, 3, 3);
            layoutMain.Controls.Add(labelSeqDescription, 2, 3);
            layoutMain.Controls.Add(labelNucs, 3, 0);
            layoutMain.Controls.Add(panelLine, 0, 2);
            layoutMain.Controls.Add(textBoxLength, 2, 0);
            layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            layoutMain.Location = new System.Drawing.Point(0, 0);
            layoutMain.Name = "layoutMain";
            layoutMain.RowCount = 5;
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 12F));
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            layoutMain.Size = new System.Drawing.Size(648, 152);
            layoutMain.TabIndex = 0;
            layoutMain.Resize += layoutMain_Resize;
            // 
            // labelLength
            // 
            labelLength.Anchor = System.Windows.Forms.AnchorStyles.Right;
            layoutMain.SetColumnSpan(labelLength, 2);
            labelLength.Location = new System.Drawing.Point(3, 6);
            labelLength.Name = "labelLength";
            labelLength.Size = new System.Drawing.Size(107, 13);
            labelLength.TabIndex = 2;
            labelLength.Text = "Upstream seq. length:";
            // 
            // rangeSeqLength
            // 
            layoutMain.SetColumnSpan(rangeSeqLength, 4);
            rangeSeqLength.Dock = System.Windows.Forms.DockStyle.Fill;
            rangeSeqLength.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 0);
            rangeSeqLength.Location = new System.Drawing.Point(0, 29);
            rangeSeqLength.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            rangeSeqLength.Name = "rangeSeqLength";
            rangeSeqLength.Properties.LabelAppearance.Options.UseTextOptions = true;
            rangeSeqLength.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            rangeSeqLength.Properties.Maximum = DEFAULT_MAX_SEQUENCE_LENGTH_NUCS;
            rangeSeqLength.Properties.TickFrequency = DEFAULT_SEQUENCE_LENGTH;
            rangeSeqLength.Size = new System.Drawing.Size(590, 24);
            rangeSeqLength.TabIndex = 7;
            rangeSeqLength.EditValueChanged += rangeSeqLength_EditValueChanged;
            rangeSeqLength.EditValueChanging += rangeSeqLength_EditValueChanging;
            // 
            // labelGene
            // 
            labelGene.Anchor = System.Windows.Forms.AnchorStyles.Top;
            layoutMain.SetColumnSpan(labelGene, 2);
            labelGene.Location = new System.Drawing.Point(601, 71);
            labelGene.Name = "labelGene";
            labelGene.Size = new System.Drawing.Size(25, 13);
            labelGene.TabIndex = 9;
            labelGene.Text = "Gene";
            // 
            // labelSeqDescription
            // 
            labelSeqDescription.Anchor = System.Windows.Forms.AnchorStyles.Top;
            labelSeqDescription.Location = new System.Drawing.Point(298, 71);
            labelSeqDescription.Name = "labelSeqDescription";
            labelSeqDescription.Size = new System.Drawing.Size(96, 13);
            labelSeqDescription.TabIndex = 10;
            labelSeqDescription.Text = "Upstream Sequence";
            // 
            // labelNucs
            // 
            labelNucs.Anchor = System.Windows.Forms.AnchorStyles.Left;
            layoutMain.SetColumnSpan(labelNucs, 2);
            labelNucs.Location = new System.Drawing.Point(582, 6);
            labelNucs.Name = "labelNucs";
            labelNucs.Size = new System.Drawing.Size(12, 13);
            labelNucs.TabIndex = 11;
            labelNucs.Text = "bp";
            // 
            // panelLine
            // 
            panelLine.Appearance.BackColor = System.Drawing.Color.Transparent;
            panelLine.Appearance.BackColor2 = System.Drawing.Color.DimGray;
            panelLine.Appearance.Options.UseBackColor = true;
            panelLine.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            layoutMain.SetColumnSpan(panelLine, 5);
            panelLine.Controls.Add(panelGene);
            panelLine.Dock = System.Windows.Forms.DockStyle.Fill;
            panelLine.Location = new System.Drawing.Point(0, 56);
            panelLine.Margin = new System.Windows.Forms.Padding(0);
            panelLine.Name = "panelLine";
            panelLine.Size = new System.Drawing.Size(648, 12);
            panelLine.TabIndex = 12;
            panelLine.Paint += panelLine_Paint;
            // 
            // panelGene
            // 
            panelGene.Anchor = System.Windows.Forms.AnchorStyles.None;
            panelGene.Appearance.BackColor = System.Drawing.SystemColors.Control;
            panelGene.Appearance.Options.UseBackColor = true;
            panelGene.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            panelGene.Location = new System.Drawing.Point(146, 0);
            panelGene.Margin = new System.Windows.Forms.Padding(0);
            panelGene.Name = "panelGene";
            panelGene.Size = new System.Drawing.Size(90, 12);
            panelGene.TabIndex = 0;
            panelGene.Paint += panelGene_Paint;
            // 
            // textBoxLength
            // 
            textBoxLength.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxLength.EditValue = new decimal(new int[] { 0, 0, 0, 0 });
            textBoxLength.Location = new System.Drawing.Point(116, 3);
            textBoxLength.Name = "textBoxLength";
            textBoxLength.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            textBoxLength.Properties.DisplayFormat.FormatString = "N0";
            textBoxLength.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            textBoxLength.Properties.EditFormat.FormatString = "N0";
            textBoxLength.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            textBoxLength.Properties.IsFloatValue = false;
            textBoxLength.Properties.Mask.EditMask = "N0";
            textBoxLength.Properties.MaxValue = new decimal(new int[] { DEFAULT_MAX_SEQUENCE_LENGTH_NUCS, 0, 0, 0 });
            textBoxLength.Size = new System.Drawing.Size(460, 20);
            textBoxLength.TabIndex = 13;
            textBoxLength.EditValueChanged += textBoxLength_EditValueChanged;
            // 
            // ExtraSequenceControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(layoutMain);
            Name = "ExtraSequenceControl";
            Size = new System.Drawing.Size(648, 152);
            layoutMain.ResumeLayout(false);
            layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)rangeSeqLength.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)rangeSeqLength).EndInit();
            ((System.ComponentModel.ISupportInitialize)panelLine).EndInit();
            panelLine.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)panelGene).EndInit();
            ((System.ComponentModel.ISupportInitialize)textBoxLength.Properties).EndInit();
            ResumeLayout(false);
        }

        #endregion
        private DevExpress.XtraEditors.LabelControl labelSeqDescription;
        private DevExpress.XtraEditors.LabelControl labelGene;
        private DevExpress.XtraEditors.RangeTrackBarControl rangeSeqLength;
        private DevExpress.XtraEditors.LabelControl labelLength;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.LabelControl labelNucs;
        private DevExpress.XtraEditors.PanelControl panelLine;
        private DevExpress.XtraEditors.PanelControl panelGene;
        private DevExpress.XtraEditors.SpinEdit textBoxLength;
    }
}
