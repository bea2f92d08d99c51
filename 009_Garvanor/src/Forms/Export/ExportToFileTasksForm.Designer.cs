namespace Garvanor.Forms.Export
{
    partial class ExportToFileTasksForm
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
            this.gridExportTasks = new TorleNex.Grid.QuickSearchGridEx();
            this.SuspendLayout();
            // 
            // gridExportTasks
            // 
            this.gridExportTasks.CellCustomPaintHandler = null;
            this.gridExportTasks.CellStyleHandler = null;
            this.gridExportTasks.CellWidgetHandler = null;
            this.gridExportTasks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridExportTasks.EvenRowColor = System.Drawing.Color.Empty;
            this.gridExportTasks.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.gridExportTasks.GridSortHandler = null;
            this.gridExportTasks.Location = new System.Drawing.Point(0, 0);
            this.gridExportTasks.MaskedFieldNames = null;
            this.gridExportTasks.Name = "gridExportTasks";
            this.gridExportTasks.OddRowColor = System.Drawing.Color.Empty;
            this.gridExportTasks.RowPinHandler = null;
            this.gridExportTasks.SearchText = "";
            this.gridExportTasks.Size = new System.Drawing.Size(521, 347);
            this.gridExportTasks.TabIndex = 0;
            // 
            // ExportToFileTasksForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(521, 347);
            this.Controls.Add(this.gridExportTasks);
            this.Name = "ExportToFileTasksForm";
            this.ShowIcon = false;
            this.Text = "Export Tasks";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ExportToFileTasksForm_FormClosed);
            this.Shown += new System.EventHandler(this.ExportToFileTasksForm_Shown);
            this.ResumeLayout(false);
        }

        #endregion

        private TorleNex.Grid.QuickSearchGridEx gridExportTasks;
    }
}
