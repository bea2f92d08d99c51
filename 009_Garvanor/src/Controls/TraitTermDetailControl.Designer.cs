namespace Garvanor.Controls {
    partial class TraitTermDetailControl {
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.groupControlParents = new DevExpress.XtraEditors.GroupControl();
            this.gridTraitParents = new TorleNex.Grid.QuickSearchGridEx();
            this.groupControlDetails = new DevExpress.XtraEditors.GroupControl();
            this.spinner = new Qualara.GUI.TransparentSpinnerControl();
            this.tableLayoutDetails = new System.Windows.Forms.TableLayoutPanel();
            this.labelName = new DevExpress.XtraEditors.LabelControl();
            this.memoEditDescription = new DevExpress.XtraEditors.MemoEdit();
            this.labelDescription = new DevExpress.XtraEditors.LabelControl();
            this.textName = new DevExpress.XtraEditors.TextEdit();
            this.textAccession = new DevExpress.XtraEditors.TextEdit();
            this.labelAccessionNumber = new DevExpress.XtraEditors.LabelControl();
            this.colorSwatchControl = new Qualara.GUI.ColorSwatchControl();
            this.buttonShowInQtlBrowser = new DevExpress.XtraEditors.SimpleButton();
            this.groupControlSynonyms = new DevExpress.XtraEditors.GroupControl();
            this.gridSynonyms = new TorleNex.Grid.QuickSearchGridEx();
            this.groupControlChildren = new DevExpress.XtraEditors.GroupControl();
            this.gridTraitChildren = new TorleNex.Grid.QuickSearchGridEx();
            this.groupControlOtherRelationships = new DevExpress.XtraEditors.GroupControl();
            this.gridOtherRelationships = new TorleNex.Grid.QuickSearchGridEx();
            this.groupControlDbXRefs = new DevExpress.XtraEditors.GroupControl();
            this.gridTermXRefs = new TorleNex.Grid.QuickSearchGridEx();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlParents)).BeginInit();
            this.groupControlParents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlDetails)).BeginInit();
            this.groupControlDetails.SuspendLayout();
            this.tableLayoutDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoEditDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textAccession.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlSynonyms)).BeginInit();
            this.groupControlSynonyms.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlChildren)).BeginInit();
            this.groupControlChildren.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlOtherRelationships)).BeginInit();
            this.groupControlOtherRelationships.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlDbXRefs)).BeginInit();
            this.groupControlDbXRefs.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 2;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.Controls.Add(this.groupControlParents, 0, 0);
            this.tableLayoutMain.Controls.Add(this.groupControlDetails, 0, 1);
            this.tableLayoutMain.Controls.Add(this.groupControlSynonyms, 0, 2);
            this.tableLayoutMain.Controls.Add(this.groupControlChildren, 0, 3);
            this.tableLayoutMain.Controls.Add(this.groupControlOtherRelationships, 0, 4);
            this.tableLayoutMain.Controls.Add(this.groupControlDbXRefs, 1, 2);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 5;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.tableLayoutMain.Size = new System.Drawing.Size(528, 501);
            this.tableLayoutMain.TabIndex = 1;
            // 
            // groupControlParents
            // 
            this.groupControlParents.AutoSize = true;
            this.tableLayoutMain.SetColumnSpan(this.groupControlParents, 2);
            this.groupControlParents.Controls.Add(this.gridTraitParents);
            this.groupControlParents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlParents.Location = new System.Drawing.Point(3, 3);
            this.groupControlParents.Name = "groupControlParents";
            this.groupControlParents.Size = new System.Drawing.Size(522, 74);
            this.groupControlParents.TabIndex = 29;
            this.groupControlParents.Text = "Parents";
            // 
            // gridTraitParents
            // 
            this.gridTraitParents.AutoSize = true;
            this.gridTraitParents.CellCustomPaintHandler = null;
            this.gridTraitParents.CellStyleHandler = null;
            this.gridTraitParents.CellWidgetHandler = null;
            this.gridTraitParents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTraitParents.EvenRowColor = System.Drawing.Color.Empty;
            this.gridTraitParents.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridTraitParents.Location = new System.Drawing.Point(2, 21);
            this.gridTraitParents.MaskedFieldNames = null;
            this.gridTraitParents.Name = "gridTraitParents";
            this.gridTraitParents.OddRowColor = System.Drawing.Color.Empty;
            this.gridTraitParents.SearchEnabled = false;
            this.gridTraitParents.SearchText = "";
            this.gridTraitParents.ShowModeSwitch = false;
            this.gridTraitParents.Size = new System.Drawing.Size(518, 51);
            this.gridTraitParents.TabIndex = 6;
            // 
            // groupControlDetails
            // 
            this.groupControlDetails.AutoSize = true;
            this.tableLayoutMain.SetColumnSpan(this.groupControlDetails, 2);
            this.groupControlDetails.Controls.Add(this.spinner);
            this.groupControlDetails.Controls.Add(this.tableLayoutDetails);
            this.groupControlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlDetails.Location = new System.Drawing.Point(3, 83);
            this.groupControlDetails.Name = "groupControlDetails";
            this.groupControlDetails.Size = new System.Drawing.Size(522, 174);
            this.groupControlDetails.TabIndex = 30;
            this.groupControlDetails.Text = "Details";
            // 
            // spinner
            // 
            this.spinner.AutoCenter = true;
            this.spinner.BackColor = System.Drawing.Color.Transparent;
            this.spinner.FirstBladeColor = System.Drawing.Color.Black;
            this.spinner.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinner.Location = new System.Drawing.Point(239, 67);
            this.spinner.Name = "spinner";
            this.spinner.Size = new System.Drawing.Size(43, 39);
            this.spinner.TabIndex = 7;
            this.spinner.Text = "transparentSpinnerControl1";
            // 
            // tableLayoutDetails
            // 
            this.tableLayoutDetails.AutoSize = true;
            this.tableLayoutDetails.ColumnCount = 4;
            this.tableLayoutDetails.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutDetails.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutDetails.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutDetails.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutDetails.Controls.Add(this.labelName, 0, 0);
            this.tableLayoutDetails.Controls.Add(this.memoEditDescription, 1, 3);
            this.tableLayoutDetails.Controls.Add(this.labelDescription, 0, 3);
            this.tableLayoutDetails.Controls.Add(this.textName, 2, 0);
            this.tableLayoutDetails.Controls.Add(this.textAccession, 1, 2);
            this.tableLayoutDetails.Controls.Add(this.labelAccessionNumber, 0, 2);
            this.tableLayoutDetails.Controls.Add(this.colorSwatchControl, 1, 0);
            this.tableLayoutDetails.Controls.Add(this.buttonShowInQtlBrowser, 3, 0);
            this.tableLayoutDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutDetails.Location = new System.Drawing.Point(2, 21);
            this.tableLayoutDetails.Name = "tableLayoutDetails";
            this.tableLayoutDetails.RowCount = 4;
            this.tableLayoutDetails.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutDetails.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutDetails.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutDetails.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutDetails.Size = new System.Drawing.Size(518, 151);
            this.tableLayoutDetails.TabIndex = 2;
            // 
            // labelName
            // 
            this.labelName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelName.Location = new System.Drawing.Point(29, 3);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(31, 13);
            this.labelName.TabIndex = 14;
            this.labelName.Text = "Name:";
            // 
            // memoEditDescription
            // 
            this.tableLayoutDetails.SetColumnSpan(this.memoEditDescription, 3);
            this.memoEditDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.memoEditDescription.Location = new System.Drawing.Point(66, 58);
            this.memoEditDescription.Name = "memoEditDescription";
            this.memoEditDescription.Properties.ReadOnly = true;
            this.memoEditDescription.Size = new System.Drawing.Size(449, 90);
            this.memoEditDescription.TabIndex = 16;
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDescription.Location = new System.Drawing.Point(3, 58);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(57, 13);
            this.labelDescription.TabIndex = 6;
            this.labelDescription.Text = "Description:";
            // 
            // textName
            // 
            this.textName.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textName.Location = new System.Drawing.Point(86, 3);
            this.textName.Name = "textName";
            this.textName.Properties.ReadOnly = true;
            this.textName.Size = new System.Drawing.Size(305, 20);
            this.textName.TabIndex = 17;
            // 
            // textAccession
            // 
            this.tableLayoutDetails.SetColumnSpan(this.textAccession, 3);
            this.textAccession.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textAccession.Location = new System.Drawing.Point(66, 32);
            this.textAccession.Name = "textAccession";
            this.textAccession.Properties.ReadOnly = true;
            this.textAccession.Size = new System.Drawing.Size(449, 20);
            this.textAccession.TabIndex = 18;
            // 
            // labelAccessionNumber
            // 
            this.labelAccessionNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAccessionNumber.Location = new System.Drawing.Point(9, 32);
            this.labelAccessionNumber.Name = "labelAccessionNumber";
            this.labelAccessionNumber.Size = new System.Drawing.Size(51, 13);
            this.labelAccessionNumber.TabIndex = 5;
            this.labelAccessionNumber.Text = "Accession:";
            // 
            // colorSwatchControl
            // 
            this.colorSwatchControl.ColorSwatchHeight = 10;
            this.colorSwatchControl.ColorSwatchWidth = 10;
            this.colorSwatchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorSwatchControl.Location = new System.Drawing.Point(66, 3);
            this.colorSwatchControl.Name = "colorSwatchControl";
            this.colorSwatchControl.Size = new System.Drawing.Size(14, 23);
            this.colorSwatchControl.TabIndex = 19;
            // 
            // buttonShowInQtlBrowser
            // 
            this.buttonShowInQtlBrowser.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonShowInQtlBrowser.Location = new System.Drawing.Point(397, 3);
            this.buttonShowInQtlBrowser.Name = "buttonShowInQtlBrowser";
            this.buttonShowInQtlBrowser.Size = new System.Drawing.Size(118, 23);
            this.buttonShowInQtlBrowser.TabIndex = 20;
            this.buttonShowInQtlBrowser.Text = "Show In QTL Browser";
            this.buttonShowInQtlBrowser.Click += new System.EventHandler(this.buttonShowInQtlBrowser_Click);
            // 
            // groupControlSynonyms
            // 
            this.groupControlSynonyms.AutoSize = true;
            this.groupControlSynonyms.Controls.Add(this.gridSynonyms);
            this.groupControlSynonyms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlSynonyms.Location = new System.Drawing.Point(3, 263);
            this.groupControlSynonyms.Name = "groupControlSynonyms";
            this.groupControlSynonyms.Size = new System.Drawing.Size(258, 74);
            this.groupControlSynonyms.TabIndex = 31;
            this.groupControlSynonyms.Text = "Synonyms";
            // 
            // gridSynonyms
            // 
            this.gridSynonyms.AutoSize = true;
            this.gridSynonyms.CellCustomPaintHandler = null;
            this.gridSynonyms.CellStyleHandler = null;
            this.gridSynonyms.CellWidgetHandler = null;
            this.gridSynonyms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSynonyms.EvenRowColor = System.Drawing.Color.Empty;
            this.gridSynonyms.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridSynonyms.Location = new System.Drawing.Point(2, 21);
            this.gridSynonyms.MaskedFieldNames = null;
            this.gridSynonyms.Name = "gridSynonyms";
            this.gridSynonyms.OddRowColor = System.Drawing.Color.Empty;
            this.gridSynonyms.SearchEnabled = false;
            this.gridSynonyms.SearchText = "";
            this.gridSynonyms.ShowModeSwitch = false;
            this.gridSynonyms.Size = new System.Drawing.Size(254, 51);
            this.gridSynonyms.TabIndex = 11;
            // 
            // groupControlChildren
            // 
            this.groupControlChildren.AutoSize = true;
            this.tableLayoutMain.SetColumnSpan(this.groupControlChildren, 2);
            this.groupControlChildren.Controls.Add(this.gridTraitChildren);
            this.groupControlChildren.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlChildren.Location = new System.Drawing.Point(3, 343);
            this.groupControlChildren.Name = "groupControlChildren";
            this.groupControlChildren.Size = new System.Drawing.Size(522, 74);
            this.groupControlChildren.TabIndex = 32;
            this.groupControlChildren.Text = "Children";
            // 
            // gridTraitChildren
            // 
            this.gridTraitChildren.AutoSize = true;
            this.gridTraitChildren.CellCustomPaintHandler = null;
            this.gridTraitChildren.CellStyleHandler = null;
            this.gridTraitChildren.CellWidgetHandler = null;
            this.gridTraitChildren.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTraitChildren.EvenRowColor = System.Drawing.Color.Empty;
            this.gridTraitChildren.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridTraitChildren.Location = new System.Drawing.Point(2, 21);
            this.gridTraitChildren.MaskedFieldNames = null;
            this.gridTraitChildren.Name = "gridTraitChildren";
            this.gridTraitChildren.OddRowColor = System.Drawing.Color.Empty;
            this.gridTraitChildren.SearchEnabled = false;
            this.gridTraitChildren.SearchText = "";
            this.gridTraitChildren.ShowModeSwitch = false;
            this.gridTraitChildren.Size = new System.Drawing.Size(518, 51);
            this.gridTraitChildren.TabIndex = 7;
            // 
            // groupControlOtherRelationships
            // 
            this.groupControlOtherRelationships.AutoSize = true;
            this.tableLayoutMain.SetColumnSpan(this.groupControlOtherRelationships, 2);
            this.groupControlOtherRelationships.Controls.Add(this.gridOtherRelationships);
            this.groupControlOtherRelationships.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlOtherRelationships.Location = new System.Drawing.Point(3, 423);
            this.groupControlOtherRelationships.Name = "groupControlOtherRelationships";
            this.groupControlOtherRelationships.Size = new System.Drawing.Size(522, 75);
            this.groupControlOtherRelationships.TabIndex = 33;
            this.groupControlOtherRelationships.Text = "Other Relationships";
            // 
            // gridOtherRelationships
            // 
            this.gridOtherRelationships.AutoSize = true;
            this.gridOtherRelationships.CellCustomPaintHandler = null;
            this.gridOtherRelationships.CellStyleHandler = null;
            this.gridOtherRelationships.CellWidgetHandler = null;
            this.gridOtherRelationships.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridOtherRelationships.EvenRowColor = System.Drawing.Color.Empty;
            this.gridOtherRelationships.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridOtherRelationships.Location = new System.Drawing.Point(2, 21);
            this.gridOtherRelationships.MaskedFieldNames = null;
            this.gridOtherRelationships.Name = "gridOtherRelationships";
            this.gridOtherRelationships.OddRowColor = System.Drawing.Color.Empty;
            this.gridOtherRelationships.SearchEnabled = false;
            this.gridOtherRelationships.SearchText = "";
            this.gridOtherRelationships.ShowModeSwitch = false;
            this.gridOtherRelationships.Size = new System.Drawing.Size(518, 52);
            this.gridOtherRelationships.TabIndex = 14;
            // 
            // groupControlDbXRefs
            // 
            this.groupControlDbXRefs.AutoSize = true;
            this.groupControlDbXRefs.Controls.Add(this.gridTermXRefs);
            this.groupControlDbXRefs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupControlDbXRefs.Location = new System.Drawing.Point(267, 263);
            this.groupControlDbXRefs.Name = "groupControlDbXRefs";
            this.groupControlDbXRefs.Size = new System.Drawing.Size(258, 74);
            this.groupControlDbXRefs.TabIndex = 34;
            this.groupControlDbXRefs.Text = "DB XRefs";
            // 
            // gridTermXRefs
            // 
            this.gridTermXRefs.CellCustomPaintHandler = null;
            this.gridTermXRefs.CellStyleHandler = null;
            this.gridTermXRefs.CellWidgetHandler = null;
            this.gridTermXRefs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTermXRefs.EvenRowColor = System.Drawing.Color.Empty;
            this.gridTermXRefs.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridTermXRefs.Location = new System.Drawing.Point(2, 21);
            this.gridTermXRefs.MaskedFieldNames = null;
            this.gridTermXRefs.Name = "gridTermXRefs";
            this.gridTermXRefs.OddRowColor = System.Drawing.Color.Empty;
            this.gridTermXRefs.SearchEnabled = false;
            this.gridTermXRefs.SearchText = "";
            this.gridTermXRefs.ShowModeSwitch = false;
            this.gridTermXRefs.Size = new System.Drawing.Size(254, 51);
            this.gridTermXRefs.TabIndex = 0;
            // 
            // TraitTermDetailControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "TraitTermDetailControl";
            this.Size = new System.Drawing.Size(528, 501);
            this.Load += new System.EventHandler(this.TraitTermDetailControl_Load);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlParents)).EndInit();
            this.groupControlParents.ResumeLayout(false);
            this.groupControlParents.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlDetails)).EndInit();
            this.groupControlDetails.ResumeLayout(false);
            this.groupControlDetails.PerformLayout();
            this.tableLayoutDetails.ResumeLayout(false);
            this.tableLayoutDetails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.memoEditDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textAccession.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlSynonyms)).EndInit();
            this.groupControlSynonyms.ResumeLayout(false);
            this.groupControlSynonyms.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlChildren)).EndInit();
            this.groupControlChildren.ResumeLayout(false);
            this.groupControlChildren.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlOtherRelationships)).EndInit();
            this.groupControlOtherRelationships.ResumeLayout(false);
            this.groupControlOtherRelationships.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupControlDbXRefs)).EndInit();
            this.groupControlDbXRefs.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.GroupControl groupControlParents;
        private TorleNex.Grid.QuickSearchGridEx gridTraitParents;
        private DevExpress.XtraEditors.GroupControl groupControlDetails;
        private System.Windows.Forms.TableLayoutPanel tableLayoutDetails;
        private DevExpress.XtraEditors.LabelControl labelName;
        private DevExpress.XtraEditors.MemoEdit memoEditDescription;
        private DevExpress.XtraEditors.LabelControl labelDescription;
        private DevExpress.XtraEditors.TextEdit textName;
        private DevExpress.XtraEditors.TextEdit textAccession;
        private DevExpress.XtraEditors.LabelControl labelAccessionNumber;
        private Qualara.GUI.ColorSwatchControl colorSwatchControl;
        private DevExpress.XtraEditors.GroupControl groupControlSynonyms;
        private TorleNex.Grid.QuickSearchGridEx gridSynonyms;
        private DevExpress.XtraEditors.GroupControl groupControlChildren;
        private TorleNex.Grid.QuickSearchGridEx gridTraitChildren;
        private DevExpress.XtraEditors.GroupControl groupControlOtherRelationships;
        private TorleNex.Grid.QuickSearchGridEx gridOtherRelationships;
        private DevExpress.XtraEditors.SimpleButton buttonShowInQtlBrowser;
        private Qualara.GUI.TransparentSpinnerControl spinner;
        private DevExpress.XtraEditors.GroupControl groupControlDbXRefs;
        private TorleNex.Grid.QuickSearchGridEx gridTermXRefs;
    }
}
