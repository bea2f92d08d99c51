namespace Garvanor.Forms.ExternalFile
{
    partial class ExternalFileForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.layoutMatches = new System.Windows.Forms.TableLayoutPanel();
            this.labelNoMatches = new System.Windows.Forms.Label();
            this.layoutButtons = new System.Windows.Forms.TableLayoutPanel();
            this.buttonShowMaps = new DevExpress.XtraEditors.SimpleButton();
            this.buttonCancel = new DevExpress.XtraEditors.SimpleButton();
            this.buttonMessageDetails = new DevExpress.XtraEditors.SimpleButton();
            this.labelMessages = new System.Windows.Forms.Label();
            this.spinnerChromsBusy = new System.Windows.Forms.PictureBox();
            this.layoutMarkerColorControls = new System.Windows.Forms.TableLayoutPanel();
            this.autoColorCheckbox = new System.Windows.Forms.CheckBox();
            this.labelColorsPresent = new DevExpress.XtraEditors.LabelControl();
            this.splitterFileManager = new DevExpress.XtraEditors.SplitContainerControl();
            this.fileManager = new Garvanor.Files.ExternalFileManagerControl();
            this.mapSetMatchControl = new Garvanor.Controls.MapSetMatchControl();
            this.birdEyeChromControl = new Garvanor.Controls.BirdEye.BirdEyeChromosomesControl();
            this.layoutMain.SuspendLayout();
            this.layoutMatches.SuspendLayout();
            this.layoutButtons.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerChromsBusy)).BeginInit();
            this.layoutMarkerColorControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterFileManager)).BeginInit();
            this.splitterFileManager.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.mapSetMatchControl, 0, 0);
            this.layoutMain.Controls.Add(this.layoutMatches, 0, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Size = new System.Drawing.Size(984, 524);
            this.layoutMain.TabIndex = 0;
            // 
            // layoutMatches
            // 
            this.layoutMatches.ColumnCount = 1;
            this.layoutMatches.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMatches.Controls.Add(this.labelNoMatches, 0, 0);
            this.layoutMatches.Controls.Add(this.layoutButtons, 0, 1);
            this.layoutMatches.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMatches.Location = new System.Drawing.Point(3, 265);
            this.layoutMatches.Name = "layoutMatches";
            this.layoutMatches.RowCount = 2;
            this.layoutMatches.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMatches.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMatches.Size = new System.Drawing.Size(978, 256);
            this.layoutMatches.TabIndex = 4;
            // 
            // labelNoMatches
            // 
            this.labelNoMatches.BackColor = System.Drawing.Color.Transparent;
            this.labelNoMatches.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelNoMatches.Font = new System.Drawing.Font("Tahoma", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelNoMatches.Location = new System.Drawing.Point(3, 0);
            this.labelNoMatches.Name = "labelNoMatches";
            this.labelNoMatches.Size = new System.Drawing.Size(972, 167);
            this.labelNoMatches.TabIndex = 7;
            this.labelNoMatches.Text = "No Matches Found. Click \"Advanced Matching\" to find the reasons.";
            this.labelNoMatches.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelNoMatches.Visible = false;
            // 
            // layoutButtons
            // 
            this.layoutButtons.ColumnCount = 6;
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutButtons.Controls.Add(this.buttonShowMaps, 5, 2);
            this.layoutButtons.Controls.Add(this.buttonCancel, 4, 2);
            this.layoutButtons.Controls.Add(this.buttonMessageDetails, 1, 2);
            this.layoutButtons.Controls.Add(this.labelMessages, 0, 2);
            this.layoutButtons.Controls.Add(this.birdEyeChromControl, 0, 0);
            this.layoutButtons.Controls.Add(this.spinnerChromsBusy, 2, 2);
            this.layoutButtons.Controls.Add(this.layoutMarkerColorControls, 0, 1);
            this.layoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutButtons.Location = new System.Drawing.Point(0, 167);
            this.layoutButtons.Margin = new System.Windows.Forms.Padding(0);
            this.layoutButtons.Name = "layoutButtons";
            this.layoutButtons.RowCount = 3;
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutButtons.Size = new System.Drawing.Size(978, 89);
            this.layoutButtons.TabIndex = 8;
            // 
            // buttonShowMaps
            // 
            this.buttonShowMaps.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonShowMaps.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonShowMaps.Location = new System.Drawing.Point(818, 63);
            this.buttonShowMaps.Name = "buttonShowMaps";
            this.buttonShowMaps.Size = new System.Drawing.Size(157, 23);
            this.buttonShowMaps.TabIndex = 0;
            this.buttonShowMaps.Text = "Show Selected Maps";
            this.buttonShowMaps.Click += new System.EventHandler(this.buttonShowMaps_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(737, 63);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Close";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonMessageDetails
            // 
            this.buttonMessageDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonMessageDetails.Location = new System.Drawing.Point(65, 63);
            this.buttonMessageDetails.Name = "buttonMessageDetails";
            this.buttonMessageDetails.Size = new System.Drawing.Size(75, 23);
            this.buttonMessageDetails.TabIndex = 2;
            this.buttonMessageDetails.Text = "Details...";
            this.buttonMessageDetails.Visible = false;
            // 
            // labelMessages
            // 
            this.labelMessages.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.labelMessages.AutoSize = true;
            this.labelMessages.Location = new System.Drawing.Point(3, 68);
            this.labelMessages.Name = "labelMessages";
            this.labelMessages.Size = new System.Drawing.Size(56, 13);
            this.labelMessages.TabIndex = 3;
            this.labelMessages.Text = "Loading...";
            this.labelMessages.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // spinnerChromsBusy
            // 
            this.spinnerChromsBusy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spinnerChromsBusy.Image = Garvanor.Properties.Resources.spinner_small;
            this.spinnerChromsBusy.Location = new System.Drawing.Point(143, 60);
            this.spinnerChromsBusy.Margin = new System.Windows.Forms.Padding(0);
            this.spinnerChromsBusy.Name = "spinnerChromsBusy";
            this.spinnerChromsBusy.Size = new System.Drawing.Size(20, 29);
            this.spinnerChromsBusy.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.spinnerChromsBusy.TabIndex = 5;
            this.spinnerChromsBusy.TabStop = false;
            this.spinnerChromsBusy.Visible = false;
            // 
            // layoutMarkerColorControls
            // 
            this.layoutMarkerColorControls.AutoSize = true;
            this.layoutMarkerColorControls.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutMarkerColorControls.ColumnCount = 2;
            this.layoutButtons.SetColumnSpan(this.layoutMarkerColorControls, 6);
            this.layoutMarkerColorControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMarkerColorControls.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMarkerColorControls.Controls.Add(this.autoColorCheckbox, 0, 0);
            this.layoutMarkerColorControls.Controls.Add(this.labelColorsPresent, 1, 0);
            this.layoutMarkerColorControls.Location = new System.Drawing.Point(0, 37);
            this.layoutMarkerColorControls.Margin = new System.Windows.Forms.Padding(0);
            this.layoutMarkerColorControls.Name = "layoutMarkerColorControls";
            this.layoutMarkerColorControls.RowCount = 1;
            this.layoutMarkerColorControls.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMarkerColorControls.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 23F));
            this.layoutMarkerColorControls.Size = new System.Drawing.Size(348, 23);
            this.layoutMarkerColorControls.TabIndex = 8;
            // 
            // autoColorCheckbox
            // 
            this.autoColorCheckbox.AutoSize = true;
            this.autoColorCheckbox.Location = new System.Drawing.Point(3, 3);
            this.autoColorCheckbox.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this.autoColorCheckbox.Name = "autoColorCheckbox";
            this.autoColorCheckbox.Size = new System.Drawing.Size(190, 17);
            this.autoColorCheckbox.TabIndex = 6;
            this.autoColorCheckbox.Text = "Assign marker colors automatically";
            this.autoColorCheckbox.UseVisualStyleBackColor = true;
            this.autoColorCheckbox.CheckedChanged += new System.EventHandler(this.autoColorCheckbox_CheckedChanged);
            // 
            // labelColorsPresent
            // 
            this.labelColorsPresent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelColorsPresent.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
            this.labelColorsPresent.Appearance.Options.UseFont = true;
            this.labelColorsPresent.Location = new System.Drawing.Point(193, 3);
            this.labelColorsPresent.Margin = new System.Windows.Forms.Padding(0, 3, 3, 3);
            this.labelColorsPresent.Name = "labelColorsPresent";
            this.labelColorsPresent.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.labelColorsPresent.Size = new System.Drawing.Size(152, 14);
            this.labelColorsPresent.TabIndex = 7;
            this.labelColorsPresent.Text = "(Color info is present in the file)";
            // 
            // splitterFileManager
            // 
            this.splitterFileManager.CollapsePanel = DevExpress.XtraEditors.SplitCollapsePanel.Panel1;
            this.splitterFileManager.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterFileManager.Horizontal = false;
            this.splitterFileManager.Location = new System.Drawing.Point(0, 0);
            this.splitterFileManager.Name = "splitterFileManager";
            // 
            // splitterFileManager.Panel1
            // 
            this.splitterFileManager.Panel1.Controls.Add(this.fileManager);
            this.splitterFileManager.Panel1.Text = "Panel1";
            // 
            // splitterFileManager.Panel2
            // 
            this.splitterFileManager.Panel2.Controls.Add(this.layoutMain);
            this.splitterFileManager.Panel2.Text = "Panel2";
            this.splitterFileManager.Size = new System.Drawing.Size(984, 682);
            this.splitterFileManager.SplitterPosition = 153;
            this.splitterFileManager.TabIndex = 1;
            this.splitterFileManager.Text = "splitContainerControl1";
            // 
            // fileManager
            // 
            this.fileManager.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileManager.Location = new System.Drawing.Point(0, 0);
            this.fileManager.Name = "fileManager";
            this.fileManager.Padding = new System.Windows.Forms.Padding(0, 0, 3, 0);
            this.fileManager.SearchEnabled = false;
            this.fileManager.ShowMissingFiles = false;
            this.fileManager.Size = new System.Drawing.Size(984, 153);
            this.fileManager.TabIndex = 0;
            this.fileManager.SelectionChanged += new System.EventHandler(this.fileManager_SelectionChanged);
            // 
            // mapSetMatchControl
            // 
            this.mapSetMatchControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mapSetMatchControl.EnableAllMapsCheckBox = false;
            this.mapSetMatchControl.Location = new System.Drawing.Point(3, 3);
            this.mapSetMatchControl.Name = "mapSetMatchControl";
            this.mapSetMatchControl.NewMapSetTreeNode = "Unlinked Data";
            this.mapSetMatchControl.Size = new System.Drawing.Size(978, 256);
            this.mapSetMatchControl.TabIndex = 1;
            // 
            // birdEyeChromControl
            // 
            this.layoutButtons.SetColumnSpan(this.birdEyeChromControl, 6);
            this.birdEyeChromControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.birdEyeChromControl.Location = new System.Drawing.Point(0, 0);
            this.birdEyeChromControl.Margin = new System.Windows.Forms.Padding(0);
            this.birdEyeChromControl.Name = "birdEyeChromControl";
            this.birdEyeChromControl.Size = new System.Drawing.Size(978, 37);
            this.birdEyeChromControl.SpinnerVisible = false;
            this.birdEyeChromControl.TabIndex = 4;
            // 
            // ExternalFileForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(984, 682);
            this.Controls.Add(this.splitterFileManager);
            this.Name = "ExternalFileForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "External File";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExternalFileForm_FormClosing);
            this.Load += new System.EventHandler(this.MapSetMatchForm_Load);
            this.layoutMain.ResumeLayout(false);
            this.layoutMatches.ResumeLayout(false);
            this.layoutButtons.ResumeLayout(false);
            this.layoutButtons.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spinnerChromsBusy)).EndInit();
            this.layoutMarkerColorControls.ResumeLayout(false);
            this.layoutMarkerColorControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterFileManager)).EndInit();
            this.splitterFileManager.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Controls.MapSetMatchControl mapSetMatchControl;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private System.Windows.Forms.TableLayoutPanel layoutMatches;
        private System.Windows.Forms.Label labelNoMatches;
        private System.Windows.Forms.TableLayoutPanel layoutButtons;
        private DevExpress.XtraEditors.SimpleButton buttonShowMaps;
        private DevExpress.XtraEditors.SimpleButton buttonCancel;
        private DevExpress.XtraEditors.SimpleButton buttonMessageDetails;
        private System.Windows.Forms.Label labelMessages;
        private Controls.BirdEye.BirdEyeChromosomesControl birdEyeChromControl;
        private DevExpress.XtraEditors.SplitContainerControl splitterFileManager;
        private Garvanor.Files.ExternalFileManagerControl fileManager;
        private System.Windows.Forms.PictureBox spinnerChromsBusy;
        private System.Windows.Forms.CheckBox autoColorCheckbox;
        private DevExpress.XtraEditors.LabelControl labelColorsPresent;
        private System.Windows.Forms.TableLayoutPanel layoutMarkerColorControls;
    }
}
