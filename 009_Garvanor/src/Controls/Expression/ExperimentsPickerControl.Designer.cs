namespace Garvanor.Controls.Expression
{
    partial class ExperimentsPickerControl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExperimentsPickerControl));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.toolStripMark = new System.Windows.Forms.ToolStrip();
            this.toolStripLabelCluster = new System.Windows.Forms.ToolStripLabel();
            this.QuickSearchGridSamples = new Qualara.GUI.QuickSearchGrid.QuickSearchGridView();
            this.tableLayoutPanel.SuspendLayout();
            this.toolStripMark.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.QuickSearchGridSamples, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.toolStripMark, 0, 1);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.FixedSize;
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.Size = new System.Drawing.Size(607, 418);
            this.tableLayoutPanel.TabIndex = 2;
            // 
            // toolStripMark
            // 
            this.toolStripMark.CanOverflow = false;
            this.toolStripMark.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripMark.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMark.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelCluster});
            this.toolStripMark.Location = new System.Drawing.Point(0, 393);
            this.toolStripMark.Name = "toolStripMark";
            this.toolStripMark.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripMark.Size = new System.Drawing.Size(607, 25);
            this.toolStripMark.TabIndex = 1;
            this.toolStripMark.Text = "toolStrip1";
            // 
            // toolStripLabelCluster
            // 
            this.toolStripLabelCluster.Name = "toolStripLabelCluster";
            this.toolStripLabelCluster.Size = new System.Drawing.Size(129, 22);
            this.toolStripLabelCluster.Text = "Mark selected samples:";
            // 
            // QuickSearchGridSamples
            // 
            this.QuickSearchGridSamples.AdvancedMode = false;
            this.QuickSearchGridSamples.DataMember = "";
            this.QuickSearchGridSamples.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QuickSearchGridSamples.Fields = null;
            this.QuickSearchGridSamples.Items = null;
            this.QuickSearchGridSamples.Location = new System.Drawing.Point(3, 3);
            this.QuickSearchGridSamples.Name = "QuickSearchGridSamples";
            this.QuickSearchGridSamples.ReFilterDelay = 500;
            this.QuickSearchGridSamples.RowColorList = null;
            this.QuickSearchGridSamples.SearchEnabled = true;
            this.QuickSearchGridSamples.SelectedItems = ((System.Collections.IList)(resources.GetObject("QuickSearchGridSamples.SelectedItems")));
            this.QuickSearchGridSamples.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.QuickSearchGridSamples.Size = new System.Drawing.Size(601, 387);
            this.QuickSearchGridSamples.TabIndex = 0;
            this.QuickSearchGridSamples.UseForegroundRowColor = true;
            // 
            // ExperimentsPickerControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "ExperimentsPickerControl";
            this.Size = new System.Drawing.Size(607, 418);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.toolStripMark.ResumeLayout(false);
            this.toolStripMark.PerformLayout();
            this.ResumeLayout(false);
        }

        public Qualara.GUI.QuickSearchGrid.QuickSearchGridView QuickSearchGridSamples;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.ToolStrip toolStripMark;
        private System.Windows.Forms.ToolStripLabel toolStripLabelCluster;
    }
}
