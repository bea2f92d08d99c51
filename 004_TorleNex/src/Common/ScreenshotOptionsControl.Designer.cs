namespace TorleNex.Common
{
    partial class ScreenshotOptionsControl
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

        private void InitializeComponent()
        {
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.labelPixels = new DevExpress.XtraEditors.LabelControl();
            this.textBoxHeight = new DevExpress.XtraEditors.TextEdit();
            this.labelX = new DevExpress.XtraEditors.LabelControl();
            this.labelImageSize = new DevExpress.XtraEditors.LabelControl();
            this.textBoxWidth = new DevExpress.XtraEditors.TextEdit();
            this.labelOutput = new DevExpress.XtraEditors.LabelControl();
            this.textBoxOutput = new DevExpress.XtraEditors.TextEdit();
            this.buttonBrowse = new DevExpress.XtraEditors.SimpleButton();
            this.checkBoxAspect = new DevExpress.XtraEditors.CheckEdit();
            this.labelError = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.binder = new ObjectUiBinderEx();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxHeight.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxWidth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOutput.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAspect.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 5;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Controls.Add(this.labelPixels, 4, 0);
            this.layoutMain.Controls.Add(this.textBoxHeight, 3, 0);
            this.layoutMain.Controls.Add(this.labelX, 2, 0);
            this.layoutMain.Controls.Add(this.labelImageSize, 0, 0);
            this.layoutMain.Controls.Add(this.textBoxWidth, 1, 0);
            this.layoutMain.Controls.Add(this.labelOutput, 0, 2);
            this.layoutMain.Controls.Add(this.textBoxOutput, 1, 2);
            this.layoutMain.Controls.Add(this.buttonBrowse, 4, 2);
            this.layoutMain.Controls.Add(this.checkBoxAspect, 0, 1);
            this.layoutMain.Controls.Add(this.labelError, 1, 1);
            this.binder.SetDataPropertyName(this.layoutMain, null);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 4;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(480, 82);
            this.layoutMain.TabIndex = 1;
            // 
            // labelPixels
            // 
            this.labelPixels.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.binder.SetDataPropertyName(this.labelPixels, null);
            this.labelPixels.Location = new System.Drawing.Point(402, 6);
            this.labelPixels.Name = "labelPixels";
            this.labelPixels.Size = new System.Drawing.Size(27, 13);
            this.labelPixels.TabIndex = 4;
            this.labelPixels.Text = "pixels";
            // 
            // textBoxHeight
            // 
            this.binder.SetDataPropertyName(this.textBoxHeight, "HeightPix");
            this.textBoxHeight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxHeight.EditValue = "";
            this.textBoxHeight.Location = new System.Drawing.Point(242, 3);
            this.textBoxHeight.Name = "textBoxHeight";
            this.textBoxHeight.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textBoxHeight.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textBoxHeight.Properties.Mask.EditMask = "f0";
            this.textBoxHeight.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textBoxHeight.Size = new System.Drawing.Size(154, 20);
            this.textBoxHeight.TabIndex = 3;
            this.textBoxHeight.EditValueChanged += new System.EventHandler(this.textBoxHeight_EditValueChanged);
            this.textBoxHeight.TextChanged += new System.EventHandler(this.textBoxHeight_EditValueChanged);
            // 
            // labelX
            // 
            this.labelX.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.binder.SetDataPropertyName(this.labelX, null);
            this.labelX.Location = new System.Drawing.Point(226, 6);
            this.labelX.Name = "labelX";
            this.labelX.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelX.Size = new System.Drawing.Size(10, 13);
            this.labelX.TabIndex = 2;
            this.labelX.Text = "X";
            // 
            // labelImageSize
            // 
            this.labelImageSize.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.binder.SetDataPropertyName(this.labelImageSize, null);
            this.labelImageSize.Location = new System.Drawing.Point(4, 6);
            this.labelImageSize.Name = "labelImageSize";
            this.labelImageSize.Size = new System.Drawing.Size(56, 13);
            this.labelImageSize.TabIndex = 0;
            this.labelImageSize.Text = "Image Size:";
            // 
            // textBoxWidth
            // 
            this.binder.SetDataPropertyName(this.textBoxWidth, "WidthPix");
            this.textBoxWidth.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxWidth.EditValue = "";
            this.textBoxWidth.Location = new System.Drawing.Point(66, 3);
            this.textBoxWidth.Name = "textBoxWidth";
            this.textBoxWidth.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textBoxWidth.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textBoxWidth.Properties.Mask.EditMask = "f0";
            this.textBoxWidth.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textBoxWidth.Size = new System.Drawing.Size(154, 20);
            this.textBoxWidth.TabIndex = 1;
            this.textBoxWidth.EditValueChanged += new System.EventHandler(this.textBoxWidth_EditValueChanged);
            this.textBoxWidth.TextChanged += new System.EventHandler(this.textBoxWidth_EditValueChanged);
            // 
            // labelOutput
            // 
            this.labelOutput.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.binder.SetDataPropertyName(this.labelOutput, null);
            this.labelOutput.Location = new System.Drawing.Point(3, 58);
            this.labelOutput.Name = "labelOutput";
            this.labelOutput.Size = new System.Drawing.Size(57, 13);
            this.labelOutput.TabIndex = 5;
            this.labelOutput.Text = "Output File:";
            // 
            // textBoxOutput
            // 
            this.layoutMain.SetColumnSpan(this.textBoxOutput, 3);
            this.binder.SetDataPropertyName(this.textBoxOutput, "OutputPath");
            this.textBoxOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxOutput.Location = new System.Drawing.Point(66, 54);
            this.textBoxOutput.Name = "textBoxOutput";
            this.textBoxOutput.Properties.ReadOnly = true;
            this.textBoxOutput.Size = new System.Drawing.Size(330, 20);
            this.textBoxOutput.TabIndex = 6;
            this.textBoxOutput.TextChanged += new System.EventHandler(this.textBoxOutput_TextChanged);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.binder.SetDataPropertyName(this.buttonBrowse, null);
            this.buttonBrowse.Location = new System.Drawing.Point(402, 54);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 21);
            this.buttonBrowse.TabIndex = 7;
            this.buttonBrowse.Text = "&Browse...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // checkBoxAspect
            // 
            this.layoutMain.SetColumnSpan(this.checkBoxAspect, 2);
            this.binder.SetDataPropertyName(this.checkBoxAspect, "PreserveAspectRatio");
            this.checkBoxAspect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkBoxAspect.Location = new System.Drawing.Point(3, 29);
            this.checkBoxAspect.Name = "checkBoxAspect";
            this.checkBoxAspect.Properties.Caption = "Preserve &Aspect ratio";
            this.checkBoxAspect.Size = new System.Drawing.Size(217, 19);
            this.checkBoxAspect.TabIndex = 8;
            // 
            // labelError
            // 
            this.labelError.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelError.Appearance.ForeColor = System.Drawing.Color.Red;
            this.labelError.Appearance.LinkColor = System.Drawing.Color.Red;
            this.labelError.Appearance.Options.UseForeColor = true;
            this.labelError.Appearance.Options.UseLinkColor = true;
            this.labelError.Appearance.Options.UsePressedColor = true;
            this.labelError.Appearance.Options.UseVisitedColor = true;
            this.labelError.Appearance.PressedColor = System.Drawing.Color.Red;
            this.labelError.Appearance.VisitedColor = System.Drawing.Color.Red;
            this.layoutMain.SetColumnSpan(this.labelError, 3);
            this.labelError.Cursor = System.Windows.Forms.Cursors.Hand;
            this.binder.SetDataPropertyName(this.labelError, null);
            this.labelError.Location = new System.Drawing.Point(226, 32);
            this.labelError.Name = "labelError";
            this.labelError.Size = new System.Drawing.Size(24, 13);
            this.labelError.TabIndex = 9;
            this.labelError.Text = "Error";
            this.labelError.Visible = false;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "png";
            this.saveFileDialog.Filter = "PNG files|*.png|All files|*.*";
            // 
            // binder
            // 
            this.binder.PropertyUpdateTrigger = Qualara.GUI.ObjectUiBindController.PropertyUpdateTriggerType.UiValueChanging;
            // 
            // ScreenshotOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.binder.SetDataPropertyName(this, null);
            this.Name = "ScreenshotOptionsControl";
            this.Size = new System.Drawing.Size(480, 82);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxHeight.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxWidth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOutput.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.checkBoxAspect.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.LabelControl labelPixels;
        private DevExpress.XtraEditors.TextEdit textBoxHeight;
        private DevExpress.XtraEditors.LabelControl labelX;
        private DevExpress.XtraEditors.LabelControl labelImageSize;
        private DevExpress.XtraEditors.TextEdit textBoxWidth;
        private DevExpress.XtraEditors.LabelControl labelOutput;
        private DevExpress.XtraEditors.TextEdit textBoxOutput;
        private DevExpress.XtraEditors.SimpleButton buttonBrowse;
        private ObjectUiBinderEx binder;
        private DevExpress.XtraEditors.CheckEdit checkBoxAspect;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private DevExpress.XtraEditors.HyperlinkLabelControl labelError;
    }
}
