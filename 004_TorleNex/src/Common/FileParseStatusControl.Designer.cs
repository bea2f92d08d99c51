namespace TorleNex.Common
{
    partial class FileParseStatusControl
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
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelPrompt = new DevExpress.XtraEditors.LabelControl();
			this.comboBoxFilter = new DevExpress.XtraEditors.ComboBoxEdit();
			this.grid = new TorleNex.Grid.QuickSearchGridEx();
			this.tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxFilter.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.grid, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.labelPrompt, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.comboBoxFilter, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(345, 204);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// labelPrompt
			// 
			this.labelPrompt.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.labelPrompt.Location = new System.Drawing.Point(3, 6);
			this.labelPrompt.Name = "labelPrompt";
			this.labelPrompt.Size = new System.Drawing.Size(26, 13);
			this.labelPrompt.TabIndex = 0;
			this.labelPrompt.Text = "Show";
			// 
			// comboBoxFilter
			// 
			this.comboBoxFilter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.comboBoxFilter.Location = new System.Drawing.Point(35, 3);
			this.comboBoxFilter.Name = "comboBoxFilter";
			this.comboBoxFilter.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
			this.comboBoxFilter.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
			this.comboBoxFilter.Size = new System.Drawing.Size(307, 20);
			this.comboBoxFilter.TabIndex = 3;
			// 
			// grid
			// 
			this.grid.CellStyleHandler = null;
			this.grid.CellWidgetHandler = null;
			this.tableLayoutPanel1.SetColumnSpan(this.grid, 2);
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.EvenRowColor = System.Drawing.Color.Empty;
			this.grid.GridBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.grid.Location = new System.Drawing.Point(3, 29);
			this.grid.MaskedFieldNames = null;
			this.grid.Name = "grid";
			this.grid.OddRowColor = System.Drawing.Color.Empty;
			this.grid.SearchEnabled = false;
			this.grid.SearchText = "";
			this.grid.ShowModeSwitch = false;
			this.grid.Size = new System.Drawing.Size(339, 172);
			this.grid.TabIndex = 2;
			// 
			// FileParseStatusControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "FileParseStatusControl";
			this.Size = new System.Drawing.Size(345, 204);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.comboBoxFilter.Properties)).EndInit();
			this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraEditors.LabelControl labelPrompt;
		private Grid.QuickSearchGridEx grid;
		private DevExpress.XtraEditors.ComboBoxEdit comboBoxFilter;
	}
}
