namespace LandaNor
{
    partial class ProcessRunExControl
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
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.groupBoxExisting = new System.Windows.Forms.GroupBox();
            this.transparentSpinnerControl1 = new Qualara.GUI.TransparentSpinnerControl();
            this.quickSearchGridEx1 = new TorleNex.Grid.QuickSearchGridEx();
            this.radioExisting = new System.Windows.Forms.RadioButton();
            this.groupBoxNew = new System.Windows.Forms.GroupBox();
            this.memoEditEx2 = new TorleNex.DevEx.MemoEditEx();
            this.textBoxUsername = new TorleNex.DevEx.TextBoxEx();
            this.radioNew = new System.Windows.Forms.RadioButton();
            this.groupBoxExisting.SuspendLayout();
            this.groupBoxNew.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoEditEx2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxUsername.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(7, 20);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(57, 13);
            this.labelControl3.TabIndex = 0;
            this.labelControl3.Text = "Description:";
            // 
            // labelControl4
            // 
            this.labelControl4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.labelControl4.Location = new System.Drawing.Point(16, 91);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(58, 13);
            this.labelControl4.TabIndex = 0;
            this.labelControl4.Text = "Created By:";
            // 
            // groupBoxExisting
            // 
            this.groupBoxExisting.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxExisting.Controls.Add(this.transparentSpinnerControl1);
            this.groupBoxExisting.Controls.Add(this.quickSearchGridEx1);
            this.groupBoxExisting.Enabled = false;
            this.groupBoxExisting.Location = new System.Drawing.Point(25, 3);
            this.groupBoxExisting.Name = "groupBoxExisting";
            this.groupBoxExisting.Size = new System.Drawing.Size(696, 156);
            this.groupBoxExisting.TabIndex = 8;
            this.groupBoxExisting.TabStop = false;
            this.groupBoxExisting.Text = "Existing Process Run";
            // 
            // transparentSpinnerControl1
            // 
            this.transparentSpinnerControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.transparentSpinnerControl1.AutoCenter = false;
            this.transparentSpinnerControl1.BackColor = System.Drawing.Color.Transparent;
            this.transparentSpinnerControl1.FirstBladeColor = System.Drawing.Color.Black;
            this.transparentSpinnerControl1.InnerRadius = 5;
            this.transparentSpinnerControl1.LastBladeColor = System.Drawing.Color.DodgerBlue;
            this.transparentSpinnerControl1.Location = new System.Drawing.Point(621, 65);
            this.transparentSpinnerControl1.Name = "transparentSpinnerControl1";
            this.transparentSpinnerControl1.OuterRadius = 12;
            this.transparentSpinnerControl1.Size = new System.Drawing.Size(75, 48);
            this.transparentSpinnerControl1.TabIndex = 5;
            this.transparentSpinnerControl1.Text = "transparentSpinnerControl1";
            // 
            // quickSearchGridEx1
            // 
            this.quickSearchGridEx1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.quickSearchGridEx1.EvenRowColor = System.Drawing.Color.Empty;
            this.quickSearchGridEx1.GridBackColor = System.Drawing.SystemColors.Control;
            this.quickSearchGridEx1.Location = new System.Drawing.Point(0, 20);
            this.quickSearchGridEx1.MaskedFieldNames = null;
            this.quickSearchGridEx1.Name = "quickSearchGridEx1";
            this.quickSearchGridEx1.OddRowColor = System.Drawing.Color.Empty;
            this.quickSearchGridEx1.SearchText = "";
            this.quickSearchGridEx1.Size = new System.Drawing.Size(678, 130);
            this.quickSearchGridEx1.TabIndex = 4;
            // 
            // radioExisting
            // 
            this.radioExisting.AutoSize = true;
            this.radioExisting.Location = new System.Drawing.Point(9, 3);
            this.radioExisting.Name = "radioExisting";
            this.radioExisting.Size = new System.Drawing.Size(14, 13);
            this.radioExisting.TabIndex = 9;
            this.radioExisting.UseVisualStyleBackColor = true;
            this.radioExisting.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // groupBoxNew
            // 
            this.groupBoxNew.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxNew.Controls.Add(this.memoEditEx2);
            this.groupBoxNew.Controls.Add(this.labelControl3);
            this.groupBoxNew.Controls.Add(this.labelControl4);
            this.groupBoxNew.Controls.Add(this.textBoxUsername);
            this.groupBoxNew.Location = new System.Drawing.Point(25, 165);
            this.groupBoxNew.Name = "groupBoxNew";
            this.groupBoxNew.Size = new System.Drawing.Size(696, 131);
            this.groupBoxNew.TabIndex = 10;
            this.groupBoxNew.TabStop = false;
            this.groupBoxNew.Text = "New Process Run";
            // 
            // memoEditEx2
            // 
            this.memoEditEx2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.memoEditEx2.Location = new System.Drawing.Point(82, 20);
            this.memoEditEx2.Name = "memoEditEx2";
            this.memoEditEx2.ReadOnly = false;
            this.memoEditEx2.Size = new System.Drawing.Size(596, 50);
            this.memoEditEx2.TabIndex = 2;
            this.memoEditEx2.EditValueChanged += new System.EventHandler(this.memoEditEx2_EditValueChanged);
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textBoxUsername.Location = new System.Drawing.Point(82, 88);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Properties.ReadOnly = true;
            this.textBoxUsername.ReadOnly = true;
            this.textBoxUsername.Size = new System.Drawing.Size(241, 20);
            this.textBoxUsername.TabIndex = 3;
            // 
            // radioNew
            // 
            this.radioNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.radioNew.AutoSize = true;
            this.radioNew.Checked = true;
            this.radioNew.Location = new System.Drawing.Point(5, 165);
            this.radioNew.Name = "radioNew";
            this.radioNew.Size = new System.Drawing.Size(14, 13);
            this.radioNew.TabIndex = 9;
            this.radioNew.TabStop = true;
            this.radioNew.UseVisualStyleBackColor = true;
            this.radioNew.CheckedChanged += new System.EventHandler(this.radioButton2_CheckedChanged);
            // 
            // ProcessRunExControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxNew);
            this.Controls.Add(this.radioNew);
            this.Controls.Add(this.radioExisting);
            this.Controls.Add(this.groupBoxExisting);
            this.MinimumSize = new System.Drawing.Size(728, 300);
            this.Name = "ProcessRunExControl";
            this.Size = new System.Drawing.Size(728, 303);
            this.Load += new System.EventHandler(this.ProcessRunExControl_Load);
            this.groupBoxExisting.ResumeLayout(false);
            this.groupBoxNew.ResumeLayout(false);
            this.groupBoxNew.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoEditEx2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxUsername.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private DevExpress.XtraEditors.LabelControl labelControl3;
        private TorleNex.DevEx.MemoEditEx memoEditEx2;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private TorleNex.DevEx.TextBoxEx textBoxUsername;
        private TorleNex.Grid.QuickSearchGridEx quickSearchGridEx1;
        private Qualara.GUI.TransparentSpinnerControl transparentSpinnerControl1;
        private System.Windows.Forms.GroupBox groupBoxExisting;
        private System.Windows.Forms.RadioButton radioExisting;
        private System.Windows.Forms.GroupBox groupBoxNew;
        private System.Windows.Forms.RadioButton radioNew;
    }
}
