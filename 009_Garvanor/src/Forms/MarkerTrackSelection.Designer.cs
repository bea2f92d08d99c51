using System.Windows.Forms;

namespace Garvanor.Forms
{
    partial class MarkerTrackSelection
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.SimpleButton buttonOK;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelSelection;
        private DevExpress.XtraEditors.CheckEdit checkEditUni;
        private DevExpress.XtraEditors.CheckEdit checkEditBi;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private DevExpress.XtraEditors.SimpleButton cancelButton;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonOK = new DevExpress.XtraEditors.SimpleButton();
            this.tableLayoutPanelSelection = new System.Windows.Forms.TableLayoutPanel();
            this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
            this.checkEditUni = new DevExpress.XtraEditors.CheckEdit();
            this.checkEditBi = new DevExpress.XtraEditors.CheckEdit();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.tableLayoutPanelSelection.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.checkEditUni.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.checkEditBi.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonOK.Location = new System.Drawing.Point(38, 133);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(62, 25);
            this.buttonOK.TabIndex = 0;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // tableLayoutPanelSelection
            // 
            this.tableLayoutPanelSelection.ColumnCount = 5;
            this.tableLayoutPanelSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18.59585F));
            this.tableLayoutPanelSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 35.72819F));
            this.tableLayoutPanelSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 36.22577F));
            this.tableLayoutPanelSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanelSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 9.450201F));
            this.tableLayoutPanelSelection.Controls.Add(this.cancelButton, 2, 5);
            this.tableLayoutPanelSelection.Controls.Add(this.buttonOK, 1, 5);
            this.tableLayoutPanelSelection.Controls.Add(this.checkEditUni, 0, 1);
            this.tableLayoutPanelSelection.Controls.Add(this.checkEditBi, 0, 3);
            this.tableLayoutPanelSelection.Controls.Add(this.pictureBox1, 3, 1);
            this.tableLayoutPanelSelection.Controls.Add(this.pictureBox2, 3, 3);
            this.tableLayoutPanelSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelSelection.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelSelection.Name = "tableLayoutPanelSelection";
            this.tableLayoutPanelSelection.RowCount = 6;
            this.tableLayoutPanelSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanelSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutPanelSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanelSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanelSelection.Size = new System.Drawing.Size(223, 161);
            this.tableLayoutPanelSelection.TabIndex = 0;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cancelButton.Location = new System.Drawing.Point(106, 133);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(63, 25);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "cancel";
            // 
            // checkEditUni
            // 
            this.tableLayoutPanelSelection.SetColumnSpan(this.checkEditUni, 3);
            this.checkEditUni.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkEditUni.Location = new System.Drawing.Point(15, 25);
            this.checkEditUni.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.checkEditUni.Name = "checkEditUni";
            this.checkEditUni.Properties.Caption = "Uni Directional Track";
            this.checkEditUni.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.checkEditUni.Properties.RadioGroupIndex = 0;
            this.checkEditUni.Size = new System.Drawing.Size(154, 19);
            this.checkEditUni.TabIndex = 1;
            this.checkEditUni.TabStop = false;
            // 
            // checkEditBi
            // 
            this.tableLayoutPanelSelection.SetColumnSpan(this.checkEditBi, 3);
            this.checkEditBi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkEditBi.Location = new System.Drawing.Point(15, 79);
            this.checkEditBi.Margin = new System.Windows.Forms.Padding(15, 3, 3, 3);
            this.checkEditBi.Name = "checkEditBi";
            this.checkEditBi.Properties.Caption = "Bi Directional Track";
            this.checkEditBi.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.checkEditBi.Properties.RadioGroupIndex = 0;
            this.checkEditBi.Size = new System.Drawing.Size(154, 19);
            this.checkEditBi.TabIndex = 2;
            this.checkEditBi.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Image = global::Garvanor.Properties.Resources.unidir;
            this.pictureBox1.Location = new System.Drawing.Point(172, 22);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox2.Image = global::Garvanor.Properties.Resources.bidir;
            this.pictureBox2.Location = new System.Drawing.Point(172, 76);
            this.pictureBox2.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(32, 32);
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // MarkerTrackSelection
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(223, 161);
            this.Controls.Add(this.tableLayoutPanelSelection);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MarkerTrackSelection";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Display Style";
            this.Load += new System.EventHandler(this.MarkerTrackSelection_Load);
            this.tableLayoutPanelSelection.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (this.checkEditUni.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.checkEditBi.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
