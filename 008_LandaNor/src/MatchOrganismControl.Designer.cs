namespace LandaNor
{
    using System;
    using NorveRel.CommonModels;
    using Qualara.GUI;
    using TorleNex.DevEx;
    using TorleNex;

    partial class MatchOrganismControl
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
            this.organismExControl1 = new LandaNor.OrganismExControl();
            this.textBoxOrgFromFile = new TorleNex.DevEx.TextBoxEx();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOrgFromFile.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // organismExControl1
            // 
            this.organismExControl1.Location = new System.Drawing.Point(205, -7);
            this.organismExControl1.Name = "organismExControl1";
            this.organismExControl1.Size = new System.Drawing.Size(581, 72);
            this.organismExControl1.TabIndex = 11;
            this.organismExControl1.Ready += new EventHandler<BoolEventArgs>(this.organismExControl1_Ready);
            // 
            // textBoxOrgFromFile
            // 
            this.textBoxOrgFromFile.Location = new System.Drawing.Point(12, 3);
            this.textBoxOrgFromFile.Name = "textBoxOrgFromFile";
            this.textBoxOrgFromFile.Properties.ReadOnly = true;
            this.textBoxOrgFromFile.ReadOnly = true;
            this.textBoxOrgFromFile.Size = new System.Drawing.Size(175, 20);
            this.textBoxOrgFromFile.TabIndex = 8;
            // 
            // MatchOrganismControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.organismExControl1);
            this.Controls.Add(this.textBoxOrgFromFile);
            this.Name = "MatchOrganismControl";
            this.Size = new System.Drawing.Size(789, 60);
            ((System.ComponentModel.ISupportInitialize)(this.textBoxOrgFromFile.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private TorleNex.DevEx.TextBoxEx textBoxOrgFromFile;
        private LandaNor.OrganismExControl organismExControl1;
    }
}
