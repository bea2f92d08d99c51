using LandaNor;
using Garvanor.Controls;

namespace Garvanor.Forms.BlastRun {
    partial class ExternalBlastProcessingForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.buttonShowBlastResults = new DevExpress.XtraEditors.SimpleButton();
            this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            this.groupControlMapSet = new DevExpress.XtraEditors.GroupControl();
            this.mapSetTreeControl = new GarvanorMapSetTreeControl();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.groupControlInstructions = new DevExpress.XtraEditors.GroupControl();
            this.labelInstructions = new DevExpress.XtraEditors.LabelControl();
            this.groupControlBlastProcessingResults = new DevExpress.XtraEditors.GroupControl();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlMapSet)).BeginInit();
            this.groupControlMapSet.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlInstructions)).BeginInit();
            this.groupControlInstructions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlBlastProcessingResults)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.AutoSize = true;
            this.tableLayoutMain.ColumnCount = 4;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.Controls.Add(this.buttonShowBlastResults, 0, 2);
            this.tableLayoutMain.Controls.Add(this.buttonCancel, 3, 2);
            this.tableLayoutMain.Controls.Add(this.groupControlMapSet, 0, 1);
            this.tableLayoutMain.Controls.Add(this.spinner, 1, 2);
            this.tableLayoutMain.Controls.Add(this.groupControlInstructions, 0, 0);
            this.tableLayoutMain.Controls.Add(this.groupControlBlastProcessingResults, 2, 1);
            this.tableLayoutMain.Controls.Add(this.hyperlinkLabelControlErrors, 0, 3);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 4;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(653, 485);
            this.tableLayoutMain.TabIndex = 1;
            // 
            // buttonShowBlastResults
            // 
            this.buttonShowBlastResults.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonShowBlastResults.Enabled = false;
            this.buttonShowBlastResults.Location = new System.Drawing.Point(95, 434);
            this.buttonShowBlastResults.Name = "buttonShowBlastResults";
            this.buttonShowBlastResults.Size = new System.Drawing.Size(115, 29);
            this.buttonShowBlastResults.TabIndex = 2;
            this.buttonShowBlastResults.Text = "View Blast Results";
            this.buttonShowBlastResults.Click += new System.EventHandler(this.buttonShowBlastResults_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(442, 434);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(115, 29);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // groupControlMapSet
            // 
            this.tableLayoutMain.SetColumnSpan(this.groupControlMapSet, 2);
            this.groupControlMapSet.Controls.Add(this.mapSetTreeControl);
            this.groupControlMapSet.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlMapSet.Location = new System.Drawing.Point(3, 51);
            this.groupControlMapSet.Name = "groupControlMapSet";
            this.groupControlMapSet.Size = new System.Drawing.Size(320, 377);
            this.groupControlMapSet.TabIndex = 7;
            this.groupControlMapSet.Text = "Select Map Set";
            // 
            // mapSetTreeControl
            // 
            this.mapSetTreeControl.AllowRecursiveNodeChecking = false;
            this.mapSetTreeControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetTreeControl.Location = new System.Drawing.Point(2, 20);
            this.mapSetTreeControl.Name = "mapSetTreeControl";
            this.mapSetTreeControl.SelectMapSetsOnly = true;
            this.mapSetTreeControl.ShowCheckboxes = false;
            this.mapSetTreeControl.Size = new System.Drawing.Size(316, 355);
            this.mapSetTreeControl.TabIndex = 0;
            this.mapSetTreeControl.MapSetSelected += new System.EventHandler<NorveRel.Tree.MapSetTreeItemSelectedEventArgs>(this.mapSetTreeControl_MapSetSelected);
            // 
            // spinner
            // 
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutMain.SetColumnSpan(this.spinner, 2);
            this.spinner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.InnerRadius = 6;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(309, 434);
            this.spinner.Name = "spinner";
            this.spinner.OuterRadius = 15;
            this.spinner.Size = new System.Drawing.Size(34, 29);
            this.spinner.TabIndex = 9;
            this.spinner.Text = "transparentSpinnerControl1";
            this.spinner.Visible = false;
            // 
            // groupControlInstructions
            // 
            this.tableLayoutMain.SetColumnSpan(this.groupControlInstructions, 4);
            this.groupControlInstructions.Controls.Add(this.labelInstructions);
            this.groupControlInstructions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlInstructions.Location = new System.Drawing.Point(3, 3);
            this.groupControlInstructions.Name = "groupControlInstructions";
            this.groupControlInstructions.Size = new System.Drawing.Size(647, 42);
            this.groupControlInstructions.TabIndex = 12;
            this.groupControlInstructions.Text = "Instructions";
            // 
            // labelInstructions
            // 
            this.labelInstructions.Location = new System.Drawing.Point(5, 24);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Size = new System.Drawing.Size(510, 13);
            this.labelInstructions.TabIndex = 0;
            this.labelInstructions.Text = "Select a map set containing the subject sequences for this BLAST file (typically" +
    ", chromosomes or scaffolds)";
            // 
            // groupControlBlastProcessingResults
            // 
            this.tableLayoutMain.SetColumnSpan(this.groupControlBlastProcessingResults, 2);
            this.groupControlBlastProcessingResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlBlastProcessingResults.Location = new System.Drawing.Point(329, 51);
            this.groupControlBlastProcessingResults.Name = "groupControlBlastProcessingResults";
            this.groupControlBlastProcessingResults.Size = new System.Drawing.Size(321, 377);
            this.groupControlBlastProcessingResults.TabIndex = 14;
            this.groupControlBlastProcessingResults.Text = "Blast Processing Results";
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tableLayoutMain.SetColumnSpan(this.hyperlinkLabelControlErrors, 4);
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(272, 469);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(109, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 15;
            this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControl1";
            // 
            // ExternalBlastProcessingForm
            // 
            this.AcceptButton = this.buttonShowBlastResults;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(653, 485);
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "ExternalBlastProcessingForm";
            this.ShowIcon = false;
            this.Text = "External Blast Map Matching";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ExternalBlastProcessingForm_FormClosed);
            this.Load += new System.EventHandler(this.ExternalBlastProcessingForm_Load);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlMapSet)).EndInit();
            this.groupControlMapSet.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupControlInstructions)).EndInit();
            this.groupControlInstructions.ResumeLayout(false);
            this.groupControlInstructions.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlBlastProcessingResults)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.SimpleButton buttonShowBlastResults;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        private DevExpress.XtraEditors.GroupControl groupControlMapSet;
        private Qualara.GUI.TransparentSpinnerControl spinner;
        private DevExpress.XtraEditors.GroupControl groupControlInstructions;
        private DevExpress.XtraEditors.LabelControl labelInstructions;
        private DevExpress.XtraEditors.GroupControl groupControlBlastProcessingResults;
        private GarvanorMapSetTreeControl mapSetTreeControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
    }
}
