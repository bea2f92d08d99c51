namespace LandaNor
{
    partial class OrganismExControl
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
            this.lookUpEx1 = new TorleNex.DevEx.LookUpEx();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.buttonAdd = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpEx1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lookUpEx1
            // 
            this.lookUpEx1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lookUpEx1.DataSource = null;
            this.lookUpEx1.DisplayMember = "";
            this.lookUpEx1.Location = new System.Drawing.Point(74, 10);
            this.lookUpEx1.Name = "lookUpEx1";
            this.lookUpEx1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.lookUpEx1.Properties.NullValuePrompt = "<Select from list>";
            this.lookUpEx1.SelectedIndex = -1;
            this.lookUpEx1.Size = new System.Drawing.Size(430, 20);
            this.lookUpEx1.TabIndex = 0;
            this.lookUpEx1.ValueMember = "";
            this.lookUpEx1.EditValueChanged += new System.EventHandler(this.lookUpEx1_EditValueChanged);
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(19, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(49, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "Organism:";
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(74, 36);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(112, 23);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "Add new organism...";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // OrganismExControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.lookUpEx1);
            this.Name = "OrganismExControl";
            this.Size = new System.Drawing.Size(507, 72);
            ((System.ComponentModel.ISupportInitialize)(this.lookUpEx1.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TorleNex.DevEx.LookUpEx lookUpEx1;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.SimpleButton buttonAdd;
    }
}
