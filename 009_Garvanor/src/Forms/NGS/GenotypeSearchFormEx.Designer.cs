namespace Garvanor.Forms.NGS {
    partial class GenotypeSearchFormEx {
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
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GenotypeSearchFormEx));
            this.splitterMain = new DevExpress.XtraEditors.SplitContainerControl();
            this.gridGenotypes = new TorleNex.Grid.QuickSearchGridEx();
            this.fieldChooser = new TorleNex.Grid.FieldChooserEx();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.buttonClose = new DevExpress.XtraEditors.SimpleButton();
            this.buttonAdd = new DevExpress.XtraEditors.SimpleButton();
            this.labelCount = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.splitterMain)).BeginInit();
            this.splitterMain.SuspendLayout();
            this.layoutMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitterMain
            // 
            this.layoutMain.SetColumnSpan(this.splitterMain, 4);
            this.splitterMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterMain.FixedPanel = DevExpress.XtraEditors.SplitFixedPanel.Panel2;
            this.splitterMain.Location = new System.Drawing.Point(3, 3);
            this.splitterMain.LookAndFeel.UseDefaultLookAndFeel = false;
            this.splitterMain.Name = "splitterMain";
            // 
            // splitterMain.Panel1
            // 
            this.splitterMain.Panel1.Controls.Add(this.gridGenotypes);
            this.splitterMain.Panel1.Text = "Genotypes";
            // 
            // splitterMain.Panel2
            // 
            this.splitterMain.Panel2.Controls.Add(this.fieldChooser);
            this.splitterMain.Panel2.Text = "Qualifiers";
            this.splitterMain.Size = new System.Drawing.Size(778, 406);
            this.splitterMain.SplitterPosition = 217;
            this.splitterMain.TabIndex = 0;
            this.splitterMain.Text = "Splitter";
            // 
            // gridGenotypes
            // 
            this.gridGenotypes.CellCustomPaintHandler = null;
            this.gridGenotypes.CellStyleHandler = null;
            this.gridGenotypes.CellWidgetHandler = null;
            this.gridGenotypes.ColumnsButtonVisible = false;
            this.gridGenotypes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridGenotypes.EvenRowColor = System.Drawing.Color.Empty;
            this.gridGenotypes.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridGenotypes.Location = new System.Drawing.Point(0, 0);
            this.gridGenotypes.LookAndFeel.UseDefaultLookAndFeel = false;
            this.gridGenotypes.MaskedFieldNames = null;
            this.gridGenotypes.Name = "gridGenotypes";
            this.gridGenotypes.OddRowColor = System.Drawing.Color.Empty;
            this.gridGenotypes.SearchText = "";
            this.gridGenotypes.Size = new System.Drawing.Size(556, 406);
            this.gridGenotypes.TabIndex = 0;
            this.gridGenotypes.UseAdvancedColumnAutoFit = false;
            this.gridGenotypes.DataSourceChanged += new System.EventHandler(this.gridGenotypes_DataSourceChanged);
            this.gridGenotypes.SelectionChanged += new System.EventHandler(this.gridGenotypes_SelectionChanged);
            // 
            // fieldChooser
            // 
            this.fieldChooser.CellStyleHandler = null;
            this.fieldChooser.CellWidgetHandler = null;
            this.fieldChooser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fieldChooser.EnableSelectedNodeClickedEvents = false;
            this.fieldChooser.KeyFieldName = "PropertyName";
            this.fieldChooser.Location = new System.Drawing.Point(0, 0);
            this.fieldChooser.LookAndFeel.UseDefaultLookAndFeel = false;
            this.fieldChooser.MaskedFieldNames = null;
            this.fieldChooser.MaskedNodeKeys = null;
            this.fieldChooser.Name = "fieldChooser";
            this.fieldChooser.ParentFieldName = "";
            this.fieldChooser.SearchEnabled = false;
            this.fieldChooser.SearchText = "";
            this.fieldChooser.ShowColumnHeaders = false;
            this.fieldChooser.Size = new System.Drawing.Size(217, 406);
            this.fieldChooser.TabIndex = 0;
            this.fieldChooser.UseAdvancedColumnAutoFit = false;
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 4;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.layoutMain.Controls.Add(this.buttonClose, 2, 1);
            this.layoutMain.Controls.Add(this.splitterMain, 0, 0);
            this.layoutMain.Controls.Add(this.buttonAdd, 1, 1);
            this.layoutMain.Controls.Add(this.labelCount, 0, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.layoutMain.Size = new System.Drawing.Size(784, 442);
            this.layoutMain.TabIndex = 1;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Dock = System.Windows.Forms.DockStyle.Left;
            this.buttonClose.Location = new System.Drawing.Point(400, 415);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 24);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Dock = System.Windows.Forms.DockStyle.Right;
            this.buttonAdd.Image = global::Garvanor.Properties.Resources.AddIn;
            this.buttonAdd.Location = new System.Drawing.Point(309, 415);
            this.buttonAdd.Margin = new System.Windows.Forms.Padding(3, 3, 8, 3);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 24);
            this.buttonAdd.TabIndex = 1;
            this.buttonAdd.Text = "Add...";
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // labelCount
            // 
            this.labelCount.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal;
            this.labelCount.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelCount.Location = new System.Drawing.Point(8, 415);
            this.labelCount.Margin = new System.Windows.Forms.Padding(8, 3, 3, 3);
            this.labelCount.Name = "labelCount";
            this.labelCount.Size = new System.Drawing.Size(295, 24);
            this.labelCount.TabIndex = 3;
            this.labelCount.Text = "samples available";
            // 
            // GenotypeSearchFormEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(784, 442);
            this.Controls.Add(this.layoutMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GenotypeSearchFormEx";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Select Samples";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.GenotypeSearchForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.splitterMain)).EndInit();
            this.splitterMain.ResumeLayout(false);
            this.layoutMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.SplitContainerControl splitterMain;

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private DevExpress.XtraEditors.SimpleButton buttonAdd;
        private DevExpress.XtraEditors.SimpleButton buttonClose;
        private TorleNex.Grid.QuickSearchGridEx gridGenotypes;
        private TorleNex.Grid.FieldChooserEx fieldChooser;
        private DevExpress.XtraEditors.LabelControl labelCount;

    }
}
