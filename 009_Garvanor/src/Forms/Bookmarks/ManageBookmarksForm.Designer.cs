namespace Garvanor.Forms.Bookmarks
{
    partial class ManageBookmarksForm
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
            this.splitterGrid = new TorleNex.DevEx.SplitContainerEx();
            this.layoutGrid = new System.Windows.Forms.TableLayoutPanel();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonDelete = new DevExpress.XtraEditors.SimpleButton();
            this.buttonOpen = new DevExpress.XtraEditors.SimpleButton();
            this.splitterThumbnail = new TorleNex.DevEx.SplitContainerEx();
            this.groupBoxPreview = new DevExpress.XtraEditors.GroupControl();
            this.imageBox = new DevExpress.XtraEditors.PictureEdit();
            this.groupBoxProperties = new DevExpress.XtraEditors.GroupControl();
            this.spinnerLoading = new Qualara.GUI.TransparentSpinnerControl();
            this.layoutProperties = new System.Windows.Forms.TableLayoutPanel();
            this.textBoxTitle = new DevExpress.XtraEditors.TextEdit();
            this.textBoxDescription = new DevExpress.XtraEditors.MemoEdit();
            this.buttonConfirm = new DevExpress.XtraEditors.SimpleButton();
            this.labelTitle = new DevExpress.XtraEditors.LabelControl();
            this.labelWarning = new DevExpress.XtraEditors.LabelControl();
            this.labelDescription = new DevExpress.XtraEditors.LabelControl();
            this.buttonShare = new DevExpress.XtraEditors.SimpleButton();
            this.labelShareInfo = new DevExpress.XtraEditors.LabelControl();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitterGrid)).BeginInit();
            this.splitterGrid.SuspendLayout();
            this.layoutGrid.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitterThumbnail)).BeginInit();
            this.splitterThumbnail.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxPreview)).BeginInit();
            this.groupBoxPreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxProperties)).BeginInit();
            this.groupBoxProperties.SuspendLayout();
            this.layoutProperties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTitle.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxDescription.Properties)).BeginInit();
            this.layoutMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitterGrid
            // 
            this.layoutMain.SetColumnSpan(this.splitterGrid, 2);
            this.splitterGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterGrid.Horizontal = false;
            this.splitterGrid.Location = new System.Drawing.Point(0, 0);
            this.splitterGrid.Margin = new System.Windows.Forms.Padding(0);
            this.splitterGrid.Name = "splitterGrid";
            this.splitterGrid.Panel1.Controls.Add(this.layoutGrid);
            this.splitterGrid.Panel1.Text = "Panel1";
            this.splitterGrid.Panel2.Controls.Add(this.splitterThumbnail);
            this.splitterGrid.Panel2.MinSize = 160;
            this.splitterGrid.Panel2.Text = "Panel2";
            this.splitterGrid.Size = new System.Drawing.Size(784, 561);
            this.splitterGrid.SplitterPosition = 106;
            this.splitterGrid.TabIndex = 0;
            this.splitterGrid.Text = "splitContainerControl1";
            // 
            // layoutGrid
            // 
            this.layoutGrid.ColumnCount = 3;
            this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutGrid.Controls.Add(this.grid, 0, 0);
            this.layoutGrid.Controls.Add(this.buttonDelete, 0, 1);
            this.layoutGrid.Controls.Add(this.buttonOpen, 2, 1);
            this.layoutGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutGrid.Location = new System.Drawing.Point(0, 0);
            this.layoutGrid.Name = "layoutGrid";
            this.layoutGrid.RowCount = 2;
            this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutGrid.Size = new System.Drawing.Size(784, 106);
            this.layoutGrid.TabIndex = 1;
            // 
            // grid
            // 
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.layoutGrid.SetColumnSpan(this.grid, 3);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.grid.GridSortHandler = null;
            this.grid.Location = new System.Drawing.Point(3, 3);
            this.grid.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.grid.MaskedFieldNames = null;
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.RowPinHandler = null;
            this.grid.SearchText = "";
            this.grid.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.grid.Size = new System.Drawing.Size(778, 74);
            this.grid.TabIndex = 0;
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(3, 80);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(99, 23);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.Text = "&Delete Bookmark";
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(682, 80);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(99, 23);
            this.buttonOpen.TabIndex = 2;
            this.buttonOpen.Text = "&Open Bookmark";
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // splitterThumbnail
            // 
            this.splitterThumbnail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterThumbnail.Location = new System.Drawing.Point(0, 0);
            this.splitterThumbnail.Name = "splitterThumbnail";
            this.splitterThumbnail.Panel1.Controls.Add(this.groupBoxPreview);
            this.splitterThumbnail.Panel1.Text = "Panel1";
            this.splitterThumbnail.Panel2.Controls.Add(this.groupBoxProperties);
            this.splitterThumbnail.Panel2.MinSize = 220;
            this.splitterThumbnail.Panel2.Text = "Panel2";
            this.splitterThumbnail.Size = new System.Drawing.Size(784, 450);
            this.splitterThumbnail.TabIndex = 0;
            this.splitterThumbnail.Text = "splitContainerControl1";
            // 
            // groupBoxPreview
            // 
            this.groupBoxPreview.Controls.Add(this.imageBox);
            this.groupBoxPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPreview.Location = new System.Drawing.Point(0, 0);
            this.groupBoxPreview.Name = "groupBoxPreview";
            this.groupBoxPreview.Size = new System.Drawing.Size(100, 450);
            this.groupBoxPreview.TabIndex = 23;
            this.groupBoxPreview.Text = "Preview";
            // 
            // imageBox
            // 
            this.imageBox.Cursor = System.Windows.Forms.Cursors.Default;
            this.imageBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imageBox.Location = new System.Drawing.Point(2, 20);
            this.imageBox.Name = "imageBox";
            this.imageBox.Properties.Appearance.BackColor = System.Drawing.Color.LightGray;
            this.imageBox.Properties.Appearance.Options.UseBackColor = true;
            this.imageBox.Properties.NullText = " ";
            this.imageBox.Properties.PictureInterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            this.imageBox.Properties.ReadOnly = true;
            this.imageBox.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            this.imageBox.Size = new System.Drawing.Size(96, 428);
            this.imageBox.TabIndex = 22;
            // 
            // groupBoxProperties
            // 
            this.groupBoxProperties.Controls.Add(this.spinnerLoading);
            this.groupBoxProperties.Controls.Add(this.layoutProperties);
            this.groupBoxProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxProperties.Location = new System.Drawing.Point(0, 0);
            this.groupBoxProperties.Name = "groupBoxProperties";
            this.groupBoxProperties.Size = new System.Drawing.Size(679, 450);
            this.groupBoxProperties.TabIndex = 1;
            this.groupBoxProperties.Text = "Bookmark Properties";
            // 
            // spinnerLoading
            // 
            this.spinnerLoading.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.spinnerLoading.AutoCenter = true;
            this.spinnerLoading.BackColor = System.Drawing.Color.Transparent;
            this.spinnerLoading.FirstBladeColor = System.Drawing.Color.Black;
            this.spinnerLoading.LastBladeColor = System.Drawing.Color.WhiteSmoke;
            this.spinnerLoading.Location = new System.Drawing.Point(319, 205);
            this.spinnerLoading.Name = "spinnerLoading";
            this.spinnerLoading.Size = new System.Drawing.Size(40, 40);
            this.spinnerLoading.TabIndex = 21;
            this.spinnerLoading.Text = "spinnerLoading";
            this.spinnerLoading.Visible = false;
            // 
            // layoutProperties
            // 
            this.layoutProperties.ColumnCount = 3;
            this.layoutProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutProperties.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutProperties.Controls.Add(this.textBoxTitle, 0, 1);
            this.layoutProperties.Controls.Add(this.buttonClose, 2, 4);
            this.layoutProperties.Controls.Add(this.textBoxDescription, 0, 3);
            this.layoutProperties.Controls.Add(this.hyperlinkLabelControlErrors, 1, 4);
            this.layoutProperties.Controls.Add(this.buttonConfirm, 0, 4);
            this.layoutProperties.Controls.Add(this.labelTitle, 0, 0);
            this.layoutProperties.Controls.Add(this.labelWarning, 1, 0);
            this.layoutProperties.Controls.Add(this.labelDescription, 0, 2);
            this.layoutProperties.Controls.Add(this.buttonShare, 2, 1);
            this.layoutProperties.Controls.Add(this.labelShareInfo, 2, 2);
            this.layoutProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutProperties.Location = new System.Drawing.Point(2, 20);
            this.layoutProperties.Name = "layoutProperties";
            this.layoutProperties.RowCount = 5;
            this.layoutProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutProperties.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutProperties.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutProperties.Size = new System.Drawing.Size(675, 428);
            this.layoutProperties.TabIndex = 0;
            // 
            // textBoxTitle
            // 
            this.layoutProperties.SetColumnSpan(this.textBoxTitle, 2);
            this.textBoxTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxTitle.EditValue = "";
            this.textBoxTitle.EnterMoveNextControl = true;
            this.textBoxTitle.Location = new System.Drawing.Point(3, 22);
            this.textBoxTitle.Name = "textBoxTitle";
            this.textBoxTitle.Properties.MaxLength = 255;
            this.textBoxTitle.Size = new System.Drawing.Size(566, 20);
            this.textBoxTitle.TabIndex = 3;
            this.textBoxTitle.EditValueChanged += new System.EventHandler(this.textBoxTitle_TextChanged);
            // 
            // textBoxDescription
            // 
            this.layoutProperties.SetColumnSpan(this.textBoxDescription, 3);
            this.textBoxDescription.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxDescription.Location = new System.Drawing.Point(3, 67);
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.Properties.MaxLength = 4000;
            this.textBoxDescription.Size = new System.Drawing.Size(669, 329);
            this.textBoxDescription.TabIndex = 4;
            this.textBoxDescription.EditValueChanged += new System.EventHandler(this.textBoxDescription_TextChanged);
            // 
            // buttonConfirm
            // 
            this.buttonConfirm.Location = new System.Drawing.Point(3, 402);
            this.buttonConfirm.Name = "buttonConfirm";
            this.buttonConfirm.Size = new System.Drawing.Size(97, 23);
            this.buttonConfirm.TabIndex = 5;
            this.buttonConfirm.Text = "&Save Properties";
            this.buttonConfirm.Click += new System.EventHandler(this.buttonConfirm_Click);
            // 
            // labelTitle
            // 
            this.labelTitle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelTitle.Location = new System.Drawing.Point(3, 3);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(24, 13);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Title:";
            // 
            // labelWarning
            // 
            this.labelWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelWarning.Appearance.ForeColor = System.Drawing.Color.Red;
            this.labelWarning.Appearance.Options.UseForeColor = true;
            this.labelWarning.Location = new System.Drawing.Point(106, 3);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Size = new System.Drawing.Size(222, 13);
            this.labelWarning.TabIndex = 0;
            this.labelWarning.Text = "Another bookmark with this title already exists";
            // 
            // labelDescription
            // 
            this.labelDescription.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelDescription.Location = new System.Drawing.Point(3, 48);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(57, 13);
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = "Description:";
            // 
            // buttonShare
            // 
            this.buttonShare.ImageOptions.Image = global::Garvanor.Properties.Resources.share;
            this.buttonShare.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.LeftTop;
            this.buttonShare.Location = new System.Drawing.Point(575, 22);
            this.buttonShare.Name = "buttonShare";
            this.buttonShare.Size = new System.Drawing.Size(97, 20);
            this.buttonShare.TabIndex = 6;
            this.buttonShare.Text = "Co&py URL";
            this.buttonShare.Click += new System.EventHandler(this.buttonShare_Click);
            // 
            // labelShareInfo
            // 
            this.labelShareInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelShareInfo.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
            this.labelShareInfo.Appearance.Options.UseFont = true;
            this.labelShareInfo.Location = new System.Drawing.Point(575, 48);
            this.labelShareInfo.Name = "labelShareInfo";
            this.labelShareInfo.Size = new System.Drawing.Size(94, 13);
            this.labelShareInfo.TabIndex = 7;
            this.labelShareInfo.Text = "Copied to clipboard";
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 2;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.Controls.Add(this.splitterGrid, 0, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 1;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layoutMain.Size = new System.Drawing.Size(784, 561);
            this.layoutMain.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(594, 402);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(78, 23);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = "&Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(323, 407);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(29, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 8;
            this.hyperlinkLabelControlErrors.Text = "Errors";
            // 
            // ManageBookmarksForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.layoutMain);
            this.Icon = global::Garvanor.Properties.Resources.bookmark_list_ico;
            this.MinimumSize = new System.Drawing.Size(250, 250);
            this.Name = "ManageBookmarksForm";
            this.Text = "Manage Bookmarks";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ManageBookmarksForm_FormClosed);
            this.Shown += new System.EventHandler(this.ManageBookmarksForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.splitterGrid)).EndInit();
            this.splitterGrid.ResumeLayout(false);
            this.layoutGrid.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitterThumbnail)).EndInit();
            this.splitterThumbnail.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxPreview)).EndInit();
            this.groupBoxPreview.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imageBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupBoxProperties)).EndInit();
            this.groupBoxProperties.ResumeLayout(false);
            this.layoutProperties.ResumeLayout(false);
            this.layoutProperties.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxTitle.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxDescription.Properties)).EndInit();
            this.layoutMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private TorleNex.DevEx.SplitContainerEx splitterGrid;
        private TorleNex.DevEx.SplitContainerEx splitterThumbnail;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.PictureEdit imageBox;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private System.Windows.Forms.TableLayoutPanel layoutProperties;
        private DevExpress.XtraEditors.LabelControl labelTitle;
        private DevExpress.XtraEditors.TextEdit textBoxTitle;
        private DevExpress.XtraEditors.LabelControl labelDescription;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private System.Windows.Forms.TableLayoutPanel layoutGrid;
        private DevExpress.XtraEditors.SimpleButton buttonDelete;
        private DevExpress.XtraEditors.SimpleButton buttonOpen;
        private DevExpress.XtraEditors.GroupControl groupBoxPreview;
        private DevExpress.XtraEditors.GroupControl groupBoxProperties;
        private DevExpress.XtraEditors.MemoEdit textBoxDescription;
        private DevExpress.XtraEditors.SimpleButton buttonConfirm;
        private DevExpress.XtraEditors.SimpleButton buttonShare;
        private DevExpress.XtraEditors.LabelControl labelWarning;
        private DevExpress.XtraEditors.LabelControl labelShareInfo;
        private Qualara.GUI.TransparentSpinnerControl spinnerLoading;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
    }
}
