namespace Garvanor.Controls.BirdEye {
    partial class MapMatchingGrid {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.gridMapMatches = new TorleNex.Grid.QuickSearchGridEx();
            this.SuspendLayout();
            // 
            // gridMapMatches
            // 
            this.gridMapMatches.CellCustomPaintHandler = null;
            this.gridMapMatches.CellStyleHandler = null;
            this.gridMapMatches.CellWidgetHandler = null;
            this.gridMapMatches.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridMapMatches.EvenRowColor = System.Drawing.Color.Empty;
            this.gridMapMatches.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.gridMapMatches.Location = new System.Drawing.Point(0, 0);
            this.gridMapMatches.MaskedFieldNames = null;
            this.gridMapMatches.Name = "gridMapMatches";
            this.gridMapMatches.OddRowColor = System.Drawing.Color.Empty;
            this.gridMapMatches.SearchEnabled = false;
            this.gridMapMatches.SearchText = "";
            this.gridMapMatches.ShowModeSwitch = false;
            this.gridMapMatches.Size = new System.Drawing.Size(150, 150);
            this.gridMapMatches.TabIndex = 5;
            this.gridMapMatches.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // MapMatchingGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gridMapMatches);
            this.Name = "MapMatchingGrid";
            this.Load += new System.EventHandler(this.MapMatchingGrid_Load);
            this.ResumeLayout(false);
        }

        private TorleNex.Grid.QuickSearchGridEx gridMapMatches;
    }
}
