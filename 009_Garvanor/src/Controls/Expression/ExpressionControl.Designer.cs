namespace Garvanor.Controls.Expression
{
    partial class ExpressionControl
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
            this.buttonExpression = new DevExpress.XtraEditors.SimpleButton();
            this.listBoxChroms = new System.Windows.Forms.ListBox();
            this.panelGraph = new System.Windows.Forms.Panel();
            this.exprChromsGraphControl = new ExprChromsGraphControl();
            this.tableLayoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.experimentsControl = new ExperimentsPickerControl();
            this.layoutToolbar = new System.Windows.Forms.TableLayoutPanel();
            this.layoutButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.toolStripMark = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelMark = new System.Windows.Forms.ToolStripLabel();
            this.clusterSelectionControl = new ClusterSelectionControl();
            this.buttonShowMds = new DevExpress.XtraEditors.SimpleButton();
            this.buttonShowScatter = new DevExpress.XtraEditors.SimpleButton();
            this.addRemoveItemsControl = new AddRemoveItemsControl();
            this.dropdownMapSets = new System.Windows.Forms.ComboBox();
            this.panelGraph.SuspendLayout();
            this.tableLayoutMain.SuspendLayout();
            this.layoutToolbar.SuspendLayout();
            this.layoutButtons.SuspendLayout();
            this.toolStripMark.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonExpression
            // 
            this.buttonExpression.Location = new System.Drawing.Point(827, 249);
            this.buttonExpression.Name = "buttonExpression";
            this.buttonExpression.Size = new System.Drawing.Size(120, 26);
            this.buttonExpression.TabIndex = 2;
            this.buttonExpression.Text = "Get Expression...";
            this.buttonExpression.Click += new System.EventHandler(this.buttonExpression_Click);
            // 
            // listBoxChroms
            // 
            this.listBoxChroms.DisplayMember = "Name";
            this.listBoxChroms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxChroms.FormattingEnabled = true;
            this.listBoxChroms.Location = new System.Drawing.Point(827, 3);
            this.listBoxChroms.Name = "listBoxChroms";
            this.tableLayoutMain.SetRowSpan(this.listBoxChroms, 2);
            this.listBoxChroms.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBoxChroms.Size = new System.Drawing.Size(120, 240);
            this.listBoxChroms.TabIndex = 3;
            this.listBoxChroms.ValueMember = "GenomeDnaId";
            // 
            // panelGraph
            // 
            this.panelGraph.AutoScroll = true;
            this.tableLayoutMain.SetColumnSpan(this.panelGraph, 2);
            this.panelGraph.Controls.Add(this.exprChromsGraphControl);
            this.panelGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGraph.Location = new System.Drawing.Point(3, 283);
            this.panelGraph.Name = "panelGraph";
            this.panelGraph.Size = new System.Drawing.Size(944, 214);
            this.panelGraph.TabIndex = 4;
            // 
            // exprChromsGraphControl
            // 
            this.exprChromsGraphControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.exprChromsGraphControl.BackColor = System.Drawing.Color.LightGray;
            this.exprChromsGraphControl.Location = new System.Drawing.Point(0, -2);
            this.exprChromsGraphControl.Name = "exprChromsGraphControl";
            this.exprChromsGraphControl.Size = new System.Drawing.Size(769, 216);
            this.exprChromsGraphControl.TabIndex = 0;
            // 
            // tableLayoutMain
            // 
            this.tableLayoutMain.ColumnCount = 2;
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 126F));
            this.tableLayoutMain.Controls.Add(this.experimentsControl, 0, 1);
            this.tableLayoutMain.Controls.Add(this.panelGraph, 0, 3);
            this.tableLayoutMain.Controls.Add(this.buttonExpression, 1, 2);
            this.tableLayoutMain.Controls.Add(this.listBoxChroms, 1, 0);
            this.tableLayoutMain.Controls.Add(this.layoutToolbar, 0, 2);
            this.tableLayoutMain.Controls.Add(this.dropdownMapSets, 0, 0);
            this.tableLayoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutMain.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutMain.Name = "tableLayoutMain";
            this.tableLayoutMain.RowCount = 4;
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutMain.Size = new System.Drawing.Size(950, 500);
            this.tableLayoutMain.TabIndex = 7;
            // 
            // experimentsControl
            // 
            this.experimentsControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.experimentsControl.Location = new System.Drawing.Point(3, 30);
            this.experimentsControl.Model = null;
            this.experimentsControl.Name = "experimentsControl";
            this.experimentsControl.ShowMarkButton = false;
            this.experimentsControl.Size = new System.Drawing.Size(818, 213);
            this.experimentsControl.TabIndex = 5;
            // 
            // layoutToolbar
            // 
            this.layoutToolbar.AutoSize = true;
            this.layoutToolbar.ColumnCount = 2;
            this.layoutToolbar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutToolbar.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.layoutToolbar.Controls.Add(this.layoutButtons, 0, 0);
            this.layoutToolbar.Controls.Add(this.addRemoveItemsControl, 1, 0);
            this.layoutToolbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutToolbar.Location = new System.Drawing.Point(0, 246);
            this.layoutToolbar.Margin = new System.Windows.Forms.Padding(0);
            this.layoutToolbar.Name = "layoutToolbar";
            this.layoutToolbar.RowCount = 1;
            this.layoutToolbar.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutToolbar.Size = new System.Drawing.Size(824, 34);
            this.layoutToolbar.TabIndex = 6;
            // 
            // layoutButtons
            // 
            this.layoutButtons.AutoSize = true;
            this.layoutButtons.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layoutButtons.Controls.Add(this.toolStripMark);
            this.layoutButtons.Controls.Add(this.clusterSelectionControl);
            this.layoutButtons.Controls.Add(this.buttonShowMds);
            this.layoutButtons.Controls.Add(this.buttonShowScatter);
            this.layoutButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutButtons.Location = new System.Drawing.Point(0, 0);
            this.layoutButtons.Margin = new System.Windows.Forms.Padding(0);
            this.layoutButtons.Name = "layoutButtons";
            this.layoutButtons.Size = new System.Drawing.Size(624, 34);
            this.layoutButtons.TabIndex = 6;
            // 
            // toolStripMark
            // 
            this.toolStripMark.AllowMerge = false;
            this.toolStripMark.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripMark.CanOverflow = false;
            this.toolStripMark.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripMark.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStripMark.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMark.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelMark});
            this.toolStripMark.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStripMark.Location = new System.Drawing.Point(0, 5);
            this.toolStripMark.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.toolStripMark.Name = "toolStripMark";
            this.toolStripMark.Padding = new System.Windows.Forms.Padding(0);
            this.toolStripMark.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripMark.Size = new System.Drawing.Size(129, 23);
            this.toolStripMark.TabIndex = 9;
            // 
            // toolStripLabelMark
            // 
            this.toolStripLabelMark.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripLabelMark.Name = "toolStripLabelMark";
            this.toolStripLabelMark.Size = new System.Drawing.Size(129, 15);
            this.toolStripLabelMark.Text = "Mark selected samples:";
            // 
            // clusterSelectionControl
            // 
            this.clusterSelectionControl.AutoSize = true;
            this.clusterSelectionControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.clusterSelectionControl.Location = new System.Drawing.Point(132, 3);
            this.clusterSelectionControl.Name = "clusterSelectionControl";
            this.clusterSelectionControl.Size = new System.Drawing.Size(205, 27);
            this.clusterSelectionControl.TabIndex = 10;
            // 
            // buttonShowMds
            // 
            this.buttonShowMds.Enabled = false;
            this.buttonShowMds.Image = global::Garvanor.Properties.Resources.mds;
            this.buttonShowMds.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this.buttonShowMds.Location = new System.Drawing.Point(343, 3);
            this.buttonShowMds.Name = "buttonShowMds";
            this.buttonShowMds.Size = new System.Drawing.Size(78, 26);
            this.buttonShowMds.TabIndex = 6;
            this.buttonShowMds.Text = "MDS Plot";
            this.buttonShowMds.Click += new System.EventHandler(this.buttonShowMds_Click);
            // 
            // buttonShowScatter
            // 
            this.buttonShowScatter.Enabled = false;
            this.buttonShowScatter.Image = global::Garvanor.Properties.Resources.scatter;
            this.buttonShowScatter.ImageToTextAlignment = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this.buttonShowScatter.Location = new System.Drawing.Point(427, 3);
            this.buttonShowScatter.Name = "buttonShowScatter";
            this.buttonShowScatter.Size = new System.Drawing.Size(87, 26);
            this.buttonShowScatter.TabIndex = 8;
            this.buttonShowScatter.Text = "Scatter Plot";
            this.buttonShowScatter.Click += new System.EventHandler(this.buttonShowScatter_Click);
            // 
            // addRemoveItemsControl
            // 
            this.addRemoveItemsControl.AvailableItems = null;
            this.addRemoveItemsControl.ButtonHeight = 26;
            this.addRemoveItemsControl.ButtonWidth = 98;
            this.addRemoveItemsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.addRemoveItemsControl.Enabled = false;
            this.addRemoveItemsControl.Grid = null;
            this.addRemoveItemsControl.Location = new System.Drawing.Point(624, 0);
            this.addRemoveItemsControl.Margin = new System.Windows.Forms.Padding(0);
            this.addRemoveItemsControl.Name = "addRemoveItemsControl";
            this.addRemoveItemsControl.PickedItems = null;
            this.addRemoveItemsControl.Size = new System.Drawing.Size(200, 34);
            this.addRemoveItemsControl.TabIndex = 7;
            this.addRemoveItemsControl.AddButtonClicked += new System.EventHandler(this.addRemoveItemsControl_AddButtonClicked);
            this.addRemoveItemsControl.RemoveButtonClicked += new System.EventHandler(this.addRemoveItemsControl_RemoveButtonClicked);
            // 
            // dropdownMapSets
            // 
            this.dropdownMapSets.DisplayMember = "Name";
            this.dropdownMapSets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dropdownMapSets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dropdownMapSets.FormattingEnabled = true;
            this.dropdownMapSets.Location = new System.Drawing.Point(10, 3);
            this.dropdownMapSets.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.dropdownMapSets.Name = "dropdownMapSets";
            this.dropdownMapSets.Size = new System.Drawing.Size(811, 21);
            this.dropdownMapSets.TabIndex = 7;
            this.dropdownMapSets.ValueMember = "Id";
            this.dropdownMapSets.SelectedIndexChanged += new System.EventHandler(this.dropdownMapSets_SelectedIndexChanged);
            // 
            // ExpressionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutMain);
            this.Name = "ExpressionControl";
            this.Size = new System.Drawing.Size(950, 500);
            this.Load += new System.EventHandler(this.ExpressionControl_Load);
            this.panelGraph.ResumeLayout(false);
            this.tableLayoutMain.ResumeLayout(false);
            this.layoutToolbar.ResumeLayout(false);
            this.layoutToolbar.PerformLayout();
            this.layoutButtons.ResumeLayout(false);
            this.layoutButtons.PerformLayout();
            this.toolStripMark.ResumeLayout(false);
            this.toolStripMark.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.SimpleButton buttonExpression;
        private System.Windows.Forms.ListBox listBoxChroms;
        private System.Windows.Forms.Panel panelGraph;
        private ExprChromsGraphControl exprChromsGraphControl;
        private ExperimentsPickerControl experimentsControl;
        private DevExpress.XtraEditors.SimpleButton buttonShowMds;
        private System.Windows.Forms.TableLayoutPanel tableLayoutMain;
        private System.Windows.Forms.FlowLayoutPanel layoutButtons;
        private DevExpress.XtraEditors.SimpleButton buttonShowScatter;
        private System.Windows.Forms.ToolStrip toolStripMark;
        private System.Windows.Forms.ToolStripLabel toolStripLabelMark;
        private ClusterSelectionControl clusterSelectionControl;
        private System.Windows.Forms.TableLayoutPanel layoutToolbar;
        private System.Windows.Forms.ComboBox dropdownMapSets;
        private AddRemoveItemsControl addRemoveItemsControl;
    }
}
