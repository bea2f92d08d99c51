namespace LandaNor
{
    partial class AddSourceForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            textBoxSource = new TorleNex.DevEx.TextBoxEx();
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            buttonOK = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)textBoxSource.Properties).BeginInit();
            SuspendLayout();
            // 
            // textBoxSource
            // 
            textBoxSource.Location = new System.Drawing.Point(105, 34);
            textBoxSource.Name = "TextBoxSource";
            textBoxSource.ReadOnly = false;
            textBoxSource.Size = new System.Drawing.Size(128, 20);
            textBoxSource.TabIndex = 0;
            textBoxSource.EditValueChanged += TextBoxSource_EditValueChanged;
            // 
            // labelControl1
            // 
            labelControl1.Location = new System.Drawing.Point(28, 37);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new System.Drawing.Size(61, 13);
            labelControl1.TabIndex = 1;
            labelControl1.Text = "New Source:";
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(158, 83);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            buttonOK.Enabled = false;
            buttonOK.Location = new System.Drawing.Point(60, 83);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 3;
            buttonOK.Text = "OK";
            // 
            // AddSourceForm
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(284, 131);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Controls.Add(labelControl1);
            Controls.Add(textBoxSource);
            Name = "AddSourceForm";
            Text = "Add New Source";
            FormClosing += AddSourceForm_FormClosing;
            ((System.ComponentModel.ISupportInitialize)textBoxSource.Properties).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        private DevExpress.XtraEditors.SimpleButton buttonOK;
        private TorleNex.DevEx.TextBoxEx textBoxSource;
    }
}
