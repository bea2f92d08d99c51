namespace Garvanor.Controls.Stage
{
    partial class PlateListControl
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
            this.grid = new TorleNex.Grid.QuickSearchGridEx();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.CellStyleHandler = null;
            this.grid.CellWidgetHandler = null;
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EvenRowColor = System.Drawing.Color.Empty;
            this.grid.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MaskedFieldNames = null;
            this.grid.MultiSelect = false;
            this.grid.Name = "grid";
            this.grid.OddRowColor = System.Drawing.Color.Empty;
            this.grid.SearchEnabled = false;
            this.grid.SearchText = "";
            this.grid.Size = new System.Drawing.Size(363, 239);
            this.grid.TabIndex = 0;
            // 
            // PlateListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grid);
            this.Name = "PlateListControl";
            this.Size = new System.Drawing.Size(363, 239);
            this.ResumeLayout(false);

        }

        #endregion

        private TorleNex.Grid.QuickSearchGridEx grid;
    }
}
