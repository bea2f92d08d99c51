namespace Qualara.GUI.QuickSearchGrid
{
    partial class QuickSearchGridView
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.DataGridMain = new Qualara.GUI.QuickSearchGrid.DoubleBufferedDataGridView();
            this.dataGridSearch = new System.Windows.Forms.DataGridView();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.groupBoxMode = new Qualara.GUI.QuickSearchGrid.InvisibleGroupBox();
            this.radioAdvanced = new System.Windows.Forms.RadioButton();
            this.radioSimple = new System.Windows.Forms.RadioButton();
            this.buttonChooseColumns = new System.Windows.Forms.Button();
            this.timerKeyPress = new System.Windows.Forms.Timer(this.components);
            this.layoutMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridSearch)).BeginInit();
            this.groupBoxMode.SuspendLayout();
            this.SuspendLayout();
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 3;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.layoutMain.Controls.Add(this.DataGridMain, 0, 2);
            this.layoutMain.Controls.Add(this.dataGridSearch, 0, 1);
            this.layoutMain.Controls.Add(this.textBoxSearch, 0, 0);
            this.layoutMain.Controls.Add(this.buttonChooseColumns, 1, 0);
            this.layoutMain.Controls.Add(this.groupBoxMode, 2, 0);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 3;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(445, 300);
            this.layoutMain.TabIndex = 0;
            // 
            // DataGridMain
            // 
            this.DataGridMain.BackColor = System.Drawing.SystemColors.Control;
            this.DataGridMain.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.DataGridMain.AllowUserToAddRows = false;
            this.DataGridMain.AllowUserToDeleteRows = false;
            this.DataGridMain.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
            this.DataGridMain.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.DataGridMain.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.DataGridMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.layoutMain.SetColumnSpan(this.DataGridMain, 3);
            this.DataGridMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DataGridMain.Location = new System.Drawing.Point(3, 80);
            this.DataGridMain.Name = "DataGridMain";
            this.DataGridMain.ReadOnly = true;
            this.DataGridMain.RowHeadersVisible = false;
            this.DataGridMain.RowTemplate.Height = 18;
            this.DataGridMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.DataGridMain.ShowEditingIcon = false;
            this.DataGridMain.ShowRowErrors = false;
            this.DataGridMain.Size = new System.Drawing.Size(439, 217);
            this.DataGridMain.TabIndex = 6;
            this.DataGridMain.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridMain_CellContentClick);
            this.DataGridMain.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.grid_CellMouseDown);
            this.DataGridMain.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridMain_ColumnWidthChanged);
            this.DataGridMain.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridMain_DataBindingComplete);
            this.DataGridMain.SelectionChanged += new System.EventHandler(this.dataGridMain_SelectionChanged);
            this.DataGridMain.Sorted += new System.EventHandler(this.dataGridMain_Sorted);
            this.DataGridMain.KeyUp += new System.Windows.Forms.KeyEventHandler(this.DataGridMain_KeyUp);
            // 
            // dataGridSearch
            // 
            this.dataGridSearch.AllowUserToAddRows = false;
            this.dataGridSearch.AllowUserToDeleteRows = false;
            this.dataGridSearch.AllowUserToResizeRows = false;
            this.dataGridSearch.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.layoutMain.SetColumnSpan(this.dataGridSearch, 3);
            this.dataGridSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridSearch.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridSearch.Location = new System.Drawing.Point(3, 29);
            this.dataGridSearch.Name = "dataGridSearch";
            this.dataGridSearch.RowHeadersVisible = false;
            this.dataGridSearch.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
            this.dataGridSearch.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dataGridSearch.ShowCellErrors = false;
            this.dataGridSearch.ShowEditingIcon = false;
            this.dataGridSearch.Size = new System.Drawing.Size(439, 45);
            this.dataGridSearch.TabIndex = 2;
            this.dataGridSearch.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridSearch_ColumnWidthChanged);
            this.dataGridSearch.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dataGridSearch_EditingControlShowing);
            this.dataGridSearch.Sorted += new System.EventHandler(this.dataGridSearch_Sorted);
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBoxSearch.Location = new System.Drawing.Point(3, 3);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(265, 20);
            this.textBoxSearch.TabIndex = 0;
            this.textBoxSearch.TextChanged += new System.EventHandler(this.textBoxSearch_TextChanged);
            this.textBoxSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.filter_KeyPress);
            // 
            // groupBoxMode
            // 
            this.groupBoxMode.Controls.Add(this.radioAdvanced);
            this.groupBoxMode.Controls.Add(this.radioSimple);
            this.groupBoxMode.Location = new System.Drawing.Point(302, 1);
            this.groupBoxMode.Margin = new System.Windows.Forms.Padding(1);
            this.groupBoxMode.Name = "groupBoxMode";
            this.groupBoxMode.Padding = new System.Windows.Forms.Padding(1);
            this.groupBoxMode.Size = new System.Drawing.Size(142, 22);
            this.groupBoxMode.TabIndex = 3;
            this.groupBoxMode.TabStop = false;
            // 
            // radioAdvanced
            // 
            this.radioAdvanced.AutoSize = true;
            this.radioAdvanced.Location = new System.Drawing.Point(67, 2);
            this.radioAdvanced.Name = "radioAdvanced";
            this.radioAdvanced.Size = new System.Drawing.Size(74, 17);
            this.radioAdvanced.TabIndex = 5;
            this.radioAdvanced.Text = "Advanced";
            this.radioAdvanced.UseVisualStyleBackColor = true;
            // 
            // radioSimple
            // 
            this.radioSimple.AutoSize = true;
            this.radioSimple.Checked = true;
            this.radioSimple.Location = new System.Drawing.Point(4, 2);
            this.radioSimple.Name = "radioSimple";
            this.radioSimple.Size = new System.Drawing.Size(56, 17);
            this.radioSimple.TabIndex = 4;
            this.radioSimple.TabStop = true;
            this.radioSimple.Text = "Simple";
            this.radioSimple.UseVisualStyleBackColor = true;
            this.radioSimple.CheckedChanged += new System.EventHandler(this.radioMode_CheckedChanged);
            // 
            // buttonChooseColumns
            // 
            this.buttonChooseColumns.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonChooseColumns.Location = new System.Drawing.Point(274, 3);
            this.buttonChooseColumns.Name = "buttonChooseColumns";
            this.buttonChooseColumns.Size = new System.Drawing.Size(24, 20);
            this.buttonChooseColumns.TabIndex = 7;
            this.buttonChooseColumns.Text = "...";
            this.buttonChooseColumns.UseVisualStyleBackColor = true;
            this.buttonChooseColumns.Click += new System.EventHandler(this.buttonChooseColumns_Click);
            // 
            // timerKeyPress
            // 
            this.timerKeyPress.Interval = 500;
            this.timerKeyPress.Tick += new System.EventHandler(this.timerKeyPress_Tick);
            // 
            // QuickSearchGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutMain);
            this.Name = "QuickSearchGridView";
            this.Size = new System.Drawing.Size(445, 300);
            this.Load += new System.EventHandler(this.QuickSearchGridView_Load);
            this.layoutMain.ResumeLayout(false);
            this.layoutMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DataGridMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridSearch)).EndInit();
            this.groupBoxMode.ResumeLayout(false);
            this.groupBoxMode.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private System.Windows.Forms.DataGridView dataGridSearch;
        private System.Windows.Forms.TextBox textBoxSearch;
        private InvisibleGroupBox groupBoxMode;
        private System.Windows.Forms.RadioButton radioAdvanced;
        private System.Windows.Forms.RadioButton radioSimple;
        private System.Windows.Forms.Timer timerKeyPress;
        public DoubleBufferedDataGridView DataGridMain;
        private System.Windows.Forms.Button buttonChooseColumns;
    }
}
