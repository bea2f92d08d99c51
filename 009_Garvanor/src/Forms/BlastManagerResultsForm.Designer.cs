namespace Garvanor.Forms
{
    partial class BlastManagerResultsForm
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
            this.mainLayout = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.buttonOpen = new DevExpress.XtraEditors.SimpleButton();
            this.buttonDelete = new DevExpress.XtraEditors.SimpleButton();
            this.hyperlinkLabelControlErrors = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.mainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainLayout
            // 
            this.mainLayout.ColumnCount = 4;
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainLayout.Controls.Add(this.buttonClose, 3, 2);
            this.mainLayout.Controls.Add(this.grid, 0, 0);
            this.mainLayout.Controls.Add(this.buttonOpen, 0, 2);
            this.mainLayout.Controls.Add(this.buttonDelete, 1, 2);
            this.mainLayout.Controls.Add(this.hyperlinkLabelControlErrors, 0, 1);
            this.mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainLayout.Location = new System.Drawing.Point(0, 0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.RowCount = 3;
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainLayout.Size = new System.Drawing.Size(624, 282);
            this.mainLayout.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(543, 256);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(78, 23);
            this.buttonClose.TabIndex = 11;
            this.buttonClose.Text = "&Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // grid
            // 
            this.grid.CellCustomPaintHandler = null;
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.mainLayout.SetColumnSpan(this.grid, 4);
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.grid.GridSortHandler = null;
            this.grid.Location = new System.Drawing.Point(3, 3);
            this.grid.MaskedFieldNames = null;
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.RowPinHandler = null;
            this.grid.SearchText = "";
            this.grid.Size = new System.Drawing.Size(618, 207);
            this.grid.TabIndex = 0;
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            this.grid.RowDoubleClicked += new System.EventHandler<Qualara.GUI.ItemEventArgs>(this.grid_RowDoubleClicked);
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(3, 256);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(78, 23);
            this.buttonOpen.TabIndex = 1;
            this.buttonOpen.Text = "&Open";
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(87, 256);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(78, 23);
            this.buttonDelete.TabIndex = 2;
            this.buttonDelete.Text = "&Delete";
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // hyperlinkLabelControlErrors
            // 
            this.hyperlinkLabelControlErrors.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.mainLayout.SetColumnSpan(this.hyperlinkLabelControlErrors, 4);
            this.hyperlinkLabelControlErrors.Cursor = System.Windows.Forms.Cursors.Hand;
            this.hyperlinkLabelControlErrors.Location = new System.Drawing.Point(257, 226);
            this.hyperlinkLabelControlErrors.Name = "hyperlinkLabelControlErrors";
            this.hyperlinkLabelControlErrors.Size = new System.Drawing.Size(109, 13);
            this.hyperlinkLabelControlErrors.TabIndex = 12;
            this.hyperlinkLabelControlErrors.Text = "hyperlinkLabelControl1";
            // 
            // BlastManagerResultsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(624, 282);
            this.Controls.Add(this.mainLayout);
            this.Name = "BlastManagerResultsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Saved BLAST Results";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BlastManagerResultsForm_FormClosing);
            this.Shown += new System.EventHandler(this.BlastManagerResultsForm_Shown);
            this.mainLayout.ResumeLayout(false);
            this.mainLayout.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel mainLayout;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private TorleNex.Grid.QuickSearchGridEx grid;
        private DevExpress.XtraEditors.SimpleButton buttonOpen;
        private DevExpress.XtraEditors.SimpleButton buttonDelete;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlErrors;
    }
}
