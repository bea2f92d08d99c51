namespace LandaNor.ExportEngine.UI.Controls
{
    partial class ExportOptionsControl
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
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.labelShow = new DevExpress.XtraEditors.LabelControl();
            this.spinEditNumRowsToShow = new DevExpress.XtraEditors.SpinEdit();
            this.textTotalRows = new DevExpress.XtraEditors.TextEdit();
            this.labelSave = new DevExpress.XtraEditors.LabelControl();
            this.labelToFile = new DevExpress.XtraEditors.LabelControl();
            this.textEditFilePath = new DevExpress.XtraEditors.TextEdit();
            this.buttonChooseFile = new DevExpress.XtraEditors.SimpleButton();
            this.labelOutOf = new DevExpress.XtraEditors.LabelControl();
            this.labelRows = new DevExpress.XtraEditors.LabelControl();
            this.labelFileFormat = new DevExpress.XtraEditors.LabelControl();
            this.buttonStartOrCancelExport = new DevExpress.XtraEditors.SimpleButton();
            this.mruEditRowsToExport = new TorleNex.DevEx.MRUEditEx();
            this.mruEditFileFormat = new TorleNex.DevEx.MRUEditEx();
            this.buttonOptions = new DevExpress.XtraEditors.SimpleButton();
            this.buttonUpdateRowsToDisplay = new DevExpress.XtraEditors.SimpleButton();
            this.progressControl = new TorleNex.Common.ProgressControl();
            this.restoreSessionControl = new Qualara.GUI.RestoreSessionControl();
            this.hyperlinkLabelControl = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.tableLayoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditNumRowsToShow.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textTotalRows.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditFilePath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditRowsToExport.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditFileFormat.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 9;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutMain.Controls.Add(this.labelShow, 0, 0);
            this.tableLayoutMain.Controls.Add(this.spinEditNumRowsToShow, 1, 0);
            this.tableLayoutMain.Controls.Add(this.textTotalRows, 3, 0);
            this.tableLayoutMain.Controls.Add(this.labelSave, 0, 1);
            this.tableLayoutMain.Controls.Add(this.labelToFile, 2, 1);
            this.tableLayoutMain.Controls.Add(this.textEditFilePath, 3, 1);
            this.tableLayoutMain.Controls.Add(this.buttonChooseFile, 7, 1);
            this.tableLayoutMain.Controls.Add(this.labelOutOf, 2, 0);
            this.tableLayoutMain.Controls.Add(this.labelRows, 4, 0);
            this.tableLayoutMain.Controls.Add(this.labelFileFormat, 0, 2);
            this.tableLayoutMain.Controls.Add(this.buttonStartOrCancelExport, 8, 1);
            this.tableLayoutMain.Controls.Add(this.mruEditRowsToExport, 1, 1);
            this.tableLayoutMain.Controls.Add(this.mruEditFileFormat, 1, 2);
            this.tableLayoutMain.Controls.Add(this.buttonOptions, 2, 2);
            this.tableLayoutMain.Controls.Add(this.buttonUpdateRowsToDisplay, 5, 0);
            this.tableLayoutMain.Controls.Add(this.progressControl, 6, 0);
            this.tableLayoutMain.Controls.Add(this.restoreSessionControl, 6, 3);
            this.tableLayoutMain.Controls.Add(this.hyperlinkLabelControl, 4, 3);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 4;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutMain.Size = new System.Drawing.Size(714, 87);
            this.tableLayoutMain.TabIndex = 0;
            // 
            // labelShow
            // 
            this.labelShow.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelShow.Location = new System.Drawing.Point(34, 8);
            this.labelShow.Name = "labelShow";
            this.labelShow.Size = new System.Drawing.Size(26, 13);
            this.labelShow.TabIndex = 0;
            this.labelShow.Text = "Show";
            // 
            // spinEditNumRowsToShow
            // 
            this.spinEditNumRowsToShow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinEditNumRowsToShow.EditValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spinEditNumRowsToShow.Location = new System.Drawing.Point(66, 3);
            this.spinEditNumRowsToShow.Name = "spinEditNumRowsToShow";
            this.spinEditNumRowsToShow.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditNumRowsToShow.Properties.IsFloatValue = false;
            this.spinEditNumRowsToShow.Properties.Mask.EditMask = "N0";
            this.spinEditNumRowsToShow.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.spinEditNumRowsToShow.Properties.MaxValue = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.spinEditNumRowsToShow.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.spinEditNumRowsToShow.Size = new System.Drawing.Size(134, 20);
            this.spinEditNumRowsToShow.TabIndex = 3;
            // 
            // textTotalRows
            // 
            this.textTotalRows.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textTotalRows.Location = new System.Drawing.Point(242, 3);
            this.textTotalRows.Name = "textTotalRows";
            this.textTotalRows.Properties.DisplayFormat.FormatString = "N0";
            this.textTotalRows.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textTotalRows.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.textTotalRows.Properties.Mask.EditMask = "N0";
            this.textTotalRows.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.textTotalRows.Properties.Mask.UseMaskAsDisplayFormat = true;
            this.textTotalRows.Properties.NullText = "Loading...";
            this.textTotalRows.Properties.ReadOnly = true;
            this.textTotalRows.Size = new System.Drawing.Size(63, 20);
            this.textTotalRows.TabIndex = 4;
            // 
            // labelSave
            // 
            this.labelSave.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.labelSave.Location = new System.Drawing.Point(36, 35);
            this.labelSave.Name = "labelSave";
            this.labelSave.Size = new System.Drawing.Size(24, 13);
            this.labelSave.TabIndex = 6;
            this.labelSave.Text = "Save";
            // 
            // labelToFile
            // 
            this.labelToFile.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelToFile.Location = new System.Drawing.Point(207, 35);
            this.labelToFile.Name = "labelToFile";
            this.labelToFile.Size = new System.Drawing.Size(27, 13);
            this.labelToFile.TabIndex = 8;
            this.labelToFile.Text = "to file";
            // 
            // textEditFilePath
            // 
            this.tableLayoutMain.SetColumnSpan(this.textEditFilePath, 4);
            this.textEditFilePath.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textEditFilePath.Location = new System.Drawing.Point(242, 32);
            this.textEditFilePath.Name = "textEditFilePath";
            this.textEditFilePath.Properties.ReadOnly = true;
            this.textEditFilePath.Size = new System.Drawing.Size(308, 20);
            this.textEditFilePath.TabIndex = 9;
            // 
            // buttonChooseFile
            // 
            this.buttonChooseFile.Location = new System.Drawing.Point(556, 32);
            this.buttonChooseFile.Name = "buttonChooseFile";
            this.buttonChooseFile.Size = new System.Drawing.Size(75, 20);
            this.buttonChooseFile.TabIndex = 10;
            this.buttonChooseFile.Text = "Choose File";
            this.buttonChooseFile.Click += new System.EventHandler(this.buttonChooseFile_Click);
            // 
            // labelOutOf
            // 
            this.labelOutOf.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelOutOf.Location = new System.Drawing.Point(206, 8);
            this.labelOutOf.Name = "labelOutOf";
            this.labelOutOf.Size = new System.Drawing.Size(30, 13);
            this.labelOutOf.TabIndex = 1;
            this.labelOutOf.Text = "out of";
            // 
            // labelRows
            // 
            this.labelRows.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelRows.Location = new System.Drawing.Point(311, 8);
            this.labelRows.Name = "labelRows";
            this.labelRows.Size = new System.Drawing.Size(23, 13);
            this.labelRows.TabIndex = 2;
            this.labelRows.Text = "rows";
            // 
            // labelFileFormat
            // 
            this.labelFileFormat.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelFileFormat.Location = new System.Drawing.Point(3, 58);
            this.labelFileFormat.Name = "labelFileFormat";
            this.labelFileFormat.Size = new System.Drawing.Size(57, 13);
            this.labelFileFormat.TabIndex = 11;
            this.labelFileFormat.Text = "File Format:";
            // 
            // buttonStartOrCancelExport
            // 
            this.buttonStartOrCancelExport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonStartOrCancelExport.Location = new System.Drawing.Point(637, 32);
            this.buttonStartOrCancelExport.Name = "buttonStartOrCancelExport";
            this.tableLayoutMain.SetRowSpan(this.buttonStartOrCancelExport, 4);
            this.buttonStartOrCancelExport.Size = new System.Drawing.Size(74, 52);
            this.buttonStartOrCancelExport.TabIndex = 14;
            this.buttonStartOrCancelExport.Text = "Start Export";
            this.buttonStartOrCancelExport.Click += new System.EventHandler(this.buttonStartOrCancelExport_Click);
            // 
            // mruEditRowsToExport
            // 
            this.mruEditRowsToExport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mruEditRowsToExport.Location = new System.Drawing.Point(66, 32);
            this.mruEditRowsToExport.Name = "mruEditRowsToExport";
            this.mruEditRowsToExport.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.mruEditRowsToExport.Properties.AllowRemoveMRUItems = false;
            this.mruEditRowsToExport.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mruEditRowsToExport.Properties.DropDownRows = 3;
            this.mruEditRowsToExport.Properties.HideSelection = false;
            this.mruEditRowsToExport.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.mruEditRowsToExport.Size = new System.Drawing.Size(134, 20);
            this.mruEditRowsToExport.TabIndex = 15;
            this.mruEditRowsToExport.SelectedValueChanged += new System.EventHandler(this.mruEditRowsToExport_SelectedValueChanged);
            // 
            // mruEditFileFormat
            // 
            this.mruEditFileFormat.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mruEditFileFormat.Location = new System.Drawing.Point(66, 58);
            this.mruEditFileFormat.Name = "mruEditFileFormat";
            this.mruEditFileFormat.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.mruEditFileFormat.Properties.AllowRemoveMRUItems = false;
            this.mruEditFileFormat.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.mruEditFileFormat.Properties.DropDownRows = 2;
            this.mruEditFileFormat.Properties.HideSelection = false;
            this.mruEditFileFormat.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.mruEditFileFormat.Size = new System.Drawing.Size(134, 20);
            this.mruEditFileFormat.TabIndex = 16;
            this.mruEditFileFormat.SelectedValueChanged += new System.EventHandler(this.mruEditFileFormat_SelectedValueChanged);
            // 
            // buttonOptions
            // 
            this.tableLayoutMain.SetColumnSpan(this.buttonOptions, 2);
            this.buttonOptions.Location = new System.Drawing.Point(206, 58);
            this.buttonOptions.Name = "buttonOptions";
            this.tableLayoutMain.SetRowSpan(this.buttonOptions, 3);
            this.buttonOptions.Size = new System.Drawing.Size(68, 20);
            this.buttonOptions.TabIndex = 13;
            this.buttonOptions.Text = "Options";
            this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
            // 
            // buttonUpdateRowsToDisplay
            // 
            this.buttonUpdateRowsToDisplay.Location = new System.Drawing.Point(340, 3);
            this.buttonUpdateRowsToDisplay.Name = "buttonUpdateRowsToDisplay";
            this.buttonUpdateRowsToDisplay.Size = new System.Drawing.Size(75, 20);
            this.buttonUpdateRowsToDisplay.TabIndex = 5;
            this.buttonUpdateRowsToDisplay.Text = "Update";
            this.buttonUpdateRowsToDisplay.Click += new System.EventHandler(this.buttonUpdateRowsToDisplay_Click);
            // 
            // progressControl
            // 
            this.tableLayoutMain.SetColumnSpan(this.progressControl, 3);
            this.progressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressControl.Location = new System.Drawing.Point(421, 3);
            this.progressControl.Name = "progressControl";
            this.progressControl.Size = new System.Drawing.Size(290, 23);
            this.progressControl.TabIndex = 19;
            this.progressControl.Visible = false;
            // 
            // restoreSessionControl
            // 
            this.restoreSessionControl.IsHidden = true;
            this.restoreSessionControl.Location = new System.Drawing.Point(3, 70);
            this.restoreSessionControl.Name = "restoreSessionControl";
            this.restoreSessionControl.SaveFromRoot = true;
            this.restoreSessionControl.Size = new System.Drawing.Size(43, 10);
            this.restoreSessionControl.TabIndex = 0;
            // 
            // hyperlinkLabelControl
            // 
            this.hyperlinkLabelControl.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.tableLayoutMain.SetColumnSpan(this.hyperlinkLabelControl, 4);
            this.hyperlinkLabelControl.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControl.Location = new System.Drawing.Point(311, 51);
            this.hyperlinkLabelControl.Name = "hyperlinkLabelControl";
            this.hyperlinkLabelControl.Size = new System.Drawing.Size(109, 13);
            this.hyperlinkLabelControl.TabIndex = 20;
            this.hyperlinkLabelControl.Text = "hyperlinkLabelControl1";
            // 
            // ExportOptionsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "ExportOptionsControl";
            this.Size = new System.Drawing.Size(714, 87);
            this.tableLayoutMain.ResumeLayout(false);
            this.tableLayoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditNumRowsToShow.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textTotalRows.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditFilePath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditRowsToExport.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mruEditFileFormat.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private DevExpress.XtraEditors.LabelControl labelShow;
        private DevExpress.XtraEditors.LabelControl labelOutOf;
        private DevExpress.XtraEditors.LabelControl labelRows;
        private DevExpress.XtraEditors.SpinEdit spinEditNumRowsToShow;
        private DevExpress.XtraEditors.TextEdit textTotalRows;
        private DevExpress.XtraEditors.SimpleButton buttonUpdateRowsToDisplay;
        private DevExpress.XtraEditors.LabelControl labelSave;
        private DevExpress.XtraEditors.LabelControl labelToFile;
        private DevExpress.XtraEditors.TextEdit textEditFilePath;
        private DevExpress.XtraEditors.SimpleButton buttonChooseFile;
        private DevExpress.XtraEditors.LabelControl labelFileFormat;
        private DevExpress.XtraEditors.SimpleButton buttonOptions;
        private DevExpress.XtraEditors.SimpleButton buttonStartOrCancelExport;
        private TorleNex.DevEx.MRUEditEx mruEditRowsToExport;
        private TorleNex.DevEx.MRUEditEx mruEditFileFormat;
        private TorleNex.Common.ProgressControl progressControl;
        private Qualara.GUI.RestoreSessionControl restoreSessionControl;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControl;
    }
}
