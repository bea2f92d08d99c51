namespace Garvanor.Forms.BlastRun
{
    partial class BlastHspListControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(255, 255, 255);
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MaskedFieldNames = null;
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.FromArgb(224, 224, 227);
            this.grid.SearchText = "";
            this.grid.Size = new System.Drawing.Size(568, 335);
            this.grid.TabIndex = 0;
            this.grid.CellLinkClicked += new System.EventHandler<TorleNex.Common.CellLinkClickedEventArgs>(this.grid_CellLinkClicked);
            this.grid.SelectionChanged += new System.EventHandler(this.grid_SelectionChanged);
            // 
            // BlastHspListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid);
            this.Name = "BlastHspListControl";
            this.Size = new System.Drawing.Size(568, 335);
            this.ResumeLayout(false);
        }

        #endregion

        private TorleNex.Grid.QuickSearchGridEx grid;
    }
}
