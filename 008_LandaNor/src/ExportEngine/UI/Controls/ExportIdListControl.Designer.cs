namespace LandaNor.ExportEngine.UI.Controls
{
    partial class ExportIdListControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportIdListControl));
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.buttonFind = new DevExpress.XtraEditors.SimpleButton();
            this.labelSubjectTypes = new DevExpress.XtraEditors.LabelControl();
            this.buttonOpenFile = new DevExpress.XtraEditors.SimpleButton();
            this.checkedListBoxControlSubjectTypes = new DevExpress.XtraEditors.CheckedListBoxControl();
            this.textIdList = new TorleNex.Common.MultiLineTextBox();
            this.labelInstruction1 = new DevExpress.XtraEditors.LabelControl();
            this.labelInstructions2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedListBoxControlSubjectTypes)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 2;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.Controls.Add(this.buttonFind, 0, 6);
            this.tableLayoutMain.Controls.Add(this.labelSubjectTypes, 0, 4);
            this.tableLayoutMain.Controls.Add(this.buttonOpenFile, 1, 4);
            this.tableLayoutMain.Controls.Add(this.checkedListBoxControlSubjectTypes, 0, 5);
            this.tableLayoutMain.Controls.Add(this.textIdList, 0, 3);
            this.tableLayoutMain.Controls.Add(this.labelInstruction1, 0, 0);
            this.tableLayoutMain.Controls.Add(this.labelInstructions2, 0, 1);
            this.tableLayoutMain.Controls.Add(this.labelControl1, 0, 2);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 7;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.Size = new System.Drawing.Size(306, 410);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // buttonFind
            // 
            this.buttonFind.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tableLayoutMain.SetColumnSpan(this.buttonFind, 2);
            this.buttonFind.Location = new System.Drawing.Point(115, 384);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new System.Drawing.Size(75, 23);
            this.buttonFind.TabIndex = 2;
            this.buttonFind.Text = FIND_TEXT;
            this.buttonFind.Click += new System.EventHandler(this.buttonFind_Click);
            // 
            // labelSubjectTypes
            // 
            this.labelSubjectTypes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelSubjectTypes.Location = new System.Drawing.Point(3, 286);
            this.labelSubjectTypes.Name = "labelSubjectTypes";
            this.labelSubjectTypes.Size = new System.Drawing.Size(50, 13);
            this.labelSubjectTypes.TabIndex = 3;
            this.labelSubjectTypes.Text = "Search In:";
            // 
            // buttonOpenFile
            // 
            this.buttonOpenFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonOpenFile.Location = new System.Drawing.Point(228, 276);
            this.buttonOpenFile.Name = "buttonOpenFile";
            this.buttonOpenFile.Size = new System.Drawing.Size(75, 23);
            this.buttonOpenFile.TabIndex = 4;
            this.buttonOpenFile.Text = "Open File";
            this.buttonOpenFile.Click += new System.EventHandler(this.buttonOpenFile_Click);
            // 
            // checkedListBoxControlSubjectTypes
            // 
            this.tableLayoutMain.SetColumnSpan(this.checkedListBoxControlSubjectTypes, 2);
            this.checkedListBoxControlSubjectTypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkedListBoxControlSubjectTypes.Items.AddRange(new DevExpress.XtraEditors.Controls.CheckedListBoxItem[] {
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("ANNOTATION", "Annotations", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("MARKER", "Markers", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("QTL", "Qtls", System.Windows.Forms.CheckState.Checked),
            new DevExpress.XtraEditors.Controls.CheckedListBoxItem("SCAFFOLD", "Scaffolds", System.Windows.Forms.CheckState.Checked)});
            this.checkedListBoxControlSubjectTypes.Location = new System.Drawing.Point(3, 305);
            this.checkedListBoxControlSubjectTypes.Name = "checkedListBoxControlSubjectTypes";
            this.checkedListBoxControlSubjectTypes.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.checkedListBoxControlSubjectTypes.Size = new System.Drawing.Size(300, 73);
            this.checkedListBoxControlSubjectTypes.TabIndex = 5;
            this.checkedListBoxControlSubjectTypes.ItemCheck += new DevExpress.XtraEditors.Controls.ItemCheckEventHandler(this.checkedListBoxControlSubjectTypes_ItemCheck);
            // 
            // textIdList
            // 
            this.tableLayoutMain.SetColumnSpan(this.textIdList, 2);
            this.textIdList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textIdList.EntryLines = ((System.Collections.Generic.IList<string>)(resources.GetObject("textIdList.EntryLines")));
            this.textIdList.Location = new System.Drawing.Point(3, 60);
            this.textIdList.MaxFileLinesDisplay = 5000;
            this.textIdList.TruncateLargeTextFiles = true;
            this.textIdList.Name = "textIdList";
            this.textIdList.Size = new System.Drawing.Size(300, 210);
            this.textIdList.TabIndex = 6;
            this.textIdList.LinesChanged += new System.EventHandler(this.textIdList_LinesChanged);
            // 
            // labelInstruction1
            // 
            this.labelInstruction1.Location = new System.Drawing.Point(3, 3);
            this.labelInstruction1.Name = "labelInstruction1";
            this.labelInstruction1.Size = new System.Drawing.Size(180, 13);
            this.labelInstruction1.TabIndex = 7;
            this.labelInstruction1.Text = "Paste the list of keywords for search:";
            // 
            // labelInstructions2
            // 
            this.labelInstructions2.Location = new System.Drawing.Point(3, 22);
            this.labelInstructions2.Name = "labelInstructions2";
            this.labelInstructions2.Size = new System.Drawing.Size(201, 13);
            this.labelInstructions2.TabIndex = 8;
            this.labelInstructions2.Text = "QTLs, Markers or Gene names or their IDs";
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(3, 41);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(180, 13);
            this.labelControl1.TabIndex = 9;
            this.labelControl1.Text = "(one per line or seperated by comma)";
            // 
            // ExportIdListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "ExportIdListControl";
            this.Size = new System.Drawing.Size(306, 410);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkedListBoxControlSubjectTypes)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.SimpleButton buttonFind;
        private DevExpress.XtraEditors.LabelControl labelSubjectTypes;
        private DevExpress.XtraEditors.SimpleButton buttonOpenFile;
        private DevExpress.XtraEditors.CheckedListBoxControl checkedListBoxControlSubjectTypes;
        private TorleNex.Common.MultiLineTextBox textIdList;
        private DevExpress.XtraEditors.LabelControl labelInstruction1;
        private DevExpress.XtraEditors.LabelControl labelInstructions2;
        private DevExpress.XtraEditors.LabelControl labelControl1;
    }
}
