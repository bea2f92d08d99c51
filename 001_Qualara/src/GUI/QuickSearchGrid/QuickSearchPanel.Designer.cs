namespace Qualara.GUI.QuickSearchGrid
{
    partial class QuickSearchPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QuickSearchPanel));
            this.layoutSplit = new System.Windows.Forms.SplitContainer();
            this.QuickSearchGrid = new Qualara.GUI.QuickSearchGrid.QuickSearchGridView();
            this.ColumnChooser = new Qualara.GUI.QuickSearchGrid.FieldChooser();
            this.layoutSplit.Panel1.SuspendLayout();
            this.layoutSplit.Panel2.SuspendLayout();
            this.layoutSplit.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutSplit
            // 
            this.layoutSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutSplit.Location = new System.Drawing.Point(0, 0);
            this.layoutSplit.Name = "layoutSplit";
            // 
            // layoutSplit.Panel1
            // 
            this.layoutSplit.Panel1.Controls.Add(this.QuickSearchGrid);
            // 
            // layoutSplit.Panel2
            // 
            this.layoutSplit.Panel2.Controls.Add(this.ColumnChooser);
            this.layoutSplit.Size = new System.Drawing.Size(725, 517);
            this.layoutSplit.SplitterDistance = 557;
            this.layoutSplit.TabIndex = 0;
            // 
            // QuickSearchGrid
            // 
            this.QuickSearchGrid.AdvancedMode = false;
            this.QuickSearchGrid.DataMember = "";
            this.QuickSearchGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QuickSearchGrid.Fields = null;
            this.QuickSearchGrid.Items = null;
            this.QuickSearchGrid.LinkColor = System.Drawing.Color.Transparent;
            this.QuickSearchGrid.Location = new System.Drawing.Point(0, 0);
            this.QuickSearchGrid.Name = "QuickSearchGrid";
            this.QuickSearchGrid.ReFilterDelay = 500;
            this.QuickSearchGrid.RowColorList = null;
            this.QuickSearchGrid.RowHeight = 18;
            this.QuickSearchGrid.SearchEnabled = true;
            this.QuickSearchGrid.SelectedItems = ((System.Collections.IList)(resources.GetObject("QuickSearchGrid.SelectedItems")));
            this.QuickSearchGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.QuickSearchGrid.ShowModeSwitch = true;
            this.QuickSearchGrid.Size = new System.Drawing.Size(557, 517);
            this.QuickSearchGrid.TabIndex = 0;
            this.QuickSearchGrid.VisitedLinkColor = System.Drawing.Color.Transparent;
            // 
            // ColumnChooser
            // 
            this.ColumnChooser.CheckOnClick = true;
            this.ColumnChooser.DisplayMember = "Caption";
            this.ColumnChooser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ColumnChooser.IntegralHeight = false;
            this.ColumnChooser.Location = new System.Drawing.Point(0, 0);
            this.ColumnChooser.Name = "ColumnChooser";
            this.ColumnChooser.Size = new System.Drawing.Size(164, 517);
            this.ColumnChooser.TabIndex = 0;
            // 
            // QuickSearchPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutSplit);
            this.Name = "QuickSearchPanel";
            this.Size = new System.Drawing.Size(725, 517);
            this.layoutSplit.Panel1.ResumeLayout(false);
            this.layoutSplit.Panel2.ResumeLayout(false);
            this.layoutSplit.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer layoutSplit;
        public QuickSearchGridView QuickSearchGrid;
        public FieldChooser ColumnChooser;

    }
}
