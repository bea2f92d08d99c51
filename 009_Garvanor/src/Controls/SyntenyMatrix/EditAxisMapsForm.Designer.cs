namespace Garvanor.Controls.SyntenyMatrix
{
    partial class EditAxisMapsForm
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

        private void InitializeComponent()
        {
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.groupSelectedLines = new DevExpress.XtraEditors.GroupControl();
            this.gridSelected = new TorleNex.Grid.QuickSearchGridEx();
            this.groupAvailableLines = new DevExpress.XtraEditors.GroupControl();
            this.gridAvailable = new TorleNex.Grid.QuickSearchGridEx();
            this.layoutAddRemove = new System.Windows.Forms.TableLayoutPanel();
            this.buttonAdd = new DevExpress.XtraEditors.SimpleButton();
            this.buttonRemove = new DevExpress.XtraEditors.SimpleButton();
            this.buttonUp = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDown = new DevExpress.XtraEditors.SimpleButton();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupSelectedLines)).BeginInit();
            this.groupSelectedLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupAvailableLines)).BeginInit();
            this.groupAvailableLines.SuspendLayout();
            this.layoutAddRemove.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 3;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.Controls.Add(this.groupSelectedLines, 2, 0);
            this.layoutMain.Controls.Add(this.groupAvailableLines, 0, 0);
            this.layoutMain.Controls.Add(this.layoutAddRemove, 1, 0);
            this.layoutMain.Controls.Add(this.buttonClose, 2, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.Size = new System.Drawing.Size(1008, 441);
            this.layoutMain.TabIndex = 0;
            // 
            // groupSelectedLines
            // 
            this.groupSelectedLines.Controls.Add(this.gridSelected);
            this.groupSelectedLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupSelectedLines.Location = new System.Drawing.Point(574, 3);
            this.groupSelectedLines.Name = "groupSelectedLines";
            this.groupSelectedLines.Size = new System.Drawing.Size(431, 406);
            this.groupSelectedLines.TabIndex = 2;
            this.groupSelectedLines.Text = "Selected Maps";
            // 
            // gridSelected
            // 
            this.gridSelected.CellCustomPaintHandler = null;
            this.gridSelected.CellStyleHandler = null;
            this.gridSelected.CellWidgetHandler = null;
            this.gridSelected.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSelected.EvenRowColor = System.Drawing.Color.Empty;
            this.gridSelected.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridSelected.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridSelected.GridSortHandler = null;
            this.gridSelected.Location = new System.Drawing.Point(2, 20);
            this.gridSelected.MaskedFieldNames = null;
            this.gridSelected.Name = "gridSelected";
            this.gridSelected.OddRowColor = System.Drawing.Color.Empty;
            this.gridSelected.RowPinHandler = null;
            this.gridSelected.SearchText = "";
            this.gridSelected.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridSelected.ShowAdvancedGroupPanel = false;
            this.gridSelected.Size = new System.Drawing.Size(427, 384);
            this.gridSelected.TabIndex = 0;
            this.gridSelected.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // groupAvailableLines
            // 
            this.groupAvailableLines.Controls.Add(this.gridAvailable);
            this.groupAvailableLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupAvailableLines.Location = new System.Drawing.Point(3, 3);
            this.groupAvailableLines.Name = "groupAvailableLines";
            this.groupAvailableLines.Size = new System.Drawing.Size(430, 406);
            this.groupAvailableLines.TabIndex = 1;
            this.groupAvailableLines.Text = "Available Maps";
            // 
            // gridAvailable
            // 
            this.gridAvailable.CellCustomPaintHandler = null;
            this.gridAvailable.CellStyleHandler = null;
            this.gridAvailable.CellWidgetHandler = null;
            this.gridAvailable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridAvailable.EvenRowColor = System.Drawing.Color.Empty;
            this.gridAvailable.FocusedRowHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridAvailable.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridAvailable.GridSortHandler = null;
            this.gridAvailable.Location = new System.Drawing.Point(2, 20);
            this.gridAvailable.MaskedFieldNames = null;
            this.gridAvailable.Name = "gridAvailable";
            this.gridAvailable.OddRowColor = System.Drawing.Color.Empty;
            this.gridAvailable.RowPinHandler = null;
            this.gridAvailable.SearchText = "";
            this.gridAvailable.SelectedRowsHighlightColor = System.Drawing.SystemColors.Highlight;
            this.gridAvailable.ShowAdvancedGroupPanel = false;
            this.gridAvailable.Size = new System.Drawing.Size(426, 384);
            this.gridAvailable.TabIndex = 0;
            this.gridAvailable.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // layoutAddRemove
            // 
            this.layoutAddRemove.ColumnCount = 1;
            this.layoutAddRemove.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutAddRemove.Controls.Add(this.buttonAdd, 0, 1);
            this.layoutAddRemove.Controls.Add(this.buttonRemove, 0, 2);
            this.layoutAddRemove.Controls.Add(this.buttonUp, 0, 4);
            this.layoutAddRemove.Controls.Add(this.buttonDown, 0, 5);
            this.layoutAddRemove.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutAddRemove.Location = new System.Drawing.Point(436, 0);
            this.layoutAddRemove.Margin = new System.Windows.Forms.Padding(0);
            this.layoutAddRemove.Name = "layoutAddRemove";
            this.layoutAddRemove.RowCount = 7;
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutAddRemove.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.layoutAddRemove.Size = new System.Drawing.Size(135, 412);
            this.layoutAddRemove.TabIndex = 3;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonAdd.ImageOptions.Image = global::Garvanor.Properties.Resources.AddIn;
            this.buttonAdd.Location = new System.Drawing.Point(12, 138);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(110, 24);
            this.buttonAdd.TabIndex = 2;
            this.buttonAdd.Text = "&Add >>";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonRemove.ImageOptions.Image = global::Garvanor.Properties.Resources.Remove;
            this.buttonRemove.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
            this.buttonRemove.Location = new System.Drawing.Point(12, 168);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(110, 23);
            this.buttonRemove.TabIndex = 3;
            this.buttonRemove.Text = "<< &Remove";
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonUp
            // 
            this.buttonUp.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonUp.ImageOptions.Image = global::Garvanor.Properties.Resources.arrowUpSmall;
            this.buttonUp.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
            this.buttonUp.Location = new System.Drawing.Point(16, 332);
            this.buttonUp.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Size = new System.Drawing.Size(110, 20);
            this.buttonUp.TabIndex = 4;
            this.buttonUp.Text = "    Move &Up";
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // buttonDown
            // 
            this.buttonDown.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonDown.ImageOptions.Image = global::Garvanor.Properties.Resources.arrowDownSmall;
            this.buttonDown.ImageOptions.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
            this.buttonDown.Location = new System.Drawing.Point(16, 358);
            this.buttonDown.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new System.Drawing.Size(110, 20);
            this.buttonDown.TabIndex = 5;
            this.buttonDown.Text = "Move &Down";
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(930, 415);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "&Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // EditAxisMapsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(1008, 441);
            this.Controls.Add(this.layoutMain);
            this.Name = "EditAxisMapsForm";
            this.ShowIcon = false;
            this.Text = "Edit Axis";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EditAxisMapsForm_FormClosing);
            this.layoutMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupSelectedLines)).EndInit();
            this.groupSelectedLines.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupAvailableLines)).EndInit();
            this.groupAvailableLines.ResumeLayout(false);
            this.layoutAddRemove.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.GroupControl groupAvailableLines;
        private TorleNex.Grid.QuickSearchGridEx gridAvailable;
        private DevExpress.XtraEditors.GroupControl groupSelectedLines;
        private TorleNex.Grid.QuickSearchGridEx gridSelected;
        private System.Windows.Forms.TableLayoutPanel layoutAddRemove;
        private DevExpress.XtraEditors.SimpleButton buttonAdd;
        private DevExpress.XtraEditors.SimpleButton buttonRemove;
        private DevExpress.XtraEditors.SimpleButton buttonUp;
        private DevExpress.XtraEditors.SimpleButton buttonDown;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
    }
}
